/*
 * A dialer contact list row whose name, number and SIP status are dependency properties, each
 * change callback copying the new value into its label or status image. The call and SMS image
 * buttons raise OnMakeCall and OnSendSMS with the row itself, so a handler can read ContactNumber
 * or ContactName from it. The action panel appears on mouse enter, without the call button while
 * any call is active, and hides on mouse leave.
 */
using System.Windows;
using System.Windows.Controls;
using Xmpp;
using WelleNo.Common.Services.Messenger;

namespace WelleNo
{
    /// <summary>
    /// A row of the dialer contact list: name, number and SIP presence of a contact, with call
    /// and SMS buttons shown while the pointer is over it.
    /// </summary>
    public partial class DialerContactListItem : UserControl
    {
        public delegate void Action(DialerContactListItem me);
        public event Action OnMakeCall;
        public event Action OnSendSMS;

        #region Contact Number DP
        /// <summary>
        /// Registered with an empty default; WPF runs the callback only when the value changes, so
        /// the label is first written when a number other than empty is set.
        /// </summary>
        public static readonly DependencyProperty ContactNumberProperty =
            DependencyProperty.Register("ContactNumber", typeof(string), typeof(DialerContactListItem),
                new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OnContactNumberChanged)));

        public string ContactNumber
        {
            get { return (string)GetValue(ContactNumberProperty); }
            set { SetValue(ContactNumberProperty, value); }
        }

        private static void OnContactNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DialerContactListItem)d).lblContactNumber.Text = (string)e.NewValue;
        }
        #endregion

        #region Contact Name DP
        public static readonly DependencyProperty ContactNameProperty =
            DependencyProperty.Register("ContactName", typeof(string), typeof(DialerContactListItem),
                new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OnContactNameChanged)));

        public string ContactName
        {
            get { return (string)GetValue(ContactNameProperty); }
            set { SetValue(ContactNameProperty, value); }
        }

        private static void OnContactNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DialerContactListItem)d).lblContactName.Text = (string)e.NewValue;
        }
        #endregion

        #region SIP Status DP
        /// <summary>
        /// The Offline default matches the picture the constructor sets, so a row whose status is
        /// never set shows offline.
        /// </summary>
        public static readonly DependencyProperty SIPStatusProperty =
            DependencyProperty.Register("SIPStatus", typeof(Status), typeof(DialerContactListItem),
                new FrameworkPropertyMetadata(Status.Offline, new PropertyChangedCallback(OnSIPStatusChanged)));

        public Status SIPStatus
        {
            get { return (Status)GetValue(SIPStatusProperty); }
            set { SetValue(SIPStatusProperty, value); }
        }

        private static void OnSIPStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DialerContactListItem)d).imgSIPStatus.Source = IMImages.GetStatusImage(GatewayType.None, (Status)e.NewValue);
        }
        #endregion

        public DialerContactListItem()
        {
            InitializeComponent();
            // The SIPStatus callback does not run for its Offline default, so the offline picture
            // has to be set here.
            imgSIPStatus.Source = IMImages.GetStatusImage(GatewayType.None, Status.Offline);

            btnMakeCall.ButtonImage = IMImages.MakeCall;
            btnMakeCall.OnClick += new ImageButton.Click(btnMakeCall_OnClick);

            btnSendSMS.ButtonImage = IMImages.SendSMS;
            btnSendSMS.OnClick += new ImageButton.Click(btnSendSMS_OnClick);
        }

        private void btnMakeCall_OnClick()
        {
            if (OnMakeCall != null)
                OnMakeCall(this);
        }

        private void btnSendSMS_OnClick()
        {
            if (OnSendSMS != null)
                OnSendSMS(this);
        }

        /// <summary>
        /// During a call only SMS is offered, as a standalone button.
        /// </summary>
        private void LayoutRoot_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Read on every enter, so a call that starts or ends while the pointer stays over the
            // row changes the buttons only after the pointer leaves and comes back.
            if (!WebDialerServices.GetInstance().IsSomeCallActive)
            {
                btnMakeCall.Visibility = Visibility.Visible;
                // Left and Right style the two buttons as a pair, as the chat session rows do; SMS
                // alone takes Individual.
                btnMakeCall.Type = ImageButton.ButtonType.Left;
                btnSendSMS.Type = ImageButton.ButtonType.Right;
            }
            else
            {
                btnMakeCall.Visibility = Visibility.Collapsed;
                btnSendSMS.Type = ImageButton.ButtonType.Individual;
            }
            spActions.Visibility = Visibility.Visible;
        }

        private void LayoutRoot_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hides both buttons; the next enter chooses which ones to show again.
            spActions.Visibility = Visibility.Collapsed;
        }
    }
}
