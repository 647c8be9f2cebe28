/*
 * Tests the shell's background jobs (registered-number lookup, update check, connectivity probe)
 * and the recent-call store against the web services named in the registry. ShellRegistry imports
 * the .reg file into the current user's registry in its static constructor. That constructor must
 * run before CommandLine is first built, because CommandLine reads the registry once per process.
 * Each asynchronous test subscribes handlers that record a result string and set a
 * ManualResetEvent, starts the job, and then blocks in WaitFor until one handler fires. Tests that
 * point CommandLine at a closed port restore the original URL in finally.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using DraveRo.Properties;
using DraveRo.WebDialerUtils;
using Microsoft.Win32;
using WelleNo;
using WelleNo.WebDialerUtils;
using Xunit;

namespace MelneRix.Tests
{
    /// <summary>
    /// The registry values the shell's jobs read (as in src/MelneRix.reg), written before
    /// CommandLine, which reads them once per process, is first built.
    /// </summary>
    public static class ShellRegistry
    {
        public const string WebServices = "http://127.0.0.1:8088/";
        private const string Key = @"HKEY_CURRENT_USER\Software\Zenbenex\MelneRix";

        /// <summary>
        /// Imports src/MelneRix.reg (copied beside the tests) into the registry CommandLine reads.
        /// </summary>
        static ShellRegistry()
        {
            string reg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MelneRix.reg");
            // Only string lines of the form "name"="value" match, one per line because of
            // Multiline; key headers and other value types are ignored, and the captured text is
            // written unchanged.
            foreach (Match value in Regex.Matches(File.ReadAllText(reg), "^\"(\\w+)\"=\"(.*)\"\\s*$", RegexOptions.Multiline))
            {
                // Registry.SetValue creates the key when it is absent and stores each value as a
                // string.
                Registry.SetValue(Key, value.Groups[1].Value, value.Groups[2].Value);
            }
        }

        public static CommandLine CommandLine
        {
            // Reading this property first runs the static constructor above, so the registry is
            // filled before GetInstance is called.
            get { return CommandLine.GetInstance(); }
        }

        /// <summary>
        /// An address on this machine where nothing listens.
        /// </summary>
        public static string ClosedPortURL()
        {
            // Port 0 asks the OS for a free port; the listener is stopped at once, so connections
            // to that port are refused unless another process takes it in between.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        /// <summary>
        /// Waits for an event handler to set raised; fails after 20 seconds.
        /// </summary>
        public static void WaitFor(ManualResetEvent raised)
        {
            // WaitOne returns false on timeout, which turns a missing event into a failed
            // assertion instead of a hung test.
            Assert.True(raised.WaitOne(20000), "no event raised");
        }
    }

    public class ShellTests
    {
        /// <summary>
        /// Going through ShellRegistry rather than CommandLine.GetInstance directly makes sure the
        /// registry import has run first.
        /// </summary>
        private readonly CommandLine commandLine = ShellRegistry.CommandLine;

        #region Registered number

        [Fact]
        public void RegisteredNumber_OfKnownLogin_IsReceived()
        {
            string result = null;
            ManualResetEvent raised = new ManualResetEvent(false);
            RegisteredNumber service = new RegisteredNumber();
            // Whichever handler fires first sets result; Set releases the wait on the test thread.
            service.OnRegisteredNumberReceived += number => { result = "number " + number; raised.Set(); };
            service.OnErrorOccurred += () => { result = "error"; raised.Set(); };

            service.GetRegisteredNumber(commandLine.GetRegisteredNumberURL, "alice");

            ShellRegistry.WaitFor(raised);
            // The number is expected with its leading zeros, exactly as the service returns it.
            Assert.Equal("number 0014155550101", result);
        }

        [Fact]
        public void RegisteredNumber_OfUnknownLogin_RaisesError()
        {
            string result = null;
            ManualResetEvent raised = new ManualResetEvent(false);
            RegisteredNumber service = new RegisteredNumber();
            service.OnRegisteredNumberReceived += number => { result = "number " + number; raised.Set(); };
            service.OnErrorOccurred += () => { result = "error"; raised.Set(); };

            service.GetRegisteredNumber(commandLine.GetRegisteredNumberURL, "nobody");

            ShellRegistry.WaitFor(raised);
            Assert.Equal("error", result);
        }

        #endregion

        #region Check for updates

        /// <summary>
        /// Publishes a version on the update stand-in, then checks through CheckForUpdates.
        /// </summary>
        private string CheckAgainstPublished(string updateURL, string published, CheckForUpdates checker)
        {
            // A null version publishes nothing, which is used when the URL has no server behind
            // it.
            if (published != null)
            {
                using (WebClient client = new WebClient())
                {
                    // Posts the version as a form field to the same URL the checker reads next, so
                    // that version becomes the one the checker sees.
                    client.UploadValues(updateURL, new NameValueCollection { { "version", published } });
                }
            }
            string result = null;
            ManualResetEvent raised = new ManualResetEvent(false);
            // The three outcomes are mapped to strings, so callers can assert on one value.
            checker.OnNewVersionAvailable += () => { result = "new"; raised.Set(); };
            checker.OnLatestVersionInstalled += () => { result = "latest"; raised.Set(); };
            checker.OnErrorOccurred += error => { result = "error"; raised.Set(); };
            // The URL is set on the checker before the check starts.
            checker.UpdateURL = updateURL;
            checker.CheckForLatestVersion();
            ShellRegistry.WaitFor(raised);
            return result;
        }

        [Fact]
        public void CheckForUpdates_NewerVersionPublished_ReportsNewVersion()
        {
            Version installed = new Version(commandLine.ReleaseVersion);
            string newer = new Version(installed.Major, installed.Minor + 1, 0, 0).ToString();
            CheckForUpdates checker = new CheckForUpdates();

            Assert.Equal("new", CheckAgainstPublished(commandLine.ApplicationUpdateURL, newer, checker));
            // LatestVersion must hold the published version string.
            Assert.Equal(newer, checker.LatestVersion);
        }

        [Fact]
        public void CheckForUpdates_InstalledVersionPublished_ReportsLatestInstalled()
        {
            CheckForUpdates checker = new CheckForUpdates();

            // The equal case: publishing the installed version itself must count as up to date.
            Assert.Equal("latest", CheckAgainstPublished(commandLine.ApplicationUpdateURL, commandLine.ReleaseVersion, checker));
            Assert.Equal(commandLine.ReleaseVersion, checker.LatestVersion);
        }

        [Fact]
        public void CheckForUpdates_ServerDown_RaisesError()
        {
            // Nothing is published; the refused connection must end in OnErrorOccurred.
            Assert.Equal("error", CheckAgainstPublished(ShellRegistry.ClosedPortURL(), null, new CheckForUpdates()));
        }

        #endregion

        #region Connectivity

        /// <summary>
        /// Runs one check with a fresh manager and returns which of the two events fired.
        /// </summary>
        private string Probe()
        {
            string result = null;
            ManualResetEvent raised = new ManualResetEvent(false);
            InternetConectivityManager manager = new InternetConectivityManager();
            manager.OnInternetAvailable += () => { result = "available"; raised.Set(); };
            manager.OnInternetUnAvailable += () => { result = "unavailable"; raised.Set(); };
            manager.CheckForInternetConnectivity();
            ShellRegistry.WaitFor(raised);
            return result;
        }

        [Fact]
        public void Connectivity_ProbeAtStandIn_IsAvailable()
        {
            Assert.Equal("available", Probe());
        }

        [Fact]
        public void Connectivity_ProbeAtClosedPort_IsUnavailable()
        {
            string configured = commandLine.InternetConnectivityURL;
            // Points the probe at a refused port; the configured URL is put back in finally.
            commandLine.InternetConnectivityURL = ShellRegistry.ClosedPortURL();
            try
            {
                Assert.Equal("unavailable", Probe());
            }
            finally
            {
                commandLine.InternetConnectivityURL = configured;
            }
        }

        #endregion

        #region Recent call store

        [Fact]
        public void RecentCallHistories_Saved_LoadBackFromSettings()
        {
            RecentCallHistories store = RecentCallHistories.GetInstance();
            store.UpdateRecentCallHistory("alice", "14155550102,14155550103");
            // Save writes the store into Settings.Default, and Reload reads the stored settings
            // back.
            store.Save();
            Settings.Default.Reload();
            // This change is only in memory, so Load must bring back the saved value for the test
            // to pass.
            store.UpdateRecentCallHistory("alice", "changed after saving");

            store.Load();

            Assert.Equal("14155550102,14155550103", store.GetRecentCallHistory("alice"));
        }

        [Fact]
        public void RecentCallHistories_CorruptSetting_LoadsEmptyAndStoresValidValue()
        {
            RecentCallHistories store = RecentCallHistories.GetInstance();
            store.UpdateRecentCallHistory("bob", "14155550101");
            // Text that is not valid base64 makes the stored value impossible to decode.
            Settings.Default.RecentCallHistories = "not base64 %";

            store.Load();

            // A value that cannot be decoded leaves the store empty instead of throwing, and an
            // unknown entry reads as an empty string.
            Assert.Equal(string.Empty, store.GetRecentCallHistory("bob"));
            // what Load wrote over the corrupt value is the empty store, as Save writes it
            string written = Settings.Default.RecentCallHistories;
            // Saving the now-empty store must produce the same text that Load left in the setting.
            store.Save();
            Assert.Equal(Settings.Default.RecentCallHistories, written);
        }

        #endregion
    }
}
