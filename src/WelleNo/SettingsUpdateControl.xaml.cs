/*
 * Edits the account id and password for one chat gateway, chosen through the Gateway property,
 * against the shared GlobalConfiguration.GatewaySettings store. Setting Gateway fills the fields
 * from the stored values and shows either the Save button (settings already configured) or the
 * log-in button. Either button, or Return in the password box, runs the same checks in order:
 * non-empty id, non-empty password, then a per-gateway pattern on the id. It then writes the
 * fields back into the store, hides the control and raises an event carrying the gateway. The
 * message popup is a hint shown when '@' is typed for the Facebook gateway, and most other input
 * or clicks hide it again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxleLio.Configuration;
using System;

namespace WelleNo
{
    public partial class SettingsUpdateControl : UserControl
    {
        #region Public Events
        /// <summary>
        /// Custom delegate for the three gateway events. Inside this class the name Action refers
        /// to it rather than System.Action, so handlers receive the gateway being edited.
        /// </summary>
        public delegate void Action(Xmpp.GatewayType gateway);
        /// <summary>
        /// Takes no arguments and is raised only from the close button.
        /// </summary>
        public delegate void CloseDialog();

        /// <summary>
        /// Raised after a Save whose id or password differed from the stored values, provided a
        /// handler is attached.
        /// </summary>
        public event Action OnSettingsUpdated;
        /// <summary>
        /// Raised after the log-in button, or Return while that button is shown, stores the
        /// credentials. Unlike Save, it fires whether or not they changed.
        /// </summary>
        public event Action OnLoginLogout;
        /// <summary>
        /// Raised after a Save that stored nothing new. It is also raised after a changed Save when
        /// OnSettingsUpdated has no handler.
        /// </summary>
        public event Action OnSettingsSaved;
        public event CloseDialog OnCloseDialog;
        #endregion

        #region Private Fields
        /// <summary>
        /// Cleared at the start of each SaveSettings, so it tells only whether the latest save
        /// changed the stored credentials.
        /// </summary>
        private bool settingsChanged = false;
        #endregion

        #region Public Fields
        /// <summary>
        /// Backing value for Gateway. Writing it directly skips UpdateView, so the label, fields
        /// and buttons keep showing the previous gateway until Gateway itself is set.
        /// </summary>
        public Xmpp.GatewayType gateway;
        #endregion

        #region Public Properties
        public Xmpp.GatewayType Gateway
        {
            get
            {
                return gateway;
            }
            // Each assignment, even of the same value, reloads the form from the store and
            // discards anything typed but not saved.
            set
            {
                gateway = value;
                UpdateView();
            }
        }
        #endregion

        #region Public Constructor
        public SettingsUpdateControl()
        {
            InitializeComponent();
            // The hint popup starts hidden. Only the '@' check in txtUserName_PreviewTextInput
            // shows it.
            this.messagePopup.Visibility = Visibility.Hidden;
            // The close button is an ImageButton with its own Click delegate, so it is wired here
            // in code rather than through the routed handlers the other buttons use.
            this.btnClose.OnClick += new ImageButton.Click(this.btnClose_OnClick);
        }

        /// <summary>
        /// Hides the hint and asks the host to close. Nothing is saved, and the typed text stays in
        /// the fields until the next UpdateView.
        /// </summary>
        private void btnClose_OnClick()
        {
            this.messagePopup.Visibility = Visibility.Hidden;
            if (OnCloseDialog != null)
            {
                OnCloseDialog();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Resets the form for the current gateway. The Save or log-in choice comes from
        /// AreSettingsConfigured, so exactly one of the two buttons is visible after this runs, and
        /// txtPassword_KeyUp relies on that.
        /// </summary>
        private void UpdateView()
        {
            this.txtNote.Visibility = Visibility.Hidden;
            this.messagePopup.Visibility = Visibility.Hidden;
            if (GlobalConfiguration.GatewaySettings.AreSettingsConfigured(gateway))
            {
                this.btnSave.Visibility = Visibility.Visible;
                this.btnLogInout.Visibility = Visibility.Hidden;
            }
            else
            {
                this.btnSave.Visibility = Visibility.Hidden;
                this.btnLogInout.Visibility = Visibility.Visible;
            }
            // For None the fields are cleared rather than loaded, because SaveSettings keeps no
            // credentials for it. The label uses the company name from CommandLine.
            if (gateway == Xmpp.GatewayType.None)
            {
                this.txtUserName.Text = string.Empty;
                this.txtPassword.Password = string.Empty;
                this.lblGateway.Content = CommandLine.GetInstance().CompanyName + " Settings";
            }
            else if (gateway == Xmpp.GatewayType.WindowsLive)
            {
                // Null stored values become empty strings, so the boxes never hold null. The same
                // mapping repeats for each gateway below.
                this.txtUserName.Text = string.IsNullOrEmpty(GlobalConfiguration.GatewaySettings.WindowsLive.UserId) ? string.Empty : GlobalConfiguration.GatewaySettings.WindowsLive.UserId;
                this.txtPassword.Password = string.IsNullOrEmpty(GlobalConfiguration.GatewaySettings.WindowsLive.Password) ? string.Empty : GlobalConfiguration.GatewaySettings.WindowsLive.Password;
				this.lblGateway.Content = "MSN Settings";
			}
			else if (gateway == Xmpp.GatewayType.Google)
			{
				this.txtUserName.Text = string.IsNullOrEmpty(GlobalConfiguration.GatewaySettings.Google.UserId) ? string.Empty : GlobalConfiguration.GatewaySettings.Google.UserId;
				this.txtPassword.Password = string.IsNullOrEmpty(GlobalConfiguration.GatewaySettings.Google.Password) ? string.Empty : GlobalConfiguration.GatewaySettings.Google.Password;
				this.lblGateway.Content = "GTalk Settings";
			}
			else if (gateway == Xmpp.GatewayType.Yahoo)
			{
				this.txtUserName.Text = string.IsNullOrEmpty(GlobalConfiguration.GatewaySettings.Yahoo.UserId) ? string.Empty : GlobalConfiguration.GatewaySettings.Yahoo.UserId;
				this.txtPassword.Password = string.IsNullOrEmpty(GlobalConfiguration.GatewaySettings.Yahoo.Password) ? string.Empty : GlobalConfiguration.GatewaySettings.Yahoo.Password;
				this.lblGateway.Content = "Yahoo Settings";
			}
			else if (gateway == Xmpp.GatewayType.Skype)
			{
				this.txtUserName.Text = string.IsNullOrEmpty(GlobalConfiguration.GatewaySettings.Skype.UserId) ? string.Empty : GlobalConfiguration.GatewaySettings.Skype.UserId;
				this.txtPassword.Password = string.IsNullOrEmpty(GlobalConfiguration.GatewaySettings.Skype.Password) ? string.Empty : GlobalConfiguration.GatewaySettings.Skype.Password;
				this.lblGateway.Content = "Skype Settings";
			}
			else if (gateway == Xmpp.GatewayType.AIM)
			{
				this.txtUserName.Text = string.IsNullOrEmpty(GlobalConfiguration.GatewaySettings.Aim.UserId) ? string.Empty : GlobalConfiguration.GatewaySettings.Aim.UserId;
				this.txtPassword.Password = string.IsNullOrEmpty(GlobalConfiguration.GatewaySettings.Aim.Password) ? string.Empty : GlobalConfiguration.GatewaySettings.Aim.Password;
				this.lblGateway.Content = "AOL Settings";
			}
			else if (gateway == Xmpp.GatewayType.Icq)
			{
				this.txtUserName.Text = string.IsNullOrEmpty(GlobalConfiguration.GatewaySettings.Icq.UserId) ? string.Empty : GlobalConfiguration.GatewaySettings.Icq.UserId;
				this.txtPassword.Password = string.IsNullOrEmpty(GlobalConfiguration.GatewaySettings.Icq.Password) ? string.Empty : GlobalConfiguration.GatewaySettings.Icq.Password;
				this.lblGateway.Content = "ICQ Settings";
			}
			else if (gateway == Xmpp.GatewayType.Twitter)
			{
				this.txtUserName.Text = string.IsNullOrEmpty(GlobalConfiguration.GatewaySettings.Twitter.UserId) ? string.Empty : GlobalConfiguration.GatewaySettings.Twitter.UserId;
				this.txtPassword.Password = string.IsNullOrEmpty(GlobalConfiguration.GatewaySettings.Twitter.Password) ? string.Empty : GlobalConfiguration.GatewaySettings.Twitter.Password;
				this.lblGateway.Content = "Twitter Settings";
			}
			else if (gateway == Xmpp.GatewayType.Facebook)
			{
				this.txtUserName.Text = string.IsNullOrEmpty(GlobalConfiguration.GatewaySettings.Facebook.UserId) ? string.Empty : GlobalConfiguration.GatewaySettings.Facebook.UserId;
				this.txtPassword.Password = string.IsNullOrEmpty(GlobalConfiguration.GatewaySettings.Facebook.Password) ? string.Empty : GlobalConfiguration.GatewaySettings.Facebook.Password;
				this.lblGateway.Content = "Facebook Settings";
				// Only this gateway shows the note; the top of the method hid it for all others.
				this.txtNote.Visibility = Visibility.Visible;
			}
            // A gateway value that matches no branch leaves the fields and label as they were,
            // although the buttons and the note were still reset above.
            this.txtUserName.Focus();
        }

        /// <summary>
        /// Puts focus in the id box with the caret at the start, for a host that has just shown the
        /// control.
        /// </summary>
        public void FocusToUserName()
        {
            txtUserName.Focus();
            txtUserName.SelectionStart = 0;                       
            txtUserName.CaretIndex = 0;
            txtUserName.Focus();
        }

        /// <summary>
        /// The checks stop at the first failure with a message box and leave the control visible so
        /// the input can be corrected. For example, with id 'x' and password 'p' already stored,
        /// saving the same pair leaves settingsChanged false and raises OnSettingsSaved. Changing
        /// the password to 'q' sets it true and raises OnSettingsUpdated.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            this.messagePopup.Visibility = Visibility.Hidden;
            if (string.IsNullOrEmpty(this.txtUserName.Text))
            {
                MessageBox.Show("Enter the account id.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                return;
            }
            else if (string.IsNullOrEmpty(this.txtPassword.Password))
            {
                MessageBox.Show("Enter the password.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                return;
            }
            else if (!ValidateUserName(this.txtUserName.Text))
            {
                return;
            }
            // SaveSettings must run before the event is chosen, because it is what sets
            // settingsChanged.
            SaveSettings();
            // The control hides itself, and the host decides what happens next through the events.
            this.Visibility = Visibility.Hidden;
            if (OnSettingsUpdated != null && this.settingsChanged)
            {
                this.OnSettingsUpdated(gateway);
            }
            else if (OnSettingsSaved != null)
            {
                this.OnSettingsSaved(gateway);
            }
        }

        /// <summary>
        /// Uses the same validation and save as btnSave_Click, but always reports through
        /// OnLoginLogout and ignores settingsChanged.
        /// </summary>
        private void btnLogInout_Click(object sender, RoutedEventArgs e)
        {
            this.messagePopup.Visibility = Visibility.Hidden;
            if (string.IsNullOrEmpty(this.txtUserName.Text))
            {
                MessageBox.Show("Enter the account id.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                return;
            }
            else if (string.IsNullOrEmpty(this.txtPassword.Password))
            {
                MessageBox.Show("Enter the password.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                return;
            }
            else if (!ValidateUserName(this.txtUserName.Text))
            {
                return;
            }
            SaveSettings();
            this.Visibility = Visibility.Hidden;
            if (this.OnLoginLogout != null)
            {
                this.OnLoginLogout(gateway);
            }
        }

        /// <summary>
        /// Returns true when the id fits the pattern for the current gateway. Otherwise it shows a
        /// warning and returns false. Twitter, and any value without a branch, skips the check and
        /// is accepted.
        /// </summary>
        private bool ValidateUserName(string userName)
        {
            System.Text.RegularExpressions.Regex eRegex;
            if (gateway == Xmpp.GatewayType.None)
            {
                // Digits only. The star would also accept an empty string, but both callers reject
                // empty ids before calling.
                eRegex = new System.Text.RegularExpressions.Regex(@"(^[0-9]*$)");
                if (!eRegex.IsMatch(userName))
                {
                    MessageBox.Show("Invalid phone number provided.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            else if (gateway == Xmpp.GatewayType.WindowsLive)
            {
                eRegex = new System.Text.RegularExpressions.Regex(@"^[A-Za-z0-9._%-]+@[A-Za-z0-9._%-]+\.[A-Za-z]{2,}$");
                if (!eRegex.IsMatch(userName))
                {
                    MessageBox.Show("Invalid email address provided.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            else if (gateway == Xmpp.GatewayType.Google)
            {
                // One to forty characters from letters, digits and '.', '_', '%', '-'. '@' is not
                // allowed, so a full e-mail address fails, and a 41-character id fails on length.
                // The branches below use the same pattern.
                eRegex = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9._%-]{1,40}$");
                if (!eRegex.IsMatch(userName))
                {
                    MessageBox.Show("Invalid GTalk id provided.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            else if (gateway == Xmpp.GatewayType.Yahoo)
            {
                eRegex = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9._%-]{1,40}$");
                if (!eRegex.IsMatch(userName))
                {
                    MessageBox.Show("Invalid Yahoo! id provided.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            else if (gateway == Xmpp.GatewayType.Skype)
            {
                eRegex = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9._%-]{1,40}$");
                if (!eRegex.IsMatch(userName))
                {
                    MessageBox.Show("Invalid Skype name provided.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            else if (gateway == Xmpp.GatewayType.AIM)
            {
                eRegex = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9._%-]{1,40}$");
                if (!eRegex.IsMatch(userName))
                {
                    MessageBox.Show("Invalid AIM screen name provided.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            else if (gateway == Xmpp.GatewayType.Icq)
            {
                eRegex = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9._%-]{1,40}$");
                if (!eRegex.IsMatch(userName))
                {
                    MessageBox.Show("Invalid ICQ address provided.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            else if (gateway == Xmpp.GatewayType.Facebook)
            {
                // Same pattern as above. The '@' key is also blocked while typing by
                // txtUserName_PreviewTextInput.
                eRegex = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9._%-]{1,40}$");
                if (!eRegex.IsMatch(userName))
                {
                    MessageBox.Show("Invalid Facebook Id provided.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the two fields into the store entry for the current gateway and records whether
        /// either value differed from what was there. For None nothing is stored, so
        /// settingsChanged stays false. The comparison is ordinal string equality, so a change of
        /// letter case counts as a change.
        /// </summary>
        private void SaveSettings()
        {
            // Reset first so that a change from an earlier save does not carry over.
            this.settingsChanged = false;
            if (gateway == Xmpp.GatewayType.None)
            {
            }
            else if (gateway == Xmpp.GatewayType.WindowsLive)
            {
                // Compared before the assignment below. If the order were reversed, the values
                // would always be equal.
                if (GlobalConfiguration.GatewaySettings.WindowsLive.UserId != this.txtUserName.Text
                    || GlobalConfiguration.GatewaySettings.WindowsLive.Password != this.txtPassword.Password)
                {
                    this.settingsChanged = true;
                }
                GlobalConfiguration.GatewaySettings.WindowsLive.UserId = this.txtUserName.Text;
                GlobalConfiguration.GatewaySettings.WindowsLive.Password = this.txtPassword.Password;
            }
            else if (gateway == Xmpp.GatewayType.Google)
            {
                if (GlobalConfiguration.GatewaySettings.Google.UserId != this.txtUserName.Text
                    || GlobalConfiguration.GatewaySettings.Google.Password != this.txtPassword.Password)
                {
                    this.settingsChanged = true;
                }
                GlobalConfiguration.GatewaySettings.Google.UserId = this.txtUserName.Text;
                GlobalConfiguration.GatewaySettings.Google.Password = this.txtPassword.Password;
            }
            else if (gateway == Xmpp.GatewayType.Yahoo)
            {
                if (GlobalConfiguration.GatewaySettings.Yahoo.UserId != this.txtUserName.Text
                    || GlobalConfiguration.GatewaySettings.Yahoo.Password != this.txtPassword.Password)
                {
                    this.settingsChanged = true;
                }
                GlobalConfiguration.GatewaySettings.Yahoo.UserId = this.txtUserName.Text;
                GlobalConfiguration.GatewaySettings.Yahoo.Password = this.txtPassword.Password;
            }
            else if (gateway == Xmpp.GatewayType.Skype)
            {
                if (GlobalConfiguration.GatewaySettings.Skype.UserId != this.txtUserName.Text
                    || GlobalConfiguration.GatewaySettings.Skype.Password != this.txtPassword.Password)
                {
                    this.settingsChanged = true;
                }
                GlobalConfiguration.GatewaySettings.Skype.UserId = this.txtUserName.Text;
                GlobalConfiguration.GatewaySettings.Skype.Password = this.txtPassword.Password;
            }
            else if (gateway == Xmpp.GatewayType.AIM)
            {
                if (GlobalConfiguration.GatewaySettings.Aim.UserId != this.txtUserName.Text
                    || GlobalConfiguration.GatewaySettings.Aim.Password != this.txtPassword.Password)
                {
                    this.settingsChanged = true;
                }
                GlobalConfiguration.GatewaySettings.Aim.UserId = this.txtUserName.Text;
                GlobalConfiguration.GatewaySettings.Aim.Password = this.txtPassword.Password;
            }
            else if (gateway == Xmpp.GatewayType.Icq)
            {
                if (GlobalConfiguration.GatewaySettings.Icq.UserId != this.txtUserName.Text
                    || GlobalConfiguration.GatewaySettings.Icq.Password != this.txtPassword.Password)
                {
                    this.settingsChanged = true;
                }
                GlobalConfiguration.GatewaySettings.Icq.UserId = this.txtUserName.Text;
                GlobalConfiguration.GatewaySettings.Icq.Password = this.txtPassword.Password;
            }
            else if (gateway == Xmpp.GatewayType.Twitter)
            {
                if (GlobalConfiguration.GatewaySettings.Twitter.UserId != this.txtUserName.Text
                    || GlobalConfiguration.GatewaySettings.Twitter.Password != this.txtPassword.Password)
                {
                    this.settingsChanged = true;
                }
                GlobalConfiguration.GatewaySettings.Twitter.UserId = this.txtUserName.Text;
                GlobalConfiguration.GatewaySettings.Twitter.Password = this.txtPassword.Password;
            }
            else if (gateway == Xmpp.GatewayType.Facebook)
            {
                if (GlobalConfiguration.GatewaySettings.Facebook.UserId != this.txtUserName.Text
                    || GlobalConfiguration.GatewaySettings.Facebook.Password != this.txtPassword.Password)
                {
                    this.settingsChanged = true;
                }
                GlobalConfiguration.GatewaySettings.Facebook.UserId = this.txtUserName.Text;
                GlobalConfiguration.GatewaySettings.Facebook.Password = this.txtPassword.Password;
            }
        }

        /// <summary>
        /// Return submits through whichever button UpdateView made visible. The handlers receive a
        /// null sender and null args, so they must not read them.
        /// </summary>
        private void txtPassword_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (this.btnSave.Visibility == Visibility.Visible)
                {
                    btnSave_Click(null, null);
                }
                else
                {
                    btnLogInout_Click(null, null);
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs before the character reaches the box. For Facebook, an '@' is swallowed and the
        /// hint is shown; any other input hides the hint.
        /// </summary>
        private void txtUserName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text == "@" && this.Gateway == Xmpp.GatewayType.Facebook)
            {
                e.Handled = true;
                this.messagePopup.Visibility = Visibility.Visible;
                return;
            }
            this.messagePopup.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Clicking the rectangle dismisses the hint.
        /// </summary>
        private void Rectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.messagePopup.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Any key that reaches KeyDown in the id box hides the hint.
        /// </summary>
        private void txtUserName_KeyDown(object sender, KeyEventArgs e)
        {
            this.messagePopup.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The preview handler also sees keys that the text box handles itself, which may never
        /// reach KeyDown, so the hint is hidden for those too.
        /// </summary>
        private void txtUserName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.messagePopup.Visibility = Visibility.Hidden;
        }
    }
}
