using Xmpp;

namespace IxleLio.Common.Services.Messenger
{
    /// <summary>
    /// The sign-in details the user keeps for one gateway.
    /// </summary>
    public class GatewaySetting
    {
        #region Properties
        public string UserId { get; set; } = "";

        public string Password { get; set; } = "";

        /// <summary>
        /// Sign in to the gateway on its own after the user signs in.
        /// </summary>
        public bool AutoLogin { get; set; }
        #endregion

        #region Methods
        internal void Reset()
        {
            UserId = "";
            Password = "";
            AutoLogin = false;
        }
        #endregion
    }

    /// <summary>
    /// The user's settings for each gateway. The eight instances live as long as this object, so
    /// callers change them in place.
    /// </summary>
    public class MessengerSettings
    {
        #region Members
        GatewaySetting windowsLive = new GatewaySetting();
        GatewaySetting google = new GatewaySetting();
        GatewaySetting yahoo = new GatewaySetting();
        GatewaySetting skype = new GatewaySetting();
        GatewaySetting aim = new GatewaySetting();
        GatewaySetting icq = new GatewaySetting();
        GatewaySetting twitter = new GatewaySetting();
        GatewaySetting facebook = new GatewaySetting();
        #endregion

        #region Properties
        public GatewaySetting WindowsLive { get { return windowsLive; } }
        public GatewaySetting Google { get { return google; } }
        public GatewaySetting Yahoo { get { return yahoo; } }
        public GatewaySetting Skype { get { return skype; } }
        public GatewaySetting Aim { get { return aim; } }
        public GatewaySetting Icq { get { return icq; } }
        public GatewaySetting Twitter { get { return twitter; } }
        public GatewaySetting Facebook { get { return facebook; } }
        #endregion

        #region Methods
        /// <summary>
        /// Clears the details of all eight gateways.
        /// </summary>
        public void Reset()
        {
            windowsLive.Reset();
            google.Reset();
            yahoo.Reset();
            skype.Reset();
            aim.Reset();
            icq.Reset();
            twitter.Reset();
            facebook.Reset();
        }

        /// <summary>
        /// Does nothing for a gateway without settings (None, VSip, WebDialer).
        /// </summary>
        public void SetAutoLogin(GatewayType gateway, bool autoLogin)
        {
            GatewaySetting setting = GetSetting(gateway);
            if (setting != null)
                setting.AutoLogin = autoLogin;
        }

        /// <summary>
        /// True when both the user id and the password of the gateway are filled in.
        /// </summary>
        public bool AreSettingsConfigured(GatewayType gateway)
        {
            GatewaySetting setting = GetSetting(gateway);
            if (setting == null)
                return false;
            return !string.IsNullOrEmpty(setting.UserId) && !string.IsNullOrEmpty(setting.Password);
        }

        private GatewaySetting GetSetting(GatewayType gateway)
        {
            switch (gateway)
            {
                case GatewayType.WindowsLive:
                    return windowsLive;
                case GatewayType.Google:
                    return google;
                case GatewayType.Yahoo:
                    return yahoo;
                case GatewayType.Skype:
                    return skype;
                case GatewayType.AIM:
                    return aim;
                case GatewayType.Icq:
                    return icq;
                case GatewayType.Twitter:
                    return twitter;
                case GatewayType.Facebook:
                    return facebook;
            }
            return null;
        }
        #endregion
    }
}
