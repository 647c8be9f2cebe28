using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using IxleLio.Configuration;
using NLog;

namespace WelleNo
{
    /// <summary>
    /// The IM contact list. Its rows are built from the shared Xmpp.ContactList, grouped under
    /// header rows by status or by gateway as GlobalConfiguration says. IMTabPage calls every
    /// public member on the UI thread.
    /// </summary>
    public partial class ContactListChildTabPane : UserControl
    {
        #region Delegates and Events
        /// <summary>
        /// Raised with the row whose button was clicked, so a handler reads ContactId from it.
        /// </summary>
        public delegate void Action(ContactListItem contactItem);
        public event Action OnMakeCall;
        public event Action OnStartChat;
        public event Action OnRemoveContact;
        public event Action OnSendSMS;
        #endregion

        #region Fields
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Text of the search box; empty shows every contact.
        /// </summary>
        private string searchText = string.Empty;

        /// <summary>
        /// The contact rows shown now, header rows left out.
        /// </summary>
        private List<ContactListItem> contactItems = new List<ContactListItem>();
        #endregion

        #region Constructor
        public ContactListChildTabPane()
        {
            InitializeComponent();

            searchContacts.OnSearch += new SearchControl.Action(searchContacts_OnSearch);
            GlobalConfiguration.OnContactsGroupingUpdated += new GlobalConfiguration.ContactsGroupingUpdated(GlobalConfiguration_OnContactsGroupingUpdated);
            GlobalConfiguration.OnShowOfflineContactsUpdated += new GlobalConfiguration.ShowOfflineContactsUpdated(GlobalConfiguration_OnShowOfflineContactsUpdated);
        }
        #endregion

        #region Methods called by IMTabPage
        /// <summary>
        /// A new sign-in starts with an empty search.
        /// </summary>
        public void LoggedIn()
        {
            searchContacts.Reset();
            searchText = string.Empty;
            UpdateContactList();
        }

        /// <summary>
        /// Signing out forgets the contacts, so the next sign-in shows only its own roster.
        /// </summary>
        public void LoggedOut()
        {
            Xmpp.ContactList.GetInstance().RemoveAllContacts();
            searchContacts.Reset();
            searchText = string.Empty;
            UpdateContactList();
        }

        public void OnRosterReceived()
        {
            UpdateContactList();
        }

        /// <summary>
        /// The item is already in Xmpp.ContactList when this is called.
        /// </summary>
        public void OnRosterItemReceived(Xmpp.Protocol.RosterItem rosterItem)
        {
            UpdateContactList();
        }

        /// <summary>
        /// The client has already stored the presence in Xmpp.ContactList.
        /// </summary>
        public void UpdateContactPresence(Xmpp.Protocol.Presence presence)
        {
            UpdateContactList();
        }

        /// <summary>
        /// The picture is already stored in Xmpp.ContactsPersonalImages.
        /// </summary>
        public void UpdateContactImage(string jid)
        {
            UpdateContactList();
        }

        /// <summary>
        /// IMTabPage has already removed the contact from Xmpp.ContactList.
        /// </summary>
        public void RemoveContact(string jid)
        {
            UpdateContactList();
        }

        /// <summary>
        /// Called before the gateway's contacts leave Xmpp.ContactList, so they are removed here.
        /// </summary>
        public void RemoveGatewayContacts(Xmpp.GatewayType gateway)
        {
            Xmpp.ContactList.GetInstance().RemoveAllContacts(gateway);
            UpdateContactList();
        }

        /// <summary>
        /// The accepted contact arrives with the roster push that follows.
        /// </summary>
        public void OnNewContactAdded(Xmpp.XmppId XID)
        {
            UpdateContactList();
        }

        public void OnGatewayLoggedIn()
        {
            UpdateContactList();
        }
        #endregion

        #region Building the rows
        /// <summary>
        /// Rebuilds the list from Xmpp.ContactList.Search, which leaves out offline contacts when
        /// GlobalConfiguration.ShowOfflineContacts is false. VSip contacts belong to the dialer
        /// and are not shown. Each group starts with a header row counting its rows.
        /// </summary>
        private void UpdateContactList()
        {
            try
            {
                GlobalConfiguration.ContactsGrouping grouping = GlobalConfiguration.ContactsGroupingOrder;
                List<ContactListItem> items = new List<ContactListItem>();

                foreach (Xmpp.ContactDetails contact in new List<Xmpp.ContactDetails>(Xmpp.ContactList.GetInstance().Search(searchText)))
                {
                    if (contact.Gateway != (int)Xmpp.GatewayType.VSip)
                        items.Add(GetContactItem(contact));
                }
                contactItems = items;

                // The CompareWith methods return -1 when the argument goes first.
                if (grouping == GlobalConfiguration.ContactsGrouping.Gateways)
                    items.Sort((first, second) => second.CompareWith_ForGateways(first));
                else
                    items.Sort((first, second) => second.CompareWith_ForStatus(first));

                lbContactList.Items.Clear();
                ContactListItem header = null;
                foreach (ContactListItem item in items)
                {
                    if (header == null || !IsInGroup(header, item, grouping))
                    {
                        header = new ContactListItem();
                        header.IsHeaderItem = true;
                        header.Gateway = item.Gateway;
                        header.Status = item.Status == Xmpp.Status.Offline ? Xmpp.Status.Offline : Xmpp.Status.Online;
                        header.Grouping = grouping;
                        lbContactList.Items.Add(header);
                    }
                    header.ContactsCountForHeader++;
                    header.UpdateHeaderView();
                    lbContactList.Items.Add(item);
                }
            }
            catch (Exception generalException)
            {
                logger.ErrorException("Exception occurred while building the IM Contact List. " + generalException.Message + " - " + generalException.StackTrace, generalException);
            }
        }

        /// <summary>
        /// Under status grouping the groups are online and offline; under gateway grouping, one
        /// group per gateway.
        /// </summary>
        private bool IsInGroup(ContactListItem header, ContactListItem item, GlobalConfiguration.ContactsGrouping grouping)
        {
            if (grouping == GlobalConfiguration.ContactsGrouping.Gateways)
                return header.Gateway == item.Gateway;

            return (header.Status == Xmpp.Status.Offline) == (item.Status == Xmpp.Status.Offline);
        }

        /// <summary>
        /// A row showing the contact's details, its events relayed by this pane.
        /// </summary>
        private ContactListItem GetContactItem(Xmpp.ContactDetails contact)
        {
            ContactListItem item = new ContactListItem();
            item.ContactId = contact.XmppId;
            item.OnMakeCall += new ContactListItem.Action(contactItem_OnMakeCall);
            item.OnStartChat += new ContactListItem.Action(contactItem_OnStartChat);
            item.OnRemoveContact += new ContactListItem.Action(contactItem_OnRemoveContact);
            item.OnSendSMS += new ContactListItem.Action(contactItem_OnSendSMS);
            item.OnItemExpanded += new ContactListItem.ItemExpanded(contactItem_OnItemExpanded);

            item.ContactName = contact.Name;
            item.ContactMessage = contact.PersonalMessage == null ? string.Empty : contact.PersonalMessage;
            item.Gateway = (Xmpp.GatewayType)contact.Gateway;
            item.Status = GetStatus(contact.Status);

            System.Windows.Media.ImageSource image = Xmpp.ContactsPersonalImages.GetInstance().GetImage(contact.XmppId);
            item.ContactImage = image == null ? IMImages.DefaultContact : image;
            return item;
        }

        /// <summary>
        /// "unavailable" is offline, "away" and "xa" away, "dnd" busy; anything else is online.
        /// </summary>
        private static Xmpp.Status GetStatus(string status)
        {
            switch (status)
            {
                case "unavailable":
                    return Xmpp.Status.Offline;
                case "away":
                case "xa":
                    return Xmpp.Status.Away;
                case "dnd":
                    return Xmpp.Status.Busy;
                default:
                    return Xmpp.Status.Online;
            }
        }
        #endregion

        #region Event Handlers
        private void searchContacts_OnSearch(string searchText)
        {
            this.searchText = searchText;
            UpdateContactList();
        }

        private void GlobalConfiguration_OnContactsGroupingUpdated()
        {
            UpdateContactList();
        }

        private void GlobalConfiguration_OnShowOfflineContactsUpdated()
        {
            UpdateContactList();
        }

        /// <summary>
        /// Only one row shows its action buttons at a time.
        /// </summary>
        private void contactItem_OnItemExpanded(ContactListItem me)
        {
            foreach (ContactListItem item in contactItems)
            {
                if (item != me && item.IAmExpanded)
                    item.Collapse();
            }
        }

        private void contactItem_OnMakeCall(ContactListItem me)
        {
            if (OnMakeCall != null)
                OnMakeCall(me);
        }

        private void contactItem_OnStartChat(ContactListItem me)
        {
            if (OnStartChat != null)
                OnStartChat(me);
        }

        private void contactItem_OnRemoveContact(ContactListItem me)
        {
            if (OnRemoveContact != null)
                OnRemoveContact(me);
        }

        private void contactItem_OnSendSMS(ContactListItem me)
        {
            if (OnSendSMS != null)
                OnSendSMS(me);
        }

        private void lbContactList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The rows act through their own buttons, so no row stays selected.
            lbContactList.UnselectAll();
        }
        #endregion
    }
}
