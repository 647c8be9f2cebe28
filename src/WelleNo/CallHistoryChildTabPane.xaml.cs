/*
 * A call history pane that shows the entries held by the shared CallHistoryBindable instance and
 * reports when a fetch has finished. The constructor gives that instance the URL and SIP
 * credentials from CommandLine and subscribes to its result and error callbacks;
 * FetchUserCallHistory refreshes the credentials, then starts the request and the progress
 * animation. Callbacks may arrive off the UI thread, so they go through the dispatcher before the
 * response is parsed, the no-history label is shown or hidden and OnNetworkAndUIOperationCompleted
 * is raised. Make-call and send-SMS requests from items are re-raised as this pane's own events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NLog;
using Microsoft.Win32;
using DraveRo.WebDialerUtils;
using DraveRo;

namespace WelleNo
{
    /// <summary>
    /// Interaction logic for CallHistoryChildTabPane.xaml
    /// </summary>
    public partial class CallHistoryChildTabPane : UserControl
    {
        public delegate void Action(CallHistoryBindableItem callHistoryItem);
        public event Action OnMakeCall;
        public event Action OnSendSMS;
        public delegate void NetworkAndUIOperationCompleted();
        public event NetworkAndUIOperationCompleted OnNetworkAndUIOperationCompleted;
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private CallHistoryBindable userCallHistory;

        /// <summary>
        /// Gets the collection containing all the call history items
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<HistoryContactBindable> UserCallHistory
        {
            // Wraps the singleton's collection, so every pane and the singleton share one list;
            // DataContext is set to this pane so the XAML binds through this property.
            get { return DraveRo.WebDialerUtils.CallHistoryBindable.GetInstance().UserCallHistory; }
            set { DraveRo.WebDialerUtils.CallHistoryBindable.GetInstance().UserCallHistory = value; }
        }

        public CallHistoryChildTabPane()
        {
            InitializeComponent();

            DataContext = this;

            try
            {
                CommandLine commandLine = CommandLine.GetInstance();
                userCallHistory = DraveRo.WebDialerUtils.CallHistoryBindable.GetInstance();
                userCallHistory.SetCredentials(commandLine.CallHistoryURL, commandLine.SIPUser, commandLine.SIPPassword);
                userCallHistory.OnCallHistoryReceived += new CallHistoryBindable.CallHistoryReceived(userCallHistory_OnCallHistoryReceived);
                userCallHistory.OnErrorOccurred += userCallHistory_OnErrorOccurred;
                searchBox.OnSearch += new SearchControl.Action(searchBox_OnSearch);
                progressControl.StopAnimating();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while initializing the Call History Child Tab Pane. " + ex.Message + " - " + ex.StackTrace, ex);
            }

            // Hidden until a fetch returns an empty result or an error.
            lblNoHistory.Visibility = Visibility.Collapsed;
        }

        public void AddHistoryItem(string number, string time)
        {
            HistoryContactBindable historyItem = new HistoryContactBindable(number, time);
            userCallHistory.AddHistoryItem(historyItem);
        }

        void userCallHistory_OnErrorOccurred()
        {
            // Runs directly when already on the UI thread; otherwise Invoke blocks the calling
            // thread until the handler has run on the UI thread at Send priority.
            if (searchBox.Dispatcher.CheckAccess())
            {
                OnErrorOccurred();
            }
            else
            {
                // The cast gives the anonymous method a delegate type with no parameters, which
                // Invoke needs.
                searchBox.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (WelleNo.WebDialerUtils.CallHistory.CallHistoryReceived)delegate()
                {
                    OnErrorOccurred();
                });
            }
        }

        /// <summary>
        /// On the error path the no-history label is shown, the animation stops and
        /// OnNetworkAndUIOperationCompleted is still raised, so listeners hear about failures as
        /// well as results.
        /// </summary>
        void OnErrorOccurred()
        {
            lblNoHistory.Visibility = Visibility.Visible;
            progressControl.StopAnimating();
            
            if (OnNetworkAndUIOperationCompleted != null)
                OnNetworkAndUIOperationCompleted();
        }
        
        /// <summary>
        /// Goes to the web location and obtains the user call history
        /// </summary>
        internal void FetchUserCallHistory()
        {
            try
            {
                CommandLine commandLine = CommandLine.GetInstance();
                userCallHistory.UpdateCredentials(commandLine.SIPUser, commandLine.SIPPassword);
                userCallHistory.GetCallHistory();
                // The animation starts only after GetCallHistory returns; if GetCallHistory
                // throws, the error is logged and no animation starts.
                progressControl.BeginAnimating();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while fetching the user call history. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Called when search text has changed
        /// </summary>
        /// <param name="searchText"></param>
        void searchBox_OnSearch(string searchText)
        {
            // Each change of the search text is filtered by the shared history object.
            userCallHistory.FilterCallHistory(searchText);
        }
        
        void userCallHistory_OnCallHistoryReceived()
        {
            if (searchBox.Dispatcher.CheckAccess())
            {
                OnCallHistoryReceived();

                // Raised after the list and label are updated, on the UI thread in both branches.
                if (OnNetworkAndUIOperationCompleted != null)
                    OnNetworkAndUIOperationCompleted();
            }
            else
            {
                searchBox.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (WelleNo.WebDialerUtils.CallHistory.CallHistoryReceived)delegate()
                {
                    OnCallHistoryReceived();

                    if (OnNetworkAndUIOperationCompleted != null)
                        OnNetworkAndUIOperationCompleted();
                });
            }
        }

        void OnCallHistoryReceived()
        {
            try
            {
                progressControl.StopAnimating();
                // Parsing happens here, on the UI thread, from the text the shared object holds;
                // any parse failure shows the no-history label in place of the list.
                userCallHistory.ParseResponse(userCallHistory.CallHistoryText);

                if (userCallHistory.UserCallHistory.Count == 0)
                {
                    lblNoHistory.Visibility = Visibility.Visible;
                }
                else
                {
                    lblNoHistory.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                lblNoHistory.Visibility = Visibility.Visible;
                logger.ErrorException("Exception occurred while populating the Call History. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        internal void Reset()
        {
            userCallHistory.Reset();
        }

        private void lbCallHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection right away keeps the list from showing a selected row.
            lbCallHistory.UnselectAll();
        }

        internal void ShowProgressAnimation()
        {
            progressControl.BeginAnimating();
        }

        /// <summary>
        /// Re-raises an item's request as this pane's event with the same item; nothing happens if
        /// no one has subscribed.
        /// </summary>
        private void CallHistoryBindableItem_OnMakeCall(CallHistoryBindableItem callHistoryItem)
        {
            if (OnMakeCall != null)
                OnMakeCall(callHistoryItem);
        }

        private void CallHistoryBindableItem_OnSendSMS(CallHistoryBindableItem callHistoryItem)
        {
            if (OnSendSMS != null)
                OnSendSMS(callHistoryItem);
        }
    }
}
