/*
 * Lays out and drives a pane of per-gateway instant-messaging setting items plus one shared
 * settings dialog. The constructor builds nine margin slots and subscribes to events from every
 * item and from the dialog, and UpdateSupportedGateways then places the enabled gateways into
 * those slots in list order. Clicking an item either toggles login, which flips the gateway's
 * auto-login flag and raises OnLoginToGateway or OnLogoutFromGateway, or opens the dialog over a
 * semi-transparent overlay rectangle. Dialog events hide the overlay, may log the gateway out and
 * back in, and persist the IM configuration.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace WelleNo
{
    /// <summary>
    /// Interaction logic for IMSettingsChildTabPane.xaml
    /// </summary>
    public partial class IMSettingsChildTabPane : UserControl
    {
        /// <summary>
        /// Handler type shared by both public events; inside this class the name hides
        /// System.Action, so Action here always means this one-argument gateway delegate.
        /// </summary>
        public delegate void Action(Xmpp.GatewayType gateway);

        /// <summary>
        /// Raised with the gateway when a toggle finds it logged in, and also just before
        /// OnLoginToGateway when updated settings must be applied to a logged-in gateway; nothing
        /// happens if no handler is attached.
        /// </summary>
        public event Action OnLogoutFromGateway;   
        public event Action OnLoginToGateway;

        /// <summary>
        /// Slot margins for a three-by-three grid: left offsets 20, 170 and 320, top offsets 5, 135
        /// and 265, and the third column also keeps a right margin of 20.
        /// </summary>
        Thickness firstItem;
        Thickness secondItem;
        Thickness thirdItem;
        Thickness fourthItem;
        Thickness fifthItem;
        Thickness sixthItem;
        Thickness seventhItem;
        Thickness eighthItem;
        Thickness ninethItem;

        /// <summary>
        /// The nine slots in fill order, row by row: index n is row n / 3 and column n % 3, so
        /// index 4 is the centre slot at (170, 135).
        /// </summary>
        List<Thickness> itemMargins;

        public IMSettingsChildTabPane()
        {
            this.firstItem = new Thickness(20, 5, 0, 0);
            this.secondItem = new Thickness(170, 5, 0, 0);
            this.thirdItem = new Thickness(320, 5, 20, 0);
            this.fourthItem = new Thickness(20, 135, 0, 0);
            this.fifthItem = new Thickness(170, 135, 0, 0);
            this.sixthItem = new Thickness(320, 135, 20, 0);
            this.seventhItem = new Thickness(20, 265, 0, 0);
            this.eighthItem = new Thickness(170, 265, 0, 0);
            this.ninethItem = new Thickness(320, 265, 20, 0);

            this.itemMargins = new List<Thickness>();
            this.itemMargins.Add(this.firstItem);
            this.itemMargins.Add(this.secondItem);
            this.itemMargins.Add(this.thirdItem);
            this.itemMargins.Add(this.fourthItem);
            this.itemMargins.Add(this.fifthItem);
            this.itemMargins.Add(this.sixthItem);
            this.itemMargins.Add(this.seventhItem);
            this.itemMargins.Add(this.eighthItem);
            this.itemMargins.Add(this.ninethItem);

            // Named controls such as settingsUpdateControl and the settings items exist only after
            // this call, so every subscription below must follow it.
            InitializeComponent();

            //  Wire-up the event-handlers for the gateway settings update control...
            this.settingsUpdateControl.OnSettingsUpdated += new SettingsUpdateControl.Action(settingsUpdateControl_OnSettingsUpdated);
            this.settingsUpdateControl.OnSettingsSaved += new SettingsUpdateControl.Action(settingsUpdateControl_OnSettingsSaved);
            this.settingsUpdateControl.OnLoginLogout += new SettingsUpdateControl.Action(settingsUpdateControl_OnLoginLogout);
            this.settingsUpdateControl.OnCloseDialog += new SettingsUpdateControl.CloseDialog(settingsUpdateControl_OnCloseDialog);

            //  Wire-up event-handlers for the gateway settings item controls...
            this.msnSettingsItem.OnLoginOrLogoutGateway += new IMSettingItem.Action(GatewaySettingsItem_OnLoginOrLogoutGateway);
            this.msnSettingsItem.OnUpdateORConfigureSettings += new IMSettingItem.Action(GatewaySettingsItem_OnUpdateORConfigureSettings);

            this.gTalkSettingsItem.OnLoginOrLogoutGateway += new IMSettingItem.Action(GatewaySettingsItem_OnLoginOrLogoutGateway);
            this.gTalkSettingsItem.OnUpdateORConfigureSettings += new IMSettingItem.Action(GatewaySettingsItem_OnUpdateORConfigureSettings);

            this.yahooSettingsItem.OnLoginOrLogoutGateway += new IMSettingItem.Action(GatewaySettingsItem_OnLoginOrLogoutGateway);
            this.yahooSettingsItem.OnUpdateORConfigureSettings += new IMSettingItem.Action(GatewaySettingsItem_OnUpdateORConfigureSettings);

            this.skypeSettingsItem.OnLoginOrLogoutGateway += new IMSettingItem.Action(GatewaySettingsItem_OnLoginOrLogoutGateway);
            this.skypeSettingsItem.OnUpdateORConfigureSettings += new IMSettingItem.Action(GatewaySettingsItem_OnUpdateORConfigureSettings);
            // Skype is hidden here and has no case in UpdateSupportedGateways, so nothing in this
            // class makes it visible again.
            this.skypeSettingsItem.Visibility = Visibility.Hidden;

            this.aolSettingsItem.OnLoginOrLogoutGateway += new IMSettingItem.Action(GatewaySettingsItem_OnLoginOrLogoutGateway);
            this.aolSettingsItem.OnUpdateORConfigureSettings += new IMSettingItem.Action(GatewaySettingsItem_OnUpdateORConfigureSettings);

            this.icqSettingsItem.OnLoginOrLogoutGateway += new IMSettingItem.Action(GatewaySettingsItem_OnLoginOrLogoutGateway);
            this.icqSettingsItem.OnUpdateORConfigureSettings += new IMSettingItem.Action(GatewaySettingsItem_OnUpdateORConfigureSettings);

            this.twitterSettingsItem.OnLoginOrLogoutGateway += new IMSettingItem.Action(GatewaySettingsItem_OnLoginOrLogoutGateway);
            this.twitterSettingsItem.OnUpdateORConfigureSettings += new IMSettingItem.Action(GatewaySettingsItem_OnUpdateORConfigureSettings);

			this.facebookSettingsItem.OnLoginOrLogoutGateway += new IMSettingItem.Action(GatewaySettingsItem_OnLoginOrLogoutGateway);
			this.facebookSettingsItem.OnUpdateORConfigureSettings += new IMSettingItem.Action(GatewaySettingsItem_OnUpdateORConfigureSettings);
			// Visible only until UpdateSupportedGateways runs, which hides it unless Facebook is
			// an enabled gateway.
			this.facebookSettingsItem.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Call after construction whenever the supported gateway list may have changed; it hides
        /// every item except Skype, then shows only the enabled gateways, in the order the list
        /// gives them.
        /// </summary>
        public void UpdateSupportedGateways()
        {
            //  Hide all the Gateway settings items and show them back only if they are supported...
            this.gTalkSettingsItem.Visibility = Visibility.Hidden;
            this.msnSettingsItem.Visibility = Visibility.Hidden;
            this.icqSettingsItem.Visibility = Visibility.Hidden;
            this.yahooSettingsItem.Visibility = Visibility.Hidden;
            this.aolSettingsItem.Visibility = Visibility.Hidden;
            this.twitterSettingsItem.Visibility = Visibility.Hidden;
			this.facebookSettingsItem.Visibility = Visibility.Hidden;

            // Counts the enabled gateways seen so far and picks the next slot; for example, with
            // Google enabled, Yahoo disabled and Twitter enabled, Google gets slot 0 at (20, 5)
            // and Twitter gets slot 1 at (170, 5).
            int nextItemToArrange = 0;


            DraveRo.WebDialerUtils.SupportedGatewayServices supportedGatewaysInstance = DraveRo.WebDialerUtils.SupportedGatewayServices.GetInstance();

            foreach (DraveRo.WebDialerUtils.GatewayDetails gatewayDetails in supportedGatewaysInstance.SupportedGateways)
            {
                if (gatewayDetails.Enabled)
                {
                    switch (gatewayDetails.Gateway)
                    {
                        case Xmpp.GatewayType.Google:
                            {
                                this.gTalkSettingsItem.Margin = this.itemMargins[nextItemToArrange];
                                this.gTalkSettingsItem.Visibility = Visibility.Visible;
                            }
                            break;

                        case Xmpp.GatewayType.WindowsLive:
                            {
                                this.msnSettingsItem.Margin = this.itemMargins[nextItemToArrange];
                                this.msnSettingsItem.Visibility = Visibility.Visible;
                            }
                            break;

                        case Xmpp.GatewayType.Icq:
                            {
                                this.icqSettingsItem.Margin = this.itemMargins[nextItemToArrange];
                                this.icqSettingsItem.Visibility = Visibility.Visible;
                            }
                            break;

                        case Xmpp.GatewayType.Yahoo:
                            {
                                this.yahooSettingsItem.Margin = this.itemMargins[nextItemToArrange];
                                this.yahooSettingsItem.Visibility = Visibility.Visible;
                            }
                            break;

                        case Xmpp.GatewayType.AIM:
                            {
                                this.aolSettingsItem.Margin = this.itemMargins[nextItemToArrange];
                                this.aolSettingsItem.Visibility = Visibility.Visible;
                            }
                            break;

                        case Xmpp.GatewayType.Twitter:
                            {
                                this.twitterSettingsItem.Margin = this.itemMargins[nextItemToArrange];
                                this.twitterSettingsItem.Visibility = Visibility.Visible;
                            }
                            break;

                        case Xmpp.GatewayType.Facebook:
							{
								this.facebookSettingsItem.Margin = this.itemMargins[nextItemToArrange];
								this.facebookSettingsItem.Visibility = Visibility.Visible;
							}
							break;
                    }
                    // Incremented for every enabled gateway, including one with no case above such
                    // as Skype, which then takes a slot without showing anything; a tenth enabled
                    // gateway would index past the nine slots and throw
                    // ArgumentOutOfRangeException.
                    ++nextItemToArrange;
                }
            }
        }


        #region Gateway Settings Item Event Handlers

        /// <summary>
        /// Opens the shared dialog for the clicked gateway and shows the overlay rectangle with it;
        /// settingsAlphBlendingRectangle_MouseLeftButtonDown hides both again. Focus moves through
        /// the pane to the dialog and then to its user-name field.
        /// </summary>
        void GatewaySettingsItem_OnUpdateORConfigureSettings(Xmpp.GatewayType gateway)
        {
            settingsUpdateControl.Gateway = gateway;
            settingsUpdateControl.Visibility = Visibility.Visible;
            settingsAlphBlendingRectangle.Visibility = Visibility.Visible;
            this.Focus();
            settingsUpdateControl.Focus();
            settingsUpdateControl.FocusToUserName();
        }

        /// <summary>
        /// Is triggered when the user clicks on the TOGGLE button for a gateway
        /// </summary>
        /// <param name="gateway"></param>
        void GatewaySettingsItem_OnLoginOrLogoutGateway(Xmpp.GatewayType gateway)
        {
            // The current service status decides the direction: a logged-in gateway is logged out
            // and loses auto-login, and any other status counts as logged out and leads to a login
            // with auto-login set.
            IxleLio.Common.Services.Messenger.Services msgrServices = IxleLio.Common.Services.Messenger.Services.GetInstance();

            if (msgrServices.GetServiceStatus(gateway) == IxleLio.Common.Services.Messenger.Services.ServiceStatus.LoggedIn)
            {
                IxleLio.Configuration.GlobalConfiguration.GatewaySettings.SetAutoLogin(gateway, false);

                if (OnLogoutFromGateway != null)
                {
                    OnLogoutFromGateway(gateway);
                }
            }
            else
            {
                IxleLio.Configuration.GlobalConfiguration.GatewaySettings.SetAutoLogin(gateway, true);
                
                if (OnLoginToGateway != null)
                {
                    OnLoginToGateway(gateway);
                }
            }
        }

        #endregion


        #region Settings Update Control Event Handlers

        /// <summary>
        /// Handles the dialog's login/logout request. It hides only the overlay and leaves the
        /// dialog's own visibility unchanged, starts the matching item's animation, and then
        /// toggles the same way as the item handler.
        /// </summary>
        void settingsUpdateControl_OnLoginLogout(Xmpp.GatewayType gateway)
        {
            settingsAlphBlendingRectangle.Visibility = Visibility.Hidden;
            
            //  Connecting...
            switch (gateway)
            {
                case Xmpp.GatewayType.WindowsLive:
                    {
                        this.msnSettingsItem.BeginAnimation();
                    }
                    break;
                case Xmpp.GatewayType.Google:
                    {   
                        this.gTalkSettingsItem.BeginAnimation();
                    }
                    break;
                case Xmpp.GatewayType.Yahoo:
                    {
                        this.yahooSettingsItem.BeginAnimation();
                    }
                    break;
                // Unlike UpdateSupportedGateways, Skype has a case here, so its hidden item still
                // animates.
                case Xmpp.GatewayType.Skype:
                    {
                        this.skypeSettingsItem.BeginAnimation();
                    }
                    break;
                case Xmpp.GatewayType.AIM:
                    {
                        this.aolSettingsItem.BeginAnimation();
                    }
                    break;
                case Xmpp.GatewayType.Icq:
                    {
                        this.icqSettingsItem.BeginAnimation();
                    }
                    break;
                case Xmpp.GatewayType.Twitter:
                    {
                        this.twitterSettingsItem.BeginAnimation();
                    }
                    break;
                case Xmpp.GatewayType.Facebook:
                    {
                        this.facebookSettingsItem.BeginAnimation();
                    }
                    break;
            }



            //  Login or Logout the selected gateway...
            IxleLio.Common.Services.Messenger.Services im = IxleLio.Common.Services.Messenger.Services.GetInstance();
            if (im.GetServiceStatus(gateway) == IxleLio.Common.Services.Messenger.Services.ServiceStatus.LoggedIn)
            {
                IxleLio.Configuration.GlobalConfiguration.GatewaySettings.SetAutoLogin(gateway, false);

                if (OnLogoutFromGateway != null)
                {
                    OnLogoutFromGateway(gateway);
                }
            }
            else
            {
                IxleLio.Configuration.GlobalConfiguration.GatewaySettings.SetAutoLogin(gateway, true);

                // Unlike the item toggle, this path runs SaveConfigurations before raising
                // OnLoginToGateway, so the values entered in the dialog are saved before any login
                // handler runs.
                DraveRo.Configuration.IMConfigurations imConfigurations = DraveRo.Configuration.IMConfigurations.GetInstance();
                imConfigurations.SaveConfigurations();
                
                if (OnLoginToGateway != null)
                {
                    OnLoginToGateway(gateway);
                }
            }
        }

        /// <summary>
        /// Applies edited settings: a logged-in gateway is logged out and back in so the new
        /// settings take effect, and a gateway that is not logged in stays logged out. The
        /// configuration is saved in both cases, after any relogin.
        /// </summary>
        void settingsUpdateControl_OnSettingsUpdated(Xmpp.GatewayType gateway)
        {
            settingsAlphBlendingRectangle.Visibility = Visibility.Hidden;

            //  Login the gateway to reflect the updated settings...
            IxleLio.Common.Services.Messenger.Services im = IxleLio.Common.Services.Messenger.Services.GetInstance();
            if (im.GetServiceStatus(gateway) == IxleLio.Common.Services.Messenger.Services.ServiceStatus.LoggedIn)
            {
                if (OnLogoutFromGateway != null)
                {
                    OnLogoutFromGateway(gateway);
                }

                if (OnLoginToGateway != null)
                {
                    OnLoginToGateway(gateway);
                }
            }

            DraveRo.Configuration.IMConfigurations imConfigurations = DraveRo.Configuration.IMConfigurations.GetInstance();
            imConfigurations.SaveConfigurations();
        }

        /// <summary>
        /// Saves the configuration without touching the gateway's connection state.
        /// </summary>
        void settingsUpdateControl_OnSettingsSaved(Xmpp.GatewayType gateway)
        {
            settingsAlphBlendingRectangle.Visibility = Visibility.Hidden;

            DraveRo.Configuration.IMConfigurations imConfigurations = DraveRo.Configuration.IMConfigurations.GetInstance();
            imConfigurations.SaveConfigurations();
        }

        /// <summary>
        /// Reuses the overlay click handler; both arguments are null, which is harmless because
        /// that handler never reads them.
        /// </summary>
        void settingsUpdateControl_OnCloseDialog()
        {
            settingsAlphBlendingRectangle_MouseLeftButtonDown(null, null);
        }

        /// <summary>
        /// Dismisses the dialog by hiding both the overlay and the dialog.
        /// </summary>
        void settingsAlphBlendingRectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            settingsAlphBlendingRectangle.Visibility = Visibility.Hidden;
            settingsUpdateControl.Visibility = Visibility.Hidden;
        }

        #endregion

        /// <summary>
        /// Resets all eight items, including the hidden Skype one.
        /// </summary>
        internal void Reset()
        {
            this.msnSettingsItem.Reset();
            this.gTalkSettingsItem.Reset();
            this.yahooSettingsItem.Reset();
            this.skypeSettingsItem.Reset();
            this.aolSettingsItem.Reset();
            this.icqSettingsItem.Reset();
            this.twitterSettingsItem.Reset();
            this.facebookSettingsItem.Reset();
        }

        /// <summary>
        /// Only the Twitter and Facebook items start auto-login here; this method triggers no other
        /// gateway.
        /// </summary>
        internal void InitiateAutoLoginGateways()
        {
            this.twitterSettingsItem.InitiateAutoLogin();
            this.facebookSettingsItem.InitiateAutoLogin();
        }
    }
}
