/*
 * Drives a dial pad and call panel over a SIP client. Typed or clicked digits build a number,
 * btnDial_OnClick classifies and normalises it and passes it to MakeCall, and SIP callbacks
 * arriving on other threads are moved onto the UI dispatcher before they update labels, the call
 * timer and shared state. The shared flag WebDialerServices.IsSomeCallActive switches the whole
 * control: while it is set, keypad buttons send DTMF tones, the plus and balance buttons act as
 * "*" and "#", and typing into the number box is blocked. When a call ends,
 * UpdateCallAndRecentCallHistory adds a recent-history entry, either at once or after an
 * asynchronous fetch of the server call log, and OnRecentCallHistoryUpdated rebuilds the list.
 * LoginToSIP must run before calls can be placed, and LogoutFromSIP resets the view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using DraveRo.WebDialerUtils;
using DraveRo.Common;
using IxleLio.Common.Services.Messenger;
using IxleLio.Configuration;
using IxleLio.UI.Common;
using WelleNo.Common.Services.Messenger;
using WelleNo.WebDialerUtils;

namespace WelleNo
{
    /// <summary>
    /// Interaction logic for DialPadChildTabPane.xaml
    /// </summary>
    public partial class DialPadChildTabPane : UserControl
    { 
        private static NLog.Logger applicationLogger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Events
        /// </summary>
        public event CallIncoming OnCallIncoming;
        /// <summary>
        /// Subscribers return the gateway an incoming number belongs to. OnSIPCallIncoming stores
        /// that result in CurrentActiveCallGateway, so with no subscriber the previous gateway
        /// stays in effect.
        /// </summary>
        public delegate RecentContact.CallGateway CallIncoming(string number, string info); 
        /// <summary>
        /// Raised when a call ends or fails. It carries the number shown in the box and, for
        /// failures in ShowCallStatus, a reason text. MakeCall also raises it with two empty
        /// strings for an unsupported gateway.
        /// </summary>
        public event WebDialerEvent OnCallEnded;
        public delegate void WebDialerEvent(string number, string info);
        /// <summary>
        /// Raised only for dialed Zenbenex calls. It carries the number and a call time, which is
        /// either the local clock for unconnected calls or the values from the server call log.
        /// </summary>
        public event UpdateCallHistory OnUpdateCallHistory;
        public delegate void UpdateCallHistory(string number, string time);

        /// <summary>
        /// Shared history instance. Every history entry in this control goes through its Add, and
        /// OnRecentCallHistoryUpdated renders its Numbers.
        /// </summary>
        private RecentCallHistory recentCallHistory = RecentCallHistory.GetInstance();
        /// <summary>
        /// When true, the next digit added by AddDigit clears the number box first. It is set after
        /// each call so a new number starts empty, and cleared once typing or clicking begins.
        /// </summary>
        private bool ResetNumberToDial = true;
        /// <summary>
        /// False marks a call that was never answered, and UpdateCallAndRecentCallHistory then logs
        /// it as Missed whatever currentCallType says. Incoming calls start false and become true
        /// only in OnSIPCallConnected.
        /// </summary>
        private bool CallAnswered;
        /// <summary>
        /// Set when the SIP client reports a connected call. It is cleared at the end of
        /// OnSIPCallDisconnected, after the history update has read it to decide whether to fetch
        /// the server call log.
        /// </summary>
        private bool IsCallConnectedToServer;
        /// <summary>
        /// Number recorded in the history for the current call. MakeCall sets it for dialed calls
        /// and OnSIPCallIncoming for incoming ones.
        /// </summary>
        private string CurrentActiveCallNumber = string.Empty;
        private bool DoCallbackOnEndCall = false;
        private CheckBalance checkBalanceWebClient;
        private LastCallLog lastCallLog;
        /// <summary>
        /// Hour, Minute and Seconds hold the running call duration. The timer advances them and
        /// history entries format them as HH:MM:SS.
        /// </summary>
        private int Hour;
        private int Minute;
        private int Seconds;
        /// <summary>
        /// Dialed, Received or Missed; chooses which branch of UpdateCallAndRecentCallHistory
        /// records the call.
        /// </summary>
        private RecentContact.CallStatus currentCallType;
        private RecentContactListItem lastSelectedRecentCallHistoryItem;

        ZenbenexSIP zenbenexSIP;
        CountryCode countryCodeFetcher;

        #region Call Timer
        private DispatcherTimer callDurationTimer;
        /// <summary>
        /// Runs once a second on the UI thread while the timer is started. Seconds roll into
        /// minutes at 60 and minutes into hours at 60, and hours have no upper limit. Example:
        /// 00:59:59 plus one tick becomes 01:00:00.
        /// </summary>
        void callDurationTimer_Tick(object sender, EventArgs e)
        {
            Seconds++;
            if (Seconds == 60)
            {
                Minute++;
                Seconds = 0;
            }
            if (Minute == 60)
            {
                Hour++;
                Minute = 0;
                Seconds = 0;
            }

            lblCallDurationValue.Content = GetPretyInteger(Hour) + ":" + GetPretyInteger(Minute) + ":" + GetPretyInteger(Seconds);
        }

        /// <summary>
        /// Pads values below 10 with a leading zero, so 7 gives "07" and 12 stays "12". Values of
        /// 100 or more keep all their digits, so 100 hours show as "100".
        /// </summary>
        private string GetPretyInteger(int number)
        {
            if (number < 10)
            {
                return "0" + number.ToString();
            }
            return number.ToString();
        }

        #endregion
         
        /// <summary>
        /// Gateway of the current or last call. It starts as Zenbenex and is also changed by
        /// selecting a recent-history item, which affects which history branch runs when the call
        /// ends.
        /// </summary>
        private RecentContact.CallGateway CurrentActiveCallGateway = RecentContact.CallGateway.Zenbenex;

        /// <summary>
        /// Makes sure the configured playback and capture devices are applied once per login, at
        /// the first successful registration.
        /// </summary>
        private bool bHasSoundDevicesConfigured;
        public DialPadChildTabPane()
        {
            // An exception from InitializeComponent is not caught here and reaches the caller.
            // Failures inside the try below are only logged, and every subscription after the
            // failing step is then skipped.
            this.InitializeComponent();

            try
            {
                // InitializeSIPCallbacks creates the SIP client, so the sound device handlers and
                // the call methods depend on this step having succeeded.
                this.InitializeDialPad();
                this.InitializeSIPCallbacks();

                callDurationTimer = new DispatcherTimer();
                // The one-second interval matches the one-second increment in
                // callDurationTimer_Tick.
                callDurationTimer.Interval = new TimeSpan(0, 0, 1);
                callDurationTimer.Tick += new EventHandler(callDurationTimer_Tick);
                // Keeps the Dial and End Call buttons in step with the shared active-call flag
                // whenever any code changes it.
                WebDialerServices.GetInstance().OnCallStatusChanged += new WebDialerServices.StatusUpdated(DialPadChildTabPane_OnCallStatusChanged);
                btnBackSpace.OnClick += new DialerBackSpace.Action(btnBackSpace_OnClick);

                // The balance and call log clients work asynchronously. Their results come back
                // through the events subscribed here, possibly on other threads, which is why
                // their handlers check Dispatcher access.
                checkBalanceWebClient = new CheckBalance(CommandLine.GetInstance().CheckBalanceURL);
                checkBalanceWebClient.OnCheckBalanceResponseReceived += new CheckBalance.CheckBalanceResponseReceived(checkBalanceWebClient_OnCheckBalanceResponseReceived);

                lastCallLog = new LastCallLog(CommandLine.GetInstance().CallHistoryURL);
                lastCallLog.OnLastCallLogReceived += new LastCallLog.LastCallLogReceived(lastCallLog_OnLastCallLogReceived);
                lastCallLog.OnErrorOccurred += new LastCallLog.ErrorOccurred(lastCallLog_OnErrorOccurred);

                countryCodeFetcher = new CountryCode();
                countryCodeFetcher.OnCountryCodeReceived += new WebDialerUtils.CountryCode.CountryCodeReceived(countryCodeFetcher_OnCountryCodeReceived);

                GlobalConfiguration.OnAudioConfigurationChanged += new GlobalConfiguration.AudioConfigurationChanged(GlobalConfiguration_OnAudioConfigurationChanged);
                GlobalConfiguration.OnSoundDevicesUpdated += new GlobalConfiguration.SoundDevicesUpdated(GlobalConfiguration_OnSoundDevicesUpdated);
            }
            catch (Exception ex)
            {
                applicationLogger.ErrorException("Exception occurred while initializing Dial Pad Child Tab Pane. " + ex.Message + " - " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Reinitialises sound only while registered. Before registration the devices are applied
        /// later by OnSIPRegistered.
        /// </summary>
        void GlobalConfiguration_OnSoundDevicesUpdated()
        {
            try
            {
                if (WebDialerServices.GetInstance().RegisteredToSIP == true)
                {
                    zenbenexSIP.ReinitializeSoundDevice();
                }
            }
            catch (Exception ex)
            {
                applicationLogger.ErrorException("Exception occurred while updating the sound devices. " + ex.Message + " - " + ex.StackTrace, ex);
                MessageBox.Show("Exception occurred while updating the sound devices. " + ex.Message + " - " + ex.StackTrace, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Same registration guard as above. When not registered, the new devices are read from
        /// GlobalConfiguration at the next successful registration.
        /// </summary>
        void GlobalConfiguration_OnAudioConfigurationChanged(string playBackDevice, string recordingDevice, int count)
        {
            try
            {
            if (WebDialerServices.GetInstance().RegisteredToSIP == true)
            {
                 zenbenexSIP.SetSoundDevice(playBackDevice, recordingDevice);
            }
                }
            catch (Exception ex)
            {
                applicationLogger.ErrorException("Exception occurred while configuring the sound devices. " + ex.Message + " - " + ex.StackTrace, ex);
                MessageBox.Show("Exception occurred while configuring the sound devices. " + ex.Message + " - " + ex.StackTrace, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Accepts only values shorter than five characters, such as "44" or "01". Longer responses
        /// leave the stored country code unchanged. btnDial_OnClick prefixes this code onto
        /// national numbers.
        /// </summary>
        void countryCodeFetcher_OnCountryCodeReceived(string number)
        {
            if (number.Length < 5)
            {
                LoggedInUserInfo.GetInstance().LoggedInUserCountryCode = number;
            }
        }

        void checkBalanceWebClient_OnCheckBalanceResponseReceived()
        {
            // Dispatcher.Invoke runs the update synchronously on the UI thread when the response
            // arrives from another thread. The CheckBalance delegate type serves only as a
            // parameterless wrapper here, and the call log handlers below use the same pattern.
            if (txtNumberToDial.Dispatcher.CheckAccess() == true)
                OnCheckBalanceResponseReceived();
            else
                txtNumberToDial.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new DraveRo.WebDialerUtils.CheckBalance.CheckBalanceResponseReceived(delegate()
                {
                    this.OnCheckBalanceResponseReceived();
                })
                );
        }

        private void OnCheckBalanceResponseReceived()
        {
            // Restores the button's balance label. During a call the same button shows "#"
            // instead.
            btnBalance.Number = "Balance";
            btnBalance.Character = checkBalanceWebClient.Ammount + " " + checkBalanceWebClient.Currency;
        }

        void DialPadChildTabPane_OnCallStatusChanged()
        {
            // Shows exactly one of Dial or End Call, depending on the shared flag.
            if (WebDialerServices.GetInstance().IsSomeCallActive == true)
            {
                btnDial.Visibility = System.Windows.Visibility.Collapsed;
                btnEndCall.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnDial.Visibility = System.Windows.Visibility.Visible;
                btnEndCall.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void InitializeSIPCallbacks()
        {
            // Each call-related callback goes through a wrapper that moves it onto the UI thread.
            // The two failure events set the status label directly.
            zenbenexSIP = new ZenbenexSIP();
            zenbenexSIP.OnFailedToInitialize += new ZenbenexSIP.States(zenbenexSIP_OnFailedToInitialize);
            zenbenexSIP.OnFailedToStart += new ZenbenexSIP.States(zenbenexSIP_OnFailedToStart);
            zenbenexSIP.OnSIPRegisteration += new ZenbenexSIP.Action(zenbenexSIP_OnSIPRegisteration);
            zenbenexSIP.OnCallConnecting += new ZenbenexSIP.Action(zenbenexSIP_OnCallConnecting);
            zenbenexSIP.OnCallConnected += new ZenbenexSIP.Action(zenbenexSIP_OnCallConnected);
            zenbenexSIP.OnCallDisconnected += new ZenbenexSIP.Action(zenbenexSIP_OnCallDisconnected);
            zenbenexSIP.OnCallIncoming += new ZenbenexSIP.CallIncoming(zenbenexSIP_OnCallIncoming);
        }

        void zenbenexSIP_OnFailedToInitialize()
        {
            lblSIPStatusValue.Content = "Unable to initialize the dialer.";
        }

        void zenbenexSIP_OnFailedToStart()
        {
            lblSIPStatusValue.Content = "Unable to start the dialer.";
        }

        void zenbenexSIP_OnSIPRegisteration(int id, int status)
        {
            // Moves the registration result onto the UI thread before OnSIPRegistered touches
            // labels and sound devices.
            if (lblSIPStatusValue.Dispatcher.CheckAccess() == true)
                OnSIPRegistered(id, status);
            else
                lblSIPStatusValue.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(delegate()
                {
                    this.OnSIPRegistered(id, status);
                }
    )
    );
        }

        void zenbenexSIP_OnCallConnecting(int call_id, int callInfoState)
        {
            if (lblCallStatusValue.Dispatcher.CheckAccess() == true)
                OnSIPCallConnecting(call_id, callInfoState);
            else
                lblCallStatusValue.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(delegate()
                {
                    this.OnSIPCallConnecting(call_id, callInfoState);
                }
    )
    );
        }

        void zenbenexSIP_OnCallConnected(int call_id, int callInfoState)
        {
            if (lblCallStatusValue.Dispatcher.CheckAccess() == true)
                OnSIPCallConnected(call_id, callInfoState);
            else
                lblCallStatusValue.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(delegate()
                {
                    this.OnSIPCallConnected(call_id, callInfoState);
                }
    )
    );
        }

        void zenbenexSIP_OnCallIncoming(int callId, string number)
        {
            if (lblCallStatusValue.Dispatcher.CheckAccess() == true)
                OnSIPCallIncoming(callId, number);
            else
                lblCallStatusValue.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(delegate()
                {
                    this.OnSIPCallIncoming(callId, number);
                }
    )
    );
        }

        void zenbenexSIP_OnCallDisconnected(int call_id, int callInfoState)
        {
            if (lblCallStatusValue.Dispatcher.CheckAccess() == true)
                OnSIPCallDisconnected(call_id, callInfoState);
            else
                lblCallStatusValue.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(delegate()
                {
                    this.OnSIPCallDisconnected(call_id, callInfoState);
                }
    )
    );
        }

        /// <summary>
        /// An account state of 200, the SIP OK status code, counts as registered. Any other value
        /// is shown in the label, for example "Failed to connect. (403)", and clears
        /// RegisteredToSIP.
        /// </summary>
        public void OnSIPRegistered(int accountId, int accState)
        {
            if (accState == 200)
            {
                lblSIPStatusValue.Content = "Connected";
                WebDialerServices.GetInstance().RegisteredToSIP = true;
                 // The flag is also set when applying the devices throws. The error dialog
                 // therefore appears at most once per login rather than at every re-registration.
                 if (bHasSoundDevicesConfigured == false)
                {
                    try
                    {
                        zenbenexSIP.SetSoundDevice(GlobalConfiguration.PlaybackDevice, GlobalConfiguration.CaptureDevice);
                        bHasSoundDevicesConfigured = true;
                    }
                    catch (Exception ex)
                    {
                        applicationLogger.ErrorException("Exception occurred while configuring the sound devices after registering to SIP. " + ex.Message + " - " + ex.StackTrace, ex);
                        MessageBox.Show("Error occurred while configuring the sound devices.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        bHasSoundDevicesConfigured = true;
                    }
                }
            }
            else
            {
                lblSIPStatusValue.Content = "Failed to connect. (" + accState.ToString() + ")";
                WebDialerServices.GetInstance().RegisteredToSIP = false;
            }
        }

        /// <summary>
        /// Marks the call active as soon as the SIP client starts connecting, which switches the
        /// keypad into DTMF mode.
        /// </summary>
        public void OnSIPCallConnecting(int call_id, int callInfoState)
        {
            lblCallStatusValue.Content = "Connecting...";
            WebDialerServices.GetInstance().IsSomeCallActive = true;
        }

        public void OnSIPCallConnected(int call_id, int callInfoState)
        {
            // Relabels the plus and balance buttons as "*" and "#", because while a call is active
            // their click handlers send those DTMF tones.
            btnPlus.Number = "*";
            btnPlus.Character = string.Empty;
            btnBalance.Number = "#";
            btnBalance.Character = string.Empty;

            // Sets both flags that decide how the call is recorded: answered, and connected, so
            // that a dialed Zenbenex call fetches its duration from the server log.
            IsCallConnectedToServer = true;
            CallAnswered = true;

            lblCallStatusValue.Content = "Connected";
            WebDialerServices.GetInstance().IsSomeCallActive = true;

            // The timer restarts from zero on each connect.
            lblCallDurationValue.Content = "00:00:00";
            Hour = Minute = Seconds = 0;
            callDurationTimer.Start();
        }

        public void OnSIPCallDisconnected(int call_id, int callInfoState)
        {
            btnPlus.Number = "+";
            btnPlus.Character = string.Empty;
            btnBalance.Number = "Balance";
            btnBalance.Character = "Updating...";
            callDurationTimer.Stop();
            // The flag is cleared before btnBalance_OnClick runs. With a call still active, that
            // handler would send a "#" tone instead of requesting the new balance.
            WebDialerServices.GetInstance().IsSomeCallActive = false;
            this.btnBalance_OnClick();
            
            // Runs before IsCallConnectedToServer is reset at the end of this method, because the
            // history update reads that flag.
            UpdateCallAndRecentCallHistory();

            if (OnCallEnded != null)
            {
                OnCallEnded(this.txtNumberToDial.Text, "");
            }
            // The next digit typed or clicked replaces the ended call's number in the box.
            ResetNumberToDial = true;
            IsCallConnectedToServer = false;
        }

        private void OnSIPCallIncoming(int callId, string incomingCallNumber)
        {
            // Stays false unless OnSIPCallConnected runs. An incoming call that is rejected or
            // hung up before connecting is therefore recorded as Missed.
            CallAnswered = false;
            lblCallStatusValue.Content = "Incoming...";
            currentCallType = RecentContact.CallStatus.Received;
            WebDialerServices.GetInstance().IsSomeCallActive = true;
            // Strips a URI form down to its user part, so "sip:12345@host" becomes "12345". The
            // "@" cut happens only when a colon was found, so "12345@host" without a scheme is
            // kept whole.
            int colonIndex = incomingCallNumber.IndexOf(":");
            if (colonIndex >= 0)
            {
                incomingCallNumber = incomingCallNumber.Substring(colonIndex + 1, incomingCallNumber.Length - colonIndex - 1);

                int pos = incomingCallNumber.IndexOf("@");
                if (pos >= 0)
                {
                    incomingCallNumber = incomingCallNumber.Substring(0, pos);
                }
            }

            // A leading "+" is stored as "00", the same form used when dialing, so "+441234"
            // becomes "00441234".
            incomingCallNumber = incomingCallNumber.Replace("+", "00");
            if (OnCallIncoming != null)
            {
                CurrentActiveCallGateway = OnCallIncoming(incomingCallNumber, string.Empty);
            }

            // GTalk contacts are kept as full addresses, the form btnDial_OnClick recognises by
            // "@gmail.com".
            if (CurrentActiveCallGateway == RecentContact.CallGateway.GTalk)
                incomingCallNumber = incomingCallNumber + "@gmail.com";

            CurrentActiveCallNumber = incomingCallNumber ;
            txtNumberToDial.Text = incomingCallNumber;
        }

        /// <summary>
        /// Records the call that just ended. Unanswered calls are always Missed with zero duration,
        /// and answered calls go by currentCallType. Received calls and non-Zenbenex dialed calls
        /// use the local timer, so Hour 1, Minute 2, Seconds 5 gives "01:02:05". Missed uses
        /// "00:00:00". Only dialed Zenbenex calls use the server log or raise OnUpdateCallHistory.
        /// </summary>
        private void UpdateCallAndRecentCallHistory()
        {
            if (CallAnswered == false)
            {
                lblCallStatusValue.Content = "Missed";

                recentCallHistory.Add(CurrentActiveCallNumber, RecentContact.CallStatus.Missed, "00:00:00", CurrentActiveCallGateway);
                OnRecentCallHistoryUpdated();
            }
            else
            {
                lblCallStatusValue.Content = "Disconnected";
                if (currentCallType == RecentContact.CallStatus.Received)
                {
                    string duration = GetPretyInteger(Hour) + ":" + GetPretyInteger(Minute) + ":" + GetPretyInteger(Seconds);
                    recentCallHistory.Add(CurrentActiveCallNumber, currentCallType, duration, CurrentActiveCallGateway);
                    OnRecentCallHistoryUpdated();
                }
                else if (currentCallType == RecentContact.CallStatus.Missed)
                {
                    recentCallHistory.Add(CurrentActiveCallNumber, currentCallType, "00:00:00", CurrentActiveCallGateway);
                    OnRecentCallHistoryUpdated();
                }
                else if (currentCallType == RecentContact.CallStatus.Dialed && CurrentActiveCallGateway != RecentContact.CallGateway.Zenbenex)
                {
                    string duration = GetPretyInteger(Hour) + ":" + GetPretyInteger(Minute) + ":" + GetPretyInteger(Seconds);
                    recentCallHistory.Add(CurrentActiveCallNumber, currentCallType, duration, CurrentActiveCallGateway);
                    OnRecentCallHistoryUpdated();
                }
                else if (currentCallType == RecentContact.CallStatus.Dialed && CurrentActiveCallGateway == RecentContact.CallGateway.Zenbenex)
                {
                    // Zenbenex calls that reached the server take their duration from the server
                    // log, fetched asynchronously. The history entry is then added in
                    // OnLastCallLogReceived, or in OnLastCallLogErrorOccurred on failure.
                    // Unconnected calls are logged at once with zero duration.
                    if (IsCallConnectedToServer == true)
                    {
                        // NumberDialed carries the number into the asynchronous reply. The reply
                        // handlers read it instead of CurrentActiveCallNumber, so a later change
                        // to that field does not alter this entry.
                        lastCallLog.NumberDialed = CurrentActiveCallNumber;
                        lastCallLog.GetLastCallLog();
                    }
                    else
                    {
                        recentCallHistory.Add(CurrentActiveCallNumber, currentCallType, "00:00:00", CurrentActiveCallGateway);
                        OnRecentCallHistoryUpdated();

                        if (OnUpdateCallHistory != null)
                        {
                            // The time is the local clock when the call ended, in year-month-day
                            // hour:minute:second form with a 24-hour clock.
                            OnUpdateCallHistory(CurrentActiveCallNumber, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                    }
                }
            }
        }

        void lastCallLog_OnErrorOccurred()
        {
            if (txtNumberToDial.Dispatcher.CheckAccess() == true)
                OnLastCallLogErrorOccurred();
            else
                txtNumberToDial.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new DraveRo.WebDialerUtils.CheckBalance.CheckBalanceResponseReceived(delegate()
                {
                    this.OnLastCallLogErrorOccurred();
                })
                );
        }

        /// <summary>
        /// Fallback when the server log cannot be fetched. The entry uses the local timer, which
        /// still holds the last call's duration: the timer is stopped on disconnect and its values
        /// are only zeroed when a new call starts or connects.
        /// </summary>
        private void OnLastCallLogErrorOccurred()
        {
            string duration = GetPretyInteger(Hour) + ":" + GetPretyInteger(Minute) + ":" + GetPretyInteger(Seconds);
            recentCallHistory.Add(lastCallLog.NumberDialed, RecentContact.CallStatus.Dialed, duration, RecentContact.CallGateway.Zenbenex);
            OnRecentCallHistoryUpdated();
        }

        void lastCallLog_OnLastCallLogReceived()
        {
            if (txtNumberToDial.Dispatcher.CheckAccess() == true)
                OnLastCallLogReceived();
            else
                txtNumberToDial.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new DraveRo.WebDialerUtils.CheckBalance.CheckBalanceResponseReceived(delegate()
                {
                    this.OnLastCallLogReceived();
                })
                );
        }

        private void OnLastCallLogReceived()
        {
            // A null or empty log adds no entry at all, so such a call is absent from the recent
            // history. The error path, by contrast, falls back to the timer.
            if (lastCallLog.UserCallHistory == null) return;
            if (lastCallLog.UserCallHistory.Count == 0) return;

            // Only the first entry of the returned log is used. Its duration, number and call time
            // come from the server rather than from the local timer.
            HistoryContact contact = lastCallLog.UserCallHistory[0];
            recentCallHistory.Add(lastCallLog.NumberDialed, RecentContact.CallStatus.Dialed, contact.Duration, RecentContact.CallGateway.Zenbenex);
            OnRecentCallHistoryUpdated();

            
            if (OnUpdateCallHistory != null)
            {
                OnUpdateCallHistory(contact.Number, contact.CallTime);
            }
        }

        /// <summary>
        /// Maps named call events to labels, the timer and flags. An exact name is matched by the
        /// switch, and any other text goes to default. There, a string containing "speaker" starts
        /// the timer, and one containing "onUaCallFailed" plus extra text ends the call with that
        /// text shown.
        /// </summary>
        private void ShowCallStatus(string status)
        {
            switch (status)
            {
                case "onUaCallClosed":
                    callDurationTimer.Stop();
                    WebDialerServices.GetInstance().IsSomeCallActive = false;
                    lblCallStatusValue.Content = "Disconnected";
                    UpdateCallAndRecentCallHistory();
                    if (OnCallEnded != null)
                    {
                        // On a normal close, OnCallEnded is raised only when DoCallbackOnEndCall
                        // is true.
                        if (DoCallbackOnEndCall == true)
                            OnCallEnded(this.txtNumberToDial.Text, string.Empty);
                    }
                    break;

                case "onUaCallCancelled":
                    callDurationTimer.Stop();
                    WebDialerServices.GetInstance().IsSomeCallActive = false;
                    lblCallStatusValue.Content = "Missed";
                    // Setting Missed before the history update makes an answered call that is then
                    // cancelled log with zero duration.
                    currentCallType = RecentContact.CallStatus.Missed;
                    UpdateCallAndRecentCallHistory();
                    if (OnCallEnded != null)
                    {
                        OnCallEnded(this.txtNumberToDial.Text, string.Empty);
                    }
                    break;

                case "onUaCallAccepted":
                    // Show that call has connected
                    lblCallDurationValue.Content = "00:00:00";
                    Seconds = Minute = Hour = 0;
                    callDurationTimer.Start();
                    lblCallStatusValue.Content = "Connected";
                    // Remembers that the remote side accepted, which later lets onUaCallFailed
                    // report "User is busy" instead of a generic failure.
                    bConnectedToServer = true;
                    break;

                case "onUaCallRinging":
                    lblCallStatusValue.Content = "Ringing...";
                    break;

                case "onUaCallIncoming":
                    lblCallStatusValue.Content = "Incoming...";
                    break;

                case "onUaCallDialing":
                    lblCallStatusValue.Content = "Connecting...";
                    break;

                case "onUaCallFailed":
                    // A failure releases the flag and stops the timer but writes no history entry.
                    WebDialerServices.GetInstance().IsSomeCallActive = false;
                    callDurationTimer.Stop();
                    string reason = "Unable to establish the call";
                    if (bConnectedToServer == true)
                    {
                        reason = "User is busy";
                    }
                    lblCallStatusValue.Content = reason;
                    if (OnCallEnded != null)
                    {
                        OnCallEnded(this.txtNumberToDial.Text, reason);
                    }
                    break;

               default:
                    // "speaker" is tested before the failure text, so a status containing both
                    // restarts the timer.
                    if (status.IndexOf("speaker") != -1)
                    {
                        // The speaker id got updated.. show the call timer
                        lblCallDurationValue.Content = "00:00:00";
                        Hour = Minute = Seconds = 0;
                        callDurationTimer.Start();
                        lblCallStatusValue.Content = "Connected";
                        return;
                    }
                    
                    if (status.IndexOf("onUaCallFailed") != -1)
                    {
                        WebDialerServices.GetInstance().IsSomeCallActive = false;
                        callDurationTimer.Stop();
                        lblCallStatusValue.Content = "Unable to establish the call. Reason (" + status + ")";
                        if (OnCallEnded != null)
                        {
                            OnCallEnded(this.txtNumberToDial.Text, string.Empty);
                        }
                        return;
                    }

                    lblCallStatusValue.Content = status;
                    break;
            }
        }

        private void InitializeDialPad()
        {
            btnOne.OnClick += new DialPadButton.Click(btnOne_OnClick);
            btnTwo.OnClick += new DialPadButton.Click(btnTwo_OnClick);
            btnThree.OnClick += new DialPadButton.Click(btnThree_OnClick);
            btnFour.OnClick += new DialPadButton.Click(btnFour_OnClick);
            btnFive.OnClick += new DialPadButton.Click(btnFive_OnClick);
            btnSix.OnClick += new DialPadButton.Click(btnSix_OnClick);
            btnSeven.OnClick += new DialPadButton.Click(btnSeven_OnClick);
            btnEight.OnClick += new DialPadButton.Click(btnEight_OnClick);
            btnNine.OnClick += new DialPadButton.Click(btnNine_OnClick);
            btnPlus.OnClick += new DialPadButton.Click(btnPlus_OnClick);
            btnZero.OnClick += new DialPadButton.Click(btnZero_OnClick);
            btnBalance.OnClick += new DialPadButton.Click(btnBalance_OnClick);
            btnDial.OnClick += new DialerActionButton.Action(btnDial_OnClick);
            btnEndCall.OnClick += new DialerActionButton.Action(btnEndCall_OnClick);
        }

        /// <summary>
        /// Compares only the last seven characters of the user name and the dialed number; shorter
        /// strings are compared whole. Example: "00441234567" and "01234567" both reduce to
        /// "1234567" and count as the caller's own number.
        /// </summary>
        private bool IsMyOwnNumber(string numberToDial)
        {
            string usernameToCompare = CommandLine.GetInstance().UserName;
            if (usernameToCompare.Length > 7)
            {
                usernameToCompare = usernameToCompare.Substring(usernameToCompare.Length - 7);
            }
            if (numberToDial.Length > 7)
            {
                numberToDial = numberToDial.Substring(numberToDial.Length - 7);
            }
            if (usernameToCompare == numberToDial)
                return true;
            return false;
        }

        /// <summary>
        /// Set only by the onUaCallAccepted status and read by onUaCallFailed to choose the failure
        /// reason.
        /// </summary>
        private bool bConnectedToServer;
        /// <summary>
        /// Validates and normalises the typed number, claims the shared active flag, picks a
        /// gateway and hands off to MakeCall. The branches below that place no call clear the flag
        /// again.
        /// </summary>
        private void btnDial_OnClick()
        {
            // Removes spaces and parentheses, so "+44 (20) 7946" becomes "+44207946".
            string textToDial = txtNumberToDial.Text.Trim().Replace(" ", "").Replace("(", "").Replace(")", "");
            if (string.IsNullOrEmpty(textToDial))
                return;

            if (IsMyOwnNumber(textToDial) == true)
            {
                MessageBox.Show("You cannot make call to your own number.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Returns silently when a call is already active. Setting the flag right after this
            // check blocks a second dial until the current call ends or fails.
            if (WebDialerServices.GetInstance().IsSomeCallActive == true) return;
            WebDialerServices.GetInstance().IsSomeCallActive = true;
            // This is set after the busy check, so a click during an active call leaves that call's
            // answered state alone.
            CallAnswered = true; 
             
            // Classification order: a "@gmail.com" address is GTalk. After "+" becomes "00",
            // digits only means the Zenbenex network. Anything else is treated as Skype, which no
            // branch below can dial, so that case only releases the active-call flag.
            if (textToDial.IndexOf("@gmail.com") != -1)
            {
                // gtalk
                CurrentActiveCallGateway = RecentContact.CallGateway.GTalk;
            }
            else
            {
                textToDial = textToDial.Replace("+", "00");

                // Analyze number
                Regex isNumeric = new Regex("(^[0-9]*$)");
                if ( isNumeric.IsMatch(textToDial) )                     
                {
                    CurrentActiveCallGateway = RecentContact.CallGateway.Zenbenex;
                }
                else
                {
                    CurrentActiveCallGateway = RecentContact.CallGateway.Skype;
                }
            }

            Services service = Services.GetInstance();
            if (CurrentActiveCallGateway == RecentContact.CallGateway.Zenbenex)
            {
                // For the country code "01", numbers are converted by
                // GlobalClass.GetDialedNumberForUSCanada. An exception from it clears the active
                // flag and asks for international format.
                if (LoggedInUserInfo.GetInstance().LoggedInUserCountryCode == "01")
                {
                    try
                    {
                        textToDial = GlobalClass.GetDialedNumberForUSCanada(textToDial);
                    }
                    catch (Exception)
                    {
                        WebDialerServices.GetInstance().IsSomeCallActive = false;
                        MessageBox.Show("Please dial the number in valid international format.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
                else if (textToDial.StartsWith("00") == false && textToDial.StartsWith("+") == false && textToDial.StartsWith("011") == false)
                {
                    // Numbers without an international prefix are treated as national: leading
                    // zeros are dropped and the user's country code is prefixed. Example with code
                    // "44": "07700900" becomes "7700900" and then "447700900".
                    textToDial = textToDial.TrimStart(new char[] { '0' });
                    textToDial = LoggedInUserInfo.GetInstance().LoggedInUserCountryCode + textToDial;
                }

                // Any "+" left in the result is turned into "00" before the call.
                textToDial = textToDial.Replace("+", "00");

                // Call Zenbenex Number
                MakeCall(new Xmpp.XmppId(textToDial, "zenbenex", null), Xmpp.GatewayType.None);
            }
            else if (CurrentActiveCallGateway == RecentContact.CallGateway.GTalk && service.GetServiceStatus(Xmpp.GatewayType.Google) == Services.ServiceStatus.LoggedIn)
            {
                // Google calls are placed only while the Google service is logged in. Otherwise
                // the flag is released and a warning is shown.
                MakeCall(new Xmpp.XmppId(textToDial), Xmpp.GatewayType.Google);
            }
            else if (CurrentActiveCallGateway == RecentContact.CallGateway.GTalk && service.GetServiceStatus(Xmpp.GatewayType.Google) != Services.ServiceStatus.LoggedIn)
            {
                WebDialerServices.GetInstance().IsSomeCallActive = false;
                MessageBox.Show("Please login to GTalk service before making any call to GTalk contact.", "Warning", MessageBoxButton.OK);
            }
            else
            {
                WebDialerServices.GetInstance().IsSomeCallActive = false;
            }
        }

        /// <summary>
        /// Clears the active flag before DropCall and the balance refresh, because with the flag
        /// still set btnBalance_OnClick would send a "#" tone. The box is cleared by the next
        /// digit, since ResetNumberToDial is set.
        /// </summary>
        private void btnEndCall_OnClick()
        {
            ResetNumberToDial = true;
            WebDialerServices.GetInstance().IsSomeCallActive = false;

            callDurationTimer.Stop();
            lblCallStatusValue.Content = "Disconnected";
            zenbenexSIP.DropCall();
            this.btnBalance_OnClick(); // Refresh balance
        }

        /// <summary>
        /// During a call, the digit is appended at the end of the box and sent as a DTMF tone. DTMF
        /// errors are ignored, and the 25-character limit does not apply. When idle, the digit is
        /// inserted at the caret, after the box is cleared if ResetNumberToDial is set, and input
        /// stops at 25 characters.
        /// </summary>
        private void AddDigit(string szDigit)
        {
            if (WebDialerServices.GetInstance().IsSomeCallActive == true)
            {
                txtNumberToDial.Text = txtNumberToDial.Text + szDigit;
                try
                {
                    zenbenexSIP.DialDTMF(szDigit);
                }
                catch (Exception)
                {
                }
                return;
            }

            if ( ResetNumberToDial == true )
            {
                this.txtNumberToDial.Text = string.Empty;
                ResetNumberToDial = false;
            }
            if (txtNumberToDial.Text.Length >= 25)
                return;

            int caretIndex = txtNumberToDial.SelectionStart;
            txtNumberToDial.Text = txtNumberToDial.Text.Insert(caretIndex, szDigit.ToUpper());
            // The caret moves past the inserted character, so repeated clicks type from left to
            // right.
            txtNumberToDial.SelectionStart = caretIndex + 1;
        }

        /// <summary>
        /// Disabled during a call. With the caret after some text, the character before the caret
        /// is removed, so "12345" with the caret at 3 gives "1245" with the caret at 2. With the
        /// caret at the start, the last character is removed instead, so "12345" becomes "1234".
        /// </summary>
        void btnBackSpace_OnClick()
        {
            if (WebDialerServices.GetInstance().IsSomeCallActive == true)
                return;

            int caretIndex = txtNumberToDial.SelectionStart;

            if (caretIndex > 0)
            {
                string currentText = txtNumberToDial.Text;
                string textBefore = currentText.Substring(0, caretIndex - 1);
                string textAfter = currentText.Substring(caretIndex, currentText.Length - caretIndex);
                txtNumberToDial.Text = textBefore + textAfter;
                txtNumberToDial.SelectionStart = caretIndex - 1;
                return;
            }
            else
            {
                 if (txtNumberToDial.Text != string.Empty)
                {
                    string currentText = txtNumberToDial.Text;
                    txtNumberToDial.Text = currentText.Substring(0, currentText.Length - 1);
                    txtNumberToDial.SelectionStart = txtNumberToDial.Text.Length;
                } 
            }
        }

        private void btnOne_OnClick()
        {
            AddDigit("1");
        }

        private void btnTwo_OnClick()
        {
            AddDigit("2");
        }

        private void btnThree_OnClick()
        {
            AddDigit("3");
        }

        private void btnFour_OnClick()
        {
            AddDigit("4");
        }

        private void btnFive_OnClick()
        {
            AddDigit("5");
        }

        private void btnSix_OnClick()
        {
            AddDigit("6");
        }

        private void btnSeven_OnClick()
        {
            AddDigit("7");
        }

        private void btnEight_OnClick()
        {
            AddDigit("8");
        }

        private void btnNine_OnClick()
        {
            AddDigit("9");
        }

        /// <summary>
        /// During a call this sends "*". When idle, a "+" is accepted only as the first character
        /// and only once, the same rule OnPreviewTextInput applies to typing.
        /// </summary>
        private void btnPlus_OnClick()
        {
            if (WebDialerServices.GetInstance().IsSomeCallActive == true)
            {
                AddDigit("*"); 
                return;
            }

            if (txtNumberToDial.Text.IndexOf("+") == -1 && txtNumberToDial.CaretIndex == 0)
            {
                AddDigit("+");
            }
        }

        private void btnZero_OnClick()
        {
            AddDigit("0");
        }

        /// <summary>
        /// Acts as the "#" key during a call. Otherwise it requests the balance with the SIP
        /// credentials, and the reply updates the button in OnCheckBalanceResponseReceived. Methods
        /// that refresh the balance after a call clear the active flag first for this reason.
        /// </summary>
        private void btnBalance_OnClick()
        {
            if (WebDialerServices.GetInstance().IsSomeCallActive == true)
            {
                AddDigit("#");
                return;
            }

            CommandLine commandLineSingleton = CommandLine.GetInstance();
            checkBalanceWebClient.GetUserBalance(commandLineSingleton.SIPUser, commandLineSingleton.SIPPassword);
        }

        /// <summary>
        /// The call log client receives the credentials, and the sound device flag is reset so
        /// OnSIPRegistered applies the devices again. The country code and balance requests start
        /// asynchronously and the saved history is loaded. SIP login starts last, and its result
        /// arrives through zenbenexSIP_OnSIPRegisteration.
        /// </summary>
        public void LoginToSIP()
        {
            this.lastCallLog.UpdateCredentials(CommandLine.GetInstance().SIPUser, CommandLine.GetInstance().SIPPassword, 1);
            bHasSoundDevicesConfigured = false;

            countryCodeFetcher.GetCountryCode(CommandLine.GetInstance().GetCountryCodeURL, CommandLine.GetInstance().SIPUser, CommandLine.GetInstance().SIPPassword, CommandLine.GetInstance().SIPUser);
            this.LoadRecentCallHistory();
            btnBalance_OnClick();

            zenbenexSIP.Login();
        }

        /// <summary>
        /// Loads the stored history for the logged-in user's registered number. It clears
        /// recentCallHistory, parses the stored text into it and rebuilds the list.
        /// </summary>
        private void LoadRecentCallHistory()
        {
            DraveRo.Configuration.IMConfigurations imConfiguration = DraveRo.Configuration.IMConfigurations.GetInstance();
            DraveRo.Configuration.IMConfigurations.User user = imConfiguration.GetUser(CommandLine.GetInstance().UserProvidedNumber);

            DraveRo.WebDialerUtils.RecentCallHistories recentCallHistories = DraveRo.WebDialerUtils.RecentCallHistories.GetInstance();
            recentCallHistories.Load();

            string queryString = recentCallHistories.GetRecentCallHistory(user.FullRegisteredNumber);
            this.recentCallHistory.Clear();
            this.recentCallHistory.Parse(queryString);
            OnRecentCallHistoryUpdated();
        }

        /// <summary>
        /// Logout errors are ignored, so the view is always reset. The history list box is emptied,
        /// but recentCallHistory keeps its data until the next LoadRecentCallHistory clears it.
        /// </summary>
        public void LogoutFromSIP()
        {
            try
            {
                zenbenexSIP.Logout();
            }
            catch (Exception)
            {
                
            }

            lbRecentCallHistory.Items.Clear();
            txtNumberToDial.Text = string.Empty;
            lblCallDurationValue.Content = "00:00:00";
            lblCallStatusValue.Content = "Idle";
            lblSIPStatusValue.Content = "Connecting...";

            lastCallLog.Reset();
        }

        /// <summary>
        /// Prepares shared state for an outgoing call before dialing: answered, the Dialed type,
        /// zeroed timer values, and CurrentActiveCallNumber from the contact's login, which the
        /// history later uses. The active flag is set only after a supported gateway started the
        /// call.
        /// </summary>
        public void MakeCall(Xmpp.XmppId contactToDial, Xmpp.GatewayType gateway) 
        {
            if (IsMyOwnNumber(contactToDial.Login) == true)
            {
                MessageBox.Show("You cannot make call to your own number.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            CallAnswered = true;
            currentCallType = RecentContact.CallStatus.Dialed;
            lblCallDurationValue.Content = "00:00:00";
            Hour = Minute = Seconds = 0;

            txtNumberToDial.Text = contactToDial.Login;
            CurrentActiveCallNumber = txtNumberToDial.Text;

            switch (gateway)
            {
                case Xmpp.GatewayType.None:
                    CurrentActiveCallGateway = RecentContact.CallGateway.Zenbenex;
                    lblCallStatusValue.Content = "Connecting...";
                    zenbenexSIP.MakeCall(contactToDial.Login);
                    break;

                case Xmpp.GatewayType.Google:
                    CurrentActiveCallGateway = RecentContact.CallGateway.GTalk;
                    string url = "#gmail.com$2";
                    string name = contactToDial.Login;
                    int index = name.IndexOf("@");
                    if (index != -1)
                    {
                        name = name.Substring(0, index);
                    }
                    string nameLength = name.Length.ToString();
                    // Single-digit lengths get a leading zero and longer ones are kept as they
                    // are, so a 123-character name gives "123".
                    nameLength = nameLength.Length == 2 ? nameLength : nameLength.Length == 1 ? "0" + nameLength : nameLength;

                    url = url.Replace("#", name);
                    url = url.Replace("$", nameLength);
                    lblCallStatusValue.Content = "Connecting...";
                    zenbenexSIP.MakeCall(url);
                    break;

                default:
                    // An unsupported gateway ends the attempt at once with an OnCallEnded carrying
                    // empty strings, and the active flag is not set.
                    lblCallStatusValue.Content = "Call to selected gateway is currently not supported.";
                    if (OnCallEnded != null)
                    {
                        OnCallEnded(string.Empty, string.Empty);
                    }
                    return;
            }
            WebDialerServices.GetInstance().IsSomeCallActive = true;
        }

        /// <summary>
        /// Entry points for the incoming call UI. Each one sets the shared flag before calling the
        /// SIP client, so the buttons switch at once.
        /// </summary>
        public void AcceptCall()
        {
            WebDialerServices.GetInstance().IsSomeCallActive = true;
            zenbenexSIP.AnswerCall();
        }

        public void RejectCall()
        {
            WebDialerServices.GetInstance().IsSomeCallActive = false;
            zenbenexSIP.RejectCall();
        }

        public void EndCall()
        {
            // Unlike btnEndCall_OnClick, this neither stops the timer nor refreshes the balance;
            // OnSIPCallDisconnected does both.
            WebDialerServices.GetInstance().IsSomeCallActive = false;
            zenbenexSIP.DropCall();
        }

        /// <summary>
        /// The list is rebuilt from scratch each time. Items are numbered from 1, so the second,
        /// fourth and later items are marked Even. Only Zenbenex entries show a duration.
        /// </summary>
        private void OnRecentCallHistoryUpdated()
        {
            int index = 1;

            // Items get fresh event subscriptions on every rebuild, and the old items are dropped
            // with the cleared list.
            lbRecentCallHistory.Items.Clear();
            foreach (RecentContact contact in recentCallHistory.Numbers)
            {
                RecentContactListItem item = new RecentContactListItem();
                item.Even = ((index % 2) == 0 ? true : false);
                ++index;
                if (contact.Gateway == WelleNo.WebDialerUtils.RecentContact.CallGateway.Zenbenex)
                {
                    item.ShowDuration = true;
                }
                else
                {
                    item.ShowDuration = false;
                }
                item.Contact = contact;
                item.OnMouseDown += new RecentContactListItem.Action(recentContactListItem_OnMouseDown);
                item.OnMakeCall += new RecentContactListItem.Action(recentContactListItem_OnMakeCall);
                ListBoxItem lbItem = new ListBoxItem();
                lbItem.Content = item;
                lbItem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                item.Margin = new Thickness(-1.0);
                lbRecentCallHistory.Items.Add(lbItem);
            }
        }

        void recentContactListItem_OnMakeCall(RecentContactListItem me)
        {
            // btnDial_OnClick classifies the gateway again from the text, so the gateway copied
            // here is replaced before the call.
            txtNumberToDial.Text = me.Contact.ContactNumber;
            CurrentActiveCallGateway = me.Contact.Gateway;
            btnDial_OnClick();
        }

        void recentContactListItem_OnMouseDown(RecentContactListItem me)
        {
            // Keeps one highlighted item: the previously selected item gets its background back,
            // and the clicked one loses it. Selecting only fills the box and does not dial.
            if (lastSelectedRecentCallHistoryItem != null)
            {
                lastSelectedRecentCallHistoryItem.ShowBackground = true;
            }
            lastSelectedRecentCallHistoryItem = me;
            me.ShowBackground = false;
            txtNumberToDial.Text = me.Contact.ContactNumber;
            CurrentActiveCallGateway = me.Contact.Gateway;
        }

        private void txtNumberToDial_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked in both preview handlers, so numbers cannot contain spaces typed
            // from the keyboard.
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        private void txtNumberToDial_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // While a call is active, all typed text is rejected, so DTMF comes only from the
            // keypad buttons. A "+" passes only as the first and only plus. Other input passes
            // only if Char.IsNumber holds for every character, which also accepts non-ASCII
            // digits. Accepted input clears ResetNumberToDial, so the next keypad digit does not
            // wipe it.
            if (WebDialerServices.GetInstance().IsSomeCallActive == true)
            {
                e.Handled = true;
                base.OnPreviewTextInput(e);
                return;
            }
            if (e.Text == "+" && txtNumberToDial.Text.IndexOf("+") == -1 && txtNumberToDial.CaretIndex == 0)
            {
                e.Handled = false;
                base.OnPreviewTextInput(e);
                return;
            }
            e.Handled = !AreAllValidNumericChars(e.Text);
            if (!e.Handled) ResetNumberToDial = false;
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// An empty string has no character that can fail, so it returns true.
        /// </summary>
        private bool AreAllValidNumericChars(string str)
        {
            foreach (char c in str)
            {
                if (!Char.IsNumber(c)) return false;
            }

            return true;
        }

        private void txtNumberToDial_KeyDown(object sender, KeyEventArgs e)
        {
            if (WebDialerServices.GetInstance().IsSomeCallActive == true)
            {
                e.Handled = true;
            }
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void txtNumberToDial_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = false;
            }
            else if (e.Key == Key.Enter && WebDialerServices.GetInstance().IsSomeCallActive == false)
            {
                e.Handled = true;
                this.btnDial_OnClick(); 
            }
        }

        /// <summary>
        /// Accepts digit keys from both the main row and the number pad, plus Backspace, Enter,
        /// Left and Right. OemPlus is accepted only when the box has no "+" and the caret is at the
        /// start.
        /// </summary>
        private bool IsKeyNumeric(KeyEventArgs e)
        {
            Key lastKey = e.Key;
            if ((lastKey >= Key.D0 && lastKey <= Key.D9) ||
                (lastKey >= Key.NumPad0 && lastKey <= Key.NumPad9) ||
                (lastKey == Key.Back) ||
               (lastKey == Key.Enter))
            {
                return true;
            }
            else if ((lastKey == Key.OemPlus) && txtNumberToDial.Text.IndexOf("+") == -1 && txtNumberToDial.CaretIndex == 0)
            {
                return true;
            }
            else if (lastKey == Key.Left || lastKey == Key.Right)
            {
                return true;
            }
            return false;
        }
    }
}
