/*
 * Hosts three sub-panes (dial pad, call history and contact list) as tabs, shows one at a time,
 * and relays their events to outside subscribers. Calls and SMS started from the contact list or
 * the call history get an international prefix added when missing, and calls switch to the dial
 * pad tab before dialing. Login runs as a chain: the dial pad logs in and the contact list
 * fetches; when the contact list reports completion the history fetch starts; and when that
 * finishes, OnNetworkAndUIOperationCompleted is raised. Logout clears both lists and returns to
 * the dial pad.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xmpp;
using Xmpp.Protocol;
using DraveRo;
using DraveRo.Common;
using static WelleNo.WebDialerUtils.RecentContact;

namespace WelleNo
{
    public partial class DialerTabPage : UserControl
    {
        public delegate void NetworkAndUIOperationCompleted();
        private NetworkAndUIOperationCompleted networkAndUIOperationCompletedHandlers;
        /// <summary>
        /// The accessors are marked Synchronized, so they lock on this instance and concurrent
        /// subscribes or unsubscribes don't overwrite each other's handler lists.
        /// </summary>
        public event NetworkAndUIOperationCompleted OnNetworkAndUIOperationCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { networkAndUIOperationCompletedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { networkAndUIOperationCompletedHandlers -= value; }
        }


        /// <summary>
        /// The handler returns the gateway for the incoming call; with several subscribers,
        /// invoking the multicast delegate returns only the last handler's result.
        /// </summary>
        public delegate CallGateway CallIncoming(string number, string info);
        private CallIncoming callIncomingHanlers;
        public event CallIncoming OnCallIncoming
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { callIncomingHanlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { callIncomingHanlers -= value; }
        }

        public delegate void WebDialerEvent(string number, string info);
        private WebDialerEvent callEndedHanlers;
        public event WebDialerEvent OnCallEnded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { callEndedHanlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { callEndedHanlers -= value; }
        }


        public delegate void SendSMS(string number);
        private SendSMS sendSMSHandlers;
        public event SendSMS OnSendSMS
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { sendSMSHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { sendSMSHandlers -= value; }
        }


        public delegate void ContactListSynced();
        private ContactListSynced contactListSyncedHandlers;
        public event ContactListSynced OnContactListSynced
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { contactListSyncedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { contactListSyncedHandlers -= value; }
        }

        public DialerTabPage()
        {
            InitializeComponent();
            dialPadSubTabItem.NormalImage = IMImages.DialPadSubTabNormal;
            dialPadSubTabItem.SelectedImage = IMImages.DialPadSubTabSelected;
            callHistorySubTabItem.NormalImage = IMImages.CallHistorySubTabNormal;
            callHistorySubTabItem.SelectedImage = IMImages.CallHistorySubTabSelected;
            contactListSubTabItem.NormalImage = IMImages.DialerContactListSubTabNormal;
            contactListSubTabItem.SelectedImage = IMImages.DialerContactListSubTabSelected;

            // Starts on the dial pad tab; nulls are passed because the click handler never reads
            // its arguments.
            dialPadSubTabItem_MouseLeftButtonDown(null, null);

            contactListPane.OnContactListSynced += new DialerContactListChildTabPane.ContactListSynced(contactListPane_OnContactListSynced);
            contactListPane.OnMakeCall += new DialerContactListChildTabPane.Action(contactListPane_OnMakeCall);
            contactListPane.OnSendSMS += new DialerContactListChildTabPane.Action(contactListPane_OnSendSMS);
            contactListPane.OnNetworkAndUIOperationCompleted += new DialerContactListChildTabPane.NetworkAndUIOperationCompleted(contactListPane_OnNetworkAndUIOperationCompleted);

            callHistoryPane.OnMakeCall += new CallHistoryChildTabPane.Action(callHistoryPane_OnMakeCall);
            callHistoryPane.OnSendSMS += new CallHistoryChildTabPane.Action(callHistoryPane_OnSendSMS);
            callHistoryPane.OnNetworkAndUIOperationCompleted += new CallHistoryChildTabPane.NetworkAndUIOperationCompleted(callHistoryPane_OnNetworkAndUIOperationCompleted);

            dialPadPane.OnCallIncoming += new DialPadChildTabPane.CallIncoming(dialPadPane_OnCallIncoming);
            dialPadPane.OnCallEnded += new DialPadChildTabPane.WebDialerEvent(dialPadPane_OnCallEnded);
            dialPadPane.OnUpdateCallHistory += new DialPadChildTabPane.UpdateCallHistory(dialPadPane_OnUpdateCallHistory);
        }
       
        /// <summary>
        /// Strips brackets, dashes and spaces, then adds "00" unless the number already starts with
        /// "00", "+" or "011"; for example "(555) 123-4567" becomes "5551234567" and then
        /// "005551234567".
        /// </summary>
        private void contactListPane_OnSendSMS(DialerContactListItem dialerContactListItem)
        {
            string number = dialerContactListItem.ContactNumber;
            number = number.Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", "");

            if (!number.StartsWith("00") && !number.StartsWith("+") && !number.StartsWith("011"))
            {
                number = "00" + number;
            }

            // With no subscriber the SMS request is dropped silently.
            if (sendSMSHandlers != null)
            {
                sendSMSHandlers(number);
            }
        }

        /// <summary>
        /// Unlike the contact-list path, formatting characters are kept, and the prefix decision is
        /// left to GlobalClass.IsInternationalFormat.
        /// </summary>
        private void callHistoryPane_OnSendSMS(CallHistoryBindableItem callHistoryItem)
        {
            string number = callHistoryItem.ContactNumber;            

            if (!GlobalClass.IsInternationalFormat(number))
            {
                number = "00" + number;
            }

            if (sendSMSHandlers != null)
            {
                sendSMSHandlers(number);
            }
        }

        private void dialPadPane_OnCallEnded(string number, string info)
        {
            if (callEndedHanlers != null)
            {
                callEndedHanlers(number, info);
            }
        }

        /// <summary>
        /// Each call the dial pad records is appended to the history pane right away.
        /// </summary>
        private void dialPadPane_OnUpdateCallHistory(string number, string time)
        {
            callHistoryPane.AddHistoryItem(number, time);
        }

        private CallGateway dialPadPane_OnCallIncoming(string number, string info)
        {
            if (callIncomingHanlers != null)
            {
                return callIncomingHanlers(number, info);
            }

            // When nothing is subscribed, the dial pad still gets a gateway back,
            // CallGateway.Zenbenex, as the default.
            return CallGateway.Zenbenex;
        }


        /// <summary>
        /// Uses the same normalisation as the contact-list SMS path, so "+44 20 7946" becomes
        /// "+44207946" with no prefix added, because it already starts with "+".
        /// </summary>
        private void contactListPane_OnMakeCall(DialerContactListItem dialerContactListItem)
        {
            string numberToCall = dialerContactListItem.ContactNumber;
            numberToCall = numberToCall.Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", "");

            if (!numberToCall.StartsWith("00") && !numberToCall.StartsWith("+") && !numberToCall.StartsWith("011"))
            {
                numberToCall = "00" + numberToCall;
            }


            // Switches to the dial pad before dialing so the call in progress is the visible pane.
            dialPadSubTabItem_MouseLeftButtonDown(null, null);

            // The normalised number is the user part of the XmppId, and the domain is always
            // "zenbenex".
            dialPadPane.MakeCall(new XmppId(numberToCall, "zenbenex", null), GatewayType.None);
        }

        /// <summary>
        /// Formatting characters are not stripped here; only the "00", "+" or "011" prefix test is
        /// applied, so "011..." numbers pass through unchanged.
        /// </summary>
        private void callHistoryPane_OnMakeCall(CallHistoryBindableItem callHistoryItem)
        {
            string numberToCall = callHistoryItem.ContactNumber;            

            if (!numberToCall.StartsWith("00") && !numberToCall.StartsWith("+") && !numberToCall.StartsWith("011"))
            {
                numberToCall = "00" + numberToCall;
            }

            dialPadSubTabItem_MouseLeftButtonDown(null, null);

            dialPadPane.MakeCall(new XmppId(numberToCall, "zenbenex", null), GatewayType.None);
        }

        /// <summary>
        /// Re-raises the contact list's sync notice to this control's subscribers, if there are
        /// any.
        /// </summary>
        private void contactListPane_OnContactListSynced()
        {
            if (contactListSyncedHandlers != null)
            {
                contactListSyncedHandlers();
            }
        }

        /// <summary>
        /// The history pane only shows its progress animation here; its fetch waits until the
        /// contact list raises its completion event, which keeps the two loads in sequence.
        /// </summary>
        public void LoginToSIP()
        {
            dialPadPane.LoginToSIP();
            contactListPane.FetchUserContactsList();
            callHistoryPane.ShowProgressAnimation();
        }

        /// <summary>
        /// Second step of the login chain: once the contact list has finished, the call history
        /// fetch begins.
        /// </summary>
        private void contactListPane_OnNetworkAndUIOperationCompleted()
        {
            callHistoryPane.FetchUserCallHistory();
        }

        /// <summary>
        /// Last step of the chain: both lists have loaded, so outside subscribers are told the
        /// whole operation is done.
        /// </summary>
        private void callHistoryPane_OnNetworkAndUIOperationCompleted()
        {
            if (networkAndUIOperationCompletedHandlers != null)
            {
                networkAndUIOperationCompletedHandlers();
            }
        }

        /// <summary>
        /// Logs out of SIP first, then clears both lists, so a later login reloads them through the
        /// same chain.
        /// </summary>
        public void LogoutFromSIP()
        {
            dialPadPane.LogoutFromSIP();

            callHistoryPane.Reset();
            contactListPane.Reset();

            dialPadSubTabItem_MouseLeftButtonDown(null, null);
        }

        /// <summary>
        /// Deselects every tab and collapses every pane; each tab handler calls this first, so
        /// exactly one pane stays visible afterwards.
        /// </summary>
        private void Reset()
        {
            dialPadSubTabItem.IsSelected = false;
            contactListSubTabItem.IsSelected = false;
            callHistorySubTabItem.IsSelected = false;

            dialPadPane.Visibility = Visibility.Collapsed;
            contactListPane.Visibility = Visibility.Collapsed;
            callHistoryPane.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Also called directly with null arguments wherever code needs to force the dial pad tab.
        /// </summary>
        private void dialPadSubTabItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();
            dialPadSubTabItem.IsSelected = true;
            dialPadPane.Visibility = Visibility.Visible;
        }

        private void callHistorySubTabItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();
            callHistorySubTabItem.IsSelected = true;
            callHistoryPane.Visibility = Visibility.Visible;
        }

        private void contactListSubTabItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();
            contactListSubTabItem.IsSelected = true;
            contactListPane.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// SIP presence updates are accepted but ignored by this control.
        /// </summary>
        internal void SIPPresenceReceived(Presence presence)
        {
            //NOP
        }

        /// <summary>
        /// Accept, reject and end are passed straight to the dial pad, which owns the call state.
        /// </summary>
        internal void AcceptCall()
        {
            dialPadPane.AcceptCall();
        }

        internal void RejectCall()
        {
            dialPadPane.RejectCall();
        }

        internal void EndCall()
        {
            dialPadPane.EndCall();
        }

        /// <summary>
        /// The contact and gateway are used exactly as given, with no number normalisation, unlike
        /// the calls started from the panes, which always use GatewayType.None.
        /// </summary>
        internal void MakeCall(XmppId contactToDial, GatewayType gateway)
        {            
            dialPadSubTabItem_MouseLeftButtonDown(null, null);
            dialPadPane.MakeCall(contactToDial, gateway);
        }
    }
}
