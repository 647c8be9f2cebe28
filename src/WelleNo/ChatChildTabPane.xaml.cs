using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DraveRo;

namespace WelleNo
{
    /// <summary>
    /// Shows the selected chat session and sends what the user types. Sending, nudging and
    /// closing are left to IMTabPage through the events, since it knows which connection the
    /// contact is on.
    /// </summary>
    public partial class ChatChildTabPane : UserControl
    {
        #region Delegates and Events
        public delegate void Action(string messageToSend);
        public event Action OnSendMessage;

        public delegate void CloseChatSession();
        public event CloseChatSession OnCloseChatSession;

        public delegate void SendNudge();
        public event SendNudge OnSendNudge;
        #endregion

        #region Constructor
        public ChatChildTabPane()
        {
            InitializeComponent();

            imgContact.Source = IMImages.DefaultContactDark;
            imgEmoticons.Source = IMImages.EmoticonsInActive;
            emoticonsWindow.OnAddEmoticon += new EmoticonsWindow.Action(emoticonsWindow_OnAddEmoticon);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Shows the session's name, picture and messages; with no session the pane is cleared.
        /// </summary>
        public void UpdateChat(Xmpp.ChatSession session, IMTabPage.CurrentPane currentPane)
        {
            if (session == null)
            {
                lblContactName.Content = string.Empty;
                imgContact.Source = IMImages.DefaultContactDark;
                txtChat.Text = string.Empty;
                return;
            }

            lblContactName.Content = session.Name;
            ImageSource image = Xmpp.ContactsPersonalImages.GetInstance().GetImage(session.id.ToString());
            imgContact.Source = image == null ? IMImages.DefaultContactDark : image;

            StringBuilder builder = new StringBuilder();
            foreach (Xmpp.ChatMessage message in session.Messages)
            {
                if (builder.Length > 0)
                    builder.Append(Environment.NewLine);
                builder.Append(message.Name + " (" + message.MessageTime.ToShortTimeString() + "): " + message.Message);
            }
            txtChat.Text = builder.ToString();
            txtChat.ScrollToEnd();
        }

        public void GiveFocusToSendMessageTextBox()
        {
            txtMessage.Focus();
        }

        /// <summary>
        /// The box is cleared before the event, so the handler sees only the text sent.
        /// </summary>
        private void SendMessage()
        {
            string messageToSend = txtMessage.Text;
            if (string.IsNullOrEmpty(messageToSend))
                return;

            txtMessage.Text = string.Empty;
            if (OnSendMessage != null)
                OnSendMessage(messageToSend);
        }
        #endregion

        #region Event Handlers
        private void txtMessage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                SendMessage();
            }
        }

        private void btnSend_OnClick()
        {
            SendMessage();
            txtMessage.Focus();
        }

        private void btnNudge_OnClick()
        {
            if (OnSendNudge != null)
                OnSendNudge();
        }

        private void btnClose_OnClick()
        {
            if (OnCloseChatSession != null)
                OnCloseChatSession();
        }

        /// <summary>
        /// Shows or hides the emoticon picker.
        /// </summary>
        private void imgEmoticons_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (emoticonsWindow.Visibility == Visibility.Visible)
            {
                emoticonsWindow.Visibility = Visibility.Collapsed;
                imgEmoticons.Source = IMImages.EmoticonsInActive;
            }
            else
            {
                emoticonsWindow.Visibility = Visibility.Visible;
                imgEmoticons.Source = IMImages.EmoticonsActive;
            }
        }

        /// <summary>
        /// The picker has already hidden itself; the emoticon's text goes in at the caret.
        /// </summary>
        private void emoticonsWindow_OnAddEmoticon(string emoticonText)
        {
            imgEmoticons.Source = IMImages.EmoticonsInActive;
            int caretIndex = txtMessage.CaretIndex;
            txtMessage.Text = txtMessage.Text.Insert(caretIndex, emoticonText);
            txtMessage.CaretIndex = caretIndex + emoticonText.Length;
            txtMessage.Focus();
        }
        #endregion
    }
}
