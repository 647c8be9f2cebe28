using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace WelleNo {
	/// <summary>
	/// A tab of the main tab strip: shows the selected image while selected or hovered, the normal
	/// image otherwise. The hosting IMTabControl forwards the mouse enter and leave to it.
	/// </summary>
	public partial class TabItem : UserControl {
		BitmapImage normalImage;
		public BitmapImage NormalImage {
			get { return normalImage; }
			set { normalImage = value; UpdateControlView(false); }
		}
		BitmapImage selectedImage;
		public BitmapImage SelectedImage {
			get { return selectedImage; }
			set { selectedImage = value; UpdateControlView(false); }
		}
		bool isSelected;
		public bool IsSelected {
			get { return isSelected; }
			set { isSelected = value; UpdateControlView(false); }
		}
		public TabItem() {
			InitializeComponent();
		}

		public void OnMouseEnter() {
			UpdateControlView(true);
		}

		public void OnMouseLeave() {
			UpdateControlView(false);
		}

		void UpdateControlView(bool hovered) {
			BitmapImage image = (isSelected || hovered) ? selectedImage : normalImage;
			if (image != null) {
				imgItemImage.Source = image;
			}
		}
	}
}
