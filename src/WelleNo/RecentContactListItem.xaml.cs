/*
 * Shows one recent call as a WPF list row. Assigning Contact fills a number label, a duration
 * label and an icon picked by call status. Even records the row's parity for striping, so
 * ShowBackground can later restore the matching background or hide both. The mouse handlers raise
 * OnMouseDown on a left-button press and OnMakeCall on a double click, each passing the row
 * itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace WelleNo
{
    public partial class RecentContactListItem : UserControl
    {
        /// <summary>
        /// Handlers receive the row itself, so a listener can read its Contact without keeping its
        /// own lookup.
        /// </summary>
        public delegate void Action(RecentContactListItem me);
        public event Action OnMouseDown;
        public event Action OnMakeCall;

        /// <summary>
        /// Parity is kept so that ShowBackground(true) can bring back the right stripe after it was
        /// hidden.
        /// </summary>
        private bool even;
        public bool Even
        {
            set
            {
                even = value;
                rectBackgroundGrey.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                rectBackgroundWhite.Visibility = !value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool ShowBackground
        {
            // False hides both rectangles. True reapplies the last Even value, which is false
            // (white) if Even was never set.
            set
            {
                if (value)
                {
                    rectBackgroundGrey.Visibility = even ? Visibility.Visible : Visibility.Collapsed;
                    rectBackgroundWhite.Visibility = !even ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    rectBackgroundGrey.Visibility = Visibility.Collapsed;
                    rectBackgroundWhite.Visibility = Visibility.Collapsed;
                }
            }
        }

        private WebDialerUtils.RecentContact contact;
        public WebDialerUtils.RecentContact Contact
        {
            get { return contact; }
            set
            {
                contact = value;
                // Numbers of up to 14 characters show in full. Longer ones keep their first 11
                // characters plus "...", so a 16-digit number becomes 11 digits and an ellipsis,
                // 14 characters in all.
                lblNumber.Content = string.IsNullOrEmpty(contact.ContactNumber) ? string.Empty : 
                    contact.ContactNumber.Length <= 14 ? contact.ContactNumber : contact.ContactNumber.Substring(0, 11) + "...";
                lblDuration.Content = string.IsNullOrEmpty(contact.CallDuration) ? string.Empty : contact.CallDuration;
                // Any status not listed here leaves imgCallType with whatever image it already
                // had.
                switch (contact.CallType)
                {
                    case WebDialerUtils.RecentContact.CallStatus.Received:
                        imgCallType.Source = IMImages.CallReceived;
                        break;

                    case WebDialerUtils.RecentContact.CallStatus.Dialed:
                        imgCallType.Source = IMImages.CallDialed;
                        break;

                    case WebDialerUtils.RecentContact.CallStatus.Missed:
                        imgCallType.Source = IMImages.CallMissed;
                        break;
                }
            }
        }

        public bool ShowDuration
        {
            set
            {
                lblDuration.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public RecentContactListItem()
        {
            InitializeComponent();
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (OnMouseDown != null)
            {
                OnMouseDown(this);
            }
        }

        private void Rectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a click count of exactly 2 raises OnMakeCall, so single and triple clicks do
            // nothing here.
            if(e.ClickCount == 2 && OnMakeCall != null)
            {
                OnMakeCall(this);
            }
        }
    }
}
