/*
 * Shows an update-check dialog. InitiateCheckForUpdates starts a spinner, points the
 * CheckForUpdates instance at the update URL from CommandLine and starts the check. Whichever of
 * the three checker events then fires redraws the labels for an error, an up-to-date install or a
 * newer release. Each event handler first moves itself onto the UI thread through the progress
 * control's dispatcher, then hides the heading and sets which labels and buttons are visible. The
 * Update button opens the download URL through the shell. Close detaches the three handlers before
 * closing, so later checker events no longer reach this window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using WelleNo;
using DraveRo.WebDialerUtils;
using Xmpp;

namespace DraveRo
{
    public partial class ApplicationUpdateWindow : Window
    {
        /// <summary>
        /// The one checker this window listens to; it is created and subscribed in the constructor
        /// and unsubscribed in btnClose_Click.
        /// </summary>
        CheckForUpdates applicationUpdateChecker = null;

        #region UI Handlers
        public ApplicationUpdateWindow()
        {
            this.InitializeComponent();
            applicationUpdateChecker = new CheckForUpdates();
            // Subscribing here, before InitiateCheckForUpdates can run, means no result event is
            // raised while the window is still unsubscribed.
            applicationUpdateChecker.OnNewVersionAvailable += new CheckForUpdates.ApplicationUpdateDelegate(applicationUpdateChecker_OnNewVersionAvailable);
            applicationUpdateChecker.OnLatestVersionInstalled += new CheckForUpdates.ApplicationUpdateDelegate(applicationUpdateChecker_OnLatestVersionInstalled);
            applicationUpdateChecker.OnErrorOccurred += new CheckForUpdates.ApplicationUpdateErrorDelegate(applicationUpdateChecker_OnErrorOccurred);
            // Result labels and the Update button start hidden; each result handler shows only the
            // ones that fit its outcome.
            btnUpdate.Visibility = System.Windows.Visibility.Hidden;
            lblMessage.Visibility = System.Windows.Visibility.Hidden;
            lblCurrentVersion.Visibility = System.Windows.Visibility.Hidden;
            lblLatestVersion.Visibility = System.Windows.Visibility.Hidden;
            lblNote.Visibility = System.Windows.Visibility.Hidden;

        }

        /// <summary>
        /// The checker may raise this off the UI thread. When CheckAccess is false,
        /// Dispatcher.Invoke runs OnErrorOccurred on the UI thread and blocks the raising thread
        /// until it finishes. The early return keeps the controls from being touched off-thread.
        /// </summary>
        void applicationUpdateChecker_OnErrorOccurred(string error)
        {
            if (this.progressControl.Dispatcher.CheckAccess() == false)
            {
                // ApplicationUpdateDelegate is reused here only as a parameterless delegate type
                // to wrap the lambda for Invoke.
                this.progressControl.Dispatcher.Invoke(DispatcherPriority.Normal, new
                    CheckForUpdates.ApplicationUpdateDelegate(() =>
                {
                    OnErrorOccurred(error);
                }));
                return;
            }

            OnErrorOccurred(error);
        }

        /// <summary>
        /// Error layout: it shows the current version only, with no latest version and no Update
        /// button, since the check produced no version to show.
        /// </summary>
        private void OnErrorOccurred(string error)
        {
            progressControl.StopAnimating();
            lblHeading.Visibility = System.Windows.Visibility.Hidden;
            btnClose.Content = "Close";
            btnUpdate.Visibility = System.Windows.Visibility.Hidden;
            lblNote.Visibility = System.Windows.Visibility.Hidden;
            lblLatestVersion.Visibility = System.Windows.Visibility.Hidden;
            lblMessage.Visibility = System.Windows.Visibility.Visible;
            lblCurrentVersion.Visibility = System.Windows.Visibility.Visible;

            lblMessage.Text = @"Unable to perform check for updates at this time, please try again later.";
            lblCurrentVersion.Content = "Current Version: " + CommandLine.GetInstance().ReleaseVersion;
        }

        /// <summary>
        /// Same dispatcher hop as the error handler, but it re-enters itself; on the UI thread
        /// CheckAccess is true, so the second pass falls through to the layout code.
        /// </summary>
        void applicationUpdateChecker_OnLatestVersionInstalled()
        {
            if (this.progressControl.Dispatcher.CheckAccess() == false)
            {
                this.progressControl.Dispatcher.Invoke(DispatcherPriority.Normal, new
                    CheckForUpdates.ApplicationUpdateDelegate(() =>
                {
                    applicationUpdateChecker_OnLatestVersionInstalled();
                }));
                return;
            }

            progressControl.StopAnimating();
            lblHeading.Visibility = System.Windows.Visibility.Hidden;
            btnClose.Content = "Close";
            btnUpdate.Visibility = System.Windows.Visibility.Hidden;
            lblNote.Visibility = System.Windows.Visibility.Hidden;
            lblMessage.Visibility = System.Windows.Visibility.Visible;
            lblCurrentVersion.Visibility = System.Windows.Visibility.Visible;
            lblLatestVersion.Visibility = System.Windows.Visibility.Visible;

            lblMessage.Text = @"You already have latest version installed.";
            lblCurrentVersion.Content = "Current Version: " + CommandLine.GetInstance().ReleaseVersion;
            // LatestVersion is read from the checker when this handler runs, after the checker has
            // reported its result.
            lblLatestVersion.Content = "Latest Version: " + applicationUpdateChecker.LatestVersion;
        }

        /// <summary>
        /// Only this outcome, and the public OnNewVersionAvailable, show the Update button and the
        /// note, so only after them can the user reach btnUpdate_Click.
        /// </summary>
        void applicationUpdateChecker_OnNewVersionAvailable()
        {
            if (this.progressControl.Dispatcher.CheckAccess() == false)
            {
                this.progressControl.Dispatcher.Invoke(DispatcherPriority.Normal, new
                    CheckForUpdates.ApplicationUpdateDelegate(() =>
                    {
                        applicationUpdateChecker_OnNewVersionAvailable();
                    }));
                return;
            }

            progressControl.StopAnimating();
            lblHeading.Visibility = Visibility.Hidden;
            btnClose.Content = "Close";
            btnUpdate.Visibility = System.Windows.Visibility.Visible;
            lblNote.Visibility = System.Windows.Visibility.Visible;
            lblMessage.Visibility = System.Windows.Visibility.Visible;
            lblCurrentVersion.Visibility = System.Windows.Visibility.Visible;
            lblLatestVersion.Visibility = System.Windows.Visibility.Visible;

            lblMessage.Text = @"New version available to download.";
            lblCurrentVersion.Content = "Current Version: " + CommandLine.GetInstance().ReleaseVersion;
            lblLatestVersion.Content = "Latest Version: " + applicationUpdateChecker.LatestVersion;
        }

        /// <summary>
        /// While the check runs the Close button reads Cancel; each result handler sets it back to
        /// Close. UpdateURL is assigned before CheckForLatestVersion is called, so the check is
        /// started with the URL from the current command line.
        /// </summary>
        public void InitiateCheckForUpdates()
        {
            progressControl.BeginAnimating();
            btnUpdate.Visibility = System.Windows.Visibility.Hidden;
            btnClose.Content = "Cancel";
            applicationUpdateChecker.UpdateURL = CommandLine.GetInstance().ApplicationUpdateURL;
            applicationUpdateChecker.CheckForLatestVersion();
        }

        /// <summary>
        /// Gives the same layout as the new-version event handler, but takes the version from the
        /// argument rather than from the checker. It makes no dispatcher hop, so the caller must
        /// already be on the UI thread.
        /// </summary>
        public void OnNewVersionAvailable(string latestVersion)
        {
            progressControl.StopAnimating();
            lblHeading.Visibility = System.Windows.Visibility.Hidden;
            btnClose.Content = "Close";
            btnUpdate.Visibility = System.Windows.Visibility.Visible;
            lblNote.Visibility = System.Windows.Visibility.Visible;
            lblMessage.Visibility = System.Windows.Visibility.Visible;
            lblCurrentVersion.Visibility = System.Windows.Visibility.Visible;
            lblLatestVersion.Visibility = System.Windows.Visibility.Visible;

            lblMessage.Text = @"New version available to download.";
            lblCurrentVersion.Content = "Current Version: " + CommandLine.GetInstance().ReleaseVersion;
            lblLatestVersion.Content = "Latest Version: " + latestVersion;
        }

        /// <summary>
        /// Removing fresh delegate instances works because delegates compare equal by target and
        /// method. Detaching first means a check that is still running cannot update the closed
        /// window. StopAnimating also ends the spinner when this button is used as Cancel.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {   
            applicationUpdateChecker.OnNewVersionAvailable -= new CheckForUpdates.ApplicationUpdateDelegate(applicationUpdateChecker_OnNewVersionAvailable);
            applicationUpdateChecker.OnLatestVersionInstalled -= new CheckForUpdates.ApplicationUpdateDelegate(applicationUpdateChecker_OnLatestVersionInstalled);
            applicationUpdateChecker.OnErrorOccurred -= new CheckForUpdates.ApplicationUpdateErrorDelegate(applicationUpdateChecker_OnErrorOccurred);
            progressControl.StopAnimating();
            this.Close();
        }

        /// <summary>
        /// Lets the user move the window by pressing on the title rectangle; DragMove needs the
        /// left mouse button held down, which this event guarantees.
        /// </summary>
        private void rectTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Same drag behavior when the press lands on the logo.
        /// </summary>
        private void imgZenbenexLogo_LoggedIn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from starting the process is caught and ignored, so the dialog
                // stays as it was.
                System.Diagnostics.Process.Start(CommandLine.GetInstance().ApplicationDownloadURL);
            }
            catch (Exception) 
            {
            }
        }
        #endregion
    }
}
