/*
 * Holds one call history row and raises PropertyChanged each time Number or CallTime is set, which
 * lets a WPF binding refresh the shown text.
 */
using System.ComponentModel;

namespace DraveRo.WebDialerUtils
{
    /// <summary>
    /// A call history row as the call history list binds it.
    /// </summary>
    public class HistoryContactBindable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string number;
        private string callTime;

        /// <summary>
        /// Writes the fields, not the properties, so no PropertyChanged is raised while the row is
        /// built.
        /// </summary>
        public HistoryContactBindable(string number, string callTime)
        {
            this.number = number;
            this.callTime = callTime;
        }

        #region Properties

        public string Number
        {
            get { return number; }
            // Raises the event even when the new value equals the old one.
            set { number = value; NotifyPropertyChanged("Number"); }
        }

        public string CallTime
        {
            get { return callTime; }
            set { callTime = value; NotifyPropertyChanged("CallTime"); }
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
