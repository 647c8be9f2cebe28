using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DraveRo.WebDialerUtils;
using NLog;
using WelleNo;
using Xmpp;

namespace DraveRo
{
    /// <summary>
    /// The SMS tab: the send pane and the SMS history, each under its own sub tab.
    /// </summary>
    public partial class SMSTabPage : UserControl
    {
        #region Delegates and Events

        public delegate void Action(SMSHistoryBindableListItem item);

        /// <summary>
        /// Raised when the call button of a history row is clicked.
        /// </summary>
        public event Action OnMakeCall;

        #endregion

        private static Logger logger = LogManager.GetCurrentClassLogger();
        private SMSHistory smsHistory;

        /// <summary>
        /// The history rows; the history list binds to it.
        /// </summary>
        public ObservableCollection<SMSHistoryContact> UserSMSHistory
        {
            get { return SMSHistory.GetInstance().UserSMSHistory; }
        }

        public SMSTabPage()
        {
            InitializeComponent();

            // Binds to this control so that the XAML ItemsSource binding resolves UserSMSHistory.
            DataContext = this;

            sendSMSSubTabItem.NormalImage = IMImages.SendSMSSubTabNormal;
            sendSMSSubTabItem.SelectedImage = IMImages.SendSMSSubTabSelected;
            smsHistorySubTabItem.NormalImage = IMImages.SMSHistorySubTabNormal;
            smsHistorySubTabItem.SelectedImage = IMImages.SMSHistorySubTabSelected;

            sendSMSPane.OnUpdateSMSHistory += new SendSMSChildTabPane.Action(sendSMSPane_OnUpdateSMSHistory);

            smsHistory = SMSHistory.GetInstance();
            smsHistory.OnSMSHistoryReceived += new SMSHistory.SMSHistoryReceived(smsHistory_OnSMSHistoryReceived);
            smsHistory.OnErrorOccurred += new SMSHistory.ErrorOccurred(smsHistory_OnErrorOccurred);

            progressControl.StopAnimating();
            sendSMSSubTabItem_MouseLeftButtonDown(null, null);
        }

        #region Called by the tab control

        /// <summary>
        /// Opens the send pane with this number as the only recipient.
        /// </summary>
        public void SendSMS(string number)
        {
            sendSMSSubTabItem_MouseLeftButtonDown(null, null);
            sendSMSPane.SendSMS(number);
        }

        public void Activated()
        {
            sendSMSPane.Activated();
        }

        /// <summary>
        /// Runs once the dialer has its synced contacts: the contact picker gets them, and the SMS
        /// history is fetched.
        /// </summary>
        public void Login()
        {
            try
            {
                ObservableCollection<SMSContact> contacts = new ObservableCollection<SMSContact>();
                foreach (Contact contact in ContactList.GetInstance().SyncedContactList)
                {
                    contacts.Add(new SMSContact() { Name = contact.Name, Number = contact.Number });
                }
                SMSContactList.GetInstance().SyncedContacts = contacts;

                CommandLine commandLine = CommandLine.GetInstance();
                smsHistory.GetSMSHistory(commandLine.SMSHistoryURL, commandLine.UserName, commandLine.Password);
            }
            catch (Exception ex)
            {
                progressControl.StopAnimating();
                logger.ErrorException("Exception occurred while logging in to the SMS tab. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        public void ShowProgressAnimation()
        {
            progressControl.BeginAnimating();
        }

        /// <summary>
        /// Clears the form, the history and the synced contacts, and goes back to the send pane.
        /// </summary>
        public void Logout()
        {
            sendSMSPane.Reset();
            smsHistory.Reset();
            SMSContactList.GetInstance().SyncedContacts = new ObservableCollection<SMSContact>();
            progressControl.StopAnimating();
            sendSMSSubTabItem_MouseLeftButtonDown(null, null);
        }

        #endregion

        #region SMS History

        private void sendSMSPane_OnUpdateSMSHistory(string[] numbers, string time)
        {
            foreach (string number in numbers)
            {
                smsHistory.AddHistoryItem(number, time);
            }
        }

        /// <summary>
        /// Raised on a worker thread; the rows are filled on the UI thread.
        /// </summary>
        private void smsHistory_OnSMSHistoryReceived()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Send, new SMSHistory.SMSHistoryReceived(delegate()
            {
                progressControl.StopAnimating();
                try
                {
                    smsHistory.ParseResponse(smsHistory.SMSHistoryText);
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Exception occurred while populating the SMS History. " + ex.Message + " - " + ex.StackTrace, ex);
                }
            }));
        }

        private void smsHistory_OnErrorOccurred()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Send, new SMSHistory.ErrorOccurred(delegate()
            {
                progressControl.StopAnimating();
            }));
        }

        private void SMSHistoryBindableListItem_OnMakeCall(SMSHistoryBindableListItem item)
        {
            if (OnMakeCall != null)
                OnMakeCall(item);
        }

        private void SMSHistoryBindableListItem_OnSendSMS(SMSHistoryBindableListItem item)
        {
            SendSMS(item.ContactNumber);
        }

        #endregion

        #region Sub Tabs

        /// <summary>
        /// Clears the selection and hides both panes; each sub tab handler then shows its own.
        /// </summary>
        private void Reset()
        {
            sendSMSSubTabItem.IsSelected = false;
            smsHistorySubTabItem.IsSelected = false;

            sendSMSPane.Visibility = Visibility.Collapsed;
            smsHistoryPane.Visibility = Visibility.Collapsed;
        }

        private void sendSMSSubTabItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();
            sendSMSSubTabItem.IsSelected = true;
            sendSMSPane.Visibility = Visibility.Visible;
        }

        private void smsHistorySubTabItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();
            smsHistorySubTabItem.IsSelected = true;
            smsHistoryPane.Visibility = Visibility.Visible;
        }

        #endregion
    }
}
