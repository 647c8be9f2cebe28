/*
 * Renders one row of the add-contact gateway list. Setting Gateway picks the label text and
 * mirrored logo, and Even picks a grey or white background. ShowBackground hides both backgrounds
 * for the selected row and, when turned back on, restores the shade remembered from the last Even
 * value.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelleNo
{
    /// <summary>
    /// One gateway in the add-contact list: its logo and name on an alternating background.
    /// </summary>
    public partial class AddContactGatewayListItem : UserControl
    {
        /// <summary>
        /// The setter does not run for this default, so the label and image stay as the XAML
        /// defines them until Gateway is first assigned.
        /// </summary>
        private Xmpp.GatewayType gateway = Xmpp.GatewayType.None;
        /// <summary>
        /// None is the user's own network, shown with the company name.
        /// </summary>
        public Xmpp.GatewayType Gateway
        {
            get { return gateway; }
            set
            {
                gateway = value;
                // A gateway with no case here, such as Skype, Twitter or Facebook, leaves the
                // label and image of the previous value in place.
                switch (gateway)
                {
                    case Xmpp.GatewayType.None:
                        // The company name is read from CommandLine each time, so it reflects the
                        // value at the moment of assignment.
                        lblGateway.Content = CommandLine.GetInstance().CompanyName;
                        imgGateway.Source = IMImages.Zenbenex;
                        break;
                    case Xmpp.GatewayType.WindowsLive:
                        lblGateway.Content = "Windows Live";
                        imgGateway.Source = IMImages.HotmailMirrored;
                        break;
                    case Xmpp.GatewayType.Google:
                        lblGateway.Content = "Google";
                        imgGateway.Source = IMImages.GoogleMirrored;
                        break;
                    case Xmpp.GatewayType.Yahoo:
                        lblGateway.Content = "Yahoo";
                        imgGateway.Source = IMImages.YahooMirrored;
                        break;
                    case Xmpp.GatewayType.AIM:
                        lblGateway.Content = "AOL";
                        imgGateway.Source = IMImages.AOLMirrored;
                        break;
                    case Xmpp.GatewayType.Icq:
                        lblGateway.Content = "ICQ";
                        imgGateway.Source = IMImages.ICQMirrored;
                        break;
                }
            }
        }

        /// <summary>
        /// Kept so ShowBackground can restore the right shade.
        /// </summary>
        private bool even;
        public bool Even
        {
            set
            {
                even = value;
                // Exactly one rectangle is visible after this. Setting Even after ShowBackground
                // was set false shows a background again, so a selection has to be reapplied after
                // it.
                rectBackgroundGrey.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                rectBackgroundWhite.Visibility = !value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The selected row is drawn without its background.
        /// </summary>
        public bool ShowBackground
        {
            set
            {
                if (value)
                {
                    rectBackgroundGrey.Visibility = even ? Visibility.Visible : Visibility.Collapsed;
                    rectBackgroundWhite.Visibility = !even ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    // Both rectangles are collapsed, but even is kept so a later true can restore
                    // the row's shade.
                    rectBackgroundGrey.Visibility = Visibility.Collapsed;
                    rectBackgroundWhite.Visibility = Visibility.Collapsed;
                }
            }
        }

        public AddContactGatewayListItem()
        {
            InitializeComponent();
        }
    }
}
