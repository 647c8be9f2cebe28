/*
 * A WPF user control whose constructor builds its layout from the XAML part of this partial class,
 * with public calls for callers and click and selection handlers for its buttons and contact list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using WelleNo;

namespace DraveRo
{
    public partial class SendSMSPopupPage : UserControl
    {
        public SendSMSPopupPage()
        {
            // Creates the elements declared in the markup, so it must run before any member uses
            // them.
            InitializeComponent();
        }

        public void AddRecipient(string number)
        {
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Takes no sender or event arguments, so it cannot be attached directly as a
        /// RoutedEventHandler.
        /// </summary>
        void btnAddContacts_OnClick()
        {
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
        }

        private void lstContacts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
