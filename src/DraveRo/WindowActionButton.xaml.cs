/*
 * A clickable user control drawn in one of two styles, green or grey, each built from separate
 * normal, hover and pressed layers that the mouse handlers show and collapse. The Type setter
 * picks the style and returns to the normal layer, and each handler reads the stored type to know
 * which set of layers to switch. OnClick fires on a left button release only when the press also
 * began on the control and the pointer did not leave in between.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DraveRo
{
    /// <summary>
    /// Interaction logic for WindowActionButton.xaml
    /// </summary>
    public partial class WindowActionButton : UserControl
    {
        public enum ActionButtonType
        {
            Green, Grey
        }

        public delegate void Click();

        /// <summary>
        /// The handlers read this field; change it through Type so the visible layers follow.
        /// </summary>
        private ActionButtonType type = ActionButtonType.Green;
        /// <summary>
        /// Set on left button down and cleared on mouse leave; a release only counts as a click
        /// while it is true.
        /// </summary>
        private bool IsMouseDownOnMe = false;

        public event Click OnClick;
       
        /// <summary>
        /// Reads and writes the icon of the imgButton element; while that element is null the
        /// getter returns null and the setter does nothing.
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

        public ActionButtonType Type
        {
            get
            {
                return type;
            }
            // Hides both normal layers, then shows the one of the new type, so switching from Green
            // to Grey or back leaves a single normal layer visible.
            set
            {
                type = value;
                rectNormal.Visibility = Visibility.Collapsed;
                imgGreyNormal.Visibility = Visibility.Collapsed;
                if (value == ActionButtonType.Green)
                    rectNormal.Visibility = Visibility.Visible;
                else
                    imgGreyNormal.Visibility = Visibility.Visible;

                // Hover and pressed layers of both styles are cleared too, so a type change made
                // while the pointer is over or pressing the control shows the normal look until
                // the next mouse event.
                rectHover.Visibility = Visibility.Collapsed;
                rectPressed.Visibility = Visibility.Collapsed;
                imgGreyHover.Visibility = Visibility.Collapsed;
                imgGreyClicked.Visibility = Visibility.Collapsed;
            }
        }
        public WindowActionButton()
        {
            InitializeComponent();
            // Setting the type through the property, after the XAML elements exist, brings the
            // layers to the green normal state.
            Type = ActionButtonType.Green;
        }

        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering swaps the normal layer of the current style for its hover layer.
            if (type == ActionButtonType.Green)
            {
                rectNormal.Visibility = Visibility.Collapsed;
                rectHover.Visibility = Visibility.Visible;
                rectPressed.Visibility = Visibility.Collapsed;
            }
            else
            {
                imgGreyNormal.Visibility = Visibility.Collapsed;
                imgGreyHover.Visibility = Visibility.Visible;
                imgGreyClicked.Visibility = Visibility.Collapsed;
            }
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            if (type == ActionButtonType.Green)
            {
                rectNormal.Visibility = Visibility.Visible;
                rectHover.Visibility = Visibility.Collapsed;
                rectPressed.Visibility = Visibility.Collapsed;
            }
            else
            {
                imgGreyNormal.Visibility = Visibility.Visible;
                imgGreyHover.Visibility = Visibility.Collapsed;
                imgGreyClicked.Visibility = Visibility.Collapsed;
            }
            // Leaving cancels a pending press, so pressing here, dragging out and releasing
            // elsewhere fires no click.
            IsMouseDownOnMe = false;
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (type == ActionButtonType.Green)
            {
                rectNormal.Visibility = Visibility.Collapsed;
                rectHover.Visibility = Visibility.Collapsed;
                rectPressed.Visibility = Visibility.Visible;
            }
            else
            {
                imgGreyNormal.Visibility = Visibility.Collapsed;
                imgGreyHover.Visibility = Visibility.Collapsed;
                imgGreyClicked.Visibility = Visibility.Visible;
            }
            IsMouseDownOnMe = true;
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The release returns to the hover layer because the pointer is still over the
            // control, then raises OnClick if the press began here.
            if (type == ActionButtonType.Green)
            {
                rectNormal.Visibility = Visibility.Collapsed;
                rectHover.Visibility = Visibility.Visible;
                rectPressed.Visibility = Visibility.Collapsed;
            }
            else
            {
                imgGreyNormal.Visibility = Visibility.Collapsed;
                imgGreyHover.Visibility = Visibility.Visible;
                imgGreyClicked.Visibility = Visibility.Collapsed;
            }
            if (IsMouseDownOnMe && OnClick != null)
                OnClick();
        }
    }
}
