using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelleNo
{
    /// <summary>
    /// One open chat session in the chat sessions list: gateway logo, name, unread count, and
    /// call, SMS and close buttons.
    /// </summary>
    public partial class ChatSessionListItem : UserControl
    {
        #region Delegates and Events
        /// <summary>
        /// Raised with this row, so a handler reads ContactXmppId from it.
        /// </summary>
        public delegate void Action(ChatSessionListItem me);
        public event Action OnOpenChat;
        public event Action OnMakeCall;
        public event Action OnSendSMS;
        public event Action OnCloseChat;
        #endregion

        #region Fields
        private string contactXmppId;
        private Xmpp.GatewayType gateway = Xmpp.GatewayType.None;
        private bool isMouseDownOnClose = false;
        #endregion

        #region Properties
        /// <summary>
        /// The session's bare JID as text.
        /// </summary>
        public string ContactXmppId
        {
            get { return contactXmppId; }
            set { contactXmppId = value; }
        }

        public string ContactName
        {
            set { lblContactName.Content = value; }
        }

        /// <summary>
        /// Unread messages; none shows nothing.
        /// </summary>
        public int MessageCount
        {
            set { lblMessageCount.Content = value > 0 ? "(" + value.ToString() + ")" : string.Empty; }
        }

        /// <summary>
        /// Calls go to plain, Skype and Google contacts only, and SMS to plain (phone number)
        /// contacts only, as IMTabPage handles them.
        /// </summary>
        public Xmpp.GatewayType Gateway
        {
            get { return gateway; }
            set
            {
                gateway = value;
                // A status other than the four badges gives the gateway's logo.
                imgGateway.Source = IMImages.GetStatusImage(gateway, Xmpp.Status.None);

                if (gateway == Xmpp.GatewayType.None || gateway == Xmpp.GatewayType.Skype || gateway == Xmpp.GatewayType.Google)
                    btnCall.Visibility = Visibility.Visible;
                else
                    btnCall.Visibility = Visibility.Collapsed;

                if (gateway == Xmpp.GatewayType.None)
                {
                    btnSendSMS.Visibility = Visibility.Visible;
                    btnCall.Type = ImageButton.ButtonType.Left;
                    btnSendSMS.Type = ImageButton.ButtonType.Right;
                }
                else
                {
                    btnSendSMS.Visibility = Visibility.Collapsed;
                    btnCall.Type = ImageButton.ButtonType.Individual;
                }
            }
        }
        #endregion

        #region Constructor
        public ChatSessionListItem()
        {
            InitializeComponent();

            btnCall.ButtonImage = IMImages.MakeCall;
            btnSendSMS.ButtonImage = IMImages.SendSMS;
            imgClose.Source = IMImages.Remove;

            btnCall.OnClick += new ImageButton.Click(btnCall_OnClick);
            btnSendSMS.OnClick += new ImageButton.Click(btnSendSMS_OnClick);

            Gateway = Xmpp.GatewayType.None;
        }
        #endregion

        #region Event Handlers
        private void rectItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OnOpenChat != null)
                OnOpenChat(this);
        }

        private void btnCall_OnClick()
        {
            if (OnMakeCall != null)
                OnMakeCall(this);
        }

        private void btnSendSMS_OnClick()
        {
            if (OnSendSMS != null)
                OnSendSMS(this);
        }

        private void imgClose_MouseEnter(object sender, MouseEventArgs e)
        {
            imgClose.Source = IMImages.RemoveHover;
        }

        private void imgClose_MouseLeave(object sender, MouseEventArgs e)
        {
            imgClose.Source = IMImages.Remove;
            isMouseDownOnClose = false;
        }

        private void imgClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgClose.Source = IMImages.RemovePressed;
            isMouseDownOnClose = true;
        }

        /// <summary>
        /// Closes only when the press began on the close picture, as ImageButton does.
        /// </summary>
        private void imgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            imgClose.Source = IMImages.RemoveHover;
            if (isMouseDownOnClose && OnCloseChat != null)
                OnCloseChat(this);
            isMouseDownOnClose = false;
        }
        #endregion
    }
}
