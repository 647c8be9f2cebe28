using System;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using NLog;
using NLog.Config;
using LordeNix._0;


namespace DraveRo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    class MelneRixIMApp : Application
    {
        public LordeNix._0.IxleLio ixleLio { get; private set; }

        #region Application Handling
        public MelneRixIMApp() { }
        /// <summary>
        /// Handle program invocation
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                base.OnStartup(e);
                // The main window is created before the arguments are processed and shown only
                // afterwards.
                ixleLio = new LordeNix._0.IxleLio();
                ProcessArgs(e.Args, true);
                ixleLio.Show();
            }
            catch (Exception ex)
            {
                // Any startup failure is shown with its stack trace and then shuts down the
                // application.
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Parse command-line arguments, and configure app accordingly
        /// </summary>
        /// <param name="args">e.Args from OnStartup. Can be faked for second instance.</param>
        /// <param name="firstInstance">Determines which way arguments are parsed.</param>
        public void ProcessArgs(string[] args, bool firstInstance)
        {
        }
        #endregion
    }
}
