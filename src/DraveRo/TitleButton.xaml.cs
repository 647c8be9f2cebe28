using System.Windows.Controls;
using System.Windows.Media;
using WelleNo;

namespace DraveRo
{
    /// <summary>
    /// Interaction logic for TitleButton.xaml: the picture of the log-out lock for the window
    /// title. It takes no clicks; the window logs out through IxleLio.btnLogout_OnClick.
    /// </summary>
    public partial class TitleButton : UserControl
    {
        #region Properties

        public ImageSource ButtonImage
        {
            get { return imgButton.Source; }
            set { imgButton.Source = value; }
        }

        #endregion

        #region Constructor

        public TitleButton()
        {
            InitializeComponent();
            ButtonImage = IMImages.Logout;
        }

        #endregion
    }
}
