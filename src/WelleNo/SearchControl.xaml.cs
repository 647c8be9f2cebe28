/*
 * Search text box that shows a placeholder when empty and unfocused and raises OnSearch with the
 * typed text on key releases. Gaining focus removes the placeholder and hides the search icon;
 * losing focus with empty text restores both. SearchText maps the placeholder back to an empty
 * string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace WelleNo
{
    public partial class SearchControl : UserControl
    {
        String emptySearchText = "Search...";
        /// <summary>
        /// Starts non-empty so the first key release on an empty box still raises OnSearch; after
        /// an empty search has been sent, further releases on an empty box are skipped.
        /// </summary>
        String previousSearchedText = "1";
        public delegate void Action(String searchText);
        public event Action OnSearch;

        public String EmptySearchText
        {
            set
            {
                emptySearchText = value;
                this.txtSearchBox.Text = emptySearchText;
            }
            get { return emptySearchText; }
        }

        public String SearchText
        {
            get
            {
                if (this.txtSearchBox.Text == emptySearchText)
                {
                    return string.Empty;
                }
                return this.txtSearchBox.Text;
            }
        }

        public SearchControl()
        {
            InitializeComponent();
        }

        private void txtSearchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtSearchBox.Text == this.emptySearchText)
            {
                this.txtSearchBox.Text = string.Empty;
            }

            this.imgSearch.Visibility = Visibility.Collapsed;
        }

        private void txtSearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtSearchBox.Text))
            {
                this.txtSearchBox.Text = emptySearchText;
                this.imgSearch.Visibility = Visibility.Visible;
            }
        }

        private void txtSearchBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtSearchBox.Text) && string.IsNullOrEmpty(previousSearchedText))
            {
                return;
            }

            if (OnSearch != null)
            {
                OnSearch(this.txtSearchBox.Text);
            }
            previousSearchedText = this.txtSearchBox.Text;
        }

        internal void Reset()
        {
            this.txtSearchBox.Text = string.Empty;
            // Calling the focus-loss handler restores the placeholder and search icon.
            txtSearchBox_LostFocus(null, null);
        }
    }
}
