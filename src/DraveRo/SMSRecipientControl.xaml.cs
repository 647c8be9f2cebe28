using System.Windows.Controls;
using System.Windows.Input;
using WelleNo;

namespace DraveRo
{
    /// <summary>
    /// One recipient of the SMS being written: the number and a button that removes it.
    /// </summary>
    public partial class SMSRecipientControl : UserControl
    {
        #region Delegates and Events

        public delegate void RemoveContact(SMSRecipientControl contact);
        public event RemoveContact OnRemoveContact;

        #endregion

        #region Properties

        /// <summary>
        /// The recipient's number as shown; the send pane rewrites it when it formats the numbers.
        /// </summary>
        public string ContactNumber
        {
            get { return lblContactNumber.Text; }
            set { lblContactNumber.Text = value; }
        }

        #endregion

        public SMSRecipientControl()
        {
            InitializeComponent();
            imgRemove.Source = IMImages.Remove;
        }

        #region Remove Button

        /// <summary>
        /// True between a press and a release over the button.
        /// </summary>
        bool IsRemovePressed = false;

        private void imgRemove_MouseEnter(object sender, MouseEventArgs e)
        {
            imgRemove.Source = IMImages.RemoveHover;
        }

        private void imgRemove_MouseLeave(object sender, MouseEventArgs e)
        {
            imgRemove.Source = IMImages.Remove;
            IsRemovePressed = false;
        }

        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgRemove.Source = IMImages.RemovePressed;
            IsRemovePressed = true;
        }

        private void imgRemove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            imgRemove.Source = IMImages.RemoveHover;
            if (IsRemovePressed)
            {
                IsRemovePressed = false;
                if (OnRemoveContact != null)
                {
                    OnRemoveContact(this);
                }
            }
        }

        #endregion
    }
}
