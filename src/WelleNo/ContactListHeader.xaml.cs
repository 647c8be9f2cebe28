/*
 * Shows the header for one group in the contact list: a label and an icon chosen from either the
 * group's online status or its gateway, depending on the grouping mode, plus a separate count
 * label. Each of the three settable properties stores its value and then calls UpdateView, which
 * recomputes the text and icon from all three fields. Because every call re-reads all three
 * fields, only their final values matter, not the order in which they are set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using IxleLio.Configuration;

namespace WelleNo
{
    public partial class ContactListHeader : UserControl
    {
        /// <summary>
        /// Which gateway's name and icon to show. It is read only when Grouping is Gateways, but
        /// setting it still refreshes the view.
        /// </summary>
        private Xmpp.GatewayType gateway;
        public Xmpp.GatewayType Gateway
        {
            get
            {
                return gateway;
            }
            set
            {
                gateway = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Starts as Offline, so a header under status grouping shows Offline until told otherwise.
        /// </summary>
        private Xmpp.Status onlineStatus = Xmpp.Status.Offline;
        public Xmpp.Status OnlineStatus
        {
            get
            {
                return onlineStatus;
            }
            set
            {
                onlineStatus = value;
                UpdateView();
            }
        }

        private GlobalConfiguration.ContactsGrouping grouping;
        public GlobalConfiguration.ContactsGrouping Grouping
        {
            get
            {
                return grouping;
            }
            set
            {
                grouping = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Write-only and sent straight to its label. UpdateView never touches it, so changing
        /// grouping, status or gateway leaves the count as it was.
        /// </summary>
        public string ContactsCount
        {
            set
            {
                lblOnlineOfflineCount.Content = value;
            }
        }

        /// <summary>
        /// Rewrites lblGateway and imgGateway from the current fields. A value with no matching
        /// case, at either switch level, passes through without any assignment, so the label and
        /// icon keep whatever an earlier call set, or their markup defaults if none did. For
        /// example, with Grouping set to Status and OnlineStatus set to anything other than Online
        /// or Offline, the previous text and icon stay.
        /// </summary>
        private void UpdateView()
        {
            switch (grouping)
            {
                case GlobalConfiguration.ContactsGrouping.Status:
                    {
                        switch (onlineStatus)
                        {
                            case Xmpp.Status.Online:
                                lblGateway.Content = "Online";
                                imgGateway.Source = IMImages.Online;
                                break;

                            case Xmpp.Status.Offline:
                                lblGateway.Content = "Offline";
                                imgGateway.Source = IMImages.Offline;
                                break;
                        }
                    } break;

                case GlobalConfiguration.ContactsGrouping.Gateways:
                    {
                        switch (gateway)
                        {
                            case Xmpp.GatewayType.None:
                                // With no gateway, the label takes the company name from the
                                // command-line singleton instead of a fixed string.
                                lblGateway.Content = CommandLine.GetInstance().CompanyName;
                                imgGateway.Source = IMImages.Zenbenex;
                                break;

                            case Xmpp.GatewayType.WindowsLive:
                                lblGateway.Content = "Windows Live";
                                imgGateway.Source = IMImages.Hotmail;
                                break;

                            case Xmpp.GatewayType.Google:
                                lblGateway.Content = "Google";
                                imgGateway.Source = IMImages.Google;
                                break;

                            case Xmpp.GatewayType.Yahoo:
                                lblGateway.Content = "Yahoo";
                                imgGateway.Source = IMImages.Yahoo;
                                break;

                            case Xmpp.GatewayType.Skype:
                                lblGateway.Content = "Skype";
                                imgGateway.Source = IMImages.Skype;
                                break;

                            case Xmpp.GatewayType.AIM:
                                lblGateway.Content = "AOL";
                                imgGateway.Source = IMImages.AOL;
                                break;

                            case Xmpp.GatewayType.Icq:
                                lblGateway.Content = "ICQ";
                                imgGateway.Source = IMImages.ICQ;
                                break;

                            case Xmpp.GatewayType.Facebook:
                                lblGateway.Content = "Facebook";
                                imgGateway.Source = IMImages.Facebook;
                                break;
                        }
                    } break;
            }
        }

        public ContactListHeader()
        {
            InitializeComponent();
            // Runs after InitializeComponent because the label and image exist only once the
            // markup is loaded. It applies the initial field values before any property is set.
            UpdateView();
        }
    }
}
