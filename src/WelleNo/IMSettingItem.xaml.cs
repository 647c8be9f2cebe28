using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using IxleLio.Configuration;

namespace WelleNo
{
    /// <summary>
    /// A tile of the IM settings pane for one gateway: its logo, a link that opens the gateway's
    /// settings and a toggle that logs it in or out. Nothing raises an event when a gateway's
    /// status changes, so the tile reads Services.GetServiceStatus(Gateway) on a timer.
    /// </summary>
    public partial class IMSettingItem : UserControl
    {
        #region Public Events
        /// <summary>
        /// Handlers receive the gateway of the tile.
        /// </summary>
        public delegate void Action(Xmpp.GatewayType gateway);

        public event Action OnLoginOrLogoutGateway;
        public event Action OnUpdateORConfigureSettings;
        #endregion

        #region Private Fields
        private Xmpp.GatewayType gateway = Xmpp.GatewayType.None;
        private DispatcherTimer statusTimer;
        private bool connecting = false;
        /// <summary>
        /// The status when the "connecting" animation began; the animation stops once it differs.
        /// </summary>
        private IxleLio.Common.Services.Messenger.Services.ServiceStatus statusAtConnecting;
        /// <summary>
        /// Seconds the animation has run: a refused login leaves the status as it was, so the
        /// animation also stops after ConnectingTimeout seconds.
        /// </summary>
        private int connectingSeconds;
        private const int ConnectingTimeout = 30;
        #endregion

        #region Public Properties
        /// <summary>
        /// Set on each tile in IMSettingsChildTabPane.xaml; chooses the logo.
        /// </summary>
        public Xmpp.GatewayType Gateway
        {
            get
            {
                return gateway;
            }
            set
            {
                gateway = value;
                UpdateGatewayImage();
                UpdateView();
            }
        }
        #endregion

        #region Public Constructor
        public IMSettingItem()
        {
            InitializeComponent();
            this.progressControl.StopAnimating();

            statusTimer = new DispatcherTimer();
            statusTimer.Interval = new TimeSpan(0, 0, 1);
            statusTimer.Tick += new EventHandler(statusTimer_Tick);
            statusTimer.Start();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Shows the "connecting" animation until the gateway's status changes, ConnectingTimeout
        /// seconds pass or Reset is called.
        /// </summary>
        public void BeginAnimation()
        {
            connectingSeconds = 0;
            statusAtConnecting = IxleLio.Common.Services.Messenger.Services.GetInstance().GetServiceStatus(gateway);
            connecting = true;
            this.progressControl.BeginAnimating();
        }

        /// <summary>
        /// Stops the animation and shows the logged-out look (the user has logged out).
        /// </summary>
        public void Reset()
        {
            connecting = false;
            this.progressControl.StopAnimating();
            this.lblStatus.Content = "Not logged in";
            this.lblLoginLogout.Content = "Log In";
        }

        /// <summary>
        /// Logs the gateway in when its stored AutoLogin is set and its credentials are configured.
        /// </summary>
        public void InitiateAutoLogin()
        {
            if (IsAutoLoginSet()
                && GlobalConfiguration.GatewaySettings.AreSettingsConfigured(gateway)
                && IxleLio.Common.Services.Messenger.Services.GetInstance().GetServiceStatus(gateway) != IxleLio.Common.Services.Messenger.Services.ServiceStatus.LoggedIn)
            {
                BeginAnimation();
                if (OnLoginOrLogoutGateway != null)
                {
                    OnLoginOrLogoutGateway(gateway);
                }
            }
        }
        #endregion

        #region Private Methods
        private void UpdateGatewayImage()
        {
            switch (gateway)
            {
                case Xmpp.GatewayType.WindowsLive:
                    this.imgGateway.Source = IMImages.HotmailSettings;
                    break;
                case Xmpp.GatewayType.Google:
                    this.imgGateway.Source = IMImages.GoogleSettings;
                    break;
                case Xmpp.GatewayType.Yahoo:
                    this.imgGateway.Source = IMImages.YahooSettings;
                    break;
                case Xmpp.GatewayType.Skype:
                    this.imgGateway.Source = IMImages.SkypeSettings;
                    break;
                case Xmpp.GatewayType.AIM:
                    this.imgGateway.Source = IMImages.AOLSettings;
                    break;
                case Xmpp.GatewayType.Icq:
                    this.imgGateway.Source = IMImages.ICQSettings;
                    break;
                case Xmpp.GatewayType.Twitter:
                    this.imgGateway.Source = IMImages.TwitterSettings;
                    break;
                case Xmpp.GatewayType.Facebook:
                    this.imgGateway.Source = IMImages.FacebookSettings;
                    break;
            }
        }

        private bool IsAutoLoginSet()
        {
            switch (gateway)
            {
                case Xmpp.GatewayType.WindowsLive:
                    return GlobalConfiguration.GatewaySettings.WindowsLive.AutoLogin;
                case Xmpp.GatewayType.Google:
                    return GlobalConfiguration.GatewaySettings.Google.AutoLogin;
                case Xmpp.GatewayType.Yahoo:
                    return GlobalConfiguration.GatewaySettings.Yahoo.AutoLogin;
                case Xmpp.GatewayType.Skype:
                    return GlobalConfiguration.GatewaySettings.Skype.AutoLogin;
                case Xmpp.GatewayType.AIM:
                    return GlobalConfiguration.GatewaySettings.Aim.AutoLogin;
                case Xmpp.GatewayType.Icq:
                    return GlobalConfiguration.GatewaySettings.Icq.AutoLogin;
                case Xmpp.GatewayType.Twitter:
                    return GlobalConfiguration.GatewaySettings.Twitter.AutoLogin;
                case Xmpp.GatewayType.Facebook:
                    return GlobalConfiguration.GatewaySettings.Facebook.AutoLogin;
            }
            return false;
        }

        /// <summary>
        /// Shows the gateway's status; the toggle is offered only once the gateway's settings are
        /// configured (until then the settings panel's Log In button logs it in).
        /// </summary>
        private void UpdateView()
        {
            IxleLio.Common.Services.Messenger.Services.ServiceStatus status = IxleLio.Common.Services.Messenger.Services.GetInstance().GetServiceStatus(gateway);

            if (connecting && (status != statusAtConnecting || connectingSeconds > ConnectingTimeout))
            {
                connecting = false;
                this.progressControl.StopAnimating();
            }

            if (status == IxleLio.Common.Services.Messenger.Services.ServiceStatus.LoggedIn)
            {
                this.lblStatus.Content = "Logged in";
                this.lblLoginLogout.Content = "Log Out";
            }
            else
            {
                this.lblStatus.Content = connecting ? "Connecting..." : "Not logged in";
                this.lblLoginLogout.Content = "Log In";
            }

            this.lblLoginLogout.Visibility = GlobalConfiguration.GatewaySettings.AreSettingsConfigured(gateway) ? Visibility.Visible : Visibility.Collapsed;
        }

        void statusTimer_Tick(object sender, EventArgs e)
        {
            connectingSeconds++;
            UpdateView();
        }

        private void lblConfigure_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OnUpdateORConfigureSettings != null)
            {
                OnUpdateORConfigureSettings(gateway);
            }
        }

        private void lblLoginLogout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BeginAnimation();
            if (OnLoginOrLogoutGateway != null)
            {
                OnLoginOrLogoutGateway(gateway);
            }
        }
        #endregion
    }
}
