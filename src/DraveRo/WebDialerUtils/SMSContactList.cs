using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DraveRo.WebDialerUtils
{
    /// <summary>
    /// Single instance holding the synced contacts the SMS contact picker shows. The picker binds
    /// to SyncedContacts once, so that collection is kept and changed in place; the full list is
    /// kept apart so a filter can be undone.
    /// </summary>
    public class SMSContactList
    {
        #region Fields

        private static SMSContactList singleInstance;

        /// <summary>
        /// Every synced contact, whatever the filter.
        /// </summary>
        private List<SMSContact> allContacts = new List<SMSContact>();

        /// <summary>
        /// The contacts shown (those matching the filter).
        /// </summary>
        private ObservableCollection<SMSContact> syncedContacts = new ObservableCollection<SMSContact>();

        #endregion

        #region Properties

        /// <summary>
        /// The contacts the picker shows. Setting it replaces every synced contact; the collection
        /// instance stays the same.
        /// </summary>
        public ObservableCollection<SMSContact> SyncedContacts
        {
            get { return syncedContacts; }
            set
            {
                allContacts = new List<SMSContact>(value);
                FilterRecords(string.Empty);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the single instance.
        /// </summary>
        public static SMSContactList GetInstance()
        {
            if (singleInstance == null)
            {
                singleInstance = new SMSContactList();
            }
            return singleInstance;
        }

        private SMSContactList()
        {
        }

        /// <summary>
        /// Shows only the contacts whose name or number contains the text (case ignored); an empty
        /// text shows them all.
        /// </summary>
        public void FilterRecords(string searchText)
        {
            syncedContacts.Clear();
            foreach (SMSContact contact in allContacts)
            {
                if (string.IsNullOrEmpty(searchText)
                    || (contact.Name ?? string.Empty).IndexOf(searchText, StringComparison.OrdinalIgnoreCase) != -1
                    || (contact.Number ?? string.Empty).IndexOf(searchText, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    syncedContacts.Add(contact);
                }
            }
        }

        /// <summary>
        /// Drops the filter, so every synced contact is shown again. The send pane calls this each
        /// time it clears its form, also after a message is sent, so the contacts stay.
        /// </summary>
        public void Reset()
        {
            FilterRecords(string.Empty);
        }

        #endregion
    }
}
