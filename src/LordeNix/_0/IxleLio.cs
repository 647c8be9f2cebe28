/*
 * Main window of the desktop messaging client. It switches between a login page and the logged-in
 * screen, and it keeps a system tray icon with a status menu and an application menu. A login
 * stores the user's record in IMConfigurations, fills the CommandLine singleton and then asks
 * InternetConectivityManager to check connectivity. The available event starts imTabControl.Login,
 * and the unavailable event opens a 20-second reconnect countdown that ends in the same check.
 * Logout, tray Exit and application Exit each save the user's settings, personal message and
 * recent call history before the session is torn down. Events raised on other threads are
 * marshalled onto the UI thread through btnClose's Dispatcher, and a background thread checks for
 * updates at most once a day.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using NLog;
using DraveRo;
using DraveRo.Configuration;
using DraveRo.WebDialerUtils;
using IxleLio.Common.Services.Messenger;
using IxleLio.Configuration;
using IxleLio.UI.Common;
using WelleNo;
using WelleNo.Common.Services.Messenger;
using WelleNo.WebDialerUtils;
using static Xmpp.Protocol.Presence;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Forms.ContextMenu;
using MenuItem = System.Windows.Forms.MenuItem;
using MessageBox = System.Windows.MessageBox;

namespace LordeNix._0
{
    public partial class IxleLio : Window
    {
        #region Global Variables

        /// <summary>
        /// Logger
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Instance of Configuration
        /// </summary>
        IMConfigurations imConfigurations = IMConfigurations.GetInstance();

        /// <summary>
        /// Instance of the System Tray Notification
        /// </summary>
        NotifyIcon m_notifyIcon;

        /// <summary>
        /// True if the user wanted to exit
        /// </summary>
        bool AllowExit;

        /// <summary>
        /// Counter for the number of minute the system has been minimized for
        /// </summary>
        int reloginMinute = 0;

        /// <summary>
        /// Timer for the relogin process
        /// </summary>
        int reloginSecond = 20;

        /// <summary>
        /// True if the minimized notification is shown
        /// </summary>
        bool MinimizedNotificationShown = false;

        /// <summary>
        /// Relogin Timer
        /// </summary>
        DispatcherTimer reloginTimer;

        /// <summary>
        /// True if the about screen is closed
        /// </summary>
        bool IsAboutClosed = true;

        /// <summary>
        /// True if the update window is closed
        /// </summary>
        bool isUpdateWindowClosed = true;

        /// <summary>
        /// True if the user canceled the automatic re-login
        /// </summary>
        bool UserCanceledAutoLogin;

        /// <summary>
        /// Created in the constructor with its URL taken from CommandLine. It is driven both by the
        /// background update thread and by the tray's "Check for updates" path, and it raises
        /// OnNewVersionAvailable when the server reports a newer version.
        /// </summary>
        CheckForUpdates applicationUpdateChecker;

        /// <summary>
        /// Runs ApplicationUpdateCheckerThread as a background thread. It is started at the end of
        /// the constructor and aborted by miExit_Click before shutdown.
        /// </summary>
        Thread applicationUpdateCheckerThread;

        /// <summary>
        /// For Saving the Current Window State
        /// </summary>
        WindowState m_storedWindowState = WindowState.Normal;

        /// <summary>
        /// Shared by the login, the reconnect countdown and the "Login now" button, which all call
        /// CheckForInternetConnectivity. Its two events may arrive off the UI thread, so both
        /// handlers marshal through the dispatcher before touching controls.
        /// </summary>
        InternetConectivityManager internetConnectivityManager;

        /// <summary>
        /// Holds the one open About window. miAbout_Click replaces it only after about_Closed has
        /// set IsAboutClosed back to true, so repeated clicks show the same window again.
        /// </summary>
        AboutMelneRix about;

        /// <summary>
        /// Holds the one open update window, shared by the tray menu and the automatic update path.
        /// isUpdateWindowClosed decides whether a new window is built or the existing one is shown
        /// again.
        /// </summary>
        ApplicationUpdateWindow applicationUpdateWindow;

        #region Native Methods

        /// <summary>
        /// P/Invoke declarations for user32 window messaging, grouped in a nested class so the
        /// names stay under IxleLio.Win32.
        /// </summary>
        public class Win32
        {
            /// <summary>
            /// Standard Windows message identifier for passing a block of data to another window.
            /// When used with SendMessage, the lParam points to a COPYDATASTRUCT.
            /// </summary>
            public const uint WM_COPYDATA = 0x004A;

            /// <summary>
            /// Sequential layout keeps the fields in declaration order, so the managed struct can
            /// be marshalled in the native structure's field order: a data value, a byte count,
            /// then a pointer to the bytes.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct COPYDATASTRUCT
            {
                public IntPtr dwData;
                public int cbData;
                public IntPtr lpData;
            }

            /// <summary>
            /// Returns a message number that is the same for every process that registers the same
            /// string. It returns zero on failure, and SetLastError lets Marshal.GetLastWin32Error
            /// read the cause afterwards.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
            public static extern uint RegisterWindowMessage(string lpString);

            /// <summary>
            /// Sends a message and waits at most uTimeout milliseconds for the target window to
            /// answer. The return value is zero on failure or timeout, and the window's reply comes
            /// back through lpdwResult.
            /// </summary>
            [DllImport("user32.dll")]
            public static extern IntPtr SendMessageTimeout(
                IntPtr hWnd,
                uint Msg,
                IntPtr wParam,
                IntPtr lParam,
                SendMessageTimeoutFlags fuFlags,
                uint uTimeout,
                out IntPtr lpdwResult);

            /// <summary>
            /// Marked [Flags] so the values can be combined with bitwise OR. For example,
            /// SMTO_BLOCK | SMTO_ABORTIFHUNG gives 0x3.
            /// </summary>
            [Flags]
            public enum SendMessageTimeoutFlags : uint
            {
                SMTO_NORMAL = 0x0,
                SMTO_BLOCK = 0x1,
                SMTO_ABORTIFHUNG = 0x2,
                SMTO_NOTIMEOUTIFNOTHUNG = 0x8
            }
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// The order matters here. The controls exist only after InitializeComponent, and the
        /// connectivity and update handlers are hooked up before OnApplicationStarted can trigger
        /// an automatic login. The relogin timer is also created before that login, so it exists
        /// before any connectivity event that starts it.
        /// </summary>
        public IxleLio()
        {
            InitializeComponent();
            internetConnectivityManager = new InternetConectivityManager();
            internetConnectivityManager.OnInternetAvailable += new InternetConectivityManager.InternetConectivityDelegate(internetConnectivityManager_OnInternetAvailable);
            internetConnectivityManager.OnInternetUnAvailable += new InternetConectivityManager.InternetConectivityDelegate(internetConnectivityManager_OnInternetUnAvailable);
            applicationUpdateChecker = new CheckForUpdates();
            applicationUpdateChecker.UpdateURL = CommandLine.GetInstance().ApplicationUpdateURL;
            applicationUpdateChecker.OnLatestVersionInstalled += new CheckForUpdates.ApplicationUpdateDelegate(applicationUpdateChecker_OnLatestVersionInstalled);
            applicationUpdateChecker.OnNewVersionAvailable += new CheckForUpdates.ApplicationUpdateDelegate(applicationUpdateChecker_OnNewVersionAvailable);
            Application.Current.Exit += new ExitEventHandler(Current_Exit);
            reloginTimer = new DispatcherTimer();
            reloginTimer.Interval = TimeSpan.FromSeconds(1);
            reloginTimer.Tick += new EventHandler(reloginTimer_Tick);
            // Builds the tray icon, wires the child controls and either shows the login page or
            // signs in the stored automatic user.
            OnApplicationStarted();
            // Started last, after the window and tray are set up. Any update window it asks for
            // can then be shown on a UI that is ready.
            applicationUpdateCheckerThread = new Thread(new ThreadStart(ApplicationUpdateCheckerThread));
            applicationUpdateCheckerThread.IsBackground = true;
            applicationUpdateCheckerThread.Start();
        }

        /// <summary>
        /// Runs on a background thread that loops forever, so it ends with the process whatever the
        /// exit path; miExit_Click also aborts it before shutdown.
        /// </summary>
        private void ApplicationUpdateCheckerThread()
        {
            // A 30-second delay after start-up, so the first update check does not compete with
            // the login.
            Thread.Sleep(30000);
            while (true)
            {
                DateTime lastUpdatedDateTIme = CommandLine.GetInstance().GetLastUpdateCheckedDateTime();
                // TimeSpan.Days counts whole days only. A check 23 hours 59 minutes after the last
                // one gives 0 and is skipped, while 24 hours or more gives 1 and runs.
                if ((DateTime.Now - lastUpdatedDateTIme).Days >= 1)
                {
                    applicationUpdateChecker.CheckForLatestVersion();
                    // CheckForLatestVersion only starts the request and reports its own errors,
                    // so the stored time is updated whether or not the check succeeds.
                    CommandLine.GetInstance().UpdateLastUpdateCheckedDateTime();
                }
                // Sleeps one hour between checks. A due check therefore runs at most about an hour
                // after the 24-hour mark passes.
                Thread.Sleep(3600000);
            }
        }

        /// <summary>
        /// Can be raised from the background update thread, so it checks whether the caller is on
        /// btnClose's dispatcher. If not, it re-enters itself on the UI thread. An update window
        /// that is already open is reused and brought up again instead of being duplicated.
        /// </summary>
        void applicationUpdateChecker_OnNewVersionAvailable()
        {
            if (btnClose.Dispatcher.CheckAccess())
            {
                try
                {
                    // A window is built only after the previous one has closed.
                    // applicationUpdateWindow_Closed sets the flag back to true when that happens.
                    if (isUpdateWindowClosed)
                    {
                        applicationUpdateWindow = new ApplicationUpdateWindow();
                        applicationUpdateWindow.Closed += new EventHandler(applicationUpdateWindow_Closed);
                        isUpdateWindowClosed = false;
                        // Hands the newly found version to the window, so it opens showing the
                        // update instead of starting its own check as the tray path does.
                        applicationUpdateWindow.OnNewVersionAvailable(applicationUpdateChecker.LatestVersion);
                    }
                    // Runs for both a newly built window and one that is already open, so a second
                    // notice brings the existing window forward.
                    applicationUpdateWindow.Show();
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Exception occurred while showing the Application Update Window. " + ex.Message + " - " + ex.StackTrace, ex);
                }
            }
            else
            {
                // Invoke is synchronous, so the calling background thread waits until the UI
                // thread has shown or reused the window.
                btnClose.Dispatcher.Invoke(DispatcherPriority.Normal, (CheckForUpdates.ApplicationUpdateDelegate)delegate()
                {
                    applicationUpdateChecker_OnNewVersionAvailable();
                });
            }
        }

        /// <summary>
        /// Subscribed in the constructor. No action is taken when the installed version is already
        /// the latest.
        /// </summary>
        void applicationUpdateChecker_OnLatestVersionInstalled()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// On Application Started
        /// </summary>
        public void OnApplicationStarted()
        {
            // The tray icon is built first because ShowLoginPage, called on every path below,
            // enables or disables its first menu item. The child-control events are wired before
            // any login starts, so the login's results reach their handlers.
            try
            {
                bool clearAll = false;
                if (clearAll)
                {
                    imConfigurations.userConfigurations.Clear();
                    imConfigurations.SaveConfigurations();
                }

                InitializeSystemTrayIconNotifications();
                InitializeWindowsActionButtons();

                // These events come from the logged-in user panel. Each handler forwards the
                // change to imTabControl, except a status of Unavailable, which logs the user out.
                loggedInUserDetails.OnImageUpdated += new LoggedInUserDetails.ImageUpdated(loggedInUserDetails_OnImageUpdated);
                loggedInUserDetails.OnNickNameUpdated += new LoggedInUserDetails.NickNameUpdated(loggedInUserDetails_OnNickNameUpdated);
                loggedInUserDetails.OnPersonalMessageUpdated += new LoggedInUserDetails.PersonalMessageUpdated(loggedInUserDetails_OnPersonalMessageUpdated);
                loggedInUserDetails.OnStatusUpdated += new LoggedInUserDetails.StatusUpdated(loggedInUserDetails_OnStatusUpdated);

                loginScreen.OnLogin += new LoginScreen.Action(loginScreen_OnLogin);

                imTabControl.OnActivateWindow += new IMTabControl.ActivateWindow(imTabControl_OnActivateWindow);
                imTabControl.OnObtainFocus += new IMTabControl.ActivateWindow(imTabControl_OnObtainFocus);
                imTabControl.OnShowLoginScreen += new IMTabControl.ShowLoginScreen(imTabControl_OnShowLoginScreen);
                imTabControl.OnTryRelogin += new IMTabControl.TryRelogin(imTabControl_OnTryRelogin);
                imTabControl.OnCallIncoming += new IMTabControl.ActivateWindow(imTabControl_OnCallIncoming);
                imTabControl.OnUserLoggedIn += new IMTabControl.LoggedInStatus(imTabControl_OnUserLoggedIn);
                imTabControl.OnBlinkTaskbarIconOnMessageReceived += new IMTabControl.BlinkTaskbarIconOnMessageReceived(imTabControl_OnBlinkTaskbarIconOnMessageReceived);

                // An automatic sign-in goes straight to the main screen and then runs the same
                // code as a manual login. If no such user is found, the login page is shown
                // instead.
                if (imConfigurations.HasAutomaticSignInUser())
                {
                    IMConfigurations.User automaticLoginUser = imConfigurations.GetAutomaticSignInUser();
                    if (automaticLoginUser != null)
                    {
                        ShowLoginPage(false);
                        // Passes the stored values back through the manual login path. The stored
                        // record is then refreshed and marked as last logged in, exactly as a
                        // typed login would do.
                        loginScreen_OnLogin(automaticLoginUser.FullRegisteredNumber, automaticLoginUser.UserName, automaticLoginUser.Password, automaticLoginUser.RememberMe, automaticLoginUser.RememberMyPassword, automaticLoginUser.SignMeInAutomatically);
                    }
                    else
                    {
                        ShowLoginPage(true);
                    }
                }
                else
                {
                    ShowLoginPage(true);
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while initialing the application. " + ex.Message + " - " + ex.StackTrace, ex);
                ShowLoginPage(true);
            }
        }

        /// <summary>
        /// Raised when a message arrives. The taskbar entry blinks only while the window is
        /// minimized, and Window_StateChanged stops the blinking once the window is restored.
        /// </summary>
        void imTabControl_OnBlinkTaskbarIconOnMessageReceived()
        {
            try
            {
                if (WindowState == WindowState.Minimized)
                {
                    ApplicationBlinker.BlinkWindow(true, this);
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while handling the OnBlinkTaskbarIconOnMessageReceived event on imTabControl. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// An incoming call restores and activates the window by the same route as the tray's Open
        /// item, even when the window was hidden in the tray.
        /// </summary>
        void imTabControl_OnCallIncoming()
        {
            try
            {
                miShow_Click(null, null);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while handling the onCallIncoming event on imTabControl. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Marks the end of a successful login or relogin. It closes the reconnect overlay and
        /// countdown and then switches to the main screen.
        /// </summary>
        void imTabControl_OnUserLoggedIn()
        {
            try
            {
                // After the user pressed Cancel on the reconnect overlay, a login that completes
                // late is ignored. The window then stays on the login page that Cancel opened.
                if (UserCanceledAutoLogin)
                {
                    return;
                }
                reloginGrid.Visibility = Visibility.Collapsed;
                progressControl.StopAnimating();
                reloginTimer.Stop();
                loginScreen.OnUserLoggedIn();
                ShowLoginPage(false);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while showing the main screen after the user logged in. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// The flag is passed on so the caller decides whether the recent call history is saved
        /// during logout.
        /// </summary>
        void imTabControl_OnShowLoginScreen(bool saveRecentCallHistory)
        {
            btnLogout_OnClick(saveRecentCallHistory);
        }

        /// <summary>
        /// If the login page is still visible, this is a failed first login. The user sees a
        /// warning and returns to the login page without saving call history. Otherwise the current
        /// session is logged out and the reconnect countdown starts.
        /// </summary>
        void imTabControl_OnTryRelogin()
        {
            if (loginGrid.Visibility == Visibility.Visible)
            {
                MessageBox.Show("Error occurred while connecting with the server. Please check your network connection and try again.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Warning);
                imTabControl_OnShowLoginScreen(false);
                return;
            }

            try
            {
                imTabControl.Logout();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while logging out from IM and SIP on user logout. " + ex.Message + " - " + ex.StackTrace, ex);
            }

            reloginGrid.Visibility = Visibility.Visible;
            btnLoginNow.Visibility = Visibility.Visible;
            btnCancel.Visibility = Visibility.Visible;
            progressControl.BeginAnimating();
            // The countdown restarts from 20 each time. The label pads single digits, so 20 shows
            // "00:20" and 9 shows "00:09".
            reloginSecond = 20;
            lblReconnectTimer.Content = "00:" + (reloginSecond < 10 ? "0" + reloginSecond.ToString() : reloginSecond.ToString());
            reloginTimer.Start();
            // Index 0 is the "Online Status" submenu, as built in
            // InitializeSystemTrayIconNotifications. Status changes from the tray are blocked
            // while there is no connection.
            m_notifyIcon.ContextMenu.MenuItems[0].Enabled = false;
        }

        /// <summary>
        /// Fires once a second while the countdown runs. From 20, the first tick shows "00:19". At
        /// 0 the timer stops, the buttons hide and a connectivity check runs. That check either
        /// starts a login or, through OnInternetUnAvailable, starts a new 20-second countdown.
        /// </summary>
        void reloginTimer_Tick(object sender, EventArgs e)
        {
            reloginSecond--;
            lblReconnectTimer.Content = "00:" + (reloginSecond < 10 ? "0" + reloginSecond.ToString() : reloginSecond.ToString());
            if (reloginSecond == 0)
            {
                reloginTimer.Stop();
                lblReconnecting.Content = "Attempting to reconnect";
                lblReconnectTimer.Content = "";
                btnLoginNow.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Collapsed;
                internetConnectivityManager.CheckForInternetConnectivity();
            }
        }

        /// <summary>
        /// Skips the rest of the countdown and performs the same steps the timer takes when it
        /// reaches zero.
        /// </summary>
        private void btnLoginNow_Click(object sender, RoutedEventArgs e)
        {
            reloginTimer.Stop();
            lblReconnecting.Content = "Attempting to reconnect";
            lblReconnectTimer.Content = "";
            btnLoginNow.Visibility = Visibility.Collapsed;
            btnCancel.Visibility = Visibility.Collapsed;
            internetConnectivityManager.CheckForInternetConnectivity();
        }

        /// <summary>
        /// The flag is set before logging out, so a login that finishes later is ignored by
        /// imTabControl_OnUserLoggedIn. It stays set until the next loginScreen_OnLogin clears it.
        /// Passing true saves the recent call history.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            UserCanceledAutoLogin = true;
            reloginTimer.Stop();
            imTabControl_OnShowLoginScreen(true);
        }

        /// <summary>
        /// Focus is requested only while the window is shown. A window hidden in the tray is not
        /// restored by this event.
        /// </summary>
        void imTabControl_OnObtainFocus()
        {
            try
            {
                if (IsVisible)
                {
                    Focus();
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while handling the ObtainFocus event on imTabControl. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Brings the window forward. A window hidden in the tray is first shown through the
        /// double-click path, which also sets it to Normal. A minimized window is then restored
        /// before it is activated.
        /// </summary>
        void imTabControl_OnActivateWindow()
        {
            try
            {
                if (!IsVisible)
                {
                    m_notifyIcon_DoubleClick(new object(), EventArgs.Empty);
                }
                Activate();
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
                BringIntoView();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while handling the ActivateWindow event. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Click event of Logout button
        /// </summary>
        void btnLogout_OnClick(bool saveRecentCallHistory)
        {
            // Saves the current user's settings, resets the shared services, logs out of the
            // session, resets the login form, recentres the window at login size and shows the
            // login page. A failure in the outer block still ends on the login page.
            try
            {
                #region Save user info into Configuration

                try
                {
                    LoggedInUserInfo _loggedInUser = LoggedInUserInfo.GetInstance();
                    // The user is looked up by CommandLine.UserProvidedNumber, which
                    // loginScreen_OnLogin sets to the user name it used as the key.
                    IMConfigurations.User user = imConfigurations.GetUser(CommandLine.GetInstance().UserProvidedNumber);
                    // The session's gateway settings, personal message and image are copied onto
                    // the stored user before the configuration is saved.
                    user.IMSettings = GlobalConfiguration.GatewaySettings;
                    user.PersonalMessage = _loggedInUser.PersonalMessage;
                    user.UserImage = _loggedInUser.PersonalImage;

                    // Call history is saved only when the caller asks for it, so a failed first
                    // login does not overwrite the stored history. Failures while saving are
                    // logged and do not stop the logout.
                    if (saveRecentCallHistory)
                    {
                        try
                        {
                            RecentCallHistory recentCalls = RecentCallHistory.GetInstance();
                            RecentCallHistories recentCallHistories = RecentCallHistories.GetInstance();
                            recentCallHistories.UpdateRecentCallHistory(user.FullRegisteredNumber, recentCalls.ToString());
                            recentCallHistories.Save();
                        }
                        catch (Exception recoveryException)
                        {
                            logger.ErrorException("Exception occurred while saving the recent call history on user logout. " + recoveryException.Message + " - " + recoveryException.StackTrace, recoveryException);
                        }
                    }

                    imConfigurations.SaveConfigurations();
                    // Gateway settings are global and shared. They are replaced on both the success
                    // and the failure path so the next user does not inherit them, and a stored user
                    // still holding the old object keeps its settings.
                    GlobalConfiguration.GatewaySettings = new MessengerSettings();
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Exception occurred while saving the Configuration on user logout. " + ex.Message + " - " + ex.StackTrace, ex);
                    GlobalConfiguration.GatewaySettings = new MessengerSettings();
                }

                #endregion

                #region Clean Up Service and Internal Variables

                // Clears the state held by the two service singletons, so the next login does not
                // start with this session's data.
                Services _services = Services.GetInstance();
                _services.Reset();
                WebDialerServices _WebDialerServices = WebDialerServices.GetInstance();
                _WebDialerServices.Reset();

                #endregion

                // A failed logout is only logged. The window still returns to the login page.
                try
                {
                    imTabControl.Logout();
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Exception occurred while logging out from IM and SIP on user logout. " + ex.Message + " - " + ex.StackTrace, ex);
                }

                loginScreen.Reset();
                Rect workingArea = SystemParameters.WorkArea;
                // Centres the login-size window in the work area. For a 1920×1040 work area, Left
                // = 960 − 225 = 735 and Top = 520 − 372 = 148, with the size set to 500×745.
                Left = workingArea.Width / 2 - 225;
                Top = workingArea.Height / 2 - 372;
                Width = 500;
                Height = 745;

                ShowLoginPage(true);
               
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while logging out the current logged in user. " + ex.Message + " - " + ex.StackTrace, ex);
                ShowLoginPage(true);
            }
        }

        /// <summary>
        /// On Login button click
        /// </summary>
        /// <param name="fullRegisterNumber"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="rememberMe"></param>
        /// <param name="rememberMyPassword"></param>
        /// <param name="signMeInAutomatically"></param>
        void loginScreen_OnLogin(string fullRegisterNumber, string userName, string password, bool rememberMe, bool rememberMyPassword, bool signMeInAutomatically)
        {
            // Runs for both manual and automatic logins. It stores or updates the user record,
            // copies the credentials into CommandLine and then starts the connection through a
            // connectivity check rather than logging in directly.
            try
            {
                // Clears a Cancel left over from an earlier reconnect, so this login's completion
                // is not ignored.
                UserCanceledAutoLogin = false;
                if (signMeInAutomatically)
                {
                    // Only one stored user keeps automatic sign-in. All flags are cleared before
                    // this user's flag is set below.
                    imConfigurations.ResetAllAutomaticSignIn();
                }
                // LastLoggedIn is cleared on every user, so only the user set below carries it.
                imConfigurations.ResetAllLastLoggedIn();
                // Stored users are keyed by user name. The same key is stored in
                // CommandLine.UserProvidedNumber for later lookups at logout and exit.
                IMConfigurations.User loggedInUser = imConfigurations.GetUser(userName);
                if (loggedInUser == null)
                {
                    // A first-time user is created from the form values and added to the
                    // configuration. GlobalConfiguration.GatewaySettings is left as it is for this
                    // user.
                    loggedInUser = new IMConfigurations.User();
                    loggedInUser.FullRegisteredNumber = fullRegisterNumber;
                    loggedInUser.UserName = userName;
                    loggedInUser.Password = password;
                    loggedInUser.UserImage = IMImages.DefaultContact;
                    loggedInUser.RememberMe = rememberMe;
                    loggedInUser.RememberMyPassword = rememberMyPassword;
                    loggedInUser.SignMeInAutomatically = signMeInAutomatically;
                    loggedInUser.LastLoggedIn = true;
                    imConfigurations.AddUser(loggedInUser);
                }
                else
                {
                    // A known user gets the form values, and the image is reset to the default
                    // contact image. The user's saved gateway settings become the global ones for
                    // this session.
                    loggedInUser.FullRegisteredNumber = fullRegisterNumber;
                    loggedInUser.UserName = userName;
                    loggedInUser.Password = password;
                    loggedInUser.UserImage = IMImages.DefaultContact;
                    loggedInUser.RememberMe = rememberMe;
                    loggedInUser.RememberMyPassword = rememberMyPassword;
                    loggedInUser.SignMeInAutomatically = signMeInAutomatically;
                    loggedInUser.LastLoggedIn = true;
                    GlobalConfiguration.GatewaySettings = loggedInUser.IMSettings;
                }

                CommandLine _commandLine = CommandLine.GetInstance();
                _commandLine.UserProvidedNumber = userName;
                // Chained assignment: both UserName and SIPUser receive the registered number, and
                // both Password and SIPPassword receive the password.
                _commandLine.UserName = _commandLine.SIPUser = fullRegisterNumber;
                _commandLine.Password = _commandLine.SIPPassword = password;

                LoggedInUserInfo _loggedInUser = LoggedInUserInfo.GetInstance();
                _loggedInUser.PersonalMessage = loggedInUser.PersonalMessage;


                loggedInUserDetails.Reset();
                // The login itself starts from the connectivity result. OnInternetAvailable calls
                // imTabControl.Login, while OnInternetUnAvailable shows the reconnect countdown.
                internetConnectivityManager.CheckForInternetConnectivity();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while logging in the user. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// A status of Unavailable is treated as signing out and saves the call history. Any other
        /// status is passed to imTabControl.
        /// </summary>
        void loggedInUserDetails_OnStatusUpdated(PresenceType onlineStatus)
        {
            try
            {
                if (onlineStatus == PresenceType.Unavailable)
                {
                    btnLogout_OnClick(true);
                }
                else
                {
                    imTabControl.UpdateOnlineStatus(onlineStatus);
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while updating the logged in user status: " + ex.Message + " - " + ex.StackTrace, ex);
            }

        }

        /// <summary>
        /// Switches between the two screens by toggling two sets of controls. mainBG is collapsed
        /// in both branches, and only btnMaximize_OnClick shows it. The tray "Online Status"
        /// submenu is enabled only on the main screen.
        /// </summary>
        private void ShowLoginPage(bool bShow)
        {
            if (bShow)
            {
                #region Login Page
                imScreen.Visibility = Visibility.Collapsed;
                imgZenbenexLogo_LoggedIn.Visibility = Visibility.Collapsed;
                lblBeta_LoggedIn.Visibility = Visibility.Collapsed;
                txtFeedback.Visibility = Visibility.Collapsed;
                txtMyAccount.Visibility = Visibility.Collapsed;

                windowActionButton_LoggedIn.Visibility = Visibility.Collapsed;
                imScreenShadow.Visibility = Visibility.Collapsed;
                mainBG.Visibility = Visibility.Collapsed;

                loginGrid.Visibility = Visibility.Visible;
                imgZenbenexLogo.Visibility = Visibility.Visible;
                lblBeta.Visibility = Visibility.Visible;
                windowsActionButtons.Visibility = Visibility.Visible;
                rectTitle2.Visibility = Visibility.Visible;
                // The reconnect overlay lies above the login page, so it is closed with the session.
                reloginGrid.Visibility = Visibility.Collapsed;

                loginScreen.GiveFocusToUserName();
                #endregion

                // Status changes from the tray are disabled while the login page is shown, because
                // no session is active.
                m_notifyIcon.ContextMenu.MenuItems[0].Enabled = false;
            }
            else
            {
                #region Main WIndow

                imScreen.Visibility = Visibility.Visible;
                imgZenbenexLogo_LoggedIn.Visibility = Visibility.Visible;
                lblBeta_LoggedIn.Visibility = Visibility.Visible;
                txtFeedback.Visibility = Visibility.Visible;
                txtMyAccount.Visibility = Visibility.Visible;

                windowActionButton_LoggedIn.Visibility = Visibility.Visible;

                imScreenShadow.Visibility = Visibility.Visible;
                mainBG.Visibility = Visibility.Collapsed;

                loginGrid.Visibility = Visibility.Collapsed;
                imgZenbenexLogo.Visibility = Visibility.Collapsed;
                lblBeta.Visibility = Visibility.Collapsed;
                windowsActionButtons.Visibility = Visibility.Collapsed;
                rectTitle2.Visibility = Visibility.Collapsed;

                #endregion

                // Re-enables the tray status submenu, which the login page and the reconnect paths
                // disable.
                m_notifyIcon.ContextMenu.MenuItems[0].Enabled = true;
            }
        }

        /// <summary>
        /// loggedInUserDetails_OnPersonalMessageUpdated.
        /// </summary>
        /// <param name="personalMessage"></param>
        void loggedInUserDetails_OnPersonalMessageUpdated(string personalMessage)
        {
            // Forwards the user panel's change to imTabControl. A failure is only logged, so the
            // panel keeps working.
            try
            {
                imTabControl.UpdatePersonalMessage(personalMessage);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while updating the logged in user's personal message. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// loggedInUserDetails_OnNickNameUpdated
        /// </summary>
        /// <param name="nickName"></param>
        void loggedInUserDetails_OnNickNameUpdated(string nickName)
        {
            // Forwards the nickname change to imTabControl. A failure is only logged.
            try
            {
                imTabControl.UpdateNickName(nickName);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while updating the logged in user's Nick Name. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// loggedInUserDetails_OnImageUpdated
        /// </summary>
        /// <param name="imageBytes"></param>
        void loggedInUserDetails_OnImageUpdated(byte[] imageBytes)
        {
            // Forwards the new image bytes to imTabControl. A failure is only logged.
            try
            {
                imTabControl.UpdateImage(imageBytes);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while updating the logged in user's image. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Subscribed to Application.Exit, so it runs on every shutdown path, including the one
        /// started by miExit_Click. The session's data is saved unless Exit already saved it, and
        /// imTabControl.Logout is attempted in every case.
        /// </summary>
        void Current_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                // Only saves when a session has configured gateway settings and the tray's Exit,
                // which saves and then clears them, has not run. The user is looked up by
                // UserProvidedNumber, as the logout paths do.
                if (!AllowExit && GlobalConfiguration.GatewaySettings != null)
                {
                    IMConfigurations.User _user = imConfigurations.GetUser(CommandLine.GetInstance().UserProvidedNumber);
                    if (_user != null)
                    {
                        LoggedInUserInfo _loggedInUser = LoggedInUserInfo.GetInstance();
                        _user.PersonalMessage = _loggedInUser.PersonalMessage;
                        _user.IMSettings = GlobalConfiguration.GatewaySettings;

                        try
                        {
                            // History saving has its own catch, so a failure here still lets
                            // SaveConfigurations run below.
                            RecentCallHistory recentCalls = RecentCallHistory.GetInstance();
                            RecentCallHistories recentCallHistories = RecentCallHistories.GetInstance();
                            recentCallHistories.UpdateRecentCallHistory(_user.FullRegisteredNumber, recentCalls.ToString());
                            recentCallHistories.Save();
                        }
                        catch (Exception ex)
                        {
                            logger.ErrorException("Exception occurred while saving the recent call history on exit. " + ex.Message + " - " + ex.StackTrace, ex);
                        }

                        imConfigurations.SaveConfigurations();
                    }
                }
                // Logout runs even when nothing was saved, for example when the application closes
                // from the login page.
                imTabControl.Logout();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while exiting the application. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }
        #endregion

        #region ContextMenu
        /// <summary>
        /// Builds the tray menu in a fixed order. Other methods reach the "Online Status" submenu
        /// as MenuItems[0], so it must stay first. In Windows Forms menus, an item whose text is
        /// "-" is drawn as a separator.
        /// </summary>
        private void InitializeSystemTrayIconNotifications()
        {
            try
            {
                ContextMenu contextMenu = new ContextMenu();

                MenuItem Menu_OnlineStatus = new MenuItem();
                Menu_OnlineStatus.Text = "Online Status";
                Menu_OnlineStatus.Enabled = false;

                MenuItem Menu_Online = new MenuItem();
                Menu_Online.Text = "Online";
                Menu_Online.Click += new EventHandler(miOnline_Click);

                MenuItem Menu_Away = new MenuItem();
                Menu_Away.Text = "Away";
                Menu_Away.Click += new EventHandler(miAway_Click);

                MenuItem Menu_Busy = new MenuItem();
                Menu_Busy.Text = "Busy";
                Menu_Busy.Click += new EventHandler(miBusy_Click);

                Menu_OnlineStatus.MenuItems.Add(Menu_Online);
                Menu_OnlineStatus.MenuItems.Add(Menu_Away);
                Menu_OnlineStatus.MenuItems.Add(Menu_Busy);

                MenuItem Menu_Show = new MenuItem();
                // The menu captions and tooltip use CompanyName from CommandLine, so the branding
                // comes from configuration.
                Menu_Show.Text = "Open " + CommandLine.GetInstance().CompanyName + " Desktop";
                Menu_Show.Click += new EventHandler(miShow_Click);

                MenuItem Menu_Seperator1 = new MenuItem(); Menu_Seperator1.Text = "-";

                MenuItem Menu_PrivacyPolicy = new MenuItem();
                Menu_PrivacyPolicy.Text = "Privacy policy";
                Menu_PrivacyPolicy.Click += new EventHandler(miPrivacyPolicy_Click);

                MenuItem Menu_TermsOfUse = new MenuItem();
                Menu_TermsOfUse.Text = "Terms of use";
                Menu_TermsOfUse.Click += new EventHandler(miTermsOfUse_Click);

                MenuItem Menu_CheckForUpdates = new MenuItem();
                Menu_CheckForUpdates.Text = "Check for updates";
                Menu_CheckForUpdates.Click += new EventHandler(miCheckForUpdates_Click);

                MenuItem Menu_About = new MenuItem();
                Menu_About.Text = "About " + CommandLine.GetInstance().CompanyName + " Desktop";
                Menu_About.Click += new EventHandler(miAbout_Click);

                MenuItem Menu_Seperator2 = new MenuItem(); Menu_Seperator2.Text = "-";

                MenuItem Menu_Exit = new MenuItem();
                Menu_Exit.Text = "Exit";
                Menu_Exit.Click += new EventHandler(miExit_Click);

                contextMenu.MenuItems.Add(Menu_OnlineStatus);
                contextMenu.MenuItems.Add(Menu_Show);
                contextMenu.MenuItems.Add(Menu_Seperator1);
                contextMenu.MenuItems.Add(Menu_PrivacyPolicy);
                contextMenu.MenuItems.Add(Menu_TermsOfUse);
                contextMenu.MenuItems.Add(Menu_CheckForUpdates);
                contextMenu.MenuItems.Add(Menu_About);
                contextMenu.MenuItems.Add(Menu_Seperator2);
                contextMenu.MenuItems.Add(Menu_Exit);

                m_notifyIcon = new NotifyIcon();
                m_notifyIcon.ContextMenu = contextMenu;
                m_notifyIcon.Visible = true;
                m_notifyIcon.BalloonTipText = CommandLine.GetInstance().CompanyName + " Desktop is running. Double click the icon to show the application.";
                m_notifyIcon.BalloonTipTitle = CommandLine.GetInstance().CompanyName + " Desktop";
                m_notifyIcon.Text = CommandLine.GetInstance().CompanyName + " Desktop";
                // The icon is loaded from an Images folder beside the running executable. The
                // folder is found by cutting the module path at its last backslash, so "…\app.exe"
                // becomes "…\Images\MelneRixIM.ico".
                string path = Process.GetCurrentProcess().MainModule.FileName;
                path = path.Substring(0, path.LastIndexOf("\\")) + "\\Images\\MelneRixIM.ico";
                using (Stream iconStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    m_notifyIcon.Icon = new System.Drawing.Icon(iconStream);
                }
                // Double-clicking the tray icon restores the window through the same method that
                // the Open item and incoming calls use.
                m_notifyIcon.DoubleClick += new EventHandler(m_notifyIcon_DoubleClick);
            }
            catch (Exception ex)
            {
                // The failure is logged at debug level and shown to the user, and start-up goes
                // on.
                logger.DebugException("Error occurred while initializing the System Tray Icon. " + ex.Message + " - " + ex.StackTrace, ex);
                MessageBox.Show("Error occurred while initializing the System Tray Notification Icon.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Process.Start with a URL from CommandLine opens it with the shell's default handler. A
        /// failure is only logged.
        /// </summary>
        private void miTermsOfUse_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(CommandLine.GetInstance().TermsOfUse);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while opening the Terms Of Use. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        private void miPrivacyPolicy_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(CommandLine.GetInstance().PrivacyPolicy);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while opening the Privacy Policy. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// The status is set through the user panel, so it takes the same path as a change made in
        /// the window itself.
        /// </summary>
        private void miBusy_Click(object sender, EventArgs e)
        {
            try
            {
                loggedInUserDetails.SetStatus(PresenceType.Busy);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while setting the Busy Status from System Tray Context Menu. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        private void miAway_Click(object sender, EventArgs e)
        {
            try
            {
                loggedInUserDetails.SetStatus(PresenceType.Away);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while setting the Away Status from System Tray Context Menu. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        private void miOnline_Click(object sender, EventArgs e)
        {
            try
            {
                loggedInUserDetails.SetStatus(PresenceType.Available);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while setting the Online Status from System Tray Context Menu. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        private void miShow_Click(object sender, EventArgs e)
        {
            try
            {
                m_notifyIcon_DoubleClick(null, null);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while openign the application from System Tray Conmtext Menu. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Shows the About window, reusing the open instance until its Closed event sets
        /// IsAboutClosed again.
        /// </summary>
        private void miAbout_Click(object sender, EventArgs e)
        {
            try
            {
                if (IsAboutClosed)
                {
                    about = new AboutMelneRix();
                    about.Closed += new EventHandler(about_Closed);
                    IsAboutClosed = false;
                }
                about.Show();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while showing the About Dialog. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        private void about_Closed(object sender, EventArgs e)
        {
            IsAboutClosed = true;
        }

        /// <summary>
        /// A newly built window starts its own check. An update window that is already open is only
        /// shown again, so no second check runs.
        /// </summary>
        private void miCheckForUpdates_Click(object sender, EventArgs e)
        {
            try
            {

                if (isUpdateWindowClosed)
                {
                    applicationUpdateWindow = new ApplicationUpdateWindow();
                    applicationUpdateWindow.Closed += new EventHandler(applicationUpdateWindow_Closed);
                    isUpdateWindowClosed = false;
                    applicationUpdateWindow.InitiateCheckForUpdates();
                }
                applicationUpdateWindow.Show();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while showing the Application Update Window. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        void applicationUpdateWindow_Closed(object sender, EventArgs e)
        {
            isUpdateWindowClosed = true;
        }

        /// <summary>
        /// Exits from the tray. On the main screen it asks for confirmation, then saves the user's
        /// settings and history. On the login page it exits with no prompt and no save. It then
        /// cleans up the session, stops the update thread and shuts the application down.
        /// </summary>
        private void miExit_Click(object sender, EventArgs e)
        {
            try
            {
                if (loginGrid.Visibility == Visibility.Collapsed)
                {
                    if (MessageBox.Show("Are you sure you want to exit?", CommandLine.GetInstance().CompanyName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                    try
                    {
                        LoggedInUserInfo _loggedInUser = LoggedInUserInfo.GetInstance();
                        // The user is looked up the same way the logout paths do, by the name
                        // stored in UserProvidedNumber.
                        IMConfigurations.User user = imConfigurations.GetUser(CommandLine.GetInstance().UserProvidedNumber);
                        user.IMSettings = GlobalConfiguration.GatewaySettings;
                        user.PersonalMessage = _loggedInUser.PersonalMessage;
                        user.UserImage = _loggedInUser.PersonalImage;

                        try
                        {
                            RecentCallHistory recentCalls = RecentCallHistory.GetInstance();
                            RecentCallHistories recentCallHistories = RecentCallHistories.GetInstance();
                            recentCallHistories.UpdateRecentCallHistory(user.FullRegisteredNumber, recentCalls.ToString());
                            recentCallHistories.Save();
                        }
                        catch (Exception ex)
                        {
                            logger.ErrorException("Exception occurred while saving the recent call history on exit from System Tray Context Menu. " + ex.Message + " - " + ex.StackTrace, ex);
                        }

                        imConfigurations.SaveConfigurations();
                        // The shared settings object is reset in place after it has been saved,
                        // while logout replaces it with a new object.
                        GlobalConfiguration.GatewaySettings.Reset();
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorException("Exception occurred while saving the Configuration on user logout. " + ex.Message + " - " + ex.StackTrace, ex);
                        GlobalConfiguration.GatewaySettings.Reset();
                    }
                }
                // Set before shutdown starts, so Current_Exit does not save again over what was
                // saved above.
                AllowExit = true;
                // Cleans up imTabControl before shutdown. Shutdown then raises Application.Exit,
                // and Current_Exit skips its save because AllowExit is set.
                imTabControl.CleanUp();
                try
                {
                    // Any exception from aborting the update thread is ignored, so shutdown goes
                    // ahead.
                    applicationUpdateCheckerThread.Abort();
                }
                catch (Exception ex)
                { }
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while Exiting the application from System Tray Context Menu. " + ex.Message + " - " + ex.StackTrace, ex);
                // Shutdown is also requested after a failure, so the Exit item always ends the
                // application.
                Application.Current.Shutdown();
            }
        }

        #endregion

        #region Notification Icon
        /// <summary>
        /// Notification Icon Clicked Event
        /// </summary>
        private void m_notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                Show();
                WindowState = m_storedWindowState = WindowState.Normal;

                Activate();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while restoring the application from System Tray. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// On window state changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            try
            {
                if (WindowState != WindowState.Minimized)
                {
                    ApplicationBlinker.BlinkWindow(false, this);
                }
                m_storedWindowState = WindowState;
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while handling the Window State Change. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Stops imTabControl's detector, ignoring any failure, then disposes the tray icon.
        /// Setting the field to null makes Window_IsVisibleChanged skip the icon afterwards.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                imTabControl.StopDetector();
            }
            catch (Exception ex)
            { }

            try
            {
                m_notifyIcon.Dispose();
                m_notifyIcon = null;
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while disposing the notification icon. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Keeps the tray icon visible whenever the window is shown or hidden, for example after
        /// btnClose_OnClick hides it.
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (m_notifyIcon != null)
            {
                m_notifyIcon.Visible = true;
            }
        }

        /// <summary>
        /// Handles the Left Mouse Button Down
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Mouse Button Event Argument</param>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Rect workingArea = SystemParameters.WorkArea;
                if (Width == workingArea.Width)
                {
                    return;
                }
                DragMove();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while handling application drag event. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// On size changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            #region Clipping the Panel for Main Screen
            // Clips the main panel to 50 pixels narrower and 83 shorter than the window. A 500×745
            // window gives a 450×662 clip.
            try
            {
                ClipingGeometry.Rect = new Rect(0f, 0f, e.NewSize.Width - 50, e.NewSize.Height - 83);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while changing the Window Size. " + ex.Message + " - " + ex.StackTrace, ex);
            }
            #endregion
        }

        #endregion

        #region Window Action Button Methods
        /// <summary>
        /// Initializes the Minimize, Maximize and Close Buttons
        /// </summary>
        private void InitializeWindowsActionButtons()
        {
            // The login page and the main screen have separate button sets that share the same
            // handlers. Only the main screen has a maximize button.
            btnClose.ButtonImage = IMImages.Close;
            btnClose_LoggedIn.ButtonImage = IMImages.Close;

            btnMaximize_LoggedIn.ButtonImage = IMImages.Maximize;

            btnMinimize.ButtonImage = IMImages.Minimize;
            btnMinimize_LoggedIn.ButtonImage = IMImages.Minimize;

            btnClose.OnClick += new WindowActionButton.Click(btnClose_OnClick);
            btnClose_LoggedIn.OnClick += new WindowActionButton.Click(btnClose_OnClick);
            btnMaximize_LoggedIn.OnClick += new WindowActionButton.Click(btnMaximize_OnClick);
            btnMinimize.OnClick += new WindowActionButton.Click(btnMinimize_OnClick);
            btnMinimize_LoggedIn.OnClick += new WindowActionButton.Click(btnMinimize_OnClick);
        }

        /// <summary>
        /// Minimize the Window
        /// </summary>
        private void btnMinimize_OnClick()
        {
            // Minimizes through WindowState, which raises Window_StateChanged and stores the new
            // state.
            try
            {
                WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while minimizing the application. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Maximize the Window
        /// </summary>
        private void btnMaximize_OnClick()
        {
            // Toggles between the centred 500×745 size and the full work area. Whether the window
            // is maximized is judged only by comparing its width with the work area width.
            try
            {
                if (loginGrid.Visibility == Visibility.Visible)
                {
                    //Login grid is visible so no need to resize.
                    return;
                }

                //hides shadow behind window
                imScreenShadow.Visibility = Visibility.Collapsed;

                #region Resizing window to Maximized or Normal Screen
                Rect workingArea = SystemParameters.WorkArea;
                // For a 1920×1040 work area, a window 1920 wide returns to 500×745 at (735, 148).
                // Any other width fills the whole work area from (0, 0) and shows mainBG.
                if (Width == workingArea.Width)
                {
                    Left = workingArea.Width / 2 - 225;
                    Top = workingArea.Height / 2 - 372;
                    Width = 500;
                    Height = 745;
                    mainBG.Visibility = Visibility.Collapsed;
                }
                else
                {
                    Left = 0;
                    Top = 0;
                    Width = workingArea.Width;
                    Height = workingArea.Height;
                    mainBG.Visibility = Visibility.Visible;
                }
                #endregion

                //this shows the shadow behind the window
                imScreenShadow.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while maximizing the application. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Close the Window
        /// </summary>
        private void btnClose_OnClick()
        {
            // Closing only hides the window to the tray, and the application keeps running. The
            // balloon tip is shown once per run, with a 2000 ms timeout.
            try
            {
                Hide();
                if (m_notifyIcon != null && !MinimizedNotificationShown)
                {
                    m_notifyIcon.ShowBalloonTip(2000);
                    MinimizedNotificationShown = true;
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while minimizing the application to System Tray. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }
        #endregion

        #region Internet Connectivity

        /// <summary>
        /// Shows the same reconnect overlay and 20-second countdown as imTabControl_OnTryRelogin,
        /// but without logging out first. Calls from other threads re-enter on the UI thread.
        /// </summary>
        void internetConnectivityManager_OnInternetUnAvailable()
        {
            if (btnClose.Dispatcher.CheckAccess())
            {
                reloginGrid.Visibility = Visibility.Visible;
                btnLoginNow.Visibility = Visibility.Visible;
                btnCancel.Visibility = Visibility.Visible;
                progressControl.BeginAnimating();
                reloginSecond = 20;
                lblReconnectTimer.Content = "00:" + (reloginSecond < 10 ? "0" + reloginSecond.ToString() : reloginSecond.ToString());
                reloginTimer.Start();
                m_notifyIcon.ContextMenu.MenuItems[0].Enabled = false;
            }
            else
            {
                btnClose.Dispatcher.Invoke(DispatcherPriority.Normal, (InternetConectivityManager.InternetConectivityDelegate)delegate()
                {
                    internetConnectivityManager_OnInternetUnAvailable();
                });
            }
        }

        /// <summary>
        /// Starts imTabControl.Login on the UI thread. Success is reported later through
        /// OnUserLoggedIn. If starting the login throws, the countdown is shown so another attempt
        /// follows.
        /// </summary>
        void internetConnectivityManager_OnInternetAvailable()
        {
            if (btnClose.Dispatcher.CheckAccess())
            {
                try
                {
                    imTabControl.Login();
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Exception occurred while initiating the re-login operation. " + ex.Message + " - " + ex.StackTrace, ex);
                    internetConnectivityManager_OnInternetUnAvailable();
                }
            }
            else
            {
                btnClose.Dispatcher.Invoke(DispatcherPriority.Normal, (InternetConectivityManager.InternetConectivityDelegate)delegate()
                {
                    internetConnectivityManager_OnInternetAvailable();
                });
            }
        }
        #endregion

        #region Send Message
        #region WebIM Feedback
        /// <summary>
        /// Builds a mailto link with the OS, .NET runtime, application version, build and SIP user,
        /// and the shell opens it in the default mail client. Only spaces and line breaks are
        /// percent-encoded, so "Regards,\r\n" becomes "Regards,%0D%0A".
        /// </summary>
        private void txtFeedback_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string mailTo = "mailto:feedback@support.example?subject=MelneRix's Feedback&body=Hello MelneRix Team,\r\n\r\n[FEEDBACK]\r\n\r\n";
            mailTo += "Operating System: " + Environment.OSVersion + "\r\n";
            mailTo += "DotNet Framework: " + Environment.Version + "\r\n";
            mailTo += "Application Version: " + CommandLine.GetInstance().Version + "\r\n";
            mailTo += "Build number: " + CommandLine.GetInstance().Build + "\r\n\r\n";
            mailTo += "Regards,\r\n";
            mailTo += CommandLine.GetInstance().SIPUser;
            mailTo += "\r\n";
            mailTo = mailTo.Replace(" ", "%20");
            mailTo = mailTo.Replace("\r\n", "%0D%0A");

            Process.Start(new ProcessStartInfo() { UseShellExecute = true, FileName = mailTo });
        }
        #endregion
        #endregion

        #region MyAccount
        /// <summary>
        /// Opens the account page URL from CommandLine with the shell's default handler.
        /// </summary>
        private void txtMyAccount_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(CommandLine.GetInstance().MyAccountURL);
        }
        #endregion

        /// <summary>
        /// Drags the window from the title rectangle through the same method as the title images,
        /// including its maximized check.
        /// </summary>
        private void rectTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image_MouseLeftButtonDown(null, null);
        }

        #region WebDialer
        /// <summary>
        /// The login page's title rectangle drags the window by the same route.
        /// </summary>
        private void rectTitle2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image_MouseLeftButtonDown(null, null);
        }
        #endregion
    }
}
