/*
 * Composes and posts an SMS from a WPF pane. Recipients are SMSRecipientControl chips inside
 * InlineUIContainers in txtSMSRecipients, inserted before its last inline, which is kept when all
 * recipients are removed; they come from typed text, the contact picker or SendSMS(number). On
 * send, numbers are stripped of formatting, checked or rewritten by dial plan, joined into a
 * form-encoded body and handed to a SendSMS instance. Its error and sent events stop the progress
 * spinner, show a message and raise OnUpdateSMSHistory. The contact list is the shared
 * SMSContactList singleton, filtered as the user types.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DraveRo.Common;
using DraveRo.WebDialerUtils;
using IxleLio.UI.Common;
using WelleNo;
using WelleNo.WebDialerUtils;

namespace DraveRo
{
    /// <summary>
    /// Interaction logic for SendSMSChildTabPane.xaml
    /// </summary>
    public partial class SendSMSChildTabPane : UserControl
    {
        SendSMS sendSMSUtrils;
        public delegate void Action(string[] numbers, String time);
        /// <summary>
        /// Raised after each send that reaches sendSMSUtrils_OnMessageSent, successful or not, with
        /// the recipient numbers and the local time formatted as yyyy-MM-dd HH:mm:ss.
        /// </summary>
        public event Action OnUpdateSMSHistory;

        /// <summary>
        /// Reads and writes go to the SMSContactList singleton, so every pane sees the same contact
        /// collection; bindings reach it because DataContext is set to the pane itself.
        /// </summary>
        public ObservableCollection<SMSContact> SyncedContacts
        {
            set { SMSContactList.GetInstance().SyncedContacts = value; }
            get { return SMSContactList.GetInstance().SyncedContacts; }
        }

        public SendSMSChildTabPane()
        {
            InitializeComponent();
            // Keeps the spinner hidden until a send starts.
            this.progressControl.StopAnimating();
            sendSMSUtrils = new SendSMS();
            sendSMSUtrils.OnErrorOccurred += new SendSMS.ErrorOccurred(sendSMSUtrils_OnErrorOccurred);
            sendSMSUtrils.OnMessageSent += new SendSMS.MessageSent(sendSMSUtrils_OnMessageSent);

            //DataBinding
            this.DataContext = this;
            // Reset also sets the character counter and resets the shared contact list.
            Reset();
        }

        void sendSMSUtrils_OnErrorOccurred()
        {
            // When the event is raised off the UI thread, the same UI work is run synchronously on
            // the dispatcher at Send priority, because the progress control and MessageBox need
            // the UI thread.
            if (btnSendSMS.Dispatcher.CheckAccess())
            {
                this.progressControl.StopAnimating();
                MessageBox.Show("Unable to send message to all recipients.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                return;
            }
            btnSendSMS.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new SendSMS.ErrorOccurred(delegate()
             {
                 this.progressControl.StopAnimating();
                 MessageBox.Show("Unable to send message to all recipients.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
             }));
        }

        void sendSMSUtrils_OnMessageSent(string response)
        {
            this.progressControl.StopAnimating();
            // An empty response counts as failure and keeps the recipients and text for a retry;
            // any other response is shown as-is and the pane is reset.
            if (String.IsNullOrEmpty(response))
            {
                MessageBox.Show("Unable to send message to all recipients.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
            }
            else
            {
                MessageBox.Show(response, CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                Reset();
            }

            if (OnUpdateSMSHistory != null)
            {
                // recipients is the array stored by btnSendSMS_OnClick for this send, e.g. two
                // numbers give a two-element array.
                OnUpdateSMSHistory(recipients, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }

        /// <summary>
        /// Starts a fresh message to a single number, discarding draft text and recipients; an
        /// invalid number leaves the pane empty with a warning.
        /// </summary>
        internal void SendSMS(string number)
        {
            txtMessage.Text = string.Empty;
            RemoveAllRecipients();
            AddRecipient(number);
        }

        public void Reset()
        {
            this.progressControl.StopAnimating();
            gridContactList.Visibility = Visibility.Collapsed;
            txtMessage.Text = String.Empty;
            RemoveAllRecipients();
            // Passing nulls works because the handler reads only txtMessage, so this sets the
            // counter to 960.
            txtMessage_KeyUp(null, null);
            SMSContactList.GetInstance().Reset();
        }

        #region Contact Control
        void btnClose_Click(object sender, RoutedEventArgs e)
        {
            gridContactList.Visibility = Visibility.Collapsed;
        }

        private void lstContacts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (null == lstContacts)
                {
                    return;
                }
                // SelectedIndex is -1 after UnselectAll or when the list empties, so clearing the
                // selection adds nothing.
                if (lstContacts.SelectedIndex == -1)
                {
                    return;
                }

                SMSContact smsContact = lstContacts.SelectedItem as SMSContact;
                AddRecipient(smsContact.Number);
                this.gridContactList.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception)
            {
                this.gridContactList.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        #endregion Contact Control

        internal void Activated()
        {
            // Focus sets logical focus; Keyboard.Focus also moves keyboard focus so typing goes
            // straight into the message.
            txtMessage.Focus();
            Keyboard.Focus(txtMessage);
        }

        #region Internal Methods

        /// <summary>
        /// Strips spaces, parentheses and hyphens from each recipient in place, e.g. (020) 555-1234
        /// becomes 0205551234, so the later checks see bare digits and a leading plus.
        /// </summary>
        private void FormatNumbers()
        {
            foreach (Inline element in this.txtSMSRecipients.Inlines)
            {
                if (element is InlineUIContainer)
                {
                    InlineUIContainer contactContainer = element as InlineUIContainer;
                    if (contactContainer.Child != null && contactContainer.Child is SMSRecipientControl)
                    {
                        SMSRecipientControl smsContact = contactContainer.Child as SMSRecipientControl;
                        smsContact.ContactNumber = smsContact.ContactNumber.Trim().Replace("(", "").Replace(")", "").Replace("-" , "").Replace(" ", "");
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites each recipient through GetDialedNumberForUSCanada; an exception from it
        /// propagates to btnSendSMS_OnClick, which treats it as an invalid number, while numbers
        /// converted before the throw stay rewritten.
        /// </summary>
        private void ValidateNumbersForUSCanadaDialPlan()
        {
            foreach (Inline element in this.txtSMSRecipients.Inlines)
            {
                if (element is InlineUIContainer)
                {
                    InlineUIContainer contactContainer = element as InlineUIContainer;
                    if (contactContainer.Child != null && contactContainer.Child is SMSRecipientControl)
                    {
                        SMSRecipientControl smsContact = contactContainer.Child as SMSRecipientControl;
                        smsContact.ContactNumber = DraveRo.Common.GlobalClass.GetDialedNumberForUSCanada(smsContact.ContactNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false at the first recipient failing IsInternationalFormat, and true when all
        /// pass or there are none.
        /// </summary>
        private bool ValidateNumbersForInternationalFormat()
        {
            foreach (Inline element in this.txtSMSRecipients.Inlines)
            {
                if (element is InlineUIContainer)
                {
                    InlineUIContainer contactContainer = element as InlineUIContainer;
                    if (contactContainer.Child != null && contactContainer.Child is SMSRecipientControl)
                    {
                        SMSRecipientControl smsContact = contactContainer.Child as SMSRecipientControl;
                        if (DraveRo.Common.GlobalClass.IsInternationalFormat(smsContact.ContactNumber) == false)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Every number is followed by a semicolon, e.g. two recipients give +441234;+449876; which
        /// the caller trims before splitting.
        /// </summary>
        private string GetRecipientsInStringFormat()
        {
            string smsRecipients = string.Empty;
            foreach (Inline element in this.txtSMSRecipients.Inlines)
            {
                if (element is InlineUIContainer)
                {
                    InlineUIContainer contactContainer = element as InlineUIContainer;
                    if (contactContainer.Child != null && contactContainer.Child is SMSRecipientControl)
                    {
                        SMSRecipientControl smsContact = contactContainer.Child as SMSRecipientControl;
                        smsRecipients += smsContact.ContactNumber + ";";
                    }
                }
            }
            return smsRecipients;
        }

        #endregion Internal Methods

        #region SendSMS Control
        /// <summary>
        /// Set on each send and read by sendSMSUtrils_OnMessageSent; null until the first send.
        /// </summary>
        String[] recipients;
        private void btnSendSMS_OnClick()
        {
            // The last inline is always present, so a count of 1 means no recipients and a count
            // above 26 means more than 25.
            if (txtSMSRecipients.Inlines.Count == 1)
            {
                MessageBox.Show("Provide some recipients for SMS to be sent to.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (txtSMSRecipients.Inlines.Count > 26)
            {
                MessageBox.Show("Number of recipients exceeded valid limit.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            FormatNumbers();// Removes invalid chars from number so it can be validated.

            // Country code 01 uses the US/Canada dial plan, where numbers are rewritten; any other
            // code requires international format and numbers are only checked.
            if (LoggedInUserInfo.GetInstance().LoggedInUserCountryCode == "01")
            {
                try
                {
                    // This rewrites each ContactNumber in place, so the converted number is what
                    // gets joined and posted below.
                    ValidateNumbersForUSCanadaDialPlan();
                }
                catch (Exception)
                {
                    MessageBox.Show("The Recipient's numbers are not in valid international format or contains invalid characters.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation); ;
                    return;// Invalid number, show message
                }
            }
            else
            {
                if (!ValidateNumbersForInternationalFormat())
                {
                    MessageBox.Show("The Recipient's numbers are not in international format or contains invalid characters. \r\nPlease use international format, e.g. +44 or 0044", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Exclamation); // Invalid number, show message
                    return;
                }
            }

            // Trimming the trailing separator stops Split from producing an empty last element.
            String sms_recipients = GetRecipientsInStringFormat().TrimEnd(';');
            recipients = sms_recipients.Split(';');

            CommandLine cmdLine = CommandLine.GetInstance();
            // Example: +441234;+449876 becomes %2B441234,%2B449876; plus is escaped because form
            // decoding reads a bare plus as a space.
            string tophone = sms_recipients.Replace(";", ",").Replace(" ", "").Replace("+", "%2B");
            // Percent is escaped first so the %2B and %26 added next are not escaped again, e.g.
            // 50% + tax & fees becomes 50%25 %2B tax %26 fees.
            string message = txtMessage.Text.Replace("%", "%25").Replace("+", "%2B").Replace("&", "%26");

            // Username and password go through Uri.EscapeDataString, while tophone and message
            // were escaped by hand above; CCode is fixed at 00.
            string dataToSend = string.Format(@"language=en&username={0}&password={1}&tophone={2}&CCode=00&message={3}", Uri.EscapeDataString(cmdLine.UserName), Uri.EscapeDataString(cmdLine.Password), tophone, message);

            sendSMSUtrils.SendMessage(cmdLine.SendSMSURL, dataToSend);
            // The spinner runs until one of the sendSMSUtrils events stops it.
            progressControl.BeginAnimating();
        }
        #endregion SendSMS Control

        #region Add Contact Control
        private void imgAddContact_MouseEnter(object sender, MouseEventArgs e)
        {
            imgAddContact.Source = IMImages.SMSAddContactHover;
        }

        private void imgAddContact_MouseLeave(object sender, MouseEventArgs e)
        {
            imgAddContact.Source = IMImages.SMSAddContactNormal;
            // Leaving the image cancels a press, so the picker opens only when both press and
            // release happen on the image.
            IsAddContactClicked = false;
        }

        bool IsAddContactClicked = false;
        private void imgAddContact_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgAddContact.Source = IMImages.SMSAddContactClicked;
            IsAddContactClicked = true;
        }

        private void imgAddContact_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            imgAddContact.Source = IMImages.SMSAddContactHover;
            if (IsAddContactClicked)
            {
                // The filter is reset to empty before SyncedContacts.Count is read.
                SMSContactList.GetInstance().FilterRecords(string.Empty);
                if (SMSContactList.GetInstance().SyncedContacts.Count == 0)
                {
                    MessageBox.Show("No contacts available. To obtain contacts, you should synchronize your contacts from the Zenbenex menu on your mobile.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                searchContact.Reset();
                SMSContactList.GetInstance().FilterRecords(string.Empty);

                lstContacts.UnselectAll();
                // Opened from the button, the picker shows the search field and close button;
                // opened by typing in txtContact, it hides them.
                ShowSearchFieldAndCloseButtonInContactGrid(true);
                gridContactList.Visibility = Visibility.Visible;
            }
            IsAddContactClicked = false;
        }

        private void searchContact_OnSearch(string searchText)
        {
            SMSContactList.GetInstance().FilterRecords(searchText);
        }
        #endregion Add Contact Control

        #region Recipients Control

        public void AddRecipient(string number)
        {
            // Formatting is stripped before IsValidNumber; on failure txtContact keeps its text so
            // the user can correct it.
            number = number.Replace("(", "").Replace(")", "").Replace(" ", "").Replace("-", "");
            if (!GlobalClass.IsValidNumber(new System.Text.StringBuilder(number.Trim())))
            {
                MessageBox.Show("The Recipient's number is not in international format or contains invalid characters. \r\nPlease use international format, e.g. +44 or 0044", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Exclamation); // Invalid number, show message
                return;
            }

            SMSRecipientControl smsContact = new SMSRecipientControl();
            smsContact.OnRemoveContact += new SMSRecipientControl.RemoveContact(smsContact_OnRemoveContact);
            smsContact.ContactNumber = number;
            InlineUIContainer container = new InlineUIContainer();
            container.Child = smsContact;
            // The entry box narrows to 120 once a chip is present; removing the last chip widens
            // it back to 310.
            txtContact.Width = 120;
            // Inserting before the last inline keeps the new chip ahead of the inline that must
            // stay last.
            txtSMSRecipients.Inlines.InsertBefore(txtSMSRecipients.Inlines.LastInline, container);
            svContacts.ScrollToEnd();
            txtContact.Text = string.Empty;
        }

        private void txtContact_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter, comma and Oem1 (the semicolon key on US layouts) commit the entry. With
            // contacts in SyncedContacts, selecting index 0 goes through
            // lstContacts_SelectionChanged to add that contact; otherwise the typed text, minus
            // commas and semicolons, is added as a number.
            if (e.Key == System.Windows.Input.Key.Return || e.Key == Key.Return || e.Key == Key.OemComma || e.Key == Key.Oem1)
            {
                e.Handled = true;
                if (SMSContactList.GetInstance().SyncedContacts.Count > 0)
                {
                    lstContacts.SelectedIndex = 0;
                }
                else
                {
                    string number = txtContact.Text;
                    number = number.Replace(",", "").Replace(";", "");
                    AddRecipient(number);
                    this.gridContactList.Visibility = Visibility.Collapsed;
                }
            }
            else if (e.Key == Key.Escape)
            {
                txtContact.Text = string.Empty;
                this.gridContactList.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // Empty text hides the suggestions; otherwise they are filtered by the text and
                // shown only when some remain.
                if (txtContact.Text == string.Empty)
                {
                    this.gridContactList.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
                searchContact_OnSearch(txtContact.Text);

                if (SMSContactList.GetInstance().SyncedContacts.Count > 0)
                {
                    ShowSearchFieldAndCloseButtonInContactGrid(false);
                    this.gridContactList.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.gridContactList.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        private void txtContact_LostFocus(object sender, RoutedEventArgs e)
        {
            // While the picker is visible, focus loss is ignored so that clicking a contact does
            // not also add the half-typed text.
            if (this.gridContactList.Visibility == Visibility.Visible)
            {
                return;
            }
            if (!string.IsNullOrEmpty(txtContact.Text))
            {
                string number = txtContact.Text;
                number = number.Replace(",", "").Replace(";", "");
                AddRecipient(number);
                this.gridContactList.Visibility = Visibility.Collapsed;
            }
        }
        #endregion Recipients Control

        #region SMS Contact Control Events
        private void smsContact_OnRemoveContact(SMSRecipientControl contactToRemove)
        {
            foreach (Inline element in this.txtSMSRecipients.Inlines)
            {
                if (element is InlineUIContainer)
                {
                    InlineUIContainer contactContainer = element as InlineUIContainer;
                    if (contactContainer.Child != null && contactContainer.Child is SMSRecipientControl)
                    {
                        SMSRecipientControl smsContact = contactContainer.Child as SMSRecipientControl;
                        if (smsContact == contactToRemove)
                        {
                            // Returning right after Remove stops the foreach from continuing over
                            // the changed collection.
                            this.txtSMSRecipients.Inlines.Remove(element);
                            if (txtSMSRecipients.Inlines.Count == 1)
                            {
                                txtContact.Width = 310;
                            }
                            return;
                        }
                    }
                }
            }
        }
        #endregion SMS Contact Control Events

        private void RemoveAllRecipients()
        {
            // With no recipients there is nothing to clear and the entry width is left unchanged.
            if (txtSMSRecipients.Inlines.Count == 1)
            {
                return;
            }
            // The last inline is saved, the collection cleared and that inline put back, so it
            // stays the only element.
            Inline element = txtSMSRecipients.Inlines.LastInline;
            txtSMSRecipients.Inlines.Clear();
            txtSMSRecipients.Inlines.Add(element);
            txtContact.Width = 310;
        }

        private void ShowSearchFieldAndCloseButtonInContactGrid(bool show)
        {
            // Margins of 61 top and 40 bottom are used with the search field and close button
            // shown, 10 all round without them.
            if (show)
            {
                this.searchContact.Visibility = Visibility.Visible;
                this.btnClose.Visibility = Visibility.Visible;
                this.lstContacts.Margin = new Thickness(10, 61, 10, 40);
            }
            else
            {
                this.searchContact.Visibility = Visibility.Collapsed;
                this.btnClose.Visibility = Visibility.Collapsed;
                this.lstContacts.Margin = new Thickness(10, 10, 10, 10);
            }
        }

        void txtMessage_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void txtMessage_KeyUp(object sender, KeyEventArgs e)
        {
            // Counts down from 960, e.g. a 100-character message shows 860.
            lblCharacterCount.Content = (960 - txtMessage.Text.Length).ToString();
        }
    }
}
