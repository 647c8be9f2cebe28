/*
 * Lets the user pick a messaging gateway and enter an id for a new contact, then raises
 * OnContactAdded with the gateway and a cleaned-up id. The constructor fills the list with six
 * gateways and selects the first. Selection changes relabel the id field and move the highlight.
 * On add, the control checks that the field is not empty, maps the selected index to a gateway and
 * requires that gateway to be logged in. It then strips spaces, validates the id for that gateway
 * and swaps "@" for "%" before raising the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;
using IxleLio.Common.Services;
using IxleLio.Common.Services.Messenger;

namespace WelleNo
{
    public partial class AddContactChildTabPane : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The highlighted entry, remembered so its background can be restored when another entry
        /// is picked; null until the first selection.
        /// </summary>
        AddContactGatewayListItem lastSelectedItem;

        #region Delegate Stuff

        /// <summary>
        /// Subscribers receive the gateway and the id after validation, with spaces removed and
        /// each "@" replaced by "%".
        /// </summary>
        public delegate void Action(Xmpp.GatewayType gateway, string userId);

        public event Action OnContactAdded;

        #endregion


        public void Reset()
        {
            // Index 0 is the None entry, the first one the constructor adds.
            gatewaysList.SelectedIndex = 0;
            txtUserName.Text = string.Empty;
        }

        public AddContactChildTabPane()
        {
            InitializeComponent();

            // Each call flips even before passing it, so the entries alternate false, true, false
            // and so on, starting with None. The order here must match the index switch in
            // btnAddContact_OnClick.
            bool even = true;

            AddGatewayItem(Xmpp.GatewayType.None, even = !even);
            AddGatewayItem(Xmpp.GatewayType.WindowsLive, even = !even);
            AddGatewayItem(Xmpp.GatewayType.Google, even = !even);
            AddGatewayItem(Xmpp.GatewayType.Yahoo, even = !even);
            AddGatewayItem(Xmpp.GatewayType.AIM, even = !even);
            AddGatewayItem(Xmpp.GatewayType.Icq, even = !even);

            // Reset runs after the items exist, so that selecting index 0 has an entry to select.
            Reset();
        }

        private void AddGatewayItem(Xmpp.GatewayType gateway, bool even)
        {
            AddContactGatewayListItem item = new AddContactGatewayListItem();
            item.Gateway = gateway;
            item.Even = even;

            ListBoxItem listItem = new ListBoxItem();
            listItem.Content = item;
            // Stretch lets the item's content fill the row's width.
            listItem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            gatewaysList.Items.Add(listItem);
        }

        private void gatewaysList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem listItem = this.gatewaysList.SelectedItem as ListBoxItem;

            if ( listItem == null )
                return;

            AddContactGatewayListItem gateItem = listItem.Content as AddContactGatewayListItem;

            if(gateItem == null)
                return;

            // The previous item gets its background back and the new one loses it, so only the
            // selected entry is shown without a background.
            if(lastSelectedItem != null)
                lastSelectedItem.ShowBackground = true;

            lastSelectedItem = gateItem;

            gateItem.ShowBackground = false;

            // Gateways without a case leave the label as it was.
            switch(gateItem.Gateway)
            {
                case Xmpp.GatewayType.WindowsLive:
                case Xmpp.GatewayType.Yahoo:
                case Xmpp.GatewayType.Google:
                    this.lblUserName.Content = "Email Address:"; break;
                case Xmpp.GatewayType.None:
                    this.lblUserName.Content = "Phone number:"; break;
                case Xmpp.GatewayType.Skype:
                    this.lblUserName.Content = "Skype name:"; break;
                case Xmpp.GatewayType.AIM:
                    this.lblUserName.Content = "Screen name:"; break;
                case Xmpp.GatewayType.Icq:
                    this.lblUserName.Content = "ICQ number:"; break;
                case Xmpp.GatewayType.Facebook:
                    this.lblUserName.Content = "Facebook name:"; break;
            }
        }

        private bool ValidateContactToAdd(string userId, Xmpp.GatewayType gateway)
        {
            Regex MyRegularExpression;
            // Each gateway has its own anchored pattern; on a mismatch the user sees a warning and
            // false is returned. Google and Yahoo allow "@" in the id, while Skype, AIM and ICQ do
            // not. Any gateway without a case, such as Facebook, passes unchecked.
            switch (gateway)
            {
                case Xmpp.GatewayType.None:
                    // The plus needs at least one digit, so an id left empty once the caller strips
                    // its spaces is turned away here.
                    MyRegularExpression = new Regex("(^[0-9]+$)");
                    if (!MyRegularExpression.IsMatch(userId))
                    {
                        MessageBox.Show("Invalid phone number provided.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return false;
                    }
                    break;

                case Xmpp.GatewayType.WindowsLive:
                    // Anchored, so the whole input must be the address.
                    MyRegularExpression = new Regex(@"^[A-Za-z0-9._%-]+@[A-Za-z0-9._%-]+\.[A-Za-z]{2,}$");
                    if (!MyRegularExpression.IsMatch(userId))
                    {
                        MessageBox.Show("Invalid email address provided.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return false;
                    }
                    break;

                case Xmpp.GatewayType.Google:
                    // Allows 1 to 40 characters from letters, digits and . _ % - @, so the email
                    // address the label asks for passes.
                    MyRegularExpression = new Regex(@"^[a-zA-Z0-9._%@-]{1,40}$");
                    if (!MyRegularExpression.IsMatch(userId))
                    {
                        MessageBox.Show("Invalid GTalk id provided.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return false;
                    }
                    break;

                case Xmpp.GatewayType.Yahoo:
                    MyRegularExpression = new Regex(@"^[a-zA-Z0-9._%@-]{1,40}$");
                    if (!MyRegularExpression.IsMatch(userId))
                    {
                        MessageBox.Show("Invalid Yahoo! id provided.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return false;
                    }
                    break;

                case Xmpp.GatewayType.Skype:
                    MyRegularExpression = new Regex(@"^[a-zA-Z0-9._%-]{1,40}$");
                    if (!MyRegularExpression.IsMatch(userId))
                    {
                        MessageBox.Show("Invalid Skype name provided.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return false;
                    }
                    break;

                case Xmpp.GatewayType.AIM:
                    MyRegularExpression = new Regex(@"^[a-zA-Z0-9._%-]{1,40}$");
                    if (!MyRegularExpression.IsMatch(userId))
                    {
                        MessageBox.Show("Invalid AIM screen name provided.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return false;
                    }
                    break;

                case Xmpp.GatewayType.Icq:
                    MyRegularExpression = new Regex(@"^[a-zA-Z0-9._%-]{1,40}$");
                    if (!MyRegularExpression.IsMatch(userId))
                    {
                        MessageBox.Show("Invalid ICQ address provided.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return false;
                    }
                    break;
            }
            return true;
        }

        private void btnAddContact_OnClick()
        {
            // Only empty text is caught here. A field of spaces gets past this check, becomes
            // empty once the spaces are stripped below, and is then rejected by every pattern in
            // ValidateContactToAdd.
            if (string.IsNullOrEmpty(txtUserName.Text))
            {
                MessageBox.Show("Enter the User Id to add.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                return;
            }

            Xmpp.GatewayType gateway = Xmpp.GatewayType.None;
            // Maps by position, so it depends on the constructor adding the gateways in this
            // order. An index of -1 falls to None.
            switch(this.gatewaysList.SelectedIndex)
            {
                case 0: gateway = Xmpp.GatewayType.None; break;
                case 1: gateway = Xmpp.GatewayType.WindowsLive; break;
                case 2: gateway = Xmpp.GatewayType.Google; break;
                case 3: gateway = Xmpp.GatewayType.Yahoo; break;
                case 4: gateway = Xmpp.GatewayType.AIM; break;
                case 5: gateway = Xmpp.GatewayType.Icq; break;
                default: gateway = Xmpp.GatewayType.None; break;
            }

            Services messengerService = Services.GetInstance();
            // Login is checked before the id is validated, so a bad id for a logged-out gateway
            // reports the login problem first.
            if (messengerService.GetServiceStatus(gateway) != Services.ServiceStatus.LoggedIn)
            {
                MessageBox.Show("Please log into the selected gateway before adding its contact.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                return;
            }

            string userId = txtUserName.Text;
            // Only plain spaces are removed; tabs and other whitespace stay and fail validation.
            userId = userId.Replace(" ", "");
            if (!ValidateContactToAdd(userId, gateway)) return;

            userId = userId.Replace("@", "%");

            // Nothing is raised when no handler is subscribed, and the field is not cleared here.
            if (OnContactAdded != null)
                OnContactAdded(gateway, userId);
        }
    }
}
