/*
 * Swaps among three images (normal, hover and pressed) as the mouse moves over and presses the
 * control, and raises OnClick when the left button is released after a press made inside it. A
 * flag set on press and cleared when the pointer leaves ties the press and release together, so
 * both must happen without the pointer leaving in between.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace DraveRo
{
    public partial class GradientButton : UserControl
    {
        public delegate void Click();
        public event Click OnClick;

        /// <summary>
        /// Set on left press and cleared on leave; the release handler raises OnClick only while it
        /// is true.
        /// </summary>
        private bool IAmClicked = false;

        public string ButtonLabel
        {
            get
            {
                return this.lblButtonText.Content.ToString();
            }
            set
            {
                // A null value is ignored, so the previous label stays.
                if (value == null) return;
                this.lblButtonText.Content = value;
            }
        }
        public GradientButton()
        {
            InitializeComponent();
        }

        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            this.imgNormal.Visibility = System.Windows.Visibility.Collapsed;
            this.imgHover.Visibility = System.Windows.Visibility.Visible;
            this.imgClicked.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            this.imgNormal.Visibility = System.Windows.Visibility.Visible;
            this.imgHover.Visibility = System.Windows.Visibility.Collapsed;
            this.imgClicked.Visibility = System.Windows.Visibility.Collapsed;
            // Leaving cancels a pending press, so releasing after coming back in does not click.
            IAmClicked = false;
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.imgNormal.Visibility = System.Windows.Visibility.Collapsed;
            this.imgHover.Visibility = System.Windows.Visibility.Collapsed;
            this.imgClicked.Visibility = System.Windows.Visibility.Visible;
            IAmClicked = true;
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.imgNormal.Visibility = System.Windows.Visibility.Collapsed;
            // After release the hover image shows, because the pointer is still over the control.
            this.imgHover.Visibility = System.Windows.Visibility.Visible;
            this.imgClicked.Visibility = System.Windows.Visibility.Collapsed;
            if (IAmClicked && OnClick != null)
            {
                OnClick();
            }
        }
    }
}
