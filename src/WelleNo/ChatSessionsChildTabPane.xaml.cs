using System;
using System.Windows;
using System.Windows.Controls;
using NLog;

namespace WelleNo
{
    /// <summary>
    /// The list of open chat sessions (Xmpp.ChatSessions), filtered by the search box. IMTabPage
    /// calls UpdateSessions on the UI thread whenever the sessions change.
    /// </summary>
    public partial class ChatSessionsChildTabPane : UserControl
    {
        #region Delegates and Events
        public delegate void Action(ChatSessionListItem chatSessionItem);
        public event Action OnOpenChat;
        public event Action OnMakeCall;
        public event Action OnSendSMS;

        /// <summary>
        /// The index is the session's position in the full ChatSessions.Sessions list, not the row
        /// number in the filtered list shown.
        /// </summary>
        public delegate void CloseChat(int index);
        public event CloseChat OnCloseChat;
        #endregion

        #region Fields
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private string searchText = string.Empty;
        #endregion

        #region Constructor
        public ChatSessionsChildTabPane()
        {
            InitializeComponent();
            searchSessions.OnSearch += new SearchControl.Action(searchSessions_OnSearch);
        }
        #endregion

        #region Methods
        /// <summary>
        /// One row per session whose name matches the search text.
        /// </summary>
        public void UpdateSessions()
        {
            try
            {
                lbChatSessions.Items.Clear();
                foreach (Xmpp.ChatSession session in Xmpp.ChatSessions.GetInstance().GetFilteredSessionList(searchText))
                {
                    ChatSessionListItem item = new ChatSessionListItem();
                    item.ContactXmppId = session.id.ToString();
                    item.ContactName = session.Name;
                    item.Gateway = Xmpp.XmppClient.GetGatewayType(session.id.Host);
                    item.MessageCount = session.HasNewMessage ? session.MessageCount : 0;

                    item.OnOpenChat += new ChatSessionListItem.Action(sessionItem_OnOpenChat);
                    item.OnMakeCall += new ChatSessionListItem.Action(sessionItem_OnMakeCall);
                    item.OnSendSMS += new ChatSessionListItem.Action(sessionItem_OnSendSMS);
                    item.OnCloseChat += new ChatSessionListItem.Action(sessionItem_OnCloseChat);
                    lbChatSessions.Items.Add(item);
                }
            }
            catch (Exception generalException)
            {
                logger.ErrorException("Exception occurred while updating the Chat Sessions list. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }
        #endregion

        #region Event Handlers
        private void searchSessions_OnSearch(string searchText)
        {
            this.searchText = searchText;
            UpdateSessions();
        }

        private void sessionItem_OnOpenChat(ChatSessionListItem me)
        {
            if (OnOpenChat != null)
                OnOpenChat(me);
        }

        private void sessionItem_OnMakeCall(ChatSessionListItem me)
        {
            if (OnMakeCall != null)
                OnMakeCall(me);
        }

        private void sessionItem_OnSendSMS(ChatSessionListItem me)
        {
            if (OnSendSMS != null)
                OnSendSMS(me);
        }

        /// <summary>
        /// The row's session is looked up in the full list, so a filtered list closes the right
        /// session.
        /// </summary>
        private void sessionItem_OnCloseChat(ChatSessionListItem me)
        {
            Xmpp.ChatSessions sessions = Xmpp.ChatSessions.GetInstance();
            int index = sessions.Sessions.IndexOf(sessions.GetSession(new Xmpp.XmppId(me.ContactXmppId)));
            if (OnCloseChat != null)
                OnCloseChat(index);
        }

        private void lbChatSessions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lbChatSessions.UnselectAll();
        }
        #endregion
    }
}
