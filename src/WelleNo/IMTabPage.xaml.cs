/*
 * Hosts the instant-messaging tab. It drives two XMPP clients: the main one for the IM server and
 * its gateways, and a second one for Facebook chat. Their events feed the contact list, chat
 * sessions and chat panes. Client callbacks are moved onto the control's Dispatcher, then update
 * the shared ChatSessions, ContactList, LoggedInUserInfo and gateway Services singletons and
 * redraw the visible pane. The host window calls LoginToIM, LoginToGateway, Logout and CleanUp,
 * and listens to the public events for calls, SMS, login state, focus and notifications. Timers
 * ask for the roster every 10 seconds until it arrives and resend presence every minute.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO;
using DraveRo;
using IxleLio.Configuration;
using IxleLio.UI.Common;
using IxleLio.Common.Services.Messenger;
using System.Security.Cryptography;

using NLog;

namespace WelleNo
{
    /// <summary>
    /// A UserControl for the IM 
    /// </summary>
    public partial class IMTabPage : UserControl
    {
        #region Enumeration

        /// <summary>
        /// Which of the four sub-tabs is showing. Each tab handler sets it. OnMessageReceived reads
        /// it to choose between marking a message read and blinking a tab, and it is passed to
        /// chatPane.UpdateChat.
        /// </summary>
        public enum CurrentPane
        {
            AddContact,
            Contacts,
            ChatSession,
            Chat
        };

        #endregion

        #region Member Variables

        /// <summary>
        /// Events
        /// </summary>
        public delegate void Action(Xmpp.XmppId contactToDial, Xmpp.GatewayType gateway);
        /// <summary>
        /// Raised only for contacts whose host maps to no gateway, Skype or Google and whose status
        /// is not "unavailable". The gateway type is passed along with the id.
        /// </summary>
        public event Action OnMakeCall;

        public delegate void SendSMS(string number);
        /// <summary>
        /// Carries the contact's id string as the number, whether the request came from the contact
        /// list or the chat sessions pane.
        /// </summary>
        public event SendSMS OnSendSMS;

        public delegate void LoggedInStatus();
        /// <summary>
        /// Raised once the main client's authentication succeeds, before the contact pane is told
        /// it is logged in and before the timers start.
        /// </summary>
        public event LoggedInStatus OnUserLoggedIn;

        public delegate void ShowLoginScreen();
        /// <summary>
        /// Raised after a failed sign-in on the main client, once the error message box has been
        /// closed.
        /// </summary>
        public event ShowLoginScreen OnShowLoginScreen;

        public delegate void TryRelogin();
        /// <summary>
        /// Raised on a main-client connection error, unless an authentication is pending or Logout
        /// has set ApplicationExiting.
        /// </summary>
        public event TryRelogin OnTryRelogin;

        public delegate void BlinkTaskbarIconOnMessageReceived();
        /// <summary>
        /// Raised for every incoming chat message that reaches a session, together with
        /// OnShowNewMessageNotification.
        /// </summary>
        public event BlinkTaskbarIconOnMessageReceived OnBlinkTaskbarIconOnMessageReceived;

        public delegate void ShowNewMessageNotification();
        public event ShowNewMessageNotification OnShowNewMessageNotification;

        public delegate void ActivateWindow();
        /// <summary>
        /// OnActivateWindow follows a click on a popup notification. OnObtainFocus follows showing
        /// a new popup for a message or a presence change.
        /// </summary>
        public event ActivateWindow OnActivateWindow;
        public event ActivateWindow OnObtainFocus;

        public delegate void SIPPresenceReceived(Xmpp.Protocol.Presence presence);
        /// <summary>
        /// Presence for the VSip gateway is handed out through this event and does not update the
        /// contact list.
        /// </summary>
        public event SIPPresenceReceived OnSIPPresenceReceived;

        //member variables
        private CurrentPane currentPane = CurrentPane.Contacts;
        /// <summary>
        /// Main connection, carrying the user's own account on the IM server and every gateway
        /// except the one served by facebookClient.
        /// </summary>
        private Xmpp.XmppClient client = new Xmpp.XmppClient();

        /// <summary>
        /// Cleared each time StartXMPPClient connects. The first roster or roster item sets it, and
        /// that same call sends our presence and asks for our VCard once. Once it is set,
        /// roosterTimer stops on its next tick.
        /// </summary>
        private bool bRosterReceived = false;
        /// <summary>
        /// Contact last chosen from the contact list or from a popup notification; it is set before
        /// OpenSession is called with it.
        /// </summary>
        private Xmpp.XmppId SelectedXMPPId = new Xmpp.XmppId();

        //instance of configuration contains all command line parameters e.g. user name, password, server host name, server port & company name
        private CommandLine commanLineParams = CommandLine.GetInstance();

        /// <summary>
        /// Shared ChatSessions instance, assigned in InitializeXMPPClient. Every handler that reads
        /// it relies on the constructor having run that method first.
        /// </summary>
        private Xmpp.ChatSessions sessions;
        /// <summary>
        /// Created in the constructor but started only after a successful authentication. Each
        /// 10-second tick asks for the roster until bRosterReceived is set.
        /// </summary>
        private DispatcherTimer roosterTimer;
        /// <summary>
        /// Resends our presence every minute while the main client is connected.
        /// </summary>
        private DispatcherTimer presenceTimer;

        private IxleLio.Common.Services.Messenger.Services gatewayServices = IxleLio.Common.Services.Messenger.Services.GetInstance();
        private static NLog.Logger applicationLogger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Popup window for new messages and for contacts coming online. Each notification carries
        /// the contact's XmppId, which the click handler reads back from its Tag.
        /// </summary>
        private frmNotify notify;

        /// <summary>
        /// Set by Logout and cleared by StartXMPPClient. While it is set, a main-client connection
        /// error raises no relogin and a Facebook connection error shows no message.
        /// </summary>
        private bool ApplicationExiting;

        #region Facebook Variables

        /// <summary>
        /// Second connection, used only for contacts whose host maps to the Facebook gateway. Its
        /// incoming messages, presence and VCards go through the same handlers as the main
        /// client's.
        /// </summary>
        private Xmpp.XmppClient facebookClient = new Xmpp.XmppClient();
        /// <summary>
        /// Same role as bRosterReceived, for facebookClient: cleared on each connect and set by the
        /// first roster.
        /// </summary>
        private bool bFacebookRosterReceived;
        private DispatcherTimer fbRoosterTimer;
        /// <summary>
        /// The own card's photo and its type, sent again with a new nick name: the server replaces
        /// the whole card.
        /// </summary>
        private string myPhotoB64, myPhotoType;
        /// <summary>
        /// Resends presence on facebookClient every minute once its roster has arrived.
        /// </summary>
        private DispatcherTimer fbPresenceTimer;
        /// <summary>
        /// Set by LogoutFromGateway and cleared by LoginToFacebook, so a connection error caused by
        /// logging out of that gateway shows no message.
        /// </summary>
        private bool facebookLoggingOut;


        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// The notification window is built first, so its click handler is wired before any message
        /// can arrive. The Sessions and Chat tabs stay hidden until a session is opened. Client
        /// events are subscribed last. Neither client connects here; connecting happens only in
        /// LoginToIM or LoginToFacebook.
        /// </summary>
        public IMTabPage()
        {
            this.InitializeComponent();

            notify = new frmNotify();
            notify.OnNotificationClicked += new frmNotify.NotificationClicked(notify_OnNotificationClicked);

            // Set images for the tabs
            addContactSubTabItem.NormalImage = IMImages.AddContactSubTabNormal;
            addContactSubTabItem.SelectedImage = IMImages.AddContactSubTabSelected;
            contactListSubTabItem.NormalImage = IMImages.IMContactsSubTabNormal;
            contactListSubTabItem.SelectedImage = IMImages.IMContactsSubTabSelected;
            chatSessionsSubTabItem.NormalImage = IMImages.ChatSessionSubTabNormal;
            chatSessionsSubTabItem.SelectedImage = IMImages.ChatSessionSubTabSelected;
            chatSubTabItem.NormalImage = IMImages.ChatSubTabNormal;
            chatSubTabItem.SelectedImage = IMImages.ChatSubTabSelected;

            // Called with null arguments because the handler reads neither of them; it sets
            // currentPane to Contacts and shows that pane, and touches no client or session state.
            contactListSubTabItem_MouseLeftButtonDown(null, null);
            addContactPane.OnContactAdded += new AddContactChildTabPane.Action(addContactPane_OnContactAdded);

            roosterTimer = new DispatcherTimer();
            roosterTimer.Interval = new TimeSpan(0, 0, 10); // Request the roster after the interval 
            roosterTimer.Tick += new EventHandler(roosterTimer_Tick);

            presenceTimer = new DispatcherTimer();
            presenceTimer.Interval = new TimeSpan(0, 1, 0);
            presenceTimer.Tick += new EventHandler(presenceTimer_Tick);

            ShowChatSessionAndChatPanels(false);
            InitializeContactListTab();
            InitializeChatSessionTab();
            InitializeChatTab();

            InitializeXMPPClient();
            InitializeFacebookClient();
        }

        /// <summary>
        /// Opens a chat with the contact whose popup was clicked. The item's Tag must be an XmppId:
        /// a null item, a null tag or a tag of another type ends here, since the as-cast then
        /// yields null. The chat opens only if the main contact list does not report the contact as
        /// "unavailable". The host window is activated whether or not the chat opened.
        /// </summary>
        void notify_OnNotificationClicked(NotifyItem notifyItem)
        {
            try
            {
                if (notifyItem == null)
                    return;

                if (notifyItem.Tag == null)
                    return;

                Xmpp.XmppId XID = notifyItem.Tag as Xmpp.XmppId;

                if (XID == null)
                    return;
                SelectedXMPPId = XID;
                if (client.ContactList.GetStatus(SelectedXMPPId) != "unavailable")
                {
                    this.OpenSession(SelectedXMPPId);
                }
                if (OnActivateWindow != null)
                    OnActivateWindow();
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while handling the nitification clicked event. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }
        #endregion

        #region Methods


        #region Initialization
        /// <summary>
        /// Connects the contact list pane's four actions to this control; each of them reaches the
        /// contact through its ContactId string.
        /// </summary>
        private void InitializeContactListTab()
        {
            contactListPane.OnMakeCall += new ContactListChildTabPane.Action(contactListPane_OnMakeCall);
            contactListPane.OnStartChat += new ContactListChildTabPane.Action(contactListPane_OnStartChat);
            contactListPane.OnRemoveContact += new ContactListChildTabPane.Action(contactListPane_OnRemoveContact);
            contactListPane.OnSendSMS += new ContactListChildTabPane.Action(contactListPane_OnSendSMS);
        }

        private void InitializeChatSessionTab()
        {
            chatSessionPane.OnOpenChat += new ChatSessionsChildTabPane.Action(chatSessionPane_OnOpenChat);
            chatSessionPane.OnCloseChat += new ChatSessionsChildTabPane.CloseChat(chatSessionPane_OnCloseChat);
            chatSessionPane.OnMakeCall += new ChatSessionsChildTabPane.Action(chatSessionPane_OnMakeCall);
            chatSessionPane.OnSendSMS += new ChatSessionsChildTabPane.Action(chatSessionPane_OnSendSMS);
        }

        /// <summary>
        /// The session's contact id string is forwarded unchanged as the SMS number; with no
        /// subscriber nothing happens.
        /// </summary>
        void chatSessionPane_OnSendSMS(ChatSessionListItem chatSessionItem)
        {
            try
            {
                if (OnSendSMS != null)
                {
                    OnSendSMS(chatSessionItem.ContactXmppId);
                }
            }
            catch (Exception generalException)
            {
                 applicationLogger.ErrorException("Exception occurred while sending SMS from Chat Session Tab. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }

        /// <summary>
        /// Builds an XmppId from the session's contact id and looks up which gateway its host
        /// belongs to. Only contacts on no gateway, Skype or Google can be called, and only when
        /// the main contact list does not report them as "unavailable". Every other gateway falls
        /// to default and nothing happens.
        /// </summary>
        void chatSessionPane_OnMakeCall(ChatSessionListItem chatSessionItem)
        {
            try
            {
                Xmpp.XmppId contactToDial = new Xmpp.XmppId(chatSessionItem.ContactXmppId);
                switch (Xmpp.XmppClient.GetGatewayType(contactToDial.Host))
                {
                    case Xmpp.GatewayType.None:
                    case Xmpp.GatewayType.Skype:
                    case Xmpp.GatewayType.Google:
                        if (client.ContactList.GetStatus(contactToDial) != "unavailable")
                        {
                            if (OnMakeCall != null)
                            {
                                OnMakeCall(contactToDial, Xmpp.XmppClient.GetGatewayType(contactToDial.Host));
                            }
                        }
                        break;
                    default:
                        break;
                }
                
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while initiating the call from Chat Session Tab. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }
        

        /// <summary>
        /// Wires the chat pane's send, close and nudge actions; each of them acts on the session
        /// currently selected in sessions.
        /// </summary>
        private void InitializeChatTab()
        {
            chatPane.OnSendMessage += new ChatChildTabPane.Action(chatPane_OnSendMessage);
            chatPane.OnCloseChatSession += new ChatChildTabPane.CloseChatSession(chatPane_OnCloseChatSession);
            chatPane.OnSendNudge += new ChatChildTabPane.SendNudge(chatPane_OnSendNudge);
        }

        /// <summary>
        /// Nudges the contact of the selected session, on the connection its messages go through.
        /// </summary>
        void chatPane_OnSendNudge()
        {
            try
            {
                // Returns without sending when no session is selected or the selected one has
                // AllowChat false.
                Xmpp.ChatSession chatSession = sessions.GetSelected();
                if (chatSession == null || !chatSession.AllowChat)
                    return;

                if (Xmpp.XmppClient.GetGatewayType(chatSession.id.Host) == Xmpp.GatewayType.Facebook)
                    facebookClient.SendNudge(chatSession.id);
                else
                    client.SendNudge(chatSession.id);
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while sending nudge from Chat Pane. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }

        /// <summary>
        /// Closes whichever session is selected by handing its index to
        /// chatSessionPane_OnCloseChat, so closing from the chat pane and closing from the sessions
        /// list follow the same path.
        /// </summary>
        void chatPane_OnCloseChatSession()
        {
            try
            {
                int index = sessions.GetSelectedIndex();
                this.chatSessionPane_OnCloseChat(index);
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while closing the chat session from Chat Pane. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }

        /// <summary>
        /// nIndex is a position in sessions.Sessions. If the removed session was the selected one,
        /// the first remaining session becomes selected; otherwise the selection stays. For example,
        /// closing the selected index 2 of 3 leaves 2 sessions and selects index 0. With none left,
        /// both session tabs are hidden and the Contacts pane is shown.
        /// </summary>
        void chatSessionPane_OnCloseChat(int nIndex)
        {
            try
            {
                sessions.Sessions.RemoveAt(nIndex);
                if (sessions.NumberOfSessions == 0)
                {
                    OnSessionsUpdated();
                    ShowChatSessionAndChatPanels(false);
                    // The view moves to Contacts because the tab the user was on has just been
                    // collapsed.
                    contactListSubTabItem_MouseLeftButtonDown(null, null);
                }
                else
                {
                    if (sessions.GetSelected() == null)
                        sessions.Sessions[0].IsSelected = true;
                    OnSessionsUpdated();
                    OnChatUpdated();
                }
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while closing the chat from Chat Session Pane. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }

        /// <summary>
        /// Makes the clicked session the only selected one, clears its unread count and shows it in
        /// the Chat tab. ResetAllSelection comes first so no other session stays selected; the send
        /// loop in chatPane_OnSendMessage acts on the first selected session it finds.
        /// </summary>
        void chatSessionPane_OnOpenChat(ChatSessionListItem chatSessionItem)
        {
            try
            {
                sessions.ResetAllSelection();
                Xmpp.ChatSession ChatSession = sessions.GetSession(new Xmpp.XmppId(chatSessionItem.ContactXmppId));
                ChatSession.IsSelected = true;
                ChatSession.MessageCount = 0;
                OnChatUpdated();
                chatSubTabItem_MouseLeftButtonDown(null, null);
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while opening the chat from chat session pane. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }

        /// <summary>
        /// Sends the typed text to the first selected session and echoes it into that session's
        /// history under "ME". Sessions whose host maps to the Facebook gateway send through
        /// facebookClient, all others through the main client. If no session is selected the loop
        /// ends without sending. If the selected one has AllowChat false, the text is neither sent
        /// nor shown.
        /// </summary>
        void chatPane_OnSendMessage(string messageToSend)
        {
            try
            {
                for (int count = 0; count < sessions.NumberOfSessions; count++)
                {
                    Xmpp.ChatSession chatSession = sessions.GetAt(count);
                    if (chatSession != null)
                    {
                        if (chatSession.IsSelected)
                        {
                            if (!chatSession.AllowChat) //this happens when some user removes the contact and chat remians open
                                break;

                            if (Xmpp.XmppClient.GetGatewayType(chatSession.id.Host) == Xmpp.GatewayType.Facebook)
                                facebookClient.SendMessage(chatSession.id, messageToSend);
                            else
                                client.SendMessage(chatSession.id, messageToSend);

                            // The local copy is added only after the send call returns; a send
                            // that throws is logged below and is not echoed.
                            chatSession.AddMessage("ME", messageToSend);
                            OnChatUpdated();
                            break;
                        }
                    }
                }
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while sending message from Chat Pane. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes the contact on the main client and closes its open
        /// chat session, if any. Only the first session whose id equals the contact is removed. The
        /// loop stops right after RemoveAt, so it never visits the indices that removal shifted.
        /// Cancel leaves the contact and the sessions untouched.
        /// </summary>
        void contactListPane_OnRemoveContact(ContactListItem contactItem)
        {
            try
            {
                Xmpp.XmppId contactId = new Xmpp.XmppId(contactItem.ContactId);
                if (System.Windows.MessageBox.Show("Do you want to delete contact \"" + contactId.Login + "\"?", CommandLine.GetInstance().CompanyName, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    client.DeleteContact(contactId);
                    for (int count = 0; count < sessions.NumberOfSessions; count++)
                    {
                        Xmpp.ChatSession chatSession = sessions.GetAt(count);
                        if (chatSession != null)
                        {
                            if (chatSession.id == contactId)
                            {
                                sessions.Sessions.RemoveAt(count);
                                if (sessions.NumberOfSessions == 0)
                                {
                                    OnSessionsUpdated();
                                    // With no sessions left the chat tabs are hidden; unlike
                                    // chatSessionPane_OnCloseChat, this path does not change the
                                    // current tab.
                                    ShowChatSessionAndChatPanels(false);
                                    break;
                                }
                                else
                                {
                                    // If the removed session was the selected one, the first
                                    // remaining session becomes selected so the chat pane always
                                    // has a session to show.
                                    if (sessions.GetSelected() == null)
                                        sessions.Sessions[0].IsSelected = true;
                                    OnSessionsUpdated();
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while removing contact from IM Contact List. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }

        /// <summary>
        /// Forwards the contact's id string as the SMS number; with no subscriber nothing happens.
        /// </summary>
        void contactListPane_OnSendSMS(ContactListItem contactItem)
        {
            try
            {
                if (OnSendSMS != null)
                {
                    OnSendSMS(contactItem.ContactId);
                }
            }
            catch (Exception generalException)
            {
                 applicationLogger.ErrorException("Exception occurred while Sending the SMS from IM Contacts Tab. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }

        /// <summary>
        /// Parses the clicked contact's id and keeps it in SelectedXMPPId. A chat opens only if the
        /// main contact list does not report the contact as "unavailable"; otherwise nothing
        /// visible happens.
        /// </summary>
        void contactListPane_OnStartChat(ContactListItem contactItem)
        {
            try
            {
                SelectedXMPPId = new Xmpp.XmppId(contactItem.ContactId);
                if (client.ContactList.GetStatus(SelectedXMPPId) != "unavailable")
                {
                    this.OpenSession(SelectedXMPPId);
                }
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while starting the Chat from IM Contact Tab. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }

        /// <summary>
        /// Same rule as chatSessionPane_OnMakeCall: only contacts on no gateway, Skype or Google
        /// that are not "unavailable" raise OnMakeCall.
        /// </summary>
        void contactListPane_OnMakeCall(ContactListItem contactItem)
        {
            try
            {
                Xmpp.XmppId contactToDial = new Xmpp.XmppId(contactItem.ContactId);
                switch (Xmpp.XmppClient.GetGatewayType(contactToDial.Host))
                {
                    case Xmpp.GatewayType.None:
                    case Xmpp.GatewayType.Skype:
                    case Xmpp.GatewayType.Google:
                        if (client.ContactList.GetStatus(contactToDial) != "unavailable")
                        {
                            if (OnMakeCall != null)
                            {
                                OnMakeCall(contactToDial, Xmpp.XmppClient.GetGatewayType(contactToDial.Host));
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while initiating the call from IM Contact Tab. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }

        /// <summary>
        /// Open chat session
        /// </summary>
        private void OpenSession(Xmpp.XmppId XID)
        {
            // One pass unselects every session and reselects the one matching XID, so afterwards
            // the matching session is the selected one. For example, with sessions A (selected)
            // and B, opening B leaves A unselected and B selected. Opening a new contact C
            // unselects both and appends a new selected session for C, named from the main contact
            // list, and makes the chat tabs visible. OpenSession() then shows the selected
            // session.
            bool isContactFound = false;
            Xmpp.ChatSession chatSession = new Xmpp.ChatSession();
            if (sessions.NumberOfSessions > 0)
            {
                for (int count = 0; count < sessions.NumberOfSessions; count++)
                {
                    chatSession = sessions.GetAt(count);
                    // Unselect previously selected chat contat
                    chatSession.IsSelected = false;
                    // If the id matches, we mark ChatSession to be open
                    if (chatSession.id == XID)
                    {
                        chatSession.IsSelected = true;
                        isContactFound = true;
                    }
                }
            }
            // If no chat session isfound for current user, create one
            if (!isContactFound)
            {
                chatSession = new Xmpp.ChatSession();
                chatSession.id = XID;
                // The HasNewMessage set here is cleared again straight away by OpenSession().
                chatSession.HasNewMessage = true;
                chatSession.LastMessageTime = DateTime.Now;
                chatSession.IsSelected = true;
                chatSession.AllowChat = true;
                chatSession.Name = client.ContactList.GetName(XID);
                sessions.AddSession(chatSession);
                ShowChatSessionAndChatPanels(true);
                OnSessionsUpdated();
            }
            OpenSession();
        }

        /// <summary>
        /// Finds the first selected session, marks it read, redraws the chat pane and switches to
        /// the Chat tab. With no session selected nothing changes.
        /// </summary>
        private void OpenSession()
        {
            foreach (Xmpp.ChatSession session in sessions.Sessions)
            {
                if (session.IsSelected)
                {
                    session.HasNewMessage = false;
                    session.MessageCount = 0;
                    OnChatUpdated();
                    chatSubTabItem_MouseLeftButtonDown(null, null);
                    break;
                }
            }
        }

        /// <summary>
        /// Fetches the shared sessions and subscribes every main-client event. Each handler either
        /// does its work on the client's calling thread or queues the same-named method without the
        /// client_ prefix on the Dispatcher.
        /// </summary>
        private void InitializeXMPPClient()
        {
            sessions = Xmpp.ChatSessions.GetInstance();
            client.OnRosterReceived += new Xmpp.XmppClient.RosterReceived(client_OnRosterReceived);
            client.OnRosterItemReceived += new Xmpp.XmppClient.RosterItemReceived(client_OnRosterItemReceived);
            client.OnVCardReceived += new Xmpp.XmppClient.VCardReceived(client_OnVCardReceived);
            client.OnAuthenticationResponse += new Xmpp.XmppClient.AuthResponse(client_OnAuthenticationResponse);
            client.OnRawPacketReceived += new Xmpp.XmppClient.RawPacketReceived(client_OnRawPacketReceived);
            client.OnRosterItemRemoved += new Xmpp.XmppClient.RosterItemRemoved(client_OnRosterItemRemoved);
            client.OnAddRequest += new Xmpp.XmppClient.AddRequest(client_OnAddRequest);
            client.OnMessageReceived += new Xmpp.XmppClient.MessageReceived(client_OnMessageReceived);
            client.OnGatewayLoggedIn += new Xmpp.XmppClient.GatewayLoggedIn(client_OnGatewayLoggedIn);
            client.OnGatewayLoggedOut += new Xmpp.XmppClient.GatewayLoggedIn(client_OnGatewayLoggedOut);
            client.OnGatewayUnregistered += new Xmpp.XmppClient.GatewayRegistered(client_OnGatewayUnregistered);
            client.OnGatewayRegisterError += new Xmpp.XmppClient.GatewayRegistered(client_OnGatewayRegisterError);
            client.OnConnectionError += new Xmpp.XmppClient.ConnectionError(client_OnConnectionError);
            client.OnConnectionEstablished += new Xmpp.XmppClient.ConnectionEstablished(client_OnConnectionEstablished);
            client.OnDisconnect += new Xmpp.XmppClient.Disconnected(client_OnDisconnect);
            client.OnRegistrationReceived += new Xmpp.XmppClient.RegistrationReceived(client_OnRegistrationReceived);
            client.OnPresenceReceived += new Xmpp.XmppClient.PresenceReceived(client_OnPresenceReceived);
        }

        /// <summary>
        /// Subscribes the second client's events and creates its two timers, which mirror
        /// roosterTimer and presenceTimer. Roster items, removals, add requests, gateway events and
        /// registrations are not subscribed for this client. Its try-later signal gets a message of
        /// its own.
        /// </summary>
        private void InitializeFacebookClient()
        {
            facebookClient.OnRosterReceived += new Xmpp.XmppClient.RosterReceived(facebookClient_OnRosterReceived);
            facebookClient.OnVCardReceived += new Xmpp.XmppClient.VCardReceived(facebookClient_OnVCardReceived);
            facebookClient.OnAuthenticationResponse += new Xmpp.XmppClient.AuthResponse(facebookClient_OnAuthenticationResponse);
            facebookClient.OnRawPacketReceived += new Xmpp.XmppClient.RawPacketReceived(facebookClient_OnRawPacketReceived);
            facebookClient.OnMessageReceived += new Xmpp.XmppClient.MessageReceived(facebookClient_OnMessageReceived);
            facebookClient.OnConnectionError += new Xmpp.XmppClient.ConnectionError(facebookClient_OnConnectionError);
            facebookClient.OnConnectionEstablished += new Xmpp.XmppClient.ConnectionEstablished(facebookClient_OnConnectionEstablished);
            facebookClient.OnDisconnect += new Xmpp.XmppClient.Disconnected(facebookClient_OnDisconnect);
            facebookClient.OnPresenceReceived += new Xmpp.XmppClient.PresenceReceived(facebookClient_OnPresenceReceived);

            facebookClient.OnTryLater += new Xmpp.XmppClient.TryLater(facebookClient_OnTryLater);

            fbRoosterTimer = new DispatcherTimer();
            fbRoosterTimer.Interval = new TimeSpan(0, 0, 10); // Request the roster after the interval 
            fbRoosterTimer.Tick += new EventHandler(fbRoosterTimer_Tick);

            fbPresenceTimer = new DispatcherTimer();
            fbPresenceTimer.Interval = new TimeSpan(0, 1, 0);
            fbPresenceTimer.Tick += new EventHandler(fbPresenceTimer_Tick);
        }

        /// <summary>
        /// Shows the try-later message on the UI thread: directly when already on it, otherwise by
        /// queuing OnTryLater on the Dispatcher. Action&lt;bool&gt; here resolves to the generic
        /// System.Action&lt;T&gt;, because the nested non-generic Action delegate does not hide a
        /// name of a different arity.
        /// </summary>
        void facebookClient_OnTryLater()
        {
            if (this.Dispatcher.CheckAccess() == true)
            {
                OnTryLater(true);
                return;
            }
            this.Dispatcher.BeginInvoke(new Action<bool>(OnTryLater), true);
        }

        private void OnTryLater(bool temp)
        {   
            System.Windows.MessageBox.Show("Unable to login Facebook chat, please try again after some time.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        #endregion

        #region Facebook Helper Methods
        /// <summary>
        /// Points facebookClient at the server host and port from the command line and builds its
        /// account from the stored Facebook gateway credentials. Clearing facebookLoggingOut first
        /// lets later connection errors show their message again. This only starts connecting;
        /// authentication follows in facebookClient_OnConnectionEstablished.
        /// </summary>
        internal void LoginToFacebook()
        {
            facebookLoggingOut = false;

            facebookClient.Host = commanLineParams.FacebookServerHost;
            facebookClient.Port = commanLineParams.FacebookServerPort;

            string userName = GlobalConfiguration.GatewaySettings.Facebook.UserId;
            string password = GlobalConfiguration.GatewaySettings.Facebook.Password;
            facebookClient.Account = new Xmpp.XmppAccount(userName, password, "VDIM", facebookClient.Host, Xmpp.XmppServices.Jabber);

            StartFacebookClient();
        }

        /// <summary>
        /// Connects only when not already connected, so a repeated login does not start a second
        /// connection. The roster flag is reset so the first roster after this connect sends
        /// presence and asks for our VCard.
        /// </summary>
        private void StartFacebookClient()
        {
            if (!facebookClient.Connected)
            {
                bFacebookRosterReceived = false;
                facebookClient.Connect();
            }
        }

        /// <summary>
        /// Logs out, then removes every Facebook-gateway contact from the pane and from the shared
        /// ContactList. A failure in LogOut or in the list removal is ignored, so the steps after
        /// it still run.
        /// </summary>
        private void StopFacebookClient()
        {
            try
            {
                facebookClient.LogOut();
            }
            catch(Exception)
            {
                
            }
            contactListPane.RemoveGatewayContacts(Xmpp.GatewayType.Facebook);
            try
            {
                Xmpp.ContactList contactList = Xmpp.ContactList.GetInstance();
                contactList.RemoveAllContacts(Xmpp.GatewayType.Facebook);
            }
            catch(Exception)
            {
                
            }
        }

        /// <summary>
        /// Fires every 10 seconds after authentication and asks for the roster while none has
        /// arrived. Once bFacebookRosterReceived is set, the next tick stops the timer.
        /// </summary>
        void fbRoosterTimer_Tick(object sender, EventArgs e)
        {
            if (!bFacebookRosterReceived)
                facebookClient.GetRooster();
            else
                fbRoosterTimer.Stop();
        }

        /// <summary>
        /// Reads the shared online status and personal message at each tick. A change made through
        /// UpdateOnlineStatus or UpdatePersonalMessage therefore reaches this connection within a
        /// minute.
        /// </summary>
        void fbPresenceTimer_Tick(object sender, EventArgs e)
        {
            if (facebookClient.Connected)
            {
                LoggedInUserInfo loggedInUserInfo = LoggedInUserInfo.GetInstance();
                facebookClient.SetMyPresence(loggedInUserInfo.OnlineStatus, loggedInUserInfo.PersonalMessage);
            }
        }

        /// <summary>
        /// Runs on whatever thread raised the event; authentication starts as soon as the
        /// connection is up.
        /// </summary>
        void facebookClient_OnConnectionEstablished()
        {
            facebookClient.Authenticate();
        }

        /// <summary>
        /// A failure marks the gateway logged out and shows a credentials message. A success marks
        /// it logged in and starts roster polling. When called off the UI thread, the method
        /// re-queues itself on the Dispatcher and returns, so its body only runs on the UI thread.
        /// </summary>
        void facebookClient_OnAuthenticationResponse(Xmpp.Protocol.Authentication.AutenticationResult result)
        {
            if (this.Dispatcher.CheckAccess() == true)
            {
                if (result != Xmpp.Protocol.Authentication.AutenticationResult.Success)
                {
                    gatewayServices.SetServiceStatus(Xmpp.GatewayType.Facebook, Services.ServiceStatus.Loggout);
                    System.Windows.MessageBox.Show("The username or password you entered is incorrect, check facebook settings and try again...", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                    return;
                }
                gatewayServices.SetServiceStatus(Xmpp.GatewayType.Facebook, Services.ServiceStatus.LoggedIn);
                fbRoosterTimer.Start();
                return;
            }
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.AuthResponse(this.facebookClient_OnAuthenticationResponse), result);
        }

        /// <summary>
        /// Starts the presence timer and refreshes the contact pane. For the first roster after a
        /// connect, it also sends our presence and asks for our own VCard. It uses the same
        /// re-queue pattern as the authentication handler.
        /// </summary>
        void facebookClient_OnRosterReceived(int nNumberOfItemsReceived)
        {
            if (this.Dispatcher.CheckAccess() == true)
            {
                fbPresenceTimer.Start();
                contactListPane.OnRosterReceived();
                if (!bFacebookRosterReceived)
                {
                    LoggedInUserInfo loggedInUserInfo = LoggedInUserInfo.GetInstance();
                    facebookClient.SetMyPresence(loggedInUserInfo.OnlineStatus, loggedInUserInfo.PersonalMessage);
                    facebookClient.GetMyVCard();
                }

                bFacebookRosterReceived = true;
                return;
            }
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.RosterReceived(this.facebookClient_OnRosterReceived), nNumberOfItemsReceived);
        }

        /// <summary>
        /// Moves to the UI thread if needed, then takes the main client's path through
        /// OnPresenceReceived.
        /// </summary>
        void facebookClient_OnPresenceReceived(Xmpp.Protocol.Presence presence)
        {
            if (this.Dispatcher.CheckAccess() == true)
            {
                OnPresenceReceived(presence);
                return;
            }
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.PresenceReceived(this.facebookClient_OnPresenceReceived), presence);
        }

        /// <summary>
        /// Moves to the UI thread if needed, then uses OnVCardReceived, which compares the card
        /// against the main account's id.
        /// </summary>
        void facebookClient_OnVCardReceived(Xmpp.VCard vCard)
        {
            if (this.Dispatcher.CheckAccess() == true)
            {
                OnVCardReceived(vCard);
                return;
            }
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.VCardReceived(this.facebookClient_OnVCardReceived), vCard);
        }

        /// <summary>
        /// Moves to the UI thread if needed, then uses OnMessageReceived, so Facebook messages open
        /// and fill sessions like any other.
        /// </summary>
        void facebookClient_OnMessageReceived(Xmpp.Protocol.Message Message)
        {
            if (this.Dispatcher.CheckAccess() == true)
            {
                OnMessageReceived(Message);
                return;
            }
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.MessageReceived(this.facebookClient_OnMessageReceived), Message);
        }

        void facebookClient_OnDisconnect()
        {
            
        }

        /// <summary>
        /// Always queued, even when raised on the UI thread, so OnFBConnectionError runs after the
        /// current Dispatcher work has finished.
        /// </summary>
        void facebookClient_OnConnectionError(Exception ex)
        {
            this.Dispatcher.BeginInvoke(new Action<Exception>(this.OnFBConnectionError), ex);
        }

        /// <summary>
        /// Ignores errors after Logout or while the Facebook gateway is being logged out. Otherwise
        /// it marks the gateway logged out, tells the user and disconnects, ignoring any failure in
        /// Disconnect.
        /// </summary>
        private void OnFBConnectionError(Exception ex)
        {
            if (ApplicationExiting == true || this.facebookLoggingOut == true)
                return;
            gatewayServices.SetServiceStatus(Xmpp.GatewayType.Facebook, Services.ServiceStatus.Loggout);
            System.Windows.MessageBox.Show("Error occurred while connecting with the Facebook Server. Please verify your credentials and try again.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK); 
            try
            {
                facebookClient.Disconnect();
            }
            catch
            {
                
            }
        }

        void facebookClient_OnRawPacketReceived(string packet)
        {
            
        }

        #endregion

        #region SIP+XMPP Helper Methods
        /// <summary>
        /// LoginToIM.
        /// </summary>
        internal void LoginToIM()
        {
            // Builds the main account from the command-line user name, password and server. The
            // nick name starts as the user name; a non-empty nick name in our VCard replaces it
            // later.
            client.Host = commanLineParams.IMServerHost;
            client.Port = commanLineParams.IMServerPort;

            client.Account = new Xmpp.XmppAccount(commanLineParams.UserName, commanLineParams.Password, "VDIM", client.Host, Xmpp.XmppServices.Jabber);
            LoggedInUserInfo loggedInUserInfo = LoggedInUserInfo.GetInstance();
            loggedInUserInfo.UserName = commanLineParams.UserName;
            loggedInUserInfo.NickName = commanLineParams.UserName;

            StartXMPPClient();
        }

        /// <summary>
        /// Set when the connection is established and cleared when the authentication answer is
        /// handled or by Logout. While it is set, OnConnectionError does nothing, so a failure
        /// during sign-in raises no relogin.
        /// </summary>
        bool IsAuthResponsePending = false;
        /// <summary>
        /// Connects only when not already connected. It clears ApplicationExiting so connection
        /// errors can trigger relogin again, and clears bRosterReceived so the first roster sends
        /// presence.
        /// </summary>
        private void StartXMPPClient()
        {
            if (!client.Connected)
            {
                ApplicationExiting = false;
                bRosterReceived = false;
                client.Connect();
            }
        }

        /// <summary>
        /// Always queued on the Dispatcher, so the roster is handled on the UI thread in arrival
        /// order.
        /// </summary>
        private void client_OnRosterReceived(int ItemsReceived)
        {
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.RosterReceived(this.OnRosterReceived), ItemsReceived);
        }

        /// <summary>
        /// Refreshes the contact pane. Only the first roster after a connect sends our presence and
        /// asks for our own VCard. Setting bRosterReceived also makes roosterTimer stop on its next
        /// tick.
        /// </summary>
        private void OnRosterReceived(int ItemsReceived)
        {
            try
            {
                contactListPane.OnRosterReceived();

                // If this is first time, send our presence and get our VCard
                if (!bRosterReceived)
                {
                    LoggedInUserInfo loggedInUserInfo = LoggedInUserInfo.GetInstance();
                    client.SetMyPresence(loggedInUserInfo.OnlineStatus, loggedInUserInfo.PersonalMessage);
                    client.GetMyVCard();
                }

                bRosterReceived = true;
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred in OnRosterReceived.", generalException);
            }
        }

        private void client_OnRosterItemReceived(Xmpp.Protocol.RosterItem rosterItem)
        {
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.RosterItemReceived(this.OnRosterItemReceived), rosterItem);
        }

        /// <summary>
        /// Drops items that are null, belong to the VSip gateway, or have no id or no login, and
        /// hands the rest to the contact pane. A single roster item counts as a first roster: when
        /// none came before, it sends presence and asks for our VCard, just as OnRosterReceived
        /// does.
        /// </summary>
        private void OnRosterItemReceived(Xmpp.Protocol.RosterItem rosterItem)
        {
            try
            {
                if (rosterItem == null)
                    return;

                if (rosterItem.Gateway == Xmpp.GatewayType.VSip)
                    return;

                if (rosterItem.XID == null)
                    return;

                if (rosterItem.XID.Login == null)
                    return;

                contactListPane.OnRosterItemReceived(rosterItem);

                // If this is first time, send our presence and get our VCard
                if (!bRosterReceived)
                {
                    LoggedInUserInfo loggedInUserInfo = LoggedInUserInfo.GetInstance();
                    client.SetMyPresence(loggedInUserInfo.OnlineStatus, loggedInUserInfo.PersonalMessage);
                    client.GetMyVCard();
                }

                bRosterReceived = true;
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred in OnRosterItemReceived.", generalException);
            }
        }

        private void client_OnVCardReceived(Xmpp.VCard vCard)
        {
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.VCardReceived(this.OnVCardReceived), vCard);
        }

        /// <summary>
        /// Handles our own card and contacts' cards. Our card is recognised by an id built from the
        /// main account's user and host with no resource. Its photo and type are kept for
        /// UpdateNickName, and a non-empty nick name replaces the current one. Any non-empty base64
        /// photo is decoded: ours becomes PersonalImage; a contact's is stored in
        /// ContactsPersonalImages and the pane redraws that contact.
        /// </summary>
        private void OnVCardReceived(Xmpp.VCard vCard)
        {
            try
            {
                if (vCard == null)
                    return;

                LoggedInUserInfo loggedInUserInfo = LoggedInUserInfo.GetInstance();

                // If vCard received is my VCard, then set nick name if specified
                Xmpp.XmppId myId = new Xmpp.XmppId(client.Account.User, client.Account.Host, null);
                if (vCard.XID == myId)
                {
                    myPhotoB64 = vCard.PhotoB64;
                    myPhotoType = vCard.PhotoType;
                    if (vCard.NickName != null)
                        if (vCard.NickName.Length > 0)
                            loggedInUserInfo.NickName = vCard.NickName;
                }

                // If VCard have photo specified, convert it and display in my image or in list's item
                if (vCard.PhotoB64 != null)
                {
                    if (vCard.PhotoB64.Length > 0)
                    {
                        try
                        {
                            // Use BASE64 to decode the file back to bytes
                            byte[] photoBytes = Convert.FromBase64String(vCard.PhotoB64);
                            System.Windows.Media.Imaging.BitmapImage Result = new System.Windows.Media.Imaging.BitmapImage();
                            // A BitmapImage's source must be set between BeginInit and EndInit.
                            Result.BeginInit();
                            {
                                Result.StreamSource = new MemoryStream(photoBytes);
                            }
                            Result.EndInit();
                            if(Result.StreamSource == null && Result.UriSource == null)
                                return;

                            if (vCard.XID == myId)
                            {
                                loggedInUserInfo.PersonalImage = Result;
                            }
                            else
                            {
                                // Add the image to Collection
                                Xmpp.ContactsPersonalImages contactsPersonalImages = Xmpp.ContactsPersonalImages.GetInstance();
                                // Stored under the contact's id string; UpdateContactImage is
                                // given the same string to find the contact's row.
                                contactsPersonalImages.Add(vCard.XID.ToString(), Result, vCard, null);
                                contactListPane.UpdateContactImage(vCard.XID.ToString());
                            }
                        }
                        catch (Exception generalException)
                        {
                            applicationLogger.ErrorException("Exception occurred while updating the contact image in OnVCardReceived.", generalException);
                        }
                    }
                }
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred in OnVCardReceived.", generalException);
            }
        }

        private void client_OnAuthenticationResponse(Xmpp.Protocol.Authentication.AutenticationResult result)
        {
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.AuthResponse(this.OnAuthenticationResponse), result);
        }

        /// <summary>
        /// On failure it tells the user, raises OnShowLoginScreen and clears IsAuthResponsePending,
        /// leaving both timers stopped. On success it clears the flag, raises OnUserLoggedIn, tells
        /// the contact pane and starts the presence and roster timers. The roster is first
        /// requested on roosterTimer's first tick, 10 seconds later.
        /// </summary>
        private void OnAuthenticationResponse(Xmpp.Protocol.Authentication.AutenticationResult result)
        {
            try
            {
                if (result != Xmpp.Protocol.Authentication.AutenticationResult.Success)
                {
                    System.Windows.MessageBox.Show("We can't sign you in MelneRix. \r\nThe username or password you entered is incorrect.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Information);
                    if (OnShowLoginScreen != null)
                    {
                        OnShowLoginScreen();
                    }
                    IsAuthResponsePending = false;
                    return;
                }

                IsAuthResponsePending = false;
                if (OnUserLoggedIn != null)
                {
                    OnUserLoggedIn();
                }
                contactListPane.LoggedIn();
                presenceTimer.Start();
                roosterTimer.Start();
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred in OnAuthenticationResponse.", generalException);
            }
        }

        private void client_OnRawPacketReceived(string str)
        {
            // Packets carrying passwords are kept out of the log
            if (str != null && str.IndexOf("<password", StringComparison.OrdinalIgnoreCase) >= 0)
                return;
            // Every other packet is written at Debug level, so it appears only when the logging
            // configuration enables that level.
            applicationLogger.Debug(str);
        }

        private void client_OnRosterItemRemoved(Xmpp.XmppId XID)
        {
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.RosterItemRemoved(this.OnRosterItemRemoved), XID);
        }

        /// <summary>
        /// A removal without a login is skipped. Otherwise the contact leaves the main contact list
        /// and the pane, which finds it by its id string.
        /// </summary>
        void OnRosterItemRemoved(Xmpp.XmppId XID)
        {
            try
            {
                if (XID.Login == null)
                    return;
                client.ContactList.Remove(XID);
                contactListPane.RemoveContact(XID.ToString());
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred in OnRosterItemRemoved.", generalException);
            }
        }

        private void client_OnAddRequest(Xmpp.XmppId XID)
        {
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.AddRequest(this.OnAddRequest), XID);
        }

        /// <summary>
        /// Asks whether to accept a contact request; the dialog caption is the upper-cased name of
        /// the gateway the requester's host belongs to. Accepting answers yes on the main client
        /// and adds the contact to the pane. Cancel sends a refusal.
        /// </summary>
        void OnAddRequest(Xmpp.XmppId XID)
        {
            try
            {
                if (XID == null)
                    return;

                if (System.Windows.MessageBox.Show("Do you want to add " + XID.Login + " to your contact list?", client.GetGatewayName(Xmpp.XmppClient.GetGatewayType(XID.Host)).ToUpper(), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    client.RespondAddRequest(XID, true);
                    contactListPane.OnNewContactAdded(XID);
                }
                else
                {
                    client.RespondAddRequest(XID, false);
                }
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred in OnAddRequest.", generalException);
            }
            catch
            {
                applicationLogger.Error("Some severe exception occurred in OnAddRequest.");
            }
        }

        /// <summary>
        /// Always queued, so messages are handled on the UI thread in the order they arrive.
        /// </summary>
        private void client_OnMessageReceived(Xmpp.Protocol.Message Message)
        {
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.MessageReceived(this.OnMessageReceived), Message);
        }

        /// <summary>
        /// Routes one incoming message. Headline messages are ignored. An error message from the
        /// server itself shows its body; one from a gateway unregisters that gateway and reports a
        /// failed sign-in. A chat message with a body goes into the sender's existing session or a
        /// new one, updates counters, blinkers and sound, and raises the taskbar and notification
        /// events.
        /// </summary>
        void OnMessageReceived(Xmpp.Protocol.Message Message)
        {
            try
            {
                if (Message.MessageType == Xmpp.Protocol.Message.MessageTypes.Headline)
                    return;
                else if (Message.MessageType == Xmpp.Protocol.Message.MessageTypes.Error)
                {
                    // With gateway None, the error text is shown with the sender's login as
                    // caption. An error from any gateway is treated as a failed sign-in to that
                    // gateway.
                    Xmpp.GatewayType gateway = Xmpp.XmppClient.GetGatewayType(Message.From.Host);
                    switch (gateway)
                    {
                        case Xmpp.GatewayType.None:
                            System.Windows.MessageBox.Show(Message.Body, Message.From.Login, MessageBoxButton.OK);
                            break;
                        default:
                            client.UnregisterService(gateway);
                            System.Windows.MessageBox.Show("We can't sign you in " + client.GetGatewayName(gateway).ToUpper() + " service.\r\nThe username or password you entered is incorrect.", client.GetGatewayName(gateway).ToUpper(), MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                    }
                }
                else
                {
                    // A message with an empty body changes nothing, and the taskbar and
                    // notification events are not raised for it.
                    if (String.IsNullOrEmpty(Message.Body))
                        return;

                    // Check if this message is from a contact which has an open chat session, if yes add the message to that session
                    Xmpp.XmppId xmppId = new Xmpp.XmppId(Message.From.LoginEscape, Message.From.Host, null);
                    Xmpp.ChatSession chatSession = sessions.GetSession(xmppId);

                    // If chat session is found for this contact
                    if (chatSession != null)
                    {
                        chatSession.HasNewMessage = true;
                        // AllowChat is set again on every incoming message, so a session that had
                        // it false can send again once its contact writes.
                        chatSession.AllowChat = true;
                        chatSession.MessageCount++;
                        // Add the message to chat session.
                        if (chatSession.IsSelected)
                        {
                            // For the selected session: in the Chat tab the message is visible at
                            // once and is marked read; in the Sessions tab the Chat tab blinks and
                            // the list is redrawn; in the Contacts or Add Contact tab only the
                            // Chat tab blinks.
                            switch (currentPane)
                            {
                                case CurrentPane.Chat:
                                    // Making messages as 'Read' since the chat session is open and all messages are visible to the user
                                    chatSession.HasNewMessage = false;
                                    chatSession.MessageCount = 0;
                                    break;

                                case CurrentPane.ChatSession:
                                    // Show the blinking star for chat sessions tab
                                    chatBlinker.Visibility = Visibility.Visible;
                                    OnSessionsUpdated();
                                    break;
                                default:
                                    // Show the blinking star for chat tab
                                    chatBlinker.Visibility = Visibility.Visible;
                                    break;
                            }

                            // The sender label is the contact list name, or the raw login for an
                            // anonymous session.
                            string sender = client.ContactList.GetName(Message.From);
                            if (chatSession.Type == IxleLio.Common.ChatSessionType.Anonymous)
                                sender = Message.From.Login;

                            chatSession.AddMessage(sender, Message.Body);
                            ShowChatSessionAndChatPanels(true);
                            OnChatUpdated();
                            // Stop comes before Play so each message starts the alert from its
                            // beginning.
                            MessageAlert.Stop();
                            if (DraveRo.Properties.Settings.Default.PlaySoundNotification)
                            {
                                MessageAlert.Play();
                            }
                        }
                        else
                        {
                            // An unselected session keeps its new-message state. The sessions list
                            // is redrawn when it is on screen; otherwise the Sessions tab blinks.
                            string sender = client.ContactList.GetName(Message.From);
                            if (chatSession.Type == IxleLio.Common.ChatSessionType.Anonymous)
                                sender = Message.From.Login;

                            chatSession.AddMessage(sender, Message.Body);
                            ShowChatSessionAndChatPanels(true);

                            if (currentPane == CurrentPane.ChatSession)
                                OnSessionsUpdated();
                            else
                                chatSessionBlinker.Visibility = Visibility.Visible;
                            MessageAlert.Stop();
                            if (DraveRo.Properties.Settings.Default.PlaySoundNotification)
                            {
                                MessageAlert.Play();
                            }
                        }
                    }
                    // If chat session is not found for this contact
                    else
                    {
                        // We receive the messages generated by server of yahoo, this messages has to be ignored,
                        // starting a chat against this message is foolish.
                        if (Message.From.Equals("yahoo!admin@yahoo." + client.Host))
                            return;

                        // A new session starts with one unread message and is selected only if it
                        // is the first session, so an existing selection stays. A sender the main
                        // contact list cannot name gets an anonymous session named after the
                        // login.
                        Xmpp.ChatSession chatSession1 = new Xmpp.ChatSession();
                        chatSession1.MessageCount = 1;
                        chatSession1.id = new Xmpp.XmppId(Message.From.LoginEscape, Message.From.Host, null);
                        chatSession1.HasNewMessage = true;
                        if (sessions.NumberOfSessions == 0)
                            chatSession1.IsSelected = true;
                        else
                            chatSession1.IsSelected = false;
                        chatSession1.AllowChat = true;
                        chatSession1.Name = client.ContactList.GetName(Message.From);
                        if (chatSession1.Name == null)
                        {
                            chatSession1.Type = IxleLio.Common.ChatSessionType.Anonymous;
                            chatSession1.Name = Message.From.Login;
                        }
                        chatSession1.AddMessage(chatSession1.Name, Message.Body);
                        sessions.AddSession(chatSession1);
                        OnSessionsUpdated();
                        ShowChatSessionAndChatPanels(true);
                        // The Chat tab blinks only when the session just added is the only one and
                        // the Sessions tab is not showing; NumberOfSessions - 1 == 0 tests that
                        // the new session is the first.
                        if (currentPane != CurrentPane.ChatSession)
                        {
                            if (sessions.NumberOfSessions - 1 == 0)
                                chatBlinker.Visibility = Visibility.Visible;
                        }
                        MessageAlert.Stop();
                        if (DraveRo.Properties.Settings.Default.PlaySoundNotification)
                        {
                            MessageAlert.Play();
                        }

                        // A popup is shown only for a message that opened a new session. It shows
                        // the contact's stored image, or the default one, and carries the sender's
                        // id without resource, which notify_OnNotificationClicked reads back to
                        // open the chat.
                        if (DraveRo.Properties.Settings.Default.ShowNotificationMessage)
                        {
                            Xmpp.ContactsPersonalImages contactsPersonalImages = Xmpp.ContactsPersonalImages.GetInstance();
                            System.Windows.Media.Imaging.BitmapImage image = contactsPersonalImages.GetImage(Message.From.ToString());
                            if (image == null)
                                image = IMImages.DefaultContact;
                            notify.AddNotification(image, client.ContactList.GetName(Message.From), "has sent you a message.", new Xmpp.XmppId(Message.From.LoginEscape, Message.From.Host, null));
                            notify.ReleaseMouseCapture();
                            notify.ReleaseStylusCapture();

                            if (OnObtainFocus != null)
                                OnObtainFocus();
                        }
                    }

                    // The chat session has a new message so blink the taskbar icon
                    if (OnBlinkTaskbarIconOnMessageReceived != null)
                        OnBlinkTaskbarIconOnMessageReceived();

                    // The chat session has a new message so show the new message notification
                    if (OnShowNewMessageNotification != null)
                        OnShowNewMessageNotification();
                }
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred in OnMessageReceived.", generalException);
            }
        }

        private void client_OnGatewayLoggedIn(Xmpp.GatewayType gatewayType)
        {
            // Marked at once on the client's thread: the contacts' presence that follows the
            // gateway's own is read there, and would be dropped as from an unregistered gateway
            // if it came before OnGatewayLoggedIn has run.
            if (gatewayType != Xmpp.GatewayType.VSip)
                gatewayServices.SetServiceStatus(gatewayType, Services.ServiceStatus.LoggedIn);
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.GatewayLoggedIn(this.OnGatewayLoggedIn), gatewayType);
        }

        /// <summary>
        /// Runs on the UI thread after client_OnGatewayLoggedIn has already set the status for
        /// every gateway except VSip. The switch sets it again for the listed gateways and leaves
        /// any other type unchanged. The contact pane is told for every gateway except VSip.
        /// </summary>
        void OnGatewayLoggedIn(Xmpp.GatewayType gatewayType)
        {
            try
            {
                switch (gatewayType)
                {
                    case Xmpp.GatewayType.WindowsLive:
                        gatewayServices.SetServiceStatus(Xmpp.GatewayType.WindowsLive, Services.ServiceStatus.LoggedIn);
                        break;
                    case Xmpp.GatewayType.Google:
                        gatewayServices.SetServiceStatus(Xmpp.GatewayType.Google, Services.ServiceStatus.LoggedIn);
                        break;
                    case Xmpp.GatewayType.Yahoo:
                        gatewayServices.SetServiceStatus(Xmpp.GatewayType.Yahoo, Services.ServiceStatus.LoggedIn);
                        break;
                    case Xmpp.GatewayType.Skype:
                        gatewayServices.SetServiceStatus(Xmpp.GatewayType.Skype, Services.ServiceStatus.LoggedIn);
                        break;
                    case Xmpp.GatewayType.Icq:
                        gatewayServices.SetServiceStatus(Xmpp.GatewayType.Icq, Services.ServiceStatus.LoggedIn);
                        break;
                    case Xmpp.GatewayType.AIM:
                        gatewayServices.SetServiceStatus(Xmpp.GatewayType.AIM, Services.ServiceStatus.LoggedIn);
                        break;
                    case Xmpp.GatewayType.Facebook:
                        gatewayServices.SetServiceStatus(Xmpp.GatewayType.Facebook, Services.ServiceStatus.LoggedIn);
                        break;
                    default:
                        break;
                }

                if (gatewayType != Xmpp.GatewayType.VSip)
                    contactListPane.OnGatewayLoggedIn();
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred in OnGatewayLoggedIn.", generalException);
            }
        }

        private void client_OnGatewayLoggedOut(Xmpp.GatewayType gatewayType)
        {
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.GatewayLoggedIn(this.OnGatewayLoggedOut), gatewayType);
        }

        /// <summary>
        /// Marks only the listed gateways logged out; VSip and any other type leave the service
        /// status as it was. Contacts are not touched here; their removal happens in
        /// OnGatewayUnregistered.
        /// </summary>
        void OnGatewayLoggedOut(Xmpp.GatewayType gatewayType)
        {
            try
            {
                switch (gatewayType)
                {
                    case Xmpp.GatewayType.Google:
                        gatewayServices.SetServiceStatus(Xmpp.GatewayType.Google, Services.ServiceStatus.Loggout);
                        break;

                    case Xmpp.GatewayType.Skype:
                        gatewayServices.SetServiceStatus(Xmpp.GatewayType.Skype, Services.ServiceStatus.Loggout);
                        break;
                    case Xmpp.GatewayType.WindowsLive:
                        gatewayServices.SetServiceStatus(Xmpp.GatewayType.WindowsLive, Services.ServiceStatus.Loggout);
                        break;
                    case Xmpp.GatewayType.Yahoo:
                        gatewayServices.SetServiceStatus(Xmpp.GatewayType.Yahoo, Services.ServiceStatus.Loggout);
                        break;
                    case Xmpp.GatewayType.AIM:
                        gatewayServices.SetServiceStatus(Xmpp.GatewayType.AIM, Services.ServiceStatus.Loggout);
                        break;
                    case Xmpp.GatewayType.Icq:
                        gatewayServices.SetServiceStatus(Xmpp.GatewayType.Icq, Services.ServiceStatus.Loggout);
                        break;
                    case Xmpp.GatewayType.Facebook:
                        gatewayServices.SetServiceStatus(Xmpp.GatewayType.Facebook, Services.ServiceStatus.Loggout);
                        break;
                    default:
                        break;
                }

            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred in OnGatewayLoggedOut.", generalException);
            }
        }

        private void client_OnGatewayUnregistered(Xmpp.GatewayType gateway)
        {
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.GatewayRegistered(this.OnGatewayUnregistered), gateway);
        }

        /// <summary>
        /// Removes everything tied to a gateway: its contacts from the pane (except for VSip), its
        /// contacts from the shared ContactList (a failure there is ignored), and every chat
        /// session whose host maps to it. The chat tabs then follow the number of sessions left.
        /// </summary>
        void OnGatewayUnregistered(Xmpp.GatewayType gateway)
        {
            try
            {
                if (gateway != Xmpp.GatewayType.VSip)
                    contactListPane.RemoveGatewayContacts(gateway);

                // Remove All contacts in the Contacts list
                try
                {
                    Xmpp.ContactList contactList = Xmpp.ContactList.GetInstance();
                    contactList.RemoveAllContacts(gateway);
                }
                catch (Exception)
                {

                }

                // Traverse all the open chat sessions and close the ones with the specific gateway
                if (sessions.Sessions != null)
                {
                    // The loop runs from the end so RemoveAt never shifts a session not yet
                    // visited. For example, take sessions [A on Google, B on another gateway, C on
                    // Google] with Google unregistered: index 2 removes C, index 1 keeps B and
                    // index 0 removes A, leaving [B].
                    for (int count = sessions.NumberOfSessions - 1; count >= 0; count--)
                    {
                        Xmpp.ChatSession chatSession = sessions.GetAt(count);
                        if (chatSession != null)
                            if (Xmpp.XmppClient.GetGatewayType(chatSession.id.Host, true) == gateway)
                            {
                                sessions.Sessions.RemoveAt(count);
                            }
                    }

                    // If after removing, the count of chat session goes to 0 
                    if (sessions.NumberOfSessions == 0)
                    {
                        // With no sessions left both chat tabs hide, and the view returns to
                        // Contacts except for VSip.
                        ShowChatSessionAndChatPanels(false);
                        if(gateway != Xmpp.GatewayType.VSip)
                            this.contactListSubTabItem_MouseLeftButtonDown(null, null);
                    }
                    else
                    {
                        ShowChatSessionAndChatPanels(true);
                    }

                    OnSessionsUpdated();
                }
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred in OnGatewayUnregistered.", generalException);
            }
        }

        private void client_OnGatewayRegisterError(Xmpp.GatewayType gateway)
        {
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.GatewayRegistered(this.OnGatewayRegisterError), gateway);
        }

        /// <summary>
        /// Only logs; the gateway's service status is left as it was.
        /// </summary>
        private void OnGatewayRegisterError(Xmpp.GatewayType gateway)
        {
            applicationLogger.Error("Error occurred while Registering to Gateway.");
        }

        private void client_OnConnectionError(Exception ex)
        {
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.ConnectionError(this.OnConnectionError), ex);
        }

        /// <summary>
        /// Does nothing while an authentication is pending, or after Logout has set
        /// ApplicationExiting; otherwise it raises OnTryRelogin.
        /// </summary>
        private void OnConnectionError(Exception ex)
        {
            try
            {     
                if(IsAuthResponsePending)
                    return;
                // If application is being shut down from system tray, do not try to connect
                if (!ApplicationExiting)
                {
                    if (OnTryRelogin != null)
                    {
                        OnTryRelogin();
                    }  
                }
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred in OnConnectionError.", generalException);
            }
        }

        /// <summary>
        /// Runs directly on the client's thread. The pending flag is raised before Authenticate is
        /// called, so an error during authentication already finds it set.
        /// </summary>
        private void client_OnConnectionEstablished()
        {
            try
            {
                IsAuthResponsePending = true;
                client.Authenticate();
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred in client_OnConnectionEstablished.", generalException);
            }
        }

        private void OnConnectionEstablished(int n)
        {
            client.Authenticate();
        }

        /// <summary>
        /// Queues an empty delegate; no state of this control changes when the main client
        /// disconnects. System.Action is written in full because the nested Action delegate hides
        /// the short name.
        /// </summary>
        private void client_OnDisconnect()
        {
            this.Dispatcher.BeginInvoke(new System.Action(delegate() { return; }));
        }

        private void client_OnRegistrationReceived(Xmpp.XmppGatewayInfo gatewayInfo)
        {
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.RegistrationReceived(this.OnRegistrationReceived), gatewayInfo);
        }

        /// <summary>
        /// Stores gateway credentials that the server reports as registered. With a non-empty user
        /// name and password the settings take them, and AutoLogin is switched on when the user id
        /// differs from the stored one: stored "a" and received "b" sets AutoLogin, then stores
        /// "b". With an empty user name or password the gateway is marked logged out, and AutoLogin
        /// is switched off if credentials are stored and it was on. A null user name or password
        /// changes nothing.
        /// </summary>
        private void OnRegistrationReceived(Xmpp.XmppGatewayInfo gatewayInfo)
        {
            try
            {
                if ((gatewayInfo.UserName != null) && (gatewayInfo.Password != null))
                {
                    if (gatewayInfo.UserName.Length > 0 && gatewayInfo.Password.Length > 0)
                    {
                        switch (gatewayInfo.Gateway)
                        {
                            case Xmpp.GatewayType.WindowsLive:
                                if (GlobalConfiguration.GatewaySettings.WindowsLive.UserId != gatewayInfo.UserName)
                                    GlobalConfiguration.GatewaySettings.WindowsLive.AutoLogin = true;
                                GlobalConfiguration.GatewaySettings.WindowsLive.UserId = gatewayInfo.UserName;
                                GlobalConfiguration.GatewaySettings.WindowsLive.Password = gatewayInfo.Password;
                                break;
                            case Xmpp.GatewayType.Google:
                                if (GlobalConfiguration.GatewaySettings.Google.UserId != gatewayInfo.UserName)
                                    GlobalConfiguration.GatewaySettings.Google.AutoLogin = true;
                                GlobalConfiguration.GatewaySettings.Google.UserId = gatewayInfo.UserName;
                                GlobalConfiguration.GatewaySettings.Google.Password = gatewayInfo.Password;
                                break;
                            case Xmpp.GatewayType.Yahoo:
                                if (GlobalConfiguration.GatewaySettings.Yahoo.UserId != gatewayInfo.UserName)
                                    GlobalConfiguration.GatewaySettings.Yahoo.AutoLogin = true;
                                GlobalConfiguration.GatewaySettings.Yahoo.UserId = gatewayInfo.UserName;
                                GlobalConfiguration.GatewaySettings.Yahoo.Password = gatewayInfo.Password;
                                break;
                            case Xmpp.GatewayType.Skype:
                                if (GlobalConfiguration.GatewaySettings.Skype.UserId != gatewayInfo.UserName)
                                    GlobalConfiguration.GatewaySettings.Skype.AutoLogin = true;
                                GlobalConfiguration.GatewaySettings.Skype.UserId = gatewayInfo.UserName;
                                GlobalConfiguration.GatewaySettings.Skype.Password = gatewayInfo.Password;
                                break;
                            case Xmpp.GatewayType.AIM:
                                if (GlobalConfiguration.GatewaySettings.Aim.UserId != gatewayInfo.UserName)
                                    GlobalConfiguration.GatewaySettings.Aim.AutoLogin = true;
                                GlobalConfiguration.GatewaySettings.Aim.UserId = gatewayInfo.UserName;
                                GlobalConfiguration.GatewaySettings.Aim.Password = gatewayInfo.Password;
                                break;
                            case Xmpp.GatewayType.Icq:
                                if (GlobalConfiguration.GatewaySettings.Icq.UserId != gatewayInfo.UserName)
                                    GlobalConfiguration.GatewaySettings.Icq.AutoLogin = true;
                                GlobalConfiguration.GatewaySettings.Icq.UserId = gatewayInfo.UserName;
                                GlobalConfiguration.GatewaySettings.Icq.Password = gatewayInfo.Password;
                                break; 
                            case Xmpp.GatewayType.Facebook:
                                if (GlobalConfiguration.GatewaySettings.Facebook.UserId != gatewayInfo.UserName)
                                    GlobalConfiguration.GatewaySettings.Facebook.AutoLogin = true;
                                GlobalConfiguration.GatewaySettings.Facebook.UserId = gatewayInfo.UserName;
                                GlobalConfiguration.GatewaySettings.Facebook.Password = gatewayInfo.Password;
                                break;    
                            default:
                                break;
                        }
                    }
                    else
                    {
                        gatewayServices.SetServiceStatus(gatewayInfo.Gateway, Services.ServiceStatus.Loggout);
                        switch (gatewayInfo.Gateway)
                        {
                            case Xmpp.GatewayType.WindowsLive:
                                if ((GlobalConfiguration.GatewaySettings.WindowsLive.UserId.Length > 0) && (GlobalConfiguration.GatewaySettings.WindowsLive.Password.Length > 0) && (GlobalConfiguration.GatewaySettings.WindowsLive.AutoLogin == true))
                                    GlobalConfiguration.GatewaySettings.WindowsLive.AutoLogin = false;
                                break;
                            case Xmpp.GatewayType.Google:
                                if ((GlobalConfiguration.GatewaySettings.Google.UserId.Length > 0) && (GlobalConfiguration.GatewaySettings.Google.Password.Length > 0) && (GlobalConfiguration.GatewaySettings.Google.AutoLogin == true))
                                    GlobalConfiguration.GatewaySettings.Google.AutoLogin = false;
                                break;
                            case Xmpp.GatewayType.Yahoo:
                                if ((GlobalConfiguration.GatewaySettings.Yahoo.UserId.Length > 0) && (GlobalConfiguration.GatewaySettings.Yahoo.Password.Length > 0) && (GlobalConfiguration.GatewaySettings.Yahoo.AutoLogin == true))
                                    GlobalConfiguration.GatewaySettings.Yahoo.AutoLogin = false;
                                break;
                            case Xmpp.GatewayType.Skype:
                                if ((GlobalConfiguration.GatewaySettings.Skype.UserId.Length > 0) && (GlobalConfiguration.GatewaySettings.Skype.Password.Length > 0) && (GlobalConfiguration.GatewaySettings.Skype.AutoLogin == true))
                                    GlobalConfiguration.GatewaySettings.Skype.AutoLogin = false;
                                break;
                            case Xmpp.GatewayType.AIM:
                                if ((GlobalConfiguration.GatewaySettings.Aim.UserId.Length > 0) && (GlobalConfiguration.GatewaySettings.Aim.Password.Length > 0) && (GlobalConfiguration.GatewaySettings.Aim.AutoLogin == true))
                                    GlobalConfiguration.GatewaySettings.Aim.AutoLogin = false;
                                break;
                            case Xmpp.GatewayType.Icq:
                                if ((GlobalConfiguration.GatewaySettings.Icq.UserId.Length > 0) && (GlobalConfiguration.GatewaySettings.Icq.Password.Length > 0) && (GlobalConfiguration.GatewaySettings.Icq.AutoLogin == true))
                                    GlobalConfiguration.GatewaySettings.Icq.AutoLogin = false;
                                break;
                            case Xmpp.GatewayType.Facebook:
                                if ((GlobalConfiguration.GatewaySettings.Facebook.UserId.Length > 0) && (GlobalConfiguration.GatewaySettings.Facebook.Password.Length > 0) && (GlobalConfiguration.GatewaySettings.Facebook.AutoLogin == true))
                                    GlobalConfiguration.GatewaySettings.Facebook.AutoLogin = false;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred in OnRegistrationReceived.", generalException);
            }
        }

        private void client_OnPresenceReceived(Xmpp.Protocol.Presence presence)
        {
            this.Dispatcher.BeginInvoke(new Xmpp.XmppClient.PresenceReceived(this.OnPresenceReceived), presence);
        }

        /// <summary>
        /// VSip presence goes only to OnSIPPresenceReceived. Any other presence updates the contact
        /// pane, with its own error log, so a pane failure does not stop the popup. A popup appears
        /// only when the setting allows it, the From and To logins differ, and the type is
        /// Available. Its text ends with the status from the main contact list.
        /// </summary>
        private void OnPresenceReceived(Xmpp.Protocol.Presence presence)
        {
            try
            {
                if (presence.Gateway == Xmpp.GatewayType.VSip)
                {
                    if (OnSIPPresenceReceived != null)
                    {
                        OnSIPPresenceReceived(presence);
                    }
                }
                else
                {
                    // Update the Contact's Presence in Contact List Pane
                    try
                    {
                        contactListPane.UpdateContactPresence(presence);
                    }
                    catch (Exception generalException)
                    {
                        applicationLogger.ErrorException("Exception occurred while updating Contact's Presence in OnPresenceReceived.", generalException);
                    }

                    if (DraveRo.Properties.Settings.Default.ShowNotificationStatus)
                    {
                        if (presence.From.Login == presence.To.Login)
                            return;

                        if (presence.TypeEnum == Xmpp.Protocol.Presence.PresenceType.Available)
                        {
                            Xmpp.ContactsPersonalImages contactsPersonalImages = Xmpp.ContactsPersonalImages.GetInstance();
                            System.Windows.Media.Imaging.BitmapImage image = contactsPersonalImages.GetImage(presence.From.ToString());
                            if (image == null)
                                image = IMImages.DefaultContact;

                            notify.AddNotification(image, client.ContactList.GetName(presence.From), "is now " + client.ContactList.GetStatus(presence.From), new Xmpp.XmppId(presence.From.LoginEscape, presence.From.Host, null));
                            notify.ReleaseMouseCapture();
                            notify.ReleaseStylusCapture();

                            if (OnObtainFocus != null)
                                OnObtainFocus();
                        }
                    }
                }
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred in OnPresenceReceived.", generalException);
            }
        }

        #endregion

        #region Common Methods
        private void OnSessionsUpdated()
        {
            chatSessionPane.UpdateSessions();
        }

        /// <summary>
        /// Redraws the chat pane with the selected session and the current pane; with no selection
        /// the pane keeps what it already shows.
        /// </summary>
        private void OnChatUpdated()
        {
            Xmpp.ChatSession chatSession = sessions.GetSelected();
            if (chatSession == null)
                return;

            chatPane.UpdateChat(chatSession, currentPane);
        }

        #endregion

        #region Event
        /// <summary>
        /// Asks for the main roster every 10 seconds until one arrives. The tick after
        /// bRosterReceived is set stops the timer, which starts again only on the next successful
        /// authentication.
        /// </summary>
        void roosterTimer_Tick(object sender, EventArgs e)
        {
            if (!bRosterReceived)
                client.GetRooster();
            else
                roosterTimer.Stop();
        }

        /// <summary>
        /// Every minute, resends the current status and personal message while connected. A failure
        /// is logged and the next tick tries again.
        /// </summary>
        void presenceTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (client.Connected)
                {
                    LoggedInUserInfo loggedInUserInfo = LoggedInUserInfo.GetInstance();
                    client.SetMyPresence(loggedInUserInfo.OnlineStatus, loggedInUserInfo.PersonalMessage);
                }
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while setting the presence for keeping the connection active. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }

        /// <summary>
        /// Adds the entered contact on the main client for the chosen gateway, then returns to the
        /// Contacts tab; a failure is logged and the tab does not change.
        /// </summary>
        private void addContactPane_OnContactAdded(Xmpp.GatewayType gateway, string userId)
        {
            try
            {
                client.AddContact(userId, gateway);
                contactListSubTabItem_MouseLeftButtonDown(null, null);
            }
            catch (Exception generalException)
            {
                 applicationLogger.ErrorException("Exception occurred while adding the contact. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }

        /// <summary>
        /// Shows or collapses the Sessions and Chat tab items together with their two separators;
        /// the Add Contact and Contacts tab items are left as they are.
        /// </summary>
        private void ShowChatSessionAndChatPanels(bool show)
        {
            if (show)
            {
                chatSessionsSubTabItem.Visibility = Visibility.Visible;
                chatSubTabItem.Visibility = Visibility.Visible;
                imgSeperator2.Visibility = Visibility.Visible;
                imgSeperator3.Visibility = Visibility.Visible;
            }
            else
            {
                chatSessionsSubTabItem.Visibility = Visibility.Collapsed;
                chatSubTabItem.Visibility = Visibility.Collapsed;
                imgSeperator2.Visibility = Visibility.Collapsed;
                imgSeperator3.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Collapses all four panes and unselects all four tabs. Each tab handler calls it after
        /// setting currentPane and before showing its own pane, so exactly one pane is visible
        /// afterwards.
        /// </summary>
        private void Reset()
        {
            addContactPane.Visibility = Visibility.Collapsed;
            contactListPane.Visibility = Visibility.Collapsed;
            chatSessionPane.Visibility = Visibility.Collapsed;
            chatPane.Visibility = Visibility.Collapsed;
            addContactSubTabItem.IsSelected = false;
            contactListSubTabItem.IsSelected = false;
            chatSessionsSubTabItem.IsSelected = false;
            chatSubTabItem.IsSelected = false;
        }

        /// <summary>
        /// Unlike the other tab handlers, this one also clears the add-contact form through
        /// addContactPane.Reset.
        /// </summary>
        public void addContactSubTabItem_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            currentPane = CurrentPane.AddContact;
            Reset();
            addContactSubTabItem.IsSelected = true;
            addContactPane.Visibility = Visibility.Visible;
            addContactPane.Reset();
        }

        public void contactListSubTabItem_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            currentPane = CurrentPane.Contacts;
            Reset();
            contactListSubTabItem.IsSelected = true;
            contactListPane.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opening the Sessions tab stops its blinker and redraws the list.
        /// </summary>
        public void chatSessionsSubTabItem_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            chatSessionBlinker.Visibility = Visibility.Collapsed;
            currentPane = CurrentPane.ChatSession;
            Reset();
            chatSessionsSubTabItem.IsSelected = true;
            chatSessionPane.Visibility = Visibility.Visible;
            OnSessionsUpdated();
        }

        /// <summary>
        /// Stops the Chat blinker, focuses the message box and marks the selected session read
        /// before the pane is drawn. UpdateChat is called even when no session is selected, in
        /// which case it gets null.
        /// </summary>
        public void chatSubTabItem_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            chatBlinker.Visibility = Visibility.Collapsed;
            currentPane = CurrentPane.Chat;
            Reset();
            chatSubTabItem.IsSelected = true;
            chatPane.Visibility = Visibility.Visible;
            chatPane.GiveFocusToSendMessageTextBox();
            Xmpp.ChatSession chatSession = sessions.GetSelected();
            if (chatSession != null)
            {
                chatSession.MessageCount = 0;
                chatSession.HasNewMessage = false;
            }
            chatPane.UpdateChat(chatSession, currentPane);
        }

        private void smsSubTabItem_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Twitter only changes its status. Facebook sets facebookLoggingOut before stopping its
        /// own client, so the connection error that follows shows nothing. Any other gateway has
        /// its contacts removed from the main contact list and is unregistered on the main client.
        /// </summary>
        public void LogoutFromGateway(Xmpp.GatewayType gateway)
        {
            try
            {
                switch (gateway)
                {
                    case Xmpp.GatewayType.Twitter:
                        Services.GetInstance().SetServiceStatus(Xmpp.GatewayType.Twitter, Services.ServiceStatus.Loggout);
                        break;

                    case Xmpp.GatewayType.Facebook:
                        facebookLoggingOut = true;
                        Services.GetInstance().SetServiceStatus(Xmpp.GatewayType.Facebook, Services.ServiceStatus.Loggout);
                        StopFacebookClient();
                        break;

                    default:
                        client.ContactList.RemoveAllContacts(gateway);
                        client.UnregisterService(gateway);
                        break;
                }
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while logging out from the Gateway. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }

        /// <summary>
        /// Registers a gateway with its stored credentials, then sends an Available presence on the
        /// main client. Only Facebook may start while the main client is disconnected, since it
        /// uses its own connection through LoginToFacebook. The presence names its gateway only for
        /// Yahoo and AIM. It is sent after the switch for every gateway type, including when no
        /// credentials were stored.
        /// </summary>
        public void LoginToGateway(Xmpp.GatewayType gateway)
        {
            try
            {
                if (!client.Connected && gateway != Xmpp.GatewayType.Facebook)
                    return;
                Xmpp.Protocol.Presence p = new Xmpp.Protocol.Presence();
                p.TypeEnum = Xmpp.Protocol.Presence.PresenceType.Available;
                switch (gateway)
                {
                    case Xmpp.GatewayType.WindowsLive:
                        if ((GlobalConfiguration.GatewaySettings.WindowsLive.UserId.Length > 0) && (GlobalConfiguration.GatewaySettings.WindowsLive.Password.Length > 0))
                            client.RegisterService(GlobalConfiguration.GatewaySettings.WindowsLive.UserId, GlobalConfiguration.GatewaySettings.WindowsLive.Password, Xmpp.GatewayType.WindowsLive);
                        break;

                    case Xmpp.GatewayType.Google:
                        if ((GlobalConfiguration.GatewaySettings.Google.UserId.Length > 0) && (GlobalConfiguration.GatewaySettings.Google.Password.Length > 0))
                            client.RegisterService(GlobalConfiguration.GatewaySettings.Google.UserId, GlobalConfiguration.GatewaySettings.Google.Password, Xmpp.GatewayType.Google);
                        break;

                    case Xmpp.GatewayType.Yahoo:
                        if ((GlobalConfiguration.GatewaySettings.Yahoo.UserId.Length > 0) && (GlobalConfiguration.GatewaySettings.Yahoo.Password.Length > 0))
                        {
                            client.RegisterService(GlobalConfiguration.GatewaySettings.Yahoo.UserId, GlobalConfiguration.GatewaySettings.Yahoo.Password, Xmpp.GatewayType.Yahoo);
                            p.Gateway = Xmpp.GatewayType.Yahoo;
                        }
                        break;

                    case Xmpp.GatewayType.Skype:
                        if ((GlobalConfiguration.GatewaySettings.Skype.UserId.Length > 0) && (GlobalConfiguration.GatewaySettings.Skype.Password.Length > 0))
                            client.RegisterService(GlobalConfiguration.GatewaySettings.Skype.UserId, GlobalConfiguration.GatewaySettings.Skype.Password, Xmpp.GatewayType.Skype);
                        break;

                    case Xmpp.GatewayType.Icq:
                         if ((GlobalConfiguration.GatewaySettings.Icq.UserId.Length > 0) && (GlobalConfiguration.GatewaySettings.Icq.Password.Length > 0))
                            client.RegisterService(GlobalConfiguration.GatewaySettings.Icq.UserId, GlobalConfiguration.GatewaySettings.Icq.Password, Xmpp.GatewayType.Icq);
                        break;

                    case Xmpp.GatewayType.AIM:
                        if ((GlobalConfiguration.GatewaySettings.Aim.UserId.Length > 0) && (GlobalConfiguration.GatewaySettings.Aim.Password.Length > 0))
                        {
                            client.RegisterService(GlobalConfiguration.GatewaySettings.Aim.UserId, GlobalConfiguration.GatewaySettings.Aim.Password, Xmpp.GatewayType.AIM);
                            p.Gateway = Xmpp.GatewayType.AIM;
                        }
                        break;
                    case Xmpp.GatewayType.Facebook:
                        if ((GlobalConfiguration.GatewaySettings.Facebook.UserId.Length > 0) && (GlobalConfiguration.GatewaySettings.Facebook.Password.Length > 0))
                        {
                            LoginToFacebook();
                        }
                        break;
                    default:
                        break;
                }

                client.SetPresence(p);
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while logging in to the gateway. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }

        /// <summary>
        /// Registers the VSip gateway with the main account's own user and password, and only while
        /// connected.
        /// </summary>
        internal void LogInToVSIP()
        {
            if (client.Connected)
                client.RegisterService(client.Account.User, client.Account.Password, Xmpp.GatewayType.VSip);
        }

        /// <summary>
        /// ApplicationExiting is set before either client logs out, so connection errors raised by
        /// the logout cause no relogin and no message. Local state is cleared first: timers,
        /// blinkers, sessions, panes and the shared user info, and then the Contacts tab is shown.
        /// The connections close last, and the pending-authentication flag is cleared.
        /// </summary>
        internal void Logout()
        {
            // Stop the Presence and Roster timers
            presenceTimer.Stop();
            roosterTimer.Stop();

            fbPresenceTimer.Stop();
            fbRoosterTimer.Stop();
            ApplicationExiting = true;

            chatSessionBlinker.Visibility = Visibility.Collapsed;
            chatBlinker.Visibility = Visibility.Collapsed;
            if (sessions != null)
            {
                sessions.Sessions.Clear();
            }
            ShowChatSessionAndChatPanels(false);
            contactListPane.LoggedOut();
            LoggedInUserInfo loggedInUserInfo = LoggedInUserInfo.GetInstance();
            loggedInUserInfo.Reset();
            contactListSubTabItem_MouseLeftButtonDown(null, null);

            if (facebookClient.Connected)
                facebookClient.LogOut();

            if (client.Connected)
                client.LogOut();

            IsAuthResponsePending = false;   
        }

        /// <summary>
        /// Stores the new status in the shared user info and sends it on the main client at once;
        /// facebookClient picks it up on its next presence tick.
        /// </summary>
        internal void UpdateOnlineStatus(Xmpp.Protocol.Presence.PresenceType onlineStatus)
        {
            try
            {
                LoggedInUserInfo loggedInUserInfo = LoggedInUserInfo.GetInstance();
                loggedInUserInfo.OnlineStatus = onlineStatus;
                client.SetMyPresence(loggedInUserInfo.OnlineStatus, loggedInUserInfo.PersonalMessage);
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while updating status of logged in user. " + generalException.Message, generalException);
            }
        }

        /// <summary>
        /// Stores the new personal message in the shared user info and sends it on the main client
        /// at once; facebookClient picks it up on its next presence tick.
        /// </summary>
        internal void UpdatePersonalMessage(string personalMessage)
        {
            try
            {
                LoggedInUserInfo loggedInUserInfo = LoggedInUserInfo.GetInstance();
                loggedInUserInfo.PersonalMessage = personalMessage;
                client.SetMyPresence(loggedInUserInfo.OnlineStatus, loggedInUserInfo.PersonalMessage);
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while updating the personal message of logged in user. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }

        /// <summary>
        /// The VCard sent carries the new nick name and the own card's photo (as last received or
        /// sent, if any), as the server replaces the whole card.
        /// </summary>
        internal void UpdateNickName(string nickName)
        {
            try
            {
                LoggedInUserInfo loggedInUserInfo = LoggedInUserInfo.GetInstance();
                Xmpp.VCard vCard = new Xmpp.VCard();
                loggedInUserInfo.NickName = nickName;
                vCard.NickName = loggedInUserInfo.NickName;
                vCard.PhotoB64 = myPhotoB64;
                vCard.PhotoType = myPhotoType;
                // No hash is passed here, unlike UpdateImage, which sends the photo's SHA-1.
                client.SetVCard(vCard, null);
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while updating the nick name of logged in user. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }

        /// <summary>
        /// Publishes a new photo. The bytes are sent base64-encoded with type "image/jpeg" whatever
        /// their real format, together with the current nick name and the SHA-1 of the raw bytes as
        /// 40 upper-case hex characters. The encoded photo and its type are kept so a later
        /// UpdateNickName sends the same picture. Null input does nothing.
        /// </summary>
        internal void UpdateImage(byte[] imageBytes)
        {
            if (imageBytes == null)
                return;
            try
            {
                LoggedInUserInfo loggedInUserInfo = LoggedInUserInfo.GetInstance();
                Xmpp.VCard vCard = new Xmpp.VCard();

                // Use BASE64 to encode the file into bytes
                string Result = Convert.ToBase64String(imageBytes, 0, imageBytes.Length);

                // Compute SHA1 for the image
                SHA1Managed shaEngine = new SHA1Managed();
                byte[] shaHashBytes = shaEngine.ComputeHash(imageBytes, 0, imageBytes.Length);
                string shaResult = BytesToHex(shaHashBytes);

                vCard.PhotoB64 = Result;
                vCard.NickName = loggedInUserInfo.NickName;
                vCard.PhotoType = "image/jpeg";
                myPhotoB64 = vCard.PhotoB64;
                myPhotoType = vCard.PhotoType;

                client.SetVCard(vCard, shaResult);
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while updating the image of logged in user. " + generalException.Message, generalException);
            }
        }

        /// <summary>
        /// Two upper-case hex digits per byte, in order: bytes 0x0A and 0xFF give "0AFF", so a
        /// 20-byte SHA-1 gives 40 characters.
        /// </summary>
        private string BytesToHex(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder(bytes.Length);
            for (int count = 0; count < bytes.Length; count++)
                builder.Append(bytes[count].ToString("X2"));

            return builder.ToString();
        }

        #endregion

        /// <summary>
        /// Closes the popup notification window when the control is unloaded.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.notify.Close();
        }

        /// <summary>
        /// Stops all four timers, then lets both clients release their resources. An exception in
        /// any step is logged and skips the steps after it.
        /// </summary>
        internal void CleanUp()
        {
            try
            {
                presenceTimer.Stop();
                roosterTimer.Stop();

                fbPresenceTimer.Stop();
                fbRoosterTimer.Stop();
                client.Cleanup();
                facebookClient.Cleanup();
                
            }
            catch (Exception generalException)
            {
                applicationLogger.ErrorException("Exception occurred while cleaning up the resources on Application Exit. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }
        #endregion
    }
}
