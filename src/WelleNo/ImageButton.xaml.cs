/*
 * Renders a button as three stacked images, normal, hover and pressed, and shows exactly one of
 * them at a time by toggling Visibility in the mouse handlers. Setting Type picks the image set
 * from IMImages for a left, center, right or standalone button. A click is raised through OnClick
 * on left-button release, but only if the press also started on this control and the pointer has
 * not left it since.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WelleNo
{
    public partial class ImageButton : UserControl
    {
        /// <summary>
        /// Selects the image set LoadButtonImages applies: Left, Center and Right are positions
        /// within a row of buttons, Individual is a standalone button.
        /// </summary>
        public enum ButtonType
        {
            Left,
            Center,
            Right,
            Individual
        }

        public delegate void Click();
        /// <summary>
        /// Handlers take no arguments; the event is raised only from LayoutRoot_MouseLeftButtonUp.
        /// </summary>
        public event Click OnClick;
        /// <summary>
        /// Proxies the Source of imgButton; before that element exists the getter returns null and
        /// the setter discards the value.
        /// </summary>
        public ImageSource ButtonImage
        {
            get
            {
                if (imgButton != null)
                    return imgButton.Source;
                else
                    return null;
            }
            set
            {
                if (imgButton != null)
                    imgButton.Source = value;
            }
        }
        private ButtonType _Type;
        /// <summary>
        /// Write-only; every assignment reloads all three state images at once, so it needs the
        /// image elements to exist already.
        /// </summary>
        public ButtonType Type { set { _Type = value; LoadButtonImages(); } }

        private void LoadButtonImages()
        {
            switch (_Type)
            {
                case ImageButton.ButtonType.Left:
                    imgButtonNormal.Source = IMImages.ListButtonLeft_Normal;
                    imgButtonHover.Source = IMImages.ListButtonLeft_Hover;
                    imgButtonClicked.Source = IMImages.ListButtonLeft_Clicked;
                    break;
                case ImageButton.ButtonType.Center:
                    imgButtonNormal.Source = IMImages.ListButtonCenter_Normal;
                    imgButtonHover.Source = IMImages.ListButtonCenter_Hover;
                    imgButtonClicked.Source = IMImages.ListButtonCenter_Clicked;
                    break;
                case ImageButton.ButtonType.Right:
                    imgButtonNormal.Source = IMImages.ListButtonRight_Normal;
                    imgButtonHover.Source = IMImages.ListButtonRight_Hover;
                    imgButtonClicked.Source = IMImages.ListButtonRight_Clicked;
                    break;
                case ImageButton.ButtonType.Individual:
                // Any value outside the four named members, such as a cast integer, falls back to
                // the Individual images.
                default:
                    imgButtonNormal.Source = IMImages.ListButtonIndividual_Normal;
                    imgButtonHover.Source = IMImages.ListButtonIndividual_Hover;
                    imgButtonClicked.Source = IMImages.ListButtonIndividual_Clicked;
                    break;
            }
        }

        public ImageButton()
        {
            InitializeComponent();
            // Placed after InitializeComponent because LoadButtonImages writes to the image
            // elements it creates.
            Type = ButtonType.Individual;
            imgButtonNormal.Visibility = System.Windows.Visibility.Visible;
            imgButtonHover.Visibility = System.Windows.Visibility.Collapsed;
            imgButtonClicked.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            imgButtonNormal.Visibility = System.Windows.Visibility.Collapsed;
            imgButtonHover.Visibility = System.Windows.Visibility.Visible;
            imgButtonClicked.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            imgButtonNormal.Visibility = System.Windows.Visibility.Visible;
            imgButtonHover.Visibility = System.Windows.Visibility.Collapsed;
            imgButtonClicked.Visibility = System.Windows.Visibility.Collapsed;
            // Clearing the flag here means a press that leaves the control and then comes back
            // does not raise OnClick on release.
            IsMouseDownOnMe = false;
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgButtonNormal.Visibility = System.Windows.Visibility.Collapsed;
            imgButtonHover.Visibility = System.Windows.Visibility.Collapsed;
            imgButtonClicked.Visibility = System.Windows.Visibility.Visible;
            IsMouseDownOnMe = true;
        }

        /// <summary>
        /// Set on mouse down and cleared on mouse leave; mouse up uses it to tell a press that
        /// began here from one that began elsewhere.
        /// </summary>
        private bool IsMouseDownOnMe = false;

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            imgButtonNormal.Visibility = System.Windows.Visibility.Collapsed;
            imgButtonHover.Visibility = System.Windows.Visibility.Visible;
            imgButtonClicked.Visibility = System.Windows.Visibility.Collapsed;

            // Example: press outside the control, move in, release; the flag is still false, so
            // only the hover image shows and no event fires.
            if (IsMouseDownOnMe && OnClick != null)
                OnClick();
        }
    }
}
