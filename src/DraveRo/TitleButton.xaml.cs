using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WelleNo;

namespace DraveRo
{
    /// <summary>
    /// Interaction logic for TitleButton.xaml: a picture button for the window title (the log-out
    /// lock), built like WindowActionButton.
    /// </summary>
    public partial class TitleButton : UserControl
    {
        #region Members

        public delegate void Click();

        public event Click OnClick;

        /// <summary>
        /// True only between a press here and a release or leave.
        /// </summary>
        private bool IsMouseDownOnMe = false;

        #endregion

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

        #region UI Handlers

        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            rectHover.Visibility = Visibility.Visible;
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            rectHover.Visibility = Visibility.Collapsed;
            IsMouseDownOnMe = false;
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsMouseDownOnMe = true;
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseDownOnMe && OnClick != null)
                OnClick();
            IsMouseDownOnMe = false;
        }

        #endregion
    }
}
