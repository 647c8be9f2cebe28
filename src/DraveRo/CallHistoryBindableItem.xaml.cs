/*
 * Displays one call-history entry with a contact number and a call time, and turns hover, button
 * clicks and double-clicks into OnMakeCall and OnSendSMS events that carry the item itself. The
 * two dependency properties push each new value into their labels through change callbacks, so
 * bound values reach the text directly. The constructor loads the hover storyboards and wires the
 * two image buttons. On each mouse enter the shared WebDialerServices instance decides which
 * buttons show, and a call is offered only while IsSomeCallActive is false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using WelleNo;
using WelleNo.Common.Services.Messenger;

namespace DraveRo
{
    public partial class CallHistoryBindableItem : UserControl
    {
        /// <summary>
        /// Handlers receive the item that raised the event, so one handler can serve many items and
        /// read ContactNumber from the sender; inside this class the name hides System.Action.
        /// </summary>
        public delegate void Action(CallHistoryBindableItem me);
        public event Action OnMakeCall;
        public event Action OnSendSMS;

        /// <summary>
        /// The default is an empty string, and the change callback does not run for the default, so
        /// the label keeps its XAML text until a different value is set.
        /// </summary>
        public static readonly DependencyProperty ContactNumberBindableTextProperty =
            DependencyProperty.Register("ContactNumber",
                typeof(string),
                typeof(CallHistoryBindableItem),
                new FrameworkPropertyMetadata(string.Empty,
                     FrameworkPropertyMetadataOptions.AffectsMeasure |
                     FrameworkPropertyMetadataOptions.AffectsRender,
                       new PropertyChangedCallback(OnContactNumberChanged),
                       new CoerceValueCallback(CoerceContactNumberText)
                       )
                      );

        public string ContactNumber
        {
            get
            {
                return (string)GetValue(ContactNumberBindableTextProperty);
            }
            set
            {
                SetValue(ContactNumberBindableTextProperty, value);
            }
        }

        private static void OnContactNumberChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the property is registered with this type as its owner.
            CallHistoryBindableItem ctrl =
                    (CallHistoryBindableItem)d;
            ctrl.lblContactNumber.Text = (string)e.NewValue;
        }

        private static object CoerceContactNumberText(DependencyObject d, object value)
        {
            return value;
        }

        #region Call Time DP
        public static readonly DependencyProperty CallTimeBindableTextProperty =
           DependencyProperty.Register("CallTime", typeof(string),
              typeof(CallHistoryBindableItem),
               new FrameworkPropertyMetadata(string.Empty,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender,
                      new PropertyChangedCallback(OnCallTimeChanged),
                      new CoerceValueCallback(CoerceCallTimeText)
                      )
                     );

        public string CallTime
        {
            get
            {
                return (string)GetValue(CallTimeBindableTextProperty);
            }
            set
            {
                SetValue(CallTimeBindableTextProperty, value);
            }
        }

        private static void OnCallTimeChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            CallHistoryBindableItem ctrl =
                    (CallHistoryBindableItem)d;
            // Content takes an object, so the new value is passed on without a cast, unlike the
            // Text assignment for the contact number.
            ctrl.lblCallTime.Content = e.NewValue;
           }

        private static object CoerceCallTimeText(DependencyObject d, object value)
        {
            return value;
        }
        #endregion

        private Storyboard SBMouseOver, SBMouseOut;
        public CallHistoryBindableItem()
        {
            InitializeComponent();
            // TryFindResource returns null when the key is absent, and the mouse handlers call
            // Begin on these fields, so both storyboards must be defined in LayoutRoot's
            // resources.
            SBMouseOver = (Storyboard)LayoutRoot.TryFindResource("SBMouseOver");
            SBMouseOut = (Storyboard)LayoutRoot.TryFindResource("SBMouseOut");

            btnMakeCall.ButtonImage = IMImages.MakeCall;
            btnMakeCall.OnClick += new ImageButton.Click(btnMakeCall_OnClick);

            btnSendSMS.ButtonImage = IMImages.SendSMS;
            btnSendSMS.OnClick += new ImageButton.Click(btnSendSMS_OnClick);

            // These types are set again on every MouseEnter, because the in-call branch switches
            // btnSendSMS to Individual and it must be restored once no call is active.
            btnMakeCall.Type = ImageButton.ButtonType.Left;
            btnSendSMS.Type = ImageButton.ButtonType.Right;
        }

        private void btnSendSMS_OnClick()
        {
            if (OnSendSMS != null)
                OnSendSMS(this);
        }

        private void btnMakeCall_OnClick()
        {
            if (OnMakeCall != null)
                OnMakeCall(this);
        }

        private void LayoutRoot_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Rechecked on each hover rather than cached: while a call is in progress only SMS
            // stays available, and it is shown alone as Individual.
            if (!WebDialerServices.GetInstance().IsSomeCallActive)
            {
                btnMakeCall.Visibility = Visibility.Visible;
                btnSendSMS.Visibility = Visibility.Visible;            
                btnMakeCall.Type = ImageButton.ButtonType.Left;
                btnSendSMS.Type = ImageButton.ButtonType.Right;
            }
            else
            {
                btnMakeCall.Visibility = Visibility.Collapsed;
                btnSendSMS.Visibility = Visibility.Visible;
                btnSendSMS.Type = ImageButton.ButtonType.Individual;
            }
            // Visibility is chosen before the storyboard starts; MouseLeave only plays SBMouseOut
            // and leaves the visibility as it was.
            SBMouseOver.Begin();
        }

        private void LayoutRoot_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            SBMouseOut.Begin();
        }

        private void rectTransparentBG_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only an exact ClickCount of 2 counts, so a third rapid click does not raise a second
            // call; the same no-active-call rule as the hover buttons applies.
            if (e.ClickCount == 2 && WebDialerServices.GetInstance().IsSomeCallActive == false)
                btnMakeCall_OnClick();
        }
    }
}
