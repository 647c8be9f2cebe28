using System;
using System.Collections.Generic;
using System.Linq;
using Xmpp.Protocol;

//ContactList Class will be single instance to maintain the contactlist with status data  

namespace Xmpp
{
    /// <summary>
    /// Will be single instance class to maintain Contacts in this session.
    /// </summary>
    public class ContactList
    {
        /// <summary>
        /// Contactlist
        /// </summary>
        private List<ContactDetails> contactList;
        /// <summary>
        /// Locked by the roster and presence updates and the sort; SortContacts swaps in a new
        /// list, so the list itself would be a different lock object after each sort.
        /// </summary>
        private object contactListLock = new object();
        /// <summary>
        /// single instance variable
        /// </summary>
        static ContactList singleInstanceOfContactList;

        /// <summary>
        /// Contact List
        /// </summary>
        public List<ContactDetails> Contacts
        {
            get { return contactList; }
        }

        /// <summary>
        /// Count of Contacts
        /// </summary>
        public int Count
        {
            get { return contactList.Count; }
        }

        /// <summary>
        /// Static method to create instance of this class. This is singleton class so it can not be instantiated from outside
        /// </summary>
        /// <returns></returns>
        public static ContactList GetInstance()
        {
            if (singleInstanceOfContactList == null)
            {
                singleInstanceOfContactList = new ContactList();
            }
            return singleInstanceOfContactList;
        }

        /// <summary>
        /// Construtor of this class. It will initiate memberts
        /// </summary>
        private ContactList()
        {
            contactList = new List<ContactDetails>();
        }

        /// <summary>
        /// Splits the contact's stored chat text into Chat entries in stored order. The resource is
        /// dropped from the ID before the case-insensitive match; an unknown contact gives an empty
        /// list.
        /// </summary>
        public List<Chat> GetChatText(XmppId XID)
        {
            XmppId theRequestedID = new XmppId(XID.LoginEscape, XID.Host);
            var contacts = from cl in contactList
                           where cl.XmppId.ToLower() == theRequestedID.ToString().ToLower()
                           select cl;
            ContactDetails cd = null;
            if (contacts.Count() != 0)
                cd = contacts.First();

            List<Chat> chatList = new List<Chat>();

            if (cd != null)
            {
                string text = cd.ChatText;
                while (text != "")
                {
                    // Each record is laid out as "[MESSAGESTART]" sender "[MESSAGE]" text
                    // "[MESSAGEEND]"; 14 is the length of "[MESSAGESTART]", so the sender starts
                    // right after the marker. A record missing "[MESSAGE]" or "[MESSAGEEND]" gives
                    // IndexOf -1, a negative length and an exception from Substring.
                    int chatsenderIndex = text.IndexOf("[MESSAGESTART]") + 14;
                    int chatsenderLength = text.IndexOf("[MESSAGE]") - chatsenderIndex;
                    string chatsender = text.Substring(chatsenderIndex, chatsenderLength);

                    // 9 is the length of "[MESSAGE]". For
                    // "[MESSAGESTART]bob[MESSAGE]hi[MESSAGEEND]" the sender is "bob" and the text
                    // is "hi".
                    int chattxtIndex = text.IndexOf("[MESSAGE]") + 9;
                    int chattxtLength = text.IndexOf("[MESSAGEEND]") - chattxtIndex;
                    string chattxt = text.Substring(chattxtIndex, chattxtLength);

                    chatList.Add(new Chat(chatsender, chattxt));
                    // 12 is the length of "[MESSAGEEND]"; the loop goes on with whatever follows
                    // the record and stops only when the remainder is exactly empty. Trailing
                    // characters that are not a whole record make the next pass throw.
                    int nextRecordStart = text.IndexOf("[MESSAGEEND]") + 12;
                    text = text.Substring(nextRecordStart, text.Length - nextRecordStart);
                }
            }

            return chatList;
        }
    

        /// <summary>
        /// It will add Roster Item into contact list.
        /// </summary>
        /// <param name="rosterItem"></param>
        public void Add(RosterItem rosterItem)
        {
            // Roster and presence updates take contactListLock, which SortContacts does not
            // replace. Of the readers below, only Search(string) takes it.
            lock (contactListLock)
            {
                if (rosterItem.XID.Login == null)
                {
                    return; //Even this can not happen.
                }

                // Unlike the presence path, the roster ID is matched and stored as given, without
                // stripping the resource.
                var contacts = from cl in contactList
                               where cl.XmppId.ToLower() == rosterItem.XID.ToString().ToLower()
                               select cl;

                ContactDetails cd = null;
                if (contacts.Count() != 0)
                    cd = contacts.First();


                if (cd == null)
                {
                    cd = new ContactDetails();

                    cd.XmppId = rosterItem.XID.ToString();

                    if (rosterItem.Name == null)
                    {
                        cd.Name = rosterItem.XID.Login; //Let us try name as presence name.
                    }
                    else
                    {
                        cd.Name = rosterItem.Name;
                    }

                    // Name falls back from the roster name to the login, then to the full ID, so a
                    // stored Name is not left empty when the login is non-empty.
                    if (cd.Name.Length == 0)
                    {
                        cd.Name = rosterItem.XID.Login; //Let us try name as presence name.
                    }

                    if (cd.Name.Length == 0)
                    {
                        cd.Name = rosterItem.XID.ToString(); //Can not happen
                    }
                    // New roster entries start offline and keep that state until a presence update
                    // arrives.
                    cd.Status = "unavailable"; //Default. Will update when update cames from server
                    cd.SortExpr = 1;
                    cd.Gateway = (int)rosterItem.Gateway;
                    contactList.Add(cd);
                }
                else
                {
                    // An existing entry only gets its name refreshed here; its status, sort key
                    // and gateway stay as they were.
                    if (rosterItem.Name == null)
                    {
                        cd.Name = rosterItem.XID.Login;
                    }
                    else
                    {
                        cd.Name = rosterItem.Name;
                    }

                    if (cd.Name.Length == 0)
                    {
                        cd.Name = rosterItem.XID.Login; 
                    }

                    if (cd.Name.Length == 0)
                    {
                        cd.Name = rosterItem.XID.ToString(); 
                    }
                }

            }
        }

        /// <summary>
        /// It will update roster item's parameter if it is available in contact list.
        /// </summary>
        /// <param name="presence"></param>
        public void Add(Presence presence)
        {
            lock (contactListLock)
            {
                // Presence arrives from a full JID with a resource; the contact is keyed on login
                // and host only, so every resource of one account maps to one entry.
                XmppId theRequestedID = new XmppId(presence.From.LoginEscape, presence.From.Host);
                var contacts = from cl in contactList
                               where cl.XmppId.ToLower() == theRequestedID.ToString().ToLower()
                               select cl;

                ContactDetails cd = null;
                if (contacts.Count() != 0)
                    cd = contacts.First();

                if (cd == null)
                {
                    cd = new ContactDetails();
                    cd.XmppId = theRequestedID.ToString();
                    cd.Name = presence.From.Login; //Let us try name as presence name.
                    if (cd.Name.Length == 0)
                    {
                        cd.Name = presence.From.ToString(); //Can not happen
                    }
                    // Any presence type other than the enum default counts as online (SortExpr 0);
                    // the default counts as offline (1). The online counts and searches rely on
                    // SortExpr != 1.
                    cd.SortExpr = presence.TypeEnum != default(Presence.PresenceType) ? 0 : 1;

                    if (presence.Show == null)
                        cd.Status = presence.Type;
                    else
                        cd.Status = presence.Show;


                    if (presence.Status == null)
                        cd.PersonalMessage = "";
                    else
                        cd.PersonalMessage = presence.Status;


                    // A contact first seen through presence gets its gateway derived from the
                    // sender's host.
                    cd.Gateway = (int)XmppClient.GetGatewayType(presence.From.Host, true);
                    contactList.Add(cd);

                    // Sorting comes after the insert or status change so the online-first order
                    // holds again.
                    SortContacts();
                }
                else
                {
                    cd.SortExpr = presence.TypeEnum != default(Presence.PresenceType) ? 0 : 1;
                    if (presence.Show == null)
                        cd.Status = presence.Type;
                    else
                        cd.Status = presence.Show;

                    if (presence.Status == null)
                        cd.PersonalMessage = "";
                    else
                        cd.PersonalMessage = presence.Status;

                    SortContacts();
                }
            }
            
        }

        /// <summary>
        /// Three stable sorts from the least to the most significant key, so the final order is
        /// SortExpr (0 online before 1 offline), then Gateway, then Name. Putting the keys in a
        /// different order changes the grouping. The list is replaced with a new instance, so any
        /// reference taken earlier from Contacts no longer refers to the current list.
        /// </summary>
        public void SortContacts()
        {
            lock (contactListLock)
            {
                contactList = contactList.OrderBy(x => x.Name).ToList();
                contactList = contactList.OrderBy(x => x.Gateway).ToList();
                contactList = contactList.OrderBy(x => x.SortExpr).ToList();
            }
        }

        /// <summary>
        /// It will return details of item at "index" in cd. If item is not there in the list then it will return null in cd.
        /// </summary>
        /// <param name="XID"></param>
        /// <param name="index"></param>
        /// <param name="contactDetails"></param>
        public void GetContactDetails(XmppId XID, out int index, out ContactDetails contactDetails)
        {
            // If a lookup throws, for example because the list changes during enumeration, the
            // method falls through to index -1 and a null contact.
            try
            {
                var cds = from cl in contactList
                          where cl.XmppId.ToLower() == XID.ToString().ToLower()
                          select cl;

                if (cds.Count() != 0)
                {
                    contactDetails = cds.First();
                    index = contactList.IndexOf(contactDetails);
                    return;
                }
            }
            catch
            {
                //lets catch this execption for changing any colletion while to running the below code 
            }
            contactDetails = null;
            index = -1;
        }

        /// <summary>
        /// It will return index of this XmppId
        /// </summary>
        /// <param name="XID"></param>
        /// <returns></returns>
        public int GetIndex(XmppId XID)
        {
            int index = -1;
            try
            {
                var contacts = from cl in contactList
                               where cl.XmppId.ToLower() == XID.ToString().ToLower()
                               select cl;

                ContactDetails cd = null;
                if (contacts.Count() != 0)
                    cd = contacts.First();

                if (cd == null)
                {
                    return index;
                }

                index = contactList.IndexOf(cd);
            }
            catch
            {
                //lets catch this execption for changing any colletion while to running the below code 
            }
            return index;
        }
        
        /// <summary>
        /// It will return status of this XmppId if it is availabel in contactlist
        /// </summary>
        /// <param name="XID"></param>
        /// <returns></returns>
        public string GetStatus(XmppId XID)
        {
            XmppId theRequestedID = new XmppId(XID.LoginEscape, XID.Host);

            var contacts = from cl in contactList
                           where cl.XmppId.ToLower() == theRequestedID.ToString().ToLower()
                           select cl;

            ContactDetails cd = null;
            if (contacts.Count() != 0)
                cd = contacts.First();

            if (cd != null)
            {
                return cd.Status;
            }
            return null;
        }

        /// <summary>
        /// It will return Personal Message of this XmppId if it is availabel in contactlist
        /// </summary>
        /// <param name="XID"></param>
        /// <returns></returns>
        public string GetMessage(XmppId XID)
        {
            XmppId theRequestedID = new XmppId(XID.LoginEscape, XID.Host);

            var contacts = from cl in contactList
                           where cl.XmppId.ToLower() == theRequestedID.ToString().ToLower()
                           select cl;

            ContactDetails cd = null;
            if (contacts.Count() != 0)
                cd = contacts.First();

            if (cd != null)
            {
                return cd.PersonalMessage;
            }

            return null;
        }

        /// <summary>
        /// Set name to this XmppId if it is available in contactlist
        /// </summary>
        /// <param name="XID"></param>
        /// <param name="name"></param>
        public void SetName(XmppId XID, string name)
        {
            if (string.IsNullOrEmpty(name))
                return;

            XmppId theRequestedID = new XmppId(XID.LoginEscape, XID.Host);
            var contacts = from cl in contactList
                           where cl.XmppId.ToLower() == theRequestedID.ToString().ToLower()
                           select cl;

            ContactDetails cd = null;

            if (contacts.Count() == 0)
                return;

            cd = contacts.First();

            if (cd == null)
            {
                return;
            }
            cd.Name = name;
        }

        /// <summary>
        /// It will return XmppId of this name if it is available in contactlist
        /// </summary>
        /// <param name="name"></param>
        public XmppId GetXmppId(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            
            // Matches by substring of the stored ID, not by equality, and gives null unless
            // exactly one contact matches, so an ambiguous name gets no ID.
            var contacts = from cl in contactList
                           where cl.XmppId.Contains(name)
                           select cl;

            ContactDetails cd = null;

            if (contacts.Count() == 0)
                return null;

            if (contacts.Count() > 1)
                return null;


            cd = contacts.First();

            if (cd == null)
            {
                return null;
            }

            return new XmppId(cd.XmppId);
        }

        /// <summary>
        /// It will return name of this XmppId if it is availabel in contactlist
        /// </summary>
        /// <param name="XID"></param>
        /// <returns></returns>
        public string GetName(XmppId XID)
        {
            XmppId theRequestedID = new XmppId(XID.LoginEscape, XID.Host);

            var contacts = from cl in contactList
                           where cl.XmppId.ToLower() == theRequestedID.ToString().ToLower()
                           select cl;

            ContactDetails cd = null;
            if (contacts.Count() == 0)
                return null;

            cd = contacts.First();

            if (cd == null)
            {
                return null;// This wont happen
            }
            // When the stored name is empty, the login of the ID as passed in, resource included,
            // is returned instead.
            string name = cd.Name;
            if (name.Length == 0)
            {
                name = XID.Login;
            }
            return name;
        }

        /// <summary>
        /// It will remove item from list
        /// </summary>
        /// <param name="XID"></param>
        public void Remove(XmppId XID)
        {
            var contacts = from cl in contactList
                           where cl.XmppId.ToLower() == XID.ToString().ToLower()
                           select cl;

            ContactDetails cd = null;
            if (contacts.Count() != 0)
                cd = contacts.First();

            if (cd != null)
            {
                lock (contactListLock) { contactList.Remove(cd); }
            }
        }

        /// <summary>
        /// It will search contcts based on given keyword
        /// </summary>
        /// <param name="searchKeyword"></param>
        /// <returns></returns>
        public List<ContactDetails> Search(string searchKeyword,bool includeOffline)
        {
            if (includeOffline)
            {
                // This overload compares case-sensitively, unlike Search(string).
                var contactsDetail = from c in contactList
                                     where c.Name.Contains(searchKeyword)
                                     select c;
                return contactsDetail.ToList<ContactDetails>();
            }
            else
            {
                var contactsDetail = from c in contactList
                                     where c.Name.Contains(searchKeyword) && (c.SortExpr != 1)
                                     select c;
                return contactsDetail.ToList<ContactDetails>();
            }
        }

        /// <summary>
        /// It will remove all the contact according to gateway type
        /// </summary>
        /// <param name="gateway"></param>
        public void RemoveAllContacts(GatewayType gateway)
        {
            try
            {
                // Gateway is stored as an int, so the enum is cast before comparing.
                contactList.RemoveAll(contact => contact.Gateway == ((int)gateway));
            }
            catch
            {

            }
        }

        public void RemoveAllContacts()
        {
            if (contactList != null && contactList.Count > 0)
            {
                contactList.Clear();
            }
        }
        
        /// <summary>
        /// It will mark all the contacts except web dialer contacts as offline
        /// </summary>
        private void GoOffline()
        {
            if (contactList != null && contactList.Count > 0)
            {
                try
                {
                    foreach (ContactDetails cd in contactList)
                    {
                        // WebDialer contacts keep their status when everyone else is marked
                        // offline.
                        if (cd.Gateway != ((int)GatewayType.WebDialer))
                        {
                            cd.Status = "unavailable";
                            cd.SortExpr = 1;
                        }
                    }
                }
                catch
                {

                }
            }
        }

        internal void ClearChat(XmppId XID)
        {
            if (XID != null)
            {
                XmppId theRequestedID = new XmppId(XID.LoginEscape, XID.Host);
                var contacts = from cl in contactList
                               where cl.XmppId.ToLower() == theRequestedID.ToString().ToLower()
                               select cl;

                ContactDetails cd = null;
                if (contacts.Count() != 0)
                    cd = contacts.First();

                if (cd != null)
                {
                    cd.ChatText = "";
                }
            }
        }

        public int GetContactsCount(GatewayType gateway)
        {
            var contacts = from cl in contactList
                           where cl.Gateway == ((int)gateway)
                           select cl;
            return contacts.Count();
        }

        public int GetGatewaysOnlineContactsCount(GatewayType gateway)
        {
            var contacts = from cl in contactList
                           where cl.Gateway == ((int)gateway) && (cl.SortExpr != 1)
                           select cl;
            return contacts.Count();
        }

        public int GetOnlineContactsCount()
        {
            var contacts = from cl in contactList
                           where (cl.SortExpr != 1)
                           select cl;

            return contacts.Count();
        }

        public int GetOnlineContactsCount(GatewayType gateway)
        {
            var contacts = from cl in contactList
                           where cl.Gateway == (int)gateway && (cl.SortExpr != 1)
                           select cl;

            return contacts.Count();
        }

        /// <summary>
        /// It will search contcts based on given keyword
        /// </summary>
        /// <param name="searchKeyword"></param>
        /// <returns></returns>
        public List<ContactDetails> Search(string searchKeyword)
        {
            List<ContactDetails> searchResult;
            lock (contactListLock)
            {
                if (string.IsNullOrEmpty(searchKeyword))
                {
                    if (IxleLio.Configuration.GlobalConfiguration.ShowOfflineContacts)
                    {
                        // With no keyword and offline contacts shown, every contact is returned,
                        // in a copy like the other searches.
                        searchResult = contactList.ToList<ContactDetails>();
                    }
                    else
                    {
                        var contactsDetail = from c in contactList
                                             where (c.SortExpr != 1)
                                             select c;
                        searchResult = contactsDetail.ToList<ContactDetails>();
                    }
                }
                else
                {
                    if (IxleLio.Configuration.GlobalConfiguration.ShowOfflineContacts)
                    {
                        // Keyword matching here ignores case by lowering both sides.
                        var contactsDetail = from c in contactList
                                             where c.Name.ToLower().Contains(searchKeyword.ToLower())
                                             select c;

                        searchResult = contactsDetail.ToList<ContactDetails>();
                    }
                    else
                    {
                        var contactsDetail = from c in contactList
                                             where (c.Name.ToLower().Contains(searchKeyword.ToLower()) && (c.SortExpr != 1))
                                             select c;
                        searchResult = contactsDetail.ToList<ContactDetails>();
                    }
                }
            }
            return searchResult;
            
        }

        #region Web Dialer Contacts

        // The web dialer contacts of the signed-in SIP account, kept apart from the IM contacts
        // above. SyncedContactList is the one collection the dialer contact list binds to;
        // parsing, filtering and resetting change it in place. The reply of the contact list web
        // service is <contacts><contact name="…" number="…"/>…</contacts>.

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public delegate void ContactListReceived();
        public delegate void ErrorOccurred();

        /// <summary>
        /// Both are raised on a worker thread; UserContacts holds the reply.
        /// </summary>
        public event ContactListReceived OnContactListReceived;
        public event ErrorOccurred OnErrorOccurred;

        private string contactListURL = string.Empty;
        private string sipUser = string.Empty;
        private string sipPassword = string.Empty;

        /// <summary>
        /// Every parsed contact; SyncedContactList shows those matching dialerFilterText.
        /// </summary>
        private List<Contact> allSyncedContacts = new List<Contact>();
        private string dialerFilterText = string.Empty;

        private System.Collections.ObjectModel.ObservableCollection<Contact> syncedContactList = new System.Collections.ObjectModel.ObservableCollection<Contact>();
        public System.Collections.ObjectModel.ObservableCollection<Contact> SyncedContactList
        {
            get { return syncedContactList; }
            set { syncedContactList = value; }
        }

        /// <summary>
        /// The raw text of the last reply; also what is uploaded to the contacts sync service.
        /// </summary>
        public string UserContacts { get; private set; }

        public void SetCredentials(string contactListUrl, string sipUser, string sipPassword)
        {
            contactListURL = contactListUrl;
            UpdateCredentials(sipUser, sipPassword);
        }

        public void UpdateCredentials(string sipUser, string sipPassword)
        {
            this.sipUser = sipUser;
            this.sipPassword = sipPassword;
        }

        public void GetContactList()
        {
            DraveRo.WebDialerUtils.WebDialerRequest.Get(contactListURL, sipUser, sipPassword, string.Empty, reply =>
            {
                UserContacts = reply;
                if (OnContactListReceived != null) { OnContactListReceived(); }
            }, ex =>
            {
                logger.ErrorException("Exception occurred while fetching the dialer contact list. " + ex.Message, ex);
                if (OnErrorOccurred != null) { OnErrorOccurred(); }
            });
        }

        /// <summary>
        /// Replaces the dialer contacts with those of a reply; call on the thread that owns the
        /// binding.
        /// </summary>
        public void ParseResponse(string userContacts)
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(userContacts);

            allSyncedContacts.Clear();
            foreach (System.Xml.XmlElement element in xmlDoc.DocumentElement.GetElementsByTagName("contact"))
            {
                Contact contact = new Contact();
                contact.Name = element.GetAttribute("name");
                contact.Number = element.GetAttribute("number");
                allSyncedContacts.Add(contact);
            }
            FilterContactList(dialerFilterText);
        }

        /// <summary>
        /// Shows the dialer contacts whose name or number contains the text, ignoring case; empty
        /// text shows them all.
        /// </summary>
        public void FilterContactList(string searchText)
        {
            dialerFilterText = searchText ?? string.Empty;
            syncedContactList.Clear();
            foreach (Contact contact in allSyncedContacts)
            {
                if (contact.Name.IndexOf(dialerFilterText, StringComparison.OrdinalIgnoreCase) != -1
                    || contact.Number.IndexOf(dialerFilterText, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    syncedContactList.Add(contact);
                }
            }
        }

        /// <summary>
        /// Sets the SIP status of the dialer contact whose number is the login of a VSip presence's
        /// sender, both with their leading zeros trimmed, as the login screen trims the SIP user;
        /// presence types other than available, away, busy and unavailable change nothing.
        /// </summary>
        public void UpdateContactSIPStatus(Presence presence)
        {
            Status status;
            switch (presence.TypeEnum)
            {
                case Presence.PresenceType.Available:
                    status = Status.Online;
                    break;
                case Presence.PresenceType.Away:
                    status = Status.Away;
                    break;
                case Presence.PresenceType.Busy:
                    status = Status.Busy;
                    break;
                case Presence.PresenceType.Unavailable:
                    status = Status.Offline;
                    break;
                default:
                    return;
            }

            foreach (Contact contact in allSyncedContacts)
            {
                if (contact.Number.TrimStart('0') == presence.From.Login.TrimStart('0'))
                {
                    contact.SIPStatus = status;
                }
            }
        }

        /// <summary>
        /// Empties the dialer contacts and forgets the filter and the last reply, at sign-out; the
        /// IM contacts are left alone.
        /// </summary>
        public void Reset()
        {
            allSyncedContacts.Clear();
            syncedContactList.Clear();
            dialerFilterText = string.Empty;
            UserContacts = null;
        }

        #endregion

    }

    public class Chat
    {
        public string Name;
        public string Message;
        public Chat(string name, string message)
        {
            Name = name;
            Message = message;
        }
    }
}
