using System;
using System.Collections.Generic;
using System.Text;

namespace WelleNo.WebDialerUtils
{
    /// <summary>
    /// The recent calls of the signed-in user, newest first. ToString gives the text that
    /// RecentCallHistories stores per user, and Parse reads it back.
    /// </summary>
    public class RecentCallHistory
    {
        private static RecentCallHistory singletonInstance = null;

        /// <summary>
        /// Separates entries in the stored text; fields of an entry are separated by ','.
        /// </summary>
        private const char EntrySeparator = ';';
        private const char FieldSeparator = ',';

        private List<RecentContact> numbers = new List<RecentContact>();

        #region Constructor

        private RecentCallHistory()
        {
        }

        public static RecentCallHistory GetInstance()
        {
            if (singletonInstance == null)
            {
                singletonInstance = new RecentCallHistory();
            }

            return singletonInstance;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The entries, newest first.
        /// </summary>
        public List<RecentContact> Numbers
        {
            get { return numbers; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Puts a call at the top of the list.
        /// </summary>
        public void Add(string number, RecentContact.CallStatus type, string duration, RecentContact.CallGateway gateway)
        {
            RecentContact contact = new RecentContact();
            contact.ContactNumber = number;
            contact.CallType = type;
            contact.CallDuration = duration;
            contact.Gateway = gateway;
            numbers.Insert(0, contact);
        }

        public void Clear()
        {
            numbers.Clear();
        }

        /// <summary>
        /// Appends the entries of a text made by ToString, in their stored order. Empty text adds
        /// nothing.
        /// </summary>
        public void Parse(string recentCallHistory)
        {
            if (string.IsNullOrEmpty(recentCallHistory))
            {
                return;
            }

            foreach (string entry in recentCallHistory.Split(new char[] { EntrySeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = entry.Split(FieldSeparator);
                RecentContact contact = new RecentContact();
                contact.ContactNumber = fields[0];
                contact.CallType = (RecentContact.CallStatus)Enum.Parse(typeof(RecentContact.CallStatus), fields[1]);
                contact.CallDuration = fields[2];
                contact.Gateway = (RecentContact.CallGateway)Enum.Parse(typeof(RecentContact.CallGateway), fields[3]);
                numbers.Add(contact);
            }
        }

        /// <summary>
        /// "number,type,duration,gateway" per entry, entries joined by ';', newest first.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (RecentContact contact in numbers)
            {
                if (sb.Length > 0)
                {
                    sb.Append(EntrySeparator);
                }
                sb.Append(contact.ContactNumber).Append(FieldSeparator)
                  .Append(contact.CallType).Append(FieldSeparator)
                  .Append(contact.CallDuration).Append(FieldSeparator)
                  .Append(contact.Gateway);
            }
            return sb.ToString();
        }

        #endregion
    }
}
