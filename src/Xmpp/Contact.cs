using System.ComponentModel;

namespace Xmpp
{
    /// <summary>
    /// A web dialer contact: name and number from the contact list web service, and the SIP
    /// presence the VSip gateway reports for the number.
    /// </summary>
    public class Contact : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string name;
        private string number;
        private Status sipStatus = Status.Offline;

        #region Properties

        public string Name
        {
            get { return name; }
            set { name = value; NotifyPropertyChanged("Name"); }
        }

        public string Number
        {
            get { return number; }
            set { number = value; NotifyPropertyChanged("Number"); }
        }

        /// <summary>
        /// Offline until the VSip gateway reports otherwise.
        /// </summary>
        public Status SIPStatus
        {
            get { return sipStatus; }
            set { sipStatus = value; NotifyPropertyChanged("SIPStatus"); }
        }

        #endregion

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
