/*
 * A list row that shows a contact number and an SMS sent time, and offers call and SMS buttons.
 * Two string dependency properties copy each new value into their labels through change callbacks.
 * The constructor caches two hover storyboards and wires both image buttons to raise events that
 * carry the row itself. On mouse enter, the button layout is chosen by whether WebDialerServices
 * reports an active call. A double-click on the background raises the call event, but only when no
 * call is active.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WelleNo;
using WelleNo.Common;
using WelleNo.Common.Services.Messenger;

namespace DraveRo
{
    public partial class SMSHistoryBindableListItem : UserControl
    {
        /// <summary>
        /// The handler receives the row itself, so one subscriber shared by many rows can tell
        /// which row was clicked.
        /// </summary>
        public delegate void Action( SMSHistoryBindableListItem me );
        public event Action OnMakeCall;
        public event Action OnSendSMS;

        /// <summary>
        /// AffectsMeasure and AffectsRender make layout re-measure and redraw when the number
        /// changes, since the label's width may change with it.
        /// </summary>
        public static readonly DependencyProperty ContactNumberBindableTextProperty = DependencyProperty.Register("ContactNumber", typeof(string),
        typeof(SMSHistoryBindableListItem),
        new FrameworkPropertyMetadata(String.Empty,
        FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
        new PropertyChangedCallback(OnContactNumberChanged), new CoerceValueCallback(CoerceContactNumberText)));

        private Storyboard SBMouseOver;
        private Storyboard SBMouseOut;

        public string ContactNumber
        {
            get { return (string)GetValue(ContactNumberBindableTextProperty); }
            set { SetValue(ContactNumberBindableTextProperty, value); }
        }

        /// <summary>
        /// Runs whenever the stored value changes, including through data binding. It does not run
        /// for the default empty string, so the label keeps its XAML text until the first real
        /// value arrives.
        /// </summary>
        private static void OnContactNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SMSHistoryBindableListItem lbi = (SMSHistoryBindableListItem)d;
            lbi.lblContactNumber.Text = (string)e.NewValue;
        }

        /// <summary>
        /// Returns the value unchanged, so no normalisation is applied.
        /// </summary>
        private static object CoerceContactNumberText(DependencyObject d, object value)
        {
            return value;
        }

        /// <summary>
        /// Updates the sent-time label the same way the contact number does.
        /// </summary>
        public static readonly DependencyProperty SMSSentTimeBindableTextProperty = DependencyProperty.Register("SMSSentTime", typeof(string),
       typeof(SMSHistoryBindableListItem),
       new FrameworkPropertyMetadata(String.Empty,
       FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
       new PropertyChangedCallback(OnSMSSentTimeChanged), new CoerceValueCallback(CoerceSMSSentTimeText)));

        public string SMSSentTime
        {
            get { return (string)GetValue(SMSSentTimeBindableTextProperty); }
            set { SetValue(SMSSentTimeBindableTextProperty, value); }
        }

        private static void OnSMSSentTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SMSHistoryBindableListItem lbi = (SMSHistoryBindableListItem)d;
            // The value is assigned to the label's Content, not to a Text property, so the object
            // is placed in the label as it is.
            lbi.lblSMSSentTime.Content = e.NewValue;
        }

        private static object CoerceSMSSentTimeText(DependencyObject d, object value)
        {
            return value;
        }

        public SMSHistoryBindableListItem()
        {
            InitializeComponent();

            // TryFindResource searches LayoutRoot and its ancestors and returns null instead of
            // throwing when the key is missing. Caching the storyboards here saves the hover
            // handlers a lookup on every mouse move.
            SBMouseOver = (Storyboard)LayoutRoot.TryFindResource("SBMouseOver");
            SBMouseOut = (Storyboard)LayoutRoot.TryFindResource("SBMouseOut");

            btnMakeCall.ButtonImage = IMImages.MakeCall;
            btnMakeCall.OnClick += new ImageButton.Click(btnMakeCall_OnClick);

            btnSendSMS.ButtonImage = IMImages.SendSMS;
            btnSendSMS.OnClick += new ImageButton.Click(btnSendSMS_OnClick);

            // Left and Right make the two buttons render as one joined pair; mouse enter may
            // change these types later.
            btnMakeCall.Type = ImageButton.ButtonType.Left;
            btnSendSMS.Type = ImageButton.ButtonType.Right;
        }

        private void btnSendSMS_OnClick()
        {
            // Raising an event that has no subscribers would throw a NullReferenceException.
            if (OnSendSMS != null)
                this.OnSendSMS(this);
        }

        private void btnMakeCall_OnClick()
        {
            if (OnMakeCall != null)
                this.OnMakeCall(this);
        }

        private void LayoutRoot_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (WebDialerServices.GetInstance().IsSomeCallActive)
            {
                // During an active call, the call button is hidden and the SMS button becomes
                // Individual so it renders alone.
                this.btnMakeCall.Visibility = Visibility.Collapsed;
                this.btnSendSMS.Visibility = Visibility.Visible;
                this.btnSendSMS.Type = ImageButton.ButtonType.Individual;
                SBMouseOver.Begin();
            }
            else
            {
                // Restores the paired layout, undoing any change made during an earlier call.
                this.btnMakeCall.Visibility = Visibility.Visible;
                this.btnSendSMS.Visibility = Visibility.Visible;
                this.btnMakeCall.Type = ImageButton.ButtonType.Left;
                this.btnSendSMS.Type = ImageButton.ButtonType.Right;
                SBMouseOver.Begin();
            }
        }

        private void LayoutRoot_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            SBMouseOut.Begin();
        }

        private void rectTransparentBG_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount is 2 on the second press of a double-click, so single clicks do nothing
            // here.
            if (e.ClickCount == 2)
            {
                // Uses the same path as the call button, and is blocked for the same reason that
                // button is hidden during a call.
                if (!WebDialerServices.GetInstance().IsSomeCallActive)
                    btnMakeCall_OnClick();
            }
        }
    }
}
