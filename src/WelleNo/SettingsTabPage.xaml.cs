/*
 * Settings tab with two sub-tabs, general and IM, each pairing a selectable header with a content
 * pane, where selecting one hides the other. The IM pane's gateway login and logout events are
 * re-raised to this control's subscribers. The remaining methods pass detector, logout, auto-login
 * and gateway-list calls straight to the matching pane.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelleNo
{
    public partial class SettingsTabPage : UserControl
    {
        /// <summary>
        /// Inside this class, this delegate hides System.Action; it carries the gateway whose login
        /// or logout was requested.
        /// </summary>
        public delegate void Action(Xmpp.GatewayType gateway);
        public event Action OnLogoutFromGateway;
        public event Action OnLoginToGateway;
        public SettingsTabPage()
        {
            InitializeComponent();

            imSettings.NormalImage = IMImages.IMSettingsSubTabNormal;
            imSettings.SelectedImage = IMImages.IMSettingsSubTabSelected;
            generalSettings.NormalImage = IMImages.GeneralSettingsSubTabNormal;
            generalSettings.SelectedImage = IMImages.GeneralSettingsSubTabSelected;

            // Opens on the IM sub-tab; passing nulls works because the handler never reads its
            // arguments.
            imSettings_MouseLeftButtonDown(null, null);
            imSettingsPane.OnLoginToGateway += new IMSettingsChildTabPane.Action(imSettingsPane_OnLoginToGateway);
            imSettingsPane.OnLogoutFromGateway += new IMSettingsChildTabPane.Action(imSettingsPane_OnLogoutFromGateway);

        }

        public void StartDetector()
        {
            generalSettingsPane.StartDetector();
        }

        public void  StopDetector()
        {
            generalSettingsPane.StopDetector();
        }

        void imSettingsPane_OnLogoutFromGateway(Xmpp.GatewayType gateway)
        {
            // The null check skips raising the event when no subscriber is attached, since
            // invoking a null delegate would throw.
            if (OnLogoutFromGateway != null)
            {
                OnLogoutFromGateway(gateway);
            }
        }

        void imSettingsPane_OnLoginToGateway(Xmpp.GatewayType gateway)
        {
            if (OnLoginToGateway != null)
            {
                OnLoginToGateway(gateway);
            }

        }


        /// <summary>
        /// Deselects both headers and collapses both panes, so each click handler can then show
        /// exactly one.
        /// </summary>
        private void Reset()
        {
            generalSettings.IsSelected = false;
            imSettings.IsSelected = false;

            generalSettingsPane.Visibility = Visibility.Collapsed;
            imSettingsPane.Visibility = Visibility.Collapsed;
        }

        private void generalSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();

            generalSettings.IsSelected = true;
            generalSettingsPane.Visibility = Visibility.Visible;
        }

        private void imSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();

            imSettings.IsSelected = true;
            imSettingsPane.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Event called by the the MainWindow when the user successfully logged-out from the IM server.
        /// </summary>
        internal void OnUserLoggedOut()
        {
            // Clears the IM pane's gateway state once the user has logged out of the IM server.
            imSettingsPane.Reset();
        }

        /// <summary>
        /// Initiates the login attempts to the all auto-login-enabled gateways.
        /// </summary>
        internal void InitiateAutoLoginGateways()
        {
            imSettingsPane.InitiateAutoLoginGateways();
        }

        internal void UpdateSupportedGateways()
        {
            imSettingsPane.UpdateSupportedGateways();
        }
    }
}
