/*
 * Code-behind for a WPF pane that shows the user's dialer contacts, uploads them to a server and
 * tracks their SIP presence over XMPP. The constructor wires up the ContactList singleton, the
 * uploader and the search box, then builds the presence client and its two timers.
 * FetchUserContactsList starts a download. When the list arrives it is parsed and, once per
 * session, uploaded, and an upload response containing "200" starts the presence login. Presence
 * then connects, authenticates, polls for the roster until it arrives, and after that re-sends the
 * user's status every minute.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using DraveRo.Common;
using WelleNo.WebDialerUtils;
using Xmpp;
using Xmpp.Protocol;
using static Xmpp.Protocol.Authentication;
using IxleLio.UI.Common;
using System.Windows.Threading;
    
    
namespace WelleNo
{
	public partial class DialerContactListChildTabPane
	{
		private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();		
		/// <summary>
		/// Inside this class, plain Action means this delegate. The Action&lt;T&gt; uses below
		/// still resolve to the framework's generic delegates.
		/// </summary>
		public delegate void Action(DialerContactListItem dialerContactListItem);
		public event Action OnMakeCall;
		public event Action OnSendSMS;

		public delegate void NetworkAndUIOperationCompleted();
		/// <summary>
		/// Raised after a contact list download ends, on success or error alike, once the label and
		/// spinner have been updated.
		/// </summary>
		public event NetworkAndUIOperationCompleted OnNetworkAndUIOperationCompleted;
		
		public delegate void ContactListSynced();
		/// <summary>
		/// Raised after an upload attempt, whether it succeeded or failed. On success it fires
		/// before the presence login starts.
		/// </summary>
		public event ContactListSynced OnContactListSynced;

		/// <summary>
		/// Set once the received contacts have been handed to the uploader, so later list refreshes
		/// don't upload again. Cleared by Reset.
		/// </summary>
		private bool IsContactListSynced = false;
		
		/// <summary>
		/// Passes straight through to the ContactList singleton, so bindings on this pane share
		/// that singleton's collection.
		/// </summary>
		public ObservableCollection<Contact> SyncedContactList
		{
			get
			{
				return ContactList.GetInstance().SyncedContactList;
			}
			set
			{
				ContactList.GetInstance().SyncedContactList = value;
			}
		}

		private ContactList userContactList = null;
		private ContactListUploader clUploader = null;

		private XmppClient presenceClient = null;
		private DispatcherTimer roosterTimer = null;
		private DispatcherTimer presenceTimer = null;
		/// <summary>
		/// Guards the one-time setup in presenceClient_OnRosterReceived and tells roosterTimer to
		/// stop. It is cleared on each new connect.
		/// </summary>
		private bool bPresenceRosterReceived = false;
		private bool bLoggingOut = false;

		public DialerContactListChildTabPane()
		{
			InitializeComponent();

			lblSyncContacts.Visibility = System.Windows.Visibility.Collapsed;
			clUploader = new ContactListUploader();
			clUploader.OnContactsUploaded += new ContactListUploader.ContactsUploaded(clUploader_OnContactsUploaded);
			clUploader.OnErrorOccurred += new ContactListUploader.ContactsUploaded(clUploader_OnErrorOccurred);

			CommandLine cmdLine = CommandLine.GetInstance();
			userContactList = ContactList.GetInstance();
			userContactList.SetCredentials(cmdLine.ContactListURL, cmdLine.SIPUser, cmdLine.SIPPassword);
			userContactList.OnContactListReceived += new ContactList.ContactListReceived(userContactList_OnContactListReceived);
			userContactList.OnErrorOccurred += new ContactList.ErrorOccurred(userContactList_OnErrorOccurred);
						
			searchContacts.OnSearch += new SearchControl.Action(searchContacts_OnSearch);
			// Exposes SyncedContactList and the pane's other public members to the XAML bindings.
			this.DataContext = this;

			this.progressControl.StopAnimating();

			initializePresenceClient();
		}

		private void initializePresenceClient()
		{
			presenceClient = new XmppClient();
			presenceClient.OnRosterReceived += new XmppClient.RosterReceived(presenceClient_OnRosterReceived);
			presenceClient.OnAuthenticationResponse += new XmppClient.AuthResponse(presenceClient_OnAuthenticationResponse);
			presenceClient.OnRawPacketReceived += new XmppClient.RawPacketReceived(presenceClient_OnRawPacketReceived);
			presenceClient.OnConnectionError += new XmppClient.ConnectionError(presenceClient_OnConnectionError);
			presenceClient.OnConnectionEstablished += new XmppClient.ConnectionEstablished(presenceClient_OnConnectionEstablished);
			presenceClient.OnDisconnect += new XmppClient.Disconnected(presenceClient_OnDisconnect);
			presenceClient.OnPresenceReceived += new XmppClient.PresenceReceived(presenceClient_OnPresenceReceived);
			presenceClient.OnTryLater += new XmppClient.TryLater(presenceClient_OnTryLater);

			roosterTimer = new DispatcherTimer();
			// TimeSpan(hours, minutes, seconds), so the roster poll runs every 10 seconds and the
			// presence refresh below every minute.
			roosterTimer.Interval = new TimeSpan(0, 0, 10);
			roosterTimer.Tick += new EventHandler(roosterTimer_Tick);
			presenceTimer = new DispatcherTimer();
			presenceTimer.Interval = new TimeSpan(0, 1, 0);
			presenceTimer.Tick += new EventHandler(presenceTimer_Tick);
		}

		private void presenceClient_OnTryLater()
		{
			if (this.Dispatcher.CheckAccess() == true)
			{
				OnTryLater(true);
			}
			else
			{
				// Re-posts to the UI thread. OnTryLater ignores the bool.
				this.Dispatcher.BeginInvoke(new Action<bool>(OnTryLater), true);
			}
		}

		private void OnTryLater(bool temp)
		{
			logger.Error("Unable to login Presence Server, please try again after some time.");
		}

		internal void LoginToPresenceServer()
		{
			presenceClient.Host = CommandLine.GetInstance().PresenceServerHost;
			presenceClient.Port = CommandLine.GetInstance().PresenceServerPort;
			string userName = CommandLine.GetInstance().SIPUser;
			string password = CommandLine.GetInstance().SIPPassword;
			presenceClient.Account = new XmppAccount(userName, password, "VDIM", presenceClient.Host, XmppServices.Jabber);
			// Connection errors count again from this login on.
			bLoggingOut = false;
			StartPresenceClient();
		}

		private void StartPresenceClient()
		{
			// Connecting only while disconnected keeps a repeated login from opening a second
			// connection. Clearing the flag lets the one-time roster setup run for the new
			// session.
			if(presenceClient.Connected == false)
			{
				this.bPresenceRosterReceived = false;				
				presenceClient.Connect();
			}
		}

		private void StopPresenceClient()
		{
			try
			{				
				presenceClient.LogOut();
			}
			catch (Exception)
			{
				
			}			
		}

		private void roosterTimer_Tick(object sender, EventArgs e)
		{
			// Keeps requesting the roster on each tick until a roster reply sets the flag. The
			// first tick after that stops the timer.
			if (this.bPresenceRosterReceived == false)
			{
				presenceClient.GetRooster();
			}
			else
			{
				roosterTimer.Stop();
			}
		}

		private void presenceTimer_Tick(object sender, EventArgs e)
		{
			// Skipped while disconnected. The timer keeps running, so updates resume once the
			// client is connected again.
			if (presenceClient.Connected)
			{
				LoggedInUserInfo userinfo = LoggedInUserInfo.GetInstance();
				presenceClient.SetMyPresence(userinfo.OnlineStatus, userinfo.PersonalMessage);		
			}
		}

		private void presenceClient_OnConnectionEstablished()
		{
			// Authentication must follow the connection. Its outcome arrives in
			// presenceClient_OnAuthenticationResponse.
			presenceClient.Authenticate();
		}

		private void presenceClient_OnAuthenticationResponse(AutenticationResult result)
		{
			// A call from another thread re-posts itself to the dispatcher, so the timer start
			// always happens on the UI thread.
			if (this.Dispatcher.CheckAccess() == true)
			{
				if (result != AutenticationResult.Success)
				{
					logger.Error("Error occurred while logging into the presence service because of invalid credentials.");
				}
				else
				{
					// Only a successful login starts roster polling. A failure is just logged.
					roosterTimer.Start();
				}
			}
			else
			{
				this.Dispatcher.BeginInvoke(new Action<AutenticationResult>(presenceClient_OnAuthenticationResponse), result);
			}
		}

		private void presenceClient_OnRosterReceived(int nNumberOfItemsReceived)
		{
			if (this.Dispatcher.CheckAccess() == true)
			{
				presenceTimer.Start();
				// Publishes the user's status and registers the VSip gateway only for the first
				// roster of a connection. Later rosters just keep the flag set.
				if (!bPresenceRosterReceived)
				{
					LoggedInUserInfo userinfo = LoggedInUserInfo.GetInstance();
					presenceClient.SetMyPresence(userinfo.OnlineStatus, userinfo.PersonalMessage);
					presenceClient.RegisterService(presenceClient.Account.User, presenceClient.Account.Password, GatewayType.VSip);
				}
				bPresenceRosterReceived = true;
			}
			else
			{
				this.Dispatcher.BeginInvoke(new Action<int>(presenceClient_OnRosterReceived), nNumberOfItemsReceived);
			}
		}

		private void presenceClient_OnPresenceReceived(Presence presence)
		{
			if (this.Dispatcher.CheckAccess() == true)
			{
				OnPresenceReceived(presence);
			}
			else
			{
				this.Dispatcher.BeginInvoke(new Action<Presence>(presenceClient_OnPresenceReceived), presence);				
			}
		}

		private void OnPresenceReceived(Presence presence)
		{
			try
			{
				// Only presence coming through the VSip gateway updates contacts. Other presence
				// is ignored, and exceptions while applying it are discarded.
				if (presence.Gateway == GatewayType.VSip)
				{
					SIPPresenceReceived(presence);
				}
			}
			catch (Exception)
			{
				
			}
		}

		private void presenceClient_OnDisconnect()
		{			
		}

		private void presenceClient_OnConnectionError(Exception ex)
		{	
			// Always posted asynchronously to the UI thread, even when the call is already on it.
			this.Dispatcher.BeginInvoke(new Action<Exception>(OnPresenceConnectionError), ex);
		}

		private void OnPresenceConnectionError(Exception ex)
		{
			// Errors caused by Reset's logout return here without logging or disconnecting.
			if (bLoggingOut) return;
			logger.Error("Error occurred while connecting with the Presence Server. Please verify your credentials and try again.");
			try
			{				
				presenceClient.Disconnect();
			}
			catch
			{
			}
		}

		private void presenceClient_OnRawPacketReceived(string packet)
		{

		}

		private void userContactList_OnErrorOccurred()
		{
			if (searchContacts.Dispatcher.CheckAccess() == true)
			{
				OnErrorOccurred();
			}
			else
			{
				// Invoke is synchronous, so the calling thread waits until the label and spinner
				// are updated. The cast only gives the lambda a parameterless delegate type.
				searchContacts.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ContactList.ContactListReceived)(() =>
				{
					OnErrorOccurred();
				}));
			}
		}

		private void OnErrorOccurred()
		{
			lblSyncContacts.Visibility = System.Windows.Visibility.Visible;
			this.progressControl.StopAnimating();
			if (OnNetworkAndUIOperationCompleted != null)
			{
				OnNetworkAndUIOperationCompleted();
			}
		}

		internal void FetchUserContactsList()
		{
			CommandLine cmdLine = CommandLine.GetInstance();
			userContactList.UpdateCredentials(cmdLine.SIPUser, cmdLine.SIPPassword);
			userContactList.GetContactList();
			this.progressControl.BeginAnimating();
		}

		private void clUploader_OnContactsUploaded(string response)
		{
			// Any response text containing "200" anywhere counts as success. Otherwise neither the
			// event nor the presence login happens.
			if (response.IndexOf("200") != -1) 
			{
				if (OnContactListSynced != null)
				{
					OnContactListSynced();
				}
				LoginToPresenceServer();
			}
		}

		private void clUploader_OnErrorOccurred(string response)
		{
			// A failed upload still raises OnContactListSynced so listeners can continue, but the
			// presence login is not started.
			if (searchContacts.Dispatcher.CheckAccess() == true)
			{
				if (OnContactListSynced != null)
				{
					OnContactListSynced();
				}
			}
			else
			{
				searchContacts.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ContactList.ContactListReceived)(() =>
				{
					if (OnContactListSynced != null)
					{
						OnContactListSynced();
					}
				}));
			}
		}
		
		private void searchContacts_OnSearch(string searchText)
		{
			// Filtering happens inside ContactList. This pane only forwards the text.
			userContactList.FilterContactList(searchText);			
		}

		private void userContactList_OnContactListReceived()
		{
			if (this.searchContacts.Dispatcher.CheckAccess() == true)
			{
				OnContactListReceived();
				if (OnNetworkAndUIOperationCompleted != null)
				{
					OnNetworkAndUIOperationCompleted();
				}
			}
			else
			{
				searchContacts.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ContactList.ContactListReceived)(() =>
				{
					OnContactListReceived();
					if (OnNetworkAndUIOperationCompleted != null)
					{
						OnNetworkAndUIOperationCompleted();
					}
				}));
			}
		}

		private void OnContactListReceived()
		{
			try
			{
				// Hidden first, then shown again below if parsing leaves no contacts or throws.
				lblSyncContacts.Visibility = System.Windows.Visibility.Collapsed;

				this.progressControl.StopAnimating();
				// Parses the raw UserContacts text held by the same ContactList instance.
				userContactList.ParseResponse(userContactList.UserContacts);
				// The upload runs only for the first list received after construction or Reset.
				if (!IsContactListSynced)
				{
					SyncContactList();
				}
				// An empty list shows lblSyncContacts, the same label used for download errors.
				if (userContactList.SyncedContactList.Count == 0)
				{
					lblSyncContacts.Visibility = System.Windows.Visibility.Visible;
				}
			}
			catch (Exception ex)
			{
				lblSyncContacts.Visibility = System.Windows.Visibility.Visible;
				logger.ErrorException("Exception occurred while populating the Dialer Contact List", ex);
			}
		}
		
		internal void SIPPresenceReceived(Presence presence)
		{
			userContactList.UpdateContactSIPStatus(presence);
		}

		internal void SyncContactList()
		{
			if (userContactList == null)
			{
				return;
			}
			// When there is no contact text, nothing is uploaded and IsContactListSynced stays
			// false, so the next received list tries again.
			if (string.IsNullOrEmpty(userContactList.UserContacts) == true)
			{
				return;
			}
			
			CommandLine cmdLine = CommandLine.GetInstance();
			clUploader.UploadContactList(cmdLine.SIPUser, cmdLine.SIPPassword, userContactList.UserContacts);
			// Set as soon as the upload starts, not when it succeeds, so a failed upload is not
			// retried until Reset.
			IsContactListSynced = true;
		}

		internal void Reset()
		{
			// Set before logging out so the connection error this causes is ignored.
			// LoginToPresenceServer clears it again.
			bLoggingOut = true;
			IsContactListSynced = false;
			StopPresenceClient();
			userContactList.Reset();
		}

		private void lbDialerContactList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Clears any selection at once, so the list never keeps a highlighted item. Calls and
			// messages come from each item's own events.
			lbDialerContactList.UnselectAll();
		}

		private void DialerContactListItem_OnMakeCall(DialerContactListItem me)
		{
			string num = me.ContactNumber;
			// Strips formatting before validation, so "(555) 123-4567" becomes "5551234567". Only
			// the check uses this string, and the event still receives the item with its original
			// number.
			num = num.Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", "");
			if (GlobalClass.IsValidNumber(new StringBuilder(num)) == false)
			{
				MessageBox.Show("The dialed number contains some invalid characters.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			if (OnMakeCall != null)
			{
				OnMakeCall(me);
			}
		}

		private void DialerContactListItem_OnSendSMS(DialerContactListItem me)
		{
			string num = me.ContactNumber;
			// Uses the same cleanup and check as calls. A failing number shows a warning and
			// OnSendSMS is not raised.
			num = num.Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", "");
			if (GlobalClass.IsValidNumber(new StringBuilder(num)) == false)
			{
				MessageBox.Show("The contact's number contains some invalid characters.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			if (OnSendSMS != null)
			{
				OnSendSMS(me);
			}
		}
	}
}
