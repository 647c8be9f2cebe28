/*
 * Shows a tab entry as an image plus a text label, with a normal look and a selected look. Each
 * property setter stores its value and then calls UpdateControlView, so the look follows the
 * latest state, and the mouse handlers give unselected items a temporary hover look.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace WelleNo {
	public partial class SubTabItem : UserControl {
		public string ItemText {
			get { return (string)lblItemText.Content; }
			set { lblItemText.Content = value; UpdateControlView();  }
		}
		BitmapImage normalImage ;
		public BitmapImage NormalImage {
			get { return normalImage; }
			set { normalImage = value; UpdateControlView(); }
		}
		BitmapImage selectedImage;
		public BitmapImage SelectedImage {
			get { return selectedImage; }
			set { selectedImage = value; UpdateControlView(); }
		}
		bool isSelected;
		public bool IsSelected {
			get { return isSelected; }
			set { isSelected=value;  UpdateControlView(); }
		}
		public SubTabItem() {
			InitializeComponent();
		}
		/// <summary>
		/// If the image for the current state is null, imgItemImage keeps its previous source.
		/// Selected text is drawn in grey 82 and unselected text in the lighter grey 139.
		/// </summary>
		void UpdateControlView() {
			if (isSelected) {
				if (selectedImage != null) {
					imgItemImage.Source = selectedImage;
				}
				lblItemText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 82, 82, 82));
			} else {
				if (normalImage != null) {
					imgItemImage.Source = normalImage;
				}

				lblItemText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 139, 139, 139));
			}
		}

		/// <summary>
		/// Only unselected items react: they show the hover background plus the selected image and
		/// text colour.
		/// </summary>
		private void LayoutRoot_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
			if (!isSelected) {
				mouseOverBG.Visibility = Visibility.Visible;
				if (selectedImage != null) {
					imgItemImage.Source = selectedImage;
				}
				lblItemText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 82, 82, 82));
			}
		}

		/// <summary>
		/// Hides the hover background even for a selected item, then restores the normal look only
		/// when the item is unselected.
		/// </summary>
		private void LayoutRoot_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
			mouseOverBG.Visibility = Visibility.Collapsed;
			if (!isSelected) {
				if (normalImage != null) {
					imgItemImage.Source = normalImage;
				}
				lblItemText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 139, 139, 139));
			}
		}
	}
}
