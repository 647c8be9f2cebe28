/*
 * Hosts five tab pages (dialer, SMS, IM, settings and Twitter) and routes events between them and
 * out to the hosting window. Clicking a tab item, or calling its click handler in code with null
 * arguments, first runs Reset to deselect and hide every page and then shows only the chosen one.
 * Page events are relayed: IM requests to call or text switch to the dialer or SMS page, and the
 * dialer's incoming-call and call-end events drive the incoming-call dialog. Settings gateway
 * actions go to the IM page, or to the Twitter page for Twitter. Login and Logout start and stop
 * the pages in a fixed order.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using Xmpp;
using Xmpp.Protocol;
using WelleNo.WebDialerUtils;

namespace WelleNo
{
    public partial class IMTabControl : UserControl
    {
        /// <summary>
        /// One logger is shared by every instance. Each exception caught below is logged with its
        /// message, its stack trace and the exception object, and is not rethrown.
        /// </summary>
        private static NLog.Logger applicationLogger = NLog.LogManager.GetCurrentClassLogger();

        public IMTabControl()
        {
            // InitializeComponent must run first, because the named tab items and pages it creates
            // from the XAML are used by every Initialize call after it.
            InitializeComponent();
            // InitializeIMTabPane also creates getRegisteredNumber, which the IM page's send-SMS
            // handler needs.
            InitializeIMTabPane();
            InitializeDialerTabPane();
            InitializeSettingsTabPane();
            InitializeTwitterTabPane();
            InitializeSMSTabPane();
            // Calling the click handler with a null sender and null args selects the dialer tab as
            // the start page; the handler never reads its arguments.
            dialerTabItem_MouseLeftButtonDown(null, null);
        }

        private void InitializeIMTabPane()
        {
            // Each tab item gets a normal image and a selected image, and the same pattern repeats
            // for every pane.
            imTabItem.NormalImage = IMImages.IMTabNormal;
            imTabItem.SelectedImage = IMImages.IMTabSelected;
            // Every IM page event is handled here. Some are re-raised as this control's own
            // events, and others become tab switches or calls on the dialer, SMS and settings
            // pages.
            this.imTabPage.OnSIPPresenceReceived += new IMTabPage.SIPPresenceReceived(imTabPage_OnSIPPresenceReceived);
            this.imTabPage.OnMakeCall += new IMTabPage.Action(imTabPage_OnMakeCall);
            this.imTabPage.OnActivateWindow += new IMTabPage.ActivateWindow(imTabPage_OnActivateWindow);
            this.imTabPage.OnObtainFocus += new IMTabPage.ActivateWindow(imTabPage_OnObtainFocus);
            this.imTabPage.OnSendSMS += new IMTabPage.SendSMS(imTabPage_OnSendSMS);
            this.imTabPage.OnShowLoginScreen += new IMTabPage.ShowLoginScreen(imTabPage_OnShowLoginScreen);
            this.imTabPage.OnTryRelogin += new IMTabPage.TryRelogin(imTabPage_OnTryRelogin);
            this.imTabPage.OnUserLoggedIn += new IMTabPage.LoggedInStatus(imTabPage_OnUserLoggedIn);
            this.imTabPage.OnBlinkTaskbarIconOnMessageReceived += new IMTabPage.BlinkTaskbarIconOnMessageReceived(imTabPage_OnBlinkTaskbarIconOnMessageReceived);
            this.imTabPage.OnShowNewMessageNotification += new IMTabPage.ShowNewMessageNotification(imTabPage_OnShowNewMessageNotification);
            // The lookup object is created once and kept in a field, so the callback subscribed
            // next stays attached for every later SMS request.
            getRegisteredNumber = new RegisteredNumber();
            getRegisteredNumber.OnRegisteredNumberReceived += new RegisteredNumber.RegisteredNumberReceived(getRegisteredNumber_OnRegisteredNumberReceived);
        }

        #region IMTabPage Event Handlers

        void imTabPage_OnTryRelogin()
        {
            // An event is null when nothing subscribes, so each relay checks before raising it;
            // with no subscriber the notification is dropped.
            if (OnTryRelogin != null)
            {
                OnTryRelogin();
            }
        }

        void imTabPage_OnShowNewMessageNotification()
        {
            // The blinker marks unread chat only while another tab is in front. If the IM tab is
            // already selected, the message counts as seen and the blinker is hidden.
            if (!this.imTabItem.IsSelected)
            {
                newChatBlinker.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                newChatBlinker.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        void imTabPage_OnBlinkTaskbarIconOnMessageReceived()
        {
            if (OnBlinkTaskbarIconOnMessageReceived != null)
            {
                OnBlinkTaskbarIconOnMessageReceived();
            }
        }

        void imTabPage_OnUserLoggedIn()
        {
            // The outward event is raised before the settings page starts its auto-login gateways,
            // so subscribers hear of the login first.
            if (OnUserLoggedIn != null)
            {
                OnUserLoggedIn();
            }
            this.settingsTabPage.InitiateAutoLoginGateways();
        }

        void imTabPage_OnShowLoginScreen()
        {
            if (OnShowLoginScreen != null)
            {
                // Passes true as saveRecentCallHistory.
                OnShowLoginScreen(true);
            }
        }

        void imTabPage_OnSendSMS(string number)
        {
            // Only the Login part of the contact's id is sent to the lookup at the URL held by
            // CommandLine. The SMS itself is sent later, when the lookup reports the registered
            // number.
            XmppId xmppId = new XmppId(number);
            CommandLine commandLine = CommandLine.GetInstance();
            this.getRegisteredNumber.GetRegisteredNumber(commandLine.GetRegisteredNumberURL, xmppId.Login);
        }

        void getRegisteredNumber_OnRegisteredNumberReceived(string number)
        {
            // The result is queued on this control's Dispatcher with BeginInvoke, so the tab
            // switch and the SMS page work run on the UI thread; this method returns before they
            // run.
            this.Dispatcher.BeginInvoke(new System.Action<string>(OnRegisteredNumberReceived), number);
        }

        private void OnRegisteredNumberReceived(string number)
        {
            this.SendSMS(number);
        }

        void dialerTabPage_OnSendSMS(string number)
        {
            // Numbers from the dialer page need no lookup and go straight to the SMS page.
            this.SendSMS(number);
        }

        private void SendSMS(string number)
        {
            // Switches to the SMS tab first, which also calls smsTabPage.Activated, and then hands
            // the number to the page.
            smsTabItem_MouseLeftButtonDown(null, null);
            this.smsTabPage.SendSMS(number);
        }

        void imTabPage_OnObtainFocus()
        {
            if (OnObtainFocus != null)
            {
                OnObtainFocus();
            }
        }

        void imTabPage_OnActivateWindow()
        {
            if (OnActivateWindow != null)
            {
                // After subscribers are told, the IM tab is brought to the front, which also hides
                // the new-chat blinker.
                OnActivateWindow();
            }
            imTabItem_MouseLeftButtonDown(null, null);
        }

        void imTabPage_OnMakeCall(XmppId contactToDial, GatewayType gateway)
        {
            // The dialer tab is brought to the front before the call starts, so the call is shown
            // on it.
            dialerTabItem_MouseLeftButtonDown(null, null);
            dialerTabPage.MakeCall(contactToDial, gateway);
        }

        void imTabPage_OnSIPPresenceReceived(Presence presence)
        {
            // SIP presence arriving on the IM connection is passed to the dialer page unchanged.
            dialerTabPage.SIPPresenceReceived(presence);
        }
        #endregion

        #region DialerTab implementation
        /// <summary>
        /// These delegates and events are this control's outward interface to its host, and the
        /// relays above raise them.
        /// </summary>
        public delegate void ActivateWindow();
        public event ActivateWindow OnActivateWindow;
        public event ActivateWindow OnObtainFocus;
        /// <summary>
        /// OnCallIncoming is raised by the dialer's incoming-call handler before the dialog is
        /// prepared.
        /// </summary>
        public event ActivateWindow OnCallIncoming;

        public delegate void ShowLoginScreen(bool saveRecentCallHistory);
        public event ShowLoginScreen OnShowLoginScreen;

        public delegate void TryRelogin();
        public event TryRelogin OnTryRelogin;

        public delegate void LoggedInStatus();
        public event LoggedInStatus OnUserLoggedIn;

        public delegate void BlinkTaskbarIconOnMessageReceived();
        public event BlinkTaskbarIconOnMessageReceived OnBlinkTaskbarIconOnMessageReceived;

        /// <summary>
        /// Set in InitializeIMTabPane and used by imTabPage_OnSendSMS to resolve a number before
        /// sending.
        /// </summary>
        RegisteredNumber getRegisteredNumber;

        private void InitializeDialerTabPane()
        {
            dialerTabItem.NormalImage = IMImages.DialerTabNormal;
            dialerTabItem.SelectedImage = IMImages.DialerTabSelected;
            // The dialer page drives the login chain. Contact sync starts the IM page's VSIP
            // login, and network-and-UI completion starts the SMS page login.
            dialerTabPage.OnContactListSynced += new DialerTabPage.ContactListSynced(dialerTabPage_OnContactListSynced);
            dialerTabPage.OnCallIncoming += new DialerTabPage.CallIncoming(dialerTabPage_OnCallIncoming);
            dialerTabPage.OnCallEnded += new DialerTabPage.WebDialerEvent(dialerTabPage_OnCallEnded);
            dialerTabPage.OnSendSMS += new DialerTabPage.SendSMS(dialerTabPage_OnSendSMS);
            dialerTabPage.OnNetworkAndUIOperationCompleted += new DialerTabPage.NetworkAndUIOperationCompleted(dialerTabPage_OnNetworkAndUIOperationCompleted);
            callIncomingDialog.OnAcceptCall += new CallIncomingDialog.CallActions(callIncomingDialog_OnAcceptCall);
            callIncomingDialog.OnRejectCall += new CallIncomingDialog.CallActions(callIncomingDialog_OnRejectCall);
            callIncomingDialog.OnEndCall += new CallIncomingDialog.CallActions(callIncomingDialog_OnEndCall);
            // The dialog and the rectangle both start hidden; the incoming-call handler shows them
            // together.
            callIncomingDialog.Visibility = Visibility.Hidden;
            rectCallIncoming.Visibility = Visibility.Hidden;
        }

        void dialerTabPage_OnContactListSynced()
        {
            imTabPage.LogInToVSIP();
        }

        /// <summary>
        /// This handler returns the gateway for the incoming number and shows the incoming-call
        /// dialog. Gateways not listed, a number with no matching contact, and any exception from
        /// the lookup all fall back to Zenbenex with the Zenbenex image. This way the dialog is
        /// always shown and a gateway is always returned.
        /// </summary>
        RecentContact.CallGateway dialerTabPage_OnCallIncoming(string number, string info)
        {
            // Starts as Zenbenex, so any path below that leaves it unchanged still returns a
            // value.
            RecentContact.CallGateway callGateway = RecentContact.CallGateway.Zenbenex;
            if (OnCallIncoming != null)
            {
                OnCallIncoming();
            }
            // The dialog is reset before its image and caller fields are set for this call.
            callIncomingDialog.Reset();
            try
            {
                ContactList contactList = ContactList.GetInstance();
                // The number is matched against the shared contact list, and the gateway is taken
                // from the host part of the matching id.
                XmppId matchingXmppId = contactList.GetXmppId(number);
                if (matchingXmppId != null)
                {
                    GatewayType gatewayType = XmppClient.GetGatewayType(matchingXmppId.Host);
                    switch (gatewayType)
                    {
                        case GatewayType.None:
                            callGateway = RecentContact.CallGateway.Zenbenex;
                            callIncomingDialog.CallerImage = IMImages.ZenbenexCallIncoming;
                            break;
                        case GatewayType.Google:
                            callGateway = RecentContact.CallGateway.GTalk;
                            callIncomingDialog.CallerImage = IMImages.GTalkCallIncoming;
                            break;
                        case GatewayType.Skype:
                            callGateway = RecentContact.CallGateway.Skype;
                            callIncomingDialog.CallerImage = IMImages.SkypeCallIncoming;
                            break;
                        default:
                            callGateway = RecentContact.CallGateway.Zenbenex;
                            callIncomingDialog.CallerImage = IMImages.ZenbenexCallIncoming;
                            break;
                    }
                }
                else
                {
                    callGateway = RecentContact.CallGateway.Zenbenex;
                    callIncomingDialog.CallerImage = IMImages.ZenbenexCallIncoming;
                }
            }
            catch (Exception)
            {
                callGateway = RecentContact.CallGateway.Zenbenex;
                callIncomingDialog.CallerImage = IMImages.ZenbenexCallIncoming;
            }
            // Name and number both show the raw incoming number; the contact found above only
            // picks the gateway and the image.
            callIncomingDialog.CallerName = number;
            callIncomingDialog.CallerNumber = number;
            callIncomingDialog.Visibility = Visibility.Visible;
            rectCallIncoming.Visibility = Visibility.Visible;
            // The dialog is made visible before it is told about the call, and then the chosen
            // gateway is returned to the dialer page.
            callIncomingDialog.OnCallIncoming();
            return callGateway;
        }

        void dialerTabPage_OnCallEnded(string number, string info)
        {
            // An end is forwarded only if it arrives while the dialog is visible. The dialog's own
            // Visibility is left to the dialog, while the rectangle shown with it is hidden here.
            if (callIncomingDialog.Visibility == Visibility.Visible)
            {
                callIncomingDialog.OnCallEnded();
                rectCallIncoming.Visibility = Visibility.Hidden;
            }
        }

        void dialerTabPage_OnNetworkAndUIOperationCompleted()
        {
            // SMS login waits until the dialer's network and UI work has completed.
            smsTabPage.Login();
        }

        #endregion

        private void InitializeSMSTabPane()
        {
            smsTabItem.NormalImage = IMImages.SMSTabNormal;
            smsTabItem.SelectedImage = IMImages.SMSTabSelected;
            // The SMS page's call request carries the history item whose number is dialled.
            smsTabPage.OnMakeCall += new DraveRo.SMSTabPage.Action(smsTabPage_OnMakeCall);
        }

        void smsTabPage_OnMakeCall(DraveRo.SMSHistoryBindableListItem smsHistoryListItem)
        {
            String number = smsHistoryListItem.ContactNumber;
            // A number without an international prefix gets "00" in front, so "4915112345" becomes
            // "004915112345", while "+4915112345", "004915112345" and "0114915112345" stay as they
            // are. ContactNumber must not be null, since StartsWith is called on it.
            if (!number.StartsWith("00") && !number.StartsWith("+") && !number.StartsWith("011"))
            {
                number = "00" + number;
            }
            // Switches to the dialer before calling, as the IM call path does.
            dialerTabItem_MouseLeftButtonDown(null, null);
            // SMS history entries are always dialled on host "zenbenex" with GatewayType.None,
            // whatever gateway the contact uses.
            dialerTabPage.MakeCall(new XmppId(number, "zenbenex", null), GatewayType.None);
        }

        void callIncomingDialog_OnAcceptCall()
        {
            // Each dialog action is passed to the dialer page, and then the rectangle shown with
            // the dialog is hidden; the dialog's own visibility is not changed here.
            this.dialerTabPage.AcceptCall();
            rectCallIncoming.Visibility = System.Windows.Visibility.Hidden;
        }

        void callIncomingDialog_OnRejectCall()
        {
            this.dialerTabPage.RejectCall();
            rectCallIncoming.Visibility = System.Windows.Visibility.Hidden;
        }

        void callIncomingDialog_OnEndCall()
        {
            this.dialerTabPage.EndCall();
            rectCallIncoming.Visibility = System.Windows.Visibility.Hidden;
        }

        #region Settings Tab Handlers

        private void InitializeSettingsTabPane()
        {
            settingsTabItem.NormalImage = IMImages.SettingsTabNormal;
            settingsTabItem.SelectedImage = IMImages.SettingsTabSelected;
            // Settings gateway actions are split here: Twitter goes to the Twitter page, and every
            // other gateway goes to the IM page.
            settingsTabPage.OnLoginToGateway += new SettingsTabPage.Action(settingsTabPage_OnLoginToGateway);
            settingsTabPage.OnLogoutFromGateway += new SettingsTabPage.Action(settingsTabPage_OnLogoutFromGateway);
        }

        /// <summary>
        /// Starts the settings page detector.
        /// </summary>
        public void StartDetector()
        {
            // Unlike the call inside Login, this call has no try/catch, so any exception from the
            // settings page reaches the caller.
            settingsTabPage.StartDetector();
        }

        /// <summary>
        /// Stops the settings page detector.
        /// </summary>
        public void StopDetector()
        {
            settingsTabPage.StopDetector();
        }

        void settingsTabPage_OnLogoutFromGateway(GatewayType gateway)
        {
            // For Twitter, the logged-out status is stored in the Messenger Services singleton,
            // the tab is hidden and the Twitter page logs out.
            if (gateway != GatewayType.Twitter)
            {
                this.imTabPage.LogoutFromGateway(gateway);
            }
            else
            {
                //Save twitter registration status
                IxleLio.Common.Services.Messenger.Services services = IxleLio.Common.Services.Messenger.Services.GetInstance();
                services.SetServiceStatus(GatewayType.Twitter, IxleLio.Common.Services.Messenger.Services.ServiceStatus.Loggout);
                twitterTabItem.Visibility = System.Windows.Visibility.Hidden;
                twitterTabPage.LogoutFromTwitter();
            }
        }

        void settingsTabPage_OnLoginToGateway(GatewayType gateway)
        {
            if (gateway != GatewayType.Twitter)
            {
                this.imTabPage.LoginToGateway(gateway);
            }
            else
            {
                // The Twitter tab is not shown here; it appears only when the page reports
                // validated credentials.
                twitterTabPage.LogInToTwitter();
            }
        }
        #endregion

        #region Twitter Tab Handlers
        private void InitializeTwitterTabPane()
        {
            twitterTabItem.NormalImage = IMImages.TwitterTabNormal;
            twitterTabItem.SelectedImage = IMImages.TwitterTabSelected;
            // The Twitter tab starts hidden and becomes visible only after its credentials are
            // validated.
            twitterTabItem.Visibility = System.Windows.Visibility.Hidden;
            twitterTabPage.OnTwitterCredentialsValidated += new TwitterTabPage.Action(twitterTabPage_OnTwitterCredentialsValidated);
        }

        void twitterTabPage_OnTwitterCredentialsValidated(bool validated)
        {
            // True shows the Twitter tab and false hides it; the tab selection and page visibility
            // are not touched.
            if (validated)
            {
                twitterTabItem.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                twitterTabItem.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        #endregion

        private void Reset()
        {
            // Clears every selection and hides every page. Each tab click handler calls this first
            // and then selects one tab, so at most one page is shown. Tab item Visibility, such as
            // the hidden Twitter tab, is not changed.
            dialerTabItem.IsSelected = false;
            smsTabItem.IsSelected = false;
            imTabItem.IsSelected = false;
            settingsTabItem.IsSelected = false;
            twitterTabItem.IsSelected = false;

            dialerTabPage.Visibility = System.Windows.Visibility.Hidden;
            smsTabPage.Visibility = System.Windows.Visibility.Hidden;
            imTabPage.Visibility = System.Windows.Visibility.Hidden;
            settingsTabPage.Visibility = System.Windows.Visibility.Hidden;
            twitterTabPage.Visibility = System.Windows.Visibility.Hidden;
        }

        #region Tab Item Mouse Events
        private void dialerTabItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();
            dialerTabItem.IsSelected = true;
            dialerTabPage.Visibility = System.Windows.Visibility.Visible;
        }

        private void dialerTabItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover handling is left to the tab item itself.
            dialerTabItem.OnMouseEnter();
        }

        private void dialerTabItem_MouseLeave(object sender, MouseEventArgs e)
        {
            dialerTabItem.OnMouseLeave();
        }

        private void smsTabItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();
            smsTabItem.IsSelected = true;
            smsTabPage.Visibility = System.Windows.Visibility.Visible;
            // Activated is called only after the page has been made visible.
            smsTabPage.Activated();
        }

        private void smsTabItem_MouseEnter(object sender, MouseEventArgs e)
        {
            smsTabItem.OnMouseEnter();
        }

        private void smsTabItem_MouseLeave(object sender, MouseEventArgs e)
        {
            smsTabItem.OnMouseLeave();
        }

        private void imTabItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();
            imTabItem.IsSelected = true;
            imTabPage.Visibility = System.Windows.Visibility.Visible;
            // Opening the IM tab counts as reading new chats, so the blinker is hidden.
            newChatBlinker.Visibility = System.Windows.Visibility.Hidden;
        }

        private void imTabItem_MouseEnter(object sender, MouseEventArgs e)
        {
            imTabItem.OnMouseEnter();
        }

        private void imTabItem_MouseLeave(object sender, MouseEventArgs e)
        {
            imTabItem.OnMouseLeave();
        }

        private void settingsTabItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();
            settingsTabItem.IsSelected = true;
            settingsTabPage.Visibility = System.Windows.Visibility.Visible;
        }

        private void settingsTabItem_MouseEnter(object sender, MouseEventArgs e)
        {
            settingsTabItem.OnMouseEnter();
        }

        private void settingsTabItem_MouseLeave(object sender, MouseEventArgs e)
        {
            settingsTabItem.OnMouseLeave();
        }

        private void twitterTabItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();
            twitterTabItem.IsSelected = true;
            twitterTabPage.Visibility = System.Windows.Visibility.Visible;
            // As on the SMS tab, Activated follows the page becoming visible.
            twitterTabPage.Activated();
        }

        private void twitterTabItem_MouseEnter(object sender, MouseEventArgs e)
        {
            twitterTabItem.OnMouseEnter();
        }

        private void twitterTabItem_MouseLeave(object sender, MouseEventArgs e)
        {
            twitterTabItem.OnMouseLeave();
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Updates Availability status.
        /// </summary>
        internal void UpdateOnlineStatus(Presence.PresenceType onlineStatus)
        {
            // These update methods pass the user's own status, message, nickname and image on to
            // the IM page only.
            imTabPage.UpdateOnlineStatus(onlineStatus);
        }

        /// <summary>
        /// Updates Personal message.
        /// </summary>
        internal void UpdatePersonalMessage(string personalMessage)
        {
            imTabPage.UpdatePersonalMessage(personalMessage);
        }

        /// <summary>
        /// Updates Nickname.
        /// </summary>
        internal void UpdateNickName(string nickName)
        {
            imTabPage.UpdateNickName(nickName);
        }

        /// <summary>
        /// Updates user image.
        /// </summary>
        internal void UpdateImage(byte[] imageBytes)
        {
            imTabPage.UpdateImage(imageBytes);
        }

        /// <summary>
        /// The SIP, SMS-progress and IM logins start in this order. Any exception from starting the
        /// detector is logged, so it cannot stop the login.
        /// </summary>
        internal void Login()
        {
            // SIP login on the dialer page starts before the SMS page's progress animation and the
            // IM login. The SMS login itself follows later, from the dialer's completion event.
            dialerTabPage.LoginToSIP();
            smsTabPage.ShowProgressAnimation();
            imTabPage.LoginToIM();
            // The settings page's list of supported gateways is refreshed after the logins have
            // been started.
            UpdateSupportedGateways();
            try
            {
                settingsTabPage.StartDetector();
            }
            catch (Exception x)
            {
                applicationLogger.ErrorException("Exception occurred while starting the device detector. " + x.Message + " - " + x.StackTrace, x);
            }
        }

        internal void Logout()
        {
            // Each logout step has its own try/catch, so a failing step is logged and the next
            // step still runs.
            try
            {
                imTabPage.Logout();
            }
            catch (Exception x)
            {
                applicationLogger.ErrorException("Exception occurred while logging out from IM. " + x.Message + " - " + x.StackTrace, x);
            }

            try
            {
                dialerTabPage.LogoutFromSIP();
            }
            catch (Exception x)
            {
                applicationLogger.ErrorException("Exception occurred while logging out from SIP. " + x.Message + " - " + x.StackTrace, x);
            }

            try
            {
                smsTabPage.Logout();
            }
            catch (Exception x)
            {
                applicationLogger.ErrorException("Exception occurred while logging out from SMS Tab. " + x.Message + " - " + x.StackTrace, x);
            }
            
            try
            {
                settingsTabPage.OnUserLoggedOut();
            }
            catch (Exception x)
            {
                applicationLogger.ErrorException("Exception occurred while logging out from Settings Tab. " + x.Message + " - " + x.StackTrace, x);
            }

            try
            {
                settingsTabPage.StopDetector();
            }
            catch (Exception x)
            {
                applicationLogger.ErrorException("Exception occurred while logging out from Settings Tab. " + x.Message + " - " + x.StackTrace, x);
            }

            // After the pages log out, the tabs are reset, the Twitter tab is hidden and logged
            // out, and the dialer tab is selected as at start. These last steps are not inside a
            // try/catch.
            this.Reset();
            twitterTabItem.Visibility = System.Windows.Visibility.Hidden;
            twitterTabPage.LogoutFromTwitter();
            dialerTabItem_MouseLeftButtonDown(null, null);
        }

        private void lblBuyCredit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CommandLine commandLine = CommandLine.GetInstance();
                // The buy-credit URL from CommandLine is passed to Process.Start; any failure is
                // logged and does not reach the UI.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(commandLine.BuyCreditURL));
            }
            catch (Exception x)
            {
                applicationLogger.ErrorException("Exception occurred while opening Buy Credit URL. " + x.Message + " - " + x.StackTrace, x);
            }
        }

        internal void CleanUp()
        {
            // Only the IM page is cleaned up here.
            imTabPage.CleanUp();
        }

        internal void UpdateSupportedGateways()
        {
            // Also called at the end of Login, after the page logins have started.
            settingsTabPage.UpdateSupportedGateways();
        }
        #endregion
    }
}
