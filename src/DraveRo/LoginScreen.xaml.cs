/*
 * Code-behind for a sign-in form. It fills a user picker from saved configurations and the command
 * line, checks the typed credentials, and asks registeredNumberService for a registered number for
 * the name. The service answers through its events, which may arrive off the UI thread, so both
 * are marshalled to the dispatcher. A received number is passed on through OnLogin. An error shows
 * a warning and calls Reset, which rebuilds the form. The remember and auto sign-in check boxes
 * depend on each other, so setting one can change the others.
 */
using System.Windows.Controls;
using System;
using WelleNo.WebDialerUtils;
using System.Windows;
using WelleNo;
using System.Windows.Input;
using DraveRo.Configuration;
using System.Diagnostics;

namespace DraveRo
{
    public partial class LoginScreen
    {
        /// <summary>
        /// Inside this class the name Action means this delegate, not System.Action. It carries the
        /// number with its leading zeros removed, plus the credentials and the three check-box
        /// states, at the moment the number arrives.
        /// </summary>
        public delegate void Action(String fullRegisteredNumber, string userName, string password,
                                    bool rememberMe, bool rememberMyPassword, bool signMeInAutomatically);

        public event Action OnLogin;

        /// <summary>
        /// Saved users are held in this one configuration instance. Reset, UpdateUI and
        /// chkRememberMe_Unchecked all read or change it.
        /// </summary>
        private IMConfigurations imConfigurations = IMConfigurations.GetInstance();

        private RegisteredNumber registeredNumberService;

        public LoginScreen()
        {
            InitializeComponent();

            registeredNumberService = new RegisteredNumber();
            // The handlers are attached before any request can be sent from btnLoginUser_OnClick,
            // so no reply is missed.
            registeredNumberService.OnRegisteredNumberReceived += registeredNumberService_OnRegisteredNumberReceived;
            registeredNumberService.OnErrorOccurred += registeredNumberService_OnErrorOccurred;

            // The configurations are loaded before Reset, because Reset builds the picker from
            // userConfigurations.
            imConfigurations.LoadConfigurations();

            btnLoginUser.ShowButtonImage = false;
            btnLoginUser.ButtonType = SmallDialerActionButton.ActionButtonType.Green;
            btnLoginUser.ButtonLabel = "Sign In";
            Reset();
        }

        private void EnableUI(Boolean enable)
        {
            cmbUsers.IsEnabled = enable;
            txtUserName.IsEnabled = enable;
            txtPassword.IsEnabled = enable;
            btnLoginUser.IsEnabled = enable;
        }

        /// <summary>
        /// Remembering a password or signing in automatically needs the user to be remembered, so
        /// clearing Remember Me clears both. When a name is present, that saved user is also
        /// forgotten.
        /// </summary>
        private void chkRememberMe_Unchecked(object sender, RoutedEventArgs e)
        {
            chkRememberMyPassword.IsChecked = false;
            chkSignMeInAutomatically.IsChecked = false;
            if (String.IsNullOrEmpty(txtUserName.Text))
            {
                return;
            }
            imConfigurations.ForgetUser(txtUserName.Text);
        }

        /// <summary>
        /// Rebuilds the whole form from saved users. The constructor and OnErrorOccurred both call
        /// it, so it also re-enables input and stops the progress animation.
        /// </summary>
        public void Reset()
        {
            EnableUI(true);
            progressControl.StopAnimating();
            txtUserName.Visibility = Visibility.Collapsed;
            cmbUsers.Visibility = Visibility.Visible;
            txtPassword.Password = String.Empty;
            // The name is cleared before Remember Me is unchecked. The Unchecked handler then sees
            // an empty name and returns early, so resetting the form never forgets a saved user.
            txtUserName.Text = String.Empty;
            chkRememberMe.IsChecked = false;
            chkRememberMyPassword.IsChecked = false;
            chkSignMeInAutomatically.IsChecked = false;
            cmbUsers.Items.Clear();
            CommandLine commandLine = CommandLine.GetInstance();
            Int32 index = 0;
            // Selects a user whose name matches the command-line user, or who is flagged
            // LastLoggedIn. If several users match, the last one in list order decides the
            // selection and the fields.
            foreach (IMConfigurations.User user in imConfigurations.userConfigurations)
            {
                cmbUsers.Items.Add(user.UserName);
                if (commandLine.UserName == user.UserName)
                {
                    cmbUsers.SelectedIndex = index;
                    txtUserName.Text = user.UserName;
                    chkRememberMe.IsChecked = user.RememberMe;
                    chkRememberMyPassword.IsChecked = user.RememberMyPassword;
                    chkSignMeInAutomatically.IsChecked = user.SignMeInAutomatically;
                    if (user.RememberMyPassword)
                    {
                        txtPassword.Password = user.Password;
                    }
                }
                else if (user.LastLoggedIn)
                {
                    cmbUsers.SelectedIndex = index;
                    txtUserName.Text = user.UserName;
                    chkRememberMe.IsChecked = user.RememberMe;
                    chkRememberMyPassword.IsChecked = user.RememberMyPassword;
                    chkSignMeInAutomatically.IsChecked = user.SignMeInAutomatically;
                    if (user.RememberMyPassword)
                    {
                        txtPassword.Password = user.Password;
                    }
                }
                index++;
            }
            // The sentinel item always goes last. Picking it switches the form to a free-text user
            // name.
            cmbUsers.Items.Add("Sign in with a different user.");
            // A count of one means there are no saved users. Selecting the sentinel at index 0
            // then raises SelectionChanged, which shows the text box.
            if (cmbUsers.Items.Count == 1)
            {
                cmbUsers.SelectedIndex = 0;
            }
            // This runs after the loop, because the loop has to read commandLine.UserName first.
            commandLine.Reset();
        }

        private void cmbUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event can fire while InitializeComponent is still running, before the cmbUsers
            // field is assigned.
            if (cmbUsers == null)
            {
                return;
            }

            if (cmbUsers.SelectedItem == null)
            {
                return;
            }

            if (((String)cmbUsers.SelectedItem) == "Sign in with a different user.")
            {
                // Setting the index to -1 raises this handler again. SelectedItem is then null, so
                // that second call returns at the null check.
                cmbUsers.SelectedIndex = -1;
                cmbUsers.Visibility = Visibility.Collapsed;
                txtUserName.Visibility = Visibility.Visible;
                txtUserName.Text = String.Empty;
                txtUserName.Focus();
                txtPassword.Password = String.Empty;
                chkRememberMe.IsChecked = true;
                chkRememberMyPassword.IsChecked = false;
                chkSignMeInAutomatically.IsChecked = false;
                imgUser.Source = IMImages.DefaultContact;
            }
            else
            {
                UpdateUI();
            }
        }


        /// <summary>
        /// Stops only the progress animation. The inputs disabled by btnLoginUser_OnClick stay
        /// disabled.
        /// </summary>
        public void OnUserLoggedIn()
        {
            progressControl.StopAnimating();
        }

        private void UpdateUI()
        {
            // GetUser returning null for the selected name leaves every field as it was.
            IMConfigurations.User user = imConfigurations.GetUser((String)cmbUsers.SelectedItem);
            if (user == null)
            {
                return;
            }
            txtUserName.Text = user.UserName;
            chkRememberMe.IsChecked = user.RememberMe;
            chkRememberMyPassword.IsChecked = user.RememberMyPassword;
            chkSignMeInAutomatically.IsChecked = user.SignMeInAutomatically;
            if (user.RememberMyPassword)
            {
                txtPassword.Password = user.Password;
            }
            else
            {
                txtPassword.Password = String.Empty;
            }
            if (user.UserImage != null)
            {
                imgUser.Source = user.UserImage;
            }
            else
            {
                imgUser.Source = IMImages.DefaultContact;
            }
        }

        private void registeredNumberService_OnErrorOccurred()
        {
            if (txtUserName.Dispatcher.CheckAccess())
            {
                OnErrorOccurred();
            }
            else
            {
                // Invoke is synchronous, so the service's thread waits until the warning box is
                // closed. CallHistoryReceived serves here only as a parameterless delegate type.
                txtUserName.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new CallHistory.CallHistoryReceived(OnErrorOccurred));
            }
        }

        /// <summary>
        /// Reset afterwards discards the typed name and password and reloads the saved user.
        /// </summary>
        private void OnErrorOccurred()
        {
            MessageBox.Show("Unable to validate credentials. Make sure you are connected to Internet.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            Reset();
        }

        private void registeredNumberService_OnRegisteredNumberReceived(String number)
        {
            if (txtUserName.Dispatcher.CheckAccess())
            {
                OnRegisteredNumberReceived(number);
            }
            else
            {
                txtUserName.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new CallHistory.CallHistoryReceived(() =>
                        {
                            OnRegisteredNumberReceived(number);
                        }));
            }
        }

        private void OnRegisteredNumberReceived(String number)
        {
            // All leading zeros are removed, for example "0044123" becomes "44123".
            number = number.TrimStart('0');
            if (OnLogin != null)
            {
                // The values are read from the controls when the reply arrives, not when Sign In
                // was pressed. The controls are disabled in between, so they should not have
                // changed.
                OnLogin(number, txtUserName.Text, txtPassword.Password, chkRememberMe.IsChecked.Value, chkRememberMyPassword.IsChecked.Value, chkSignMeInAutomatically.IsChecked.Value);
            }
        }

        private void txtPassword_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                btnLoginUser_OnClick();
            }
        }

        /// <summary>
        /// Escape shows the picker again, but its selection is still -1 from the switch to free
        /// text.
        /// </summary>
        private void txtUserName_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                btnLoginUser_OnClick();
            }
            else if (e.Key == Key.Escape)
            {
                cmbUsers.Visibility = Visibility.Visible;
                txtUserName.Visibility = Visibility.Collapsed;
            }
        }

        internal void GiveFocusToUserName()
        {
            txtUserName.Focus();
        }

        /// <summary>
        /// Each link handler hands a URL from CommandLine to the shell, so the default handler for
        /// that URL opens it.
        /// </summary>
        private void txtForgotPassword_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(CommandLine.GetInstance().ForgotPasswordURL);
        }

        private void txtRegisterWithZenbenex_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(CommandLine.GetInstance().GetStartedURL);
        }

        private void txtPrivacyPolicy_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(CommandLine.GetInstance().PrivacyPolicy);
        }

        private void txtTermOfUse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(CommandLine.GetInstance().TermsOfUse);
        }

        private void txtFeedback_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            String link = "mailto:desktop@dialer.example?subject=MelneRix's Feedback&body=Hello MelneRix Team,\r\n\r\n" +
                            "[FEEDBACK]\r\n\r\n" +
                            "Operating System: " + Environment.OSVersion + "\r\n" +
                            "DotNet Framework: " + Environment.Version + "\r\n" +
                            "Application Version: " + CommandLine.GetInstance().Version + "\r\n" +
                            "Build number: " + CommandLine.GetInstance().Build + "\r\n\r\n";

            link += "Regards,\r\n";
            link += "[NAME]\r\n";
            link += "[CONTACT NUMBER]\r\n";
            // The body is percent-encoded by hand. Only spaces and CRLF pairs are replaced, so
            // "\r\n\r\n" becomes "%0D%0D".
            link = link.Replace(" ", "%20").Replace("\r\n", "%0D");
            // UseShellExecute makes the mailto link open in the system's default mail handler.
            ProcessStartInfo p = new ProcessStartInfo() { UseShellExecute = true, FileName = link };
            Process.Start(p);
        }

        /// <summary>
        /// Enter in either text box and the Sign In button all reach this method. Empty input stops
        /// here with a message, before any request is sent.
        /// </summary>
        private void btnLoginUser_OnClick()
        {
            if (String.IsNullOrEmpty(txtUserName.Text))
            {
                MessageBox.Show("Enter user name to login with.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                return;
            }

            if (String.IsNullOrEmpty(txtPassword.Password))
            {
                MessageBox.Show("Enter password of entered user name.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                return;
            }
            // Input is disabled and the spinner started before the request. Re-enabling happens
            // only through Reset after an error.
            EnableUI(false);
            progressControl.BeginAnimating();

            String userName = txtUserName.Text;
            // Every leading plus sign is stripped, so "+4412" is sent as "4412". The untrimmed
            // text is still what OnLogin later reports as the user name.
            if (userName.StartsWith("+"))
            {
                userName = userName.TrimStart('+');
            }

            CommandLine commandLine = CommandLine.GetInstance();
            registeredNumberService.GetRegisteredNumber(commandLine.GetRegisteredNumberURL, userName);
        }

        /// <summary>
        /// Checking auto sign-in turns on both remember options. Unchecking it leaves them as they
        /// are.
        /// </summary>
        private void chkSignMeInAutomatically_Click(object sender, RoutedEventArgs e)
        {
            if (chkSignMeInAutomatically.IsChecked == true)
            {
                chkRememberMe.IsChecked = true;
                chkRememberMyPassword.IsChecked = true;
            }
        }
    }
}
