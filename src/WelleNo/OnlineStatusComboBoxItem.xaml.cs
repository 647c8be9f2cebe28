/*
 * Represents one presence choice in a combo box: setting Status stores the value, hides every
 * indicator, then shows the matching rectangle and sets the label text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Xmpp;
using static Xmpp.Protocol.Presence;

namespace WelleNo
{
    /// <summary>
    /// Interaction logic for OnlineStatusComboBoxItem.xaml
    /// </summary>
    public partial class OnlineStatusComboBoxItem : UserControl
    {
        /// <summary>
        /// Backing field for Status; change it only through the setter so the stored value and the
        /// visible indicators stay in step.
        /// </summary>
        private PresenceType status;

        public PresenceType Status
        {
            get { return this.status; }
            set
            {
                this.status = value;

                // Hiding everything first means that switching, for example, from Away to Busy
                // never leaves two indicators showing.
                rectStatusOnline.Visibility = Visibility.Hidden;
                rectStatusAway.Visibility = Visibility.Hidden;
                rectStatusBusy.Visibility = Visibility.Hidden;
                rectStatusLogout.Visibility = Visibility.Hidden;
                imgLogout.Visibility = Visibility.Hidden;

                // Any other PresenceType leaves every indicator hidden and keeps the previous
                // label text.
                switch(status)
                {
                    case PresenceType.Available:
                        lblText.Content = "Online";
                        rectStatusOnline.Visibility = Visibility.Visible;
                        break;
                    case PresenceType.Away:
                        lblText.Content = "Away";
                        rectStatusAway.Visibility = Visibility.Visible;
                        break;
                    case PresenceType.Busy:
                        lblText.Content = "Busy";
                        rectStatusBusy.Visibility = Visibility.Visible;
                        break;
                    // Unavailable is presented as a sign-out action and is the only case that also
                    // shows imgLogout.
                    case PresenceType.Unavailable:
                        lblText.Content = "Sign out";
                        rectStatusLogout.Visibility = Visibility.Visible;
                        imgLogout.Visibility = Visibility.Visible;                 
                        break;
                }
            }
        }

        /// <summary>
        /// Must run before Status is set, because the setter uses the named elements it creates.
        /// </summary>
        public OnlineStatusComboBoxItem()
        {
            InitializeComponent();
        }
    }
}
