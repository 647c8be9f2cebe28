using System;
using NLog;
using WelleNo;

namespace DraveRo.WebDialerUtils
{
    /// <summary>
    /// Asks the update web service for the latest version (GET UpdateURL, the reply body is the
    /// version, e.g. 1.0.2.0) and compares it with the installed one (CommandLine.ReleaseVersion).
    /// </summary>
    public class CheckForUpdates
    {
        #region Delegates

        public delegate void ApplicationUpdateDelegate();
        public delegate void ApplicationUpdateErrorDelegate(string error);

        #endregion

        #region Events

        /// <summary>
        /// Raised on a thread-pool thread when the service has a newer version than the installed one.
        /// </summary>
        public event ApplicationUpdateDelegate OnNewVersionAvailable;

        /// <summary>
        /// Raised on a thread-pool thread when the installed version is the latest.
        /// </summary>
        public event ApplicationUpdateDelegate OnLatestVersionInstalled;

        /// <summary>
        /// Raised on a thread-pool thread when the service cannot be asked or its reply is no version.
        /// </summary>
        public event ApplicationUpdateErrorDelegate OnErrorOccurred;

        #endregion

        #region Members

        private static Logger logger = LogManager.GetCurrentClassLogger();

        private string latestVersion = string.Empty;

        #endregion

        #region Properties

        public string UpdateURL { private get; set; }

        /// <summary>
        /// The version the service reported last; set before OnNewVersionAvailable or
        /// OnLatestVersionInstalled is raised.
        /// </summary>
        public string LatestVersion
        {
            get { return latestVersion; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts the request and returns at once; exactly one of the three events follows.
        /// </summary>
        public void CheckForLatestVersion()
        {
            try
            {
                WebDialerRequest.Get(UpdateURL, CompareVersions, OnRequestFailed);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error occurred while requesting the latest version.", ex);
                if (OnErrorOccurred != null) { OnErrorOccurred(ex.Message); }
            }
        }

        private void CompareVersions(string reply)
        {
            bool newVersionAvailable;
            try
            {
                reply = reply.Trim();
                Version latest = new Version(reply);
                Version installed = new Version(CommandLine.GetInstance().ReleaseVersion);
                latestVersion = reply;
                newVersionAvailable = latest > installed;
            }
            catch (Exception ex)
            {
                OnRequestFailed(ex);
                return;
            }

            if (newVersionAvailable)
            {
                if (OnNewVersionAvailable != null) { OnNewVersionAvailable(); }
            }
            else
            {
                if (OnLatestVersionInstalled != null) { OnLatestVersionInstalled(); }
            }
        }

        private void OnRequestFailed(Exception ex)
        {
            logger.ErrorException("Error occurred while checking for the latest version.", ex);
            if (OnErrorOccurred != null) { OnErrorOccurred(ex.Message); }
        }

        #endregion
    }
}
