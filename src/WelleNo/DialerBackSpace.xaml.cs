/*
 * Acts as a dialer backspace key that shows one of three paths for its normal, hover and pressed
 * states and recolours its text to match. It raises OnClick on a left release that follows a press
 * made without the pointer leaving in between. The normal and hover states share one text colour,
 * and only the pressed state changes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WelleNo
{
    public partial class DialerBackSpace : UserControl
    {
        public delegate void Action();
        public event Action OnClick;
        /// <summary>
        /// Set on press and cleared on leave, so OnClick needs a press and a release made inside
        /// the control.
        /// </summary>
        bool IWasClicked = false;
        public DialerBackSpace()
        {
            InitializeComponent();
        }

        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover keeps the normal text colour, so only the path changes.
            txtX.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0x88, 0x92, 0x97));
            pathNormal.Visibility = System.Windows.Visibility.Collapsed;
            pathHover.Visibility = System.Windows.Visibility.Visible;
            pathClicked.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            txtX.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0x88, 0x92, 0x97));
            pathNormal.Visibility = System.Windows.Visibility.Visible;
            pathHover.Visibility = System.Windows.Visibility.Collapsed;
            pathClicked.Visibility = System.Windows.Visibility.Collapsed;
            IWasClicked = false;
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each press builds a new brush with the pressed colour, and release and leave restore
            // the shared one.
            txtX.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xea, 0xf1, 0xd2));
            pathNormal.Visibility = System.Windows.Visibility.Collapsed;
            pathHover.Visibility = System.Windows.Visibility.Collapsed;
            pathClicked.Visibility = System.Windows.Visibility.Visible;
            IWasClicked = true;
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            txtX.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0x88, 0x92, 0x97));
            // Release shows the normal path, not the hover one, even though the pointer is still
            // over the control.
            pathNormal.Visibility = System.Windows.Visibility.Visible;
            pathHover.Visibility = System.Windows.Visibility.Collapsed;
            pathClicked.Visibility = System.Windows.Visibility.Collapsed;
            if (IWasClicked && OnClick != null)
            {
                OnClick();
            }
        }
    }
}
