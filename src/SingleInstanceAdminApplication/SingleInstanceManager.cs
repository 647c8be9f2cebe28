/*
 * Main looks for another process named ZenbenexDektop and, if this copy was started without
 * arguments, brings that process's window forward and exits. Otherwise it hands off to the Visual
 * Basic single-instance framework through Run. The first instance runs OnStartup, which creates
 * and runs App. Later launches are routed into that first instance's OnStartupNextInstance, which
 * activates App.ixleLio, restores it from minimized and passes the new arguments to
 * App.ProcessArgs. Startup failures are logged, then the WPF application is asked to shut down.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using WelleNo;
using System.Linq;
using Microsoft.VisualBasic.ApplicationServices;

namespace SingleInstanceAdminApplication
{
    /// <summary>
    /// The base class decides inside Run whether this process becomes the first instance or only
    /// forwards its command line to the one already running.
    /// </summary>
    internal class SingleInstanceManager : WindowsFormsApplicationBase
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #region External Methods
        /// <summary>
        /// SW_RESTORE is the Win32 ShowWindow command that returns a minimized window to its normal
        /// size and position.
        /// </summary>
        private const int SW_RESTORE = 9;
        private const int SW_SHOW = 5;
        private const int WM_USER = 100;
        private const int WM_ACTIVATEFROMSYSTEMTRAY = 101;

        [DllImport("User32")]

        static extern int SetForegroundWindow(IntPtr hwnd);

        [DllImport("User32.DLL")]

        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("User32.DLL")]

        public static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        #endregion

        [STAThread]
        public static void Main(string[] args)
        {

            Process current = Process.GetCurrentProcess();
            // Only processes with this exact image name are matched, so a copy started from a
            // renamed executable is not found and falls through to the single-instance check in
            // Run. A launch with arguments also goes on to Run, which forwards them to the running
            // instance's OnStartupNextInstance.
            foreach (Process process in Process.GetProcessesByName("ZenbenexDektop"))
            {
                if (process.Id != current.Id && args.Length == 0)
                {
                    logger.Debug("Another instance is already running, foregrounding the already launched instance.");
                    SetForegroundWindow(process.MainWindowHandle);
                    ShowWindow(process.MainWindowHandle, SW_RESTORE);

                    logger.Debug("Exiting the current instance as another instance is already running.");

                    // Returns on the first other matching process, so if several copies are
                    // running only one of them is brought forward.
                    return;
                }
            }

            try
            {
                // Start the instance manager
                new SingleInstanceManager().Run(args);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while creating the application instance.", ex);
                try
                {
                    // The inner catch absorbs any failure here, for example when no WPF
                    // Application exists yet and Application.Current is null.
                    Application.Current.Shutdown();
                }
                catch (Exception)
                {

                }
            }
        }

        public DraveRo.MelneRixIMApp App { get; private set; }

        public SingleInstanceManager()
        {
            // This must be set before Run is called, because Run reads it to choose between
            // starting up and forwarding to the running instance.
            this.IsSingleInstance = true;
        }

        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs e)
        {
            logger.Debug("Application Started...");
            try
            {
                logger.Debug("Current logged in has administrative rights, so creating the instance of Application.");

                App = new DraveRo.MelneRixIMApp();

                App.Run();

                // Returning false tells the base class not to start its own Windows Forms main
                // loop after OnStartup.
                return false;
            }
            catch (Exception ex)
            {
                logger.ErrorException("Severe Exception occurred while running application: Stack Trace" + ex.Message + " - " + ex.StackTrace, ex);
                try
                {
                    Application.Current.Shutdown();
                }
                catch (Exception)
                {

                }
            }
            return false;

        }

        void RunElevated(string path)
        {
            ProcessStartInfo info = new ProcessStartInfo();
            // The runas verb asks Windows to start the program elevated. If the user refuses,
            // Process.Start throws the Win32Exception caught below.
            info.Verb = "runas";
            info.FileName = path;

            try
            {
                Process.Start(info);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                MessageBox.Show("You need Administrative privileges to run this application.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
            }
        }


        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            // The base call raises the StartupNextInstance event before the window is activated.
            base.OnStartupNextInstance(eventArgs);

            // This depends on App having been set by OnStartup in this process. If that startup
            // threw, App is still null.
            this.App.ixleLio.Activate();
            if (this.App.ixleLio.WindowState == WindowState.Minimized)
                this.App.ixleLio.WindowState = WindowState.Normal;
            // CommandLine holds the arguments of the second launch, copied into an array for
            // ProcessArgs.
            this.App.ProcessArgs(eventArgs.CommandLine.ToArray(), false);
        }
    }
}
