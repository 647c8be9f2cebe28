/*
 * Holds a URL; clicking the open button hides the popup and raises OnOpenURL with the popup
 * itself, so handlers read URL from the argument.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace WelleNo
{
	public partial class TwitterPopupControl : UserControl
	{
        public delegate void Action(TwitterPopupControl popupControl);
        public event Action OnOpenURL;

        private string _url;
        public string URL
        {
            get { return _url; }
            set { _url = value; }
        }

		public TwitterPopupControl()
		{
			this.InitializeComponent();
		}

        private void btnOpenURL_Click(object sender, RoutedEventArgs e)
        {
            // The popup is hidden whether or not any handler is subscribed.
            this.Visibility = Visibility.Collapsed;
            if (OnOpenURL != null)
            {
                OnOpenURL(this);
            }
        }
	}
}
