/*
 * Renders a single call button that switches between a dial look and an end-call look, each with
 * normal, hover and pressed images, and raises OnClick when the left button is pressed and
 * released over it. UpdateView chooses which image set and which label panel are visible. The four
 * mouse handlers then swap only the three images of the active set. The private IAmClicked flag is
 * set on press and cleared on leave and release, so a click counts only when press and release
 * happen without the pointer leaving in between.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace WelleNo
{
    public partial class DialerActionButton : UserControl
    {
        /// <summary>
        /// Parameterless delegate used as the OnClick event type, so subscribers get no sender or
        /// arguments.
        /// </summary>
        public delegate void Action();
        public event Action OnClick;
        /// <summary>
        /// True only between a left press over this control and the next release or mouse leave.
        /// </summary>
        private bool IAmClicked;

        private bool isDialButton;
        /// <summary>
        /// Setting it resets the images to the normal state of the chosen mode, which also discards
        /// any hover or pressed look shown at that moment.
        /// </summary>
        public bool IsDialButton
        {
            get
            {
                return isDialButton;
            }
            set
            {
                isDialButton = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Passes text straight to and from the dial panel's label and keeps no stored field of its
        /// own.
        /// </summary>
        public string DialLabel
        {
            get
            {
                return lblDial.Content.ToString();
            }
            set
            {
                lblDial.Content = value;
            }
        }

        public string EndCallLabel
        {
            get
            {
                return lblEndCall.Content.ToString();
            }
            set
            {
                lblEndCall.Content = value;
            }
        }

        private bool hideButtonImage;
        /// <summary>
        /// Only toggles imgDial and imgEndCall, which are separate from the six state images that
        /// UpdateView and the mouse handlers manage, so neither overrides the other.
        /// </summary>
        public bool HideButtonImage
        {
            get
            {
                return hideButtonImage;
            }
            set
            {
                hideButtonImage = value;
                if (hideButtonImage)
                {
                    imgDial.Visibility = Visibility.Hidden;
                    imgEndCall.Visibility = Visibility.Hidden;
                }
                else
                {
                    imgDial.Visibility = Visibility.Visible;
                    imgEndCall.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Leaves exactly one of the six state images and one of the two panels visible:
        /// imgDialNormal with spDial in dial mode, imgEndCallNormal with spEndCall otherwise.
        /// </summary>
        private void UpdateView()
        {
            if (isDialButton)
            {
                imgDialNormal.Visibility = Visibility.Visible;
                imgDialHover.Visibility = Visibility.Hidden;
                imgDialClicked.Visibility = Visibility.Hidden;
                imgEndCallNormal.Visibility = Visibility.Hidden;
                imgEndCallHover.Visibility = Visibility.Hidden;
                imgEndCallClicked.Visibility = Visibility.Hidden;
                spDial.Visibility = Visibility.Visible;
                spEndCall.Visibility = Visibility.Hidden;
            }
            else
            {
                imgDialNormal.Visibility = Visibility.Hidden;
                imgDialHover.Visibility = Visibility.Hidden;
                imgDialClicked.Visibility = Visibility.Hidden;
                imgEndCallNormal.Visibility = Visibility.Visible;
                imgEndCallHover.Visibility = Visibility.Hidden;
                imgEndCallClicked.Visibility = Visibility.Hidden;
                spDial.Visibility = Visibility.Hidden;
                spEndCall.Visibility = Visibility.Visible;
            }
        }

        public DialerActionButton()
        {
            InitializeComponent();
            // Applies the mode while isDialButton is still false, so a new button starts in
            // end-call mode until IsDialButton is set.
            UpdateView();
        }

        /// <summary>
        /// Switches only the active mode's three images to hover. The inactive set stays hidden as
        /// UpdateView left it.
        /// </summary>
        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            if (isDialButton)
            {
                imgDialNormal.Visibility = Visibility.Hidden;
                imgDialHover.Visibility = Visibility.Visible;
                imgDialClicked.Visibility = Visibility.Hidden;
            }
            else
            {
                imgEndCallNormal.Visibility = Visibility.Hidden;
                imgEndCallHover.Visibility = Visibility.Visible;
                imgEndCallClicked.Visibility = Visibility.Hidden;
            }
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            if (isDialButton)
            {
                imgDialNormal.Visibility = Visibility.Visible;
                imgDialHover.Visibility = Visibility.Hidden;
                imgDialClicked.Visibility = Visibility.Hidden;
            }
            else
            {
                imgEndCallNormal.Visibility = Visibility.Visible;
                imgEndCallHover.Visibility = Visibility.Hidden;
                imgEndCallClicked.Visibility = Visibility.Hidden;
            }
            // Clearing here means a sequence of press, drag out, drag back in and release does not
            // fire OnClick, because the release handler then sees the flag as false.
            IAmClicked = false;
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (isDialButton)
            {
                imgDialNormal.Visibility = Visibility.Hidden;
                imgDialHover.Visibility = Visibility.Hidden;
                imgDialClicked.Visibility = Visibility.Visible;
            }
            else
            {
                imgEndCallNormal.Visibility = Visibility.Hidden;
                imgEndCallHover.Visibility = Visibility.Hidden;
                imgEndCallClicked.Visibility = Visibility.Visible;
            }
            // Records that the press began over this control, which the release handler requires
            // before raising OnClick.
            IAmClicked = true;
        }

        /// <summary>
        /// Returns to the hover image rather than normal because the pointer is still over the
        /// control when the button is released.
        /// </summary>
        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isDialButton)
            {
                imgDialNormal.Visibility = Visibility.Hidden;
                imgDialHover.Visibility = Visibility.Visible;
                imgDialClicked.Visibility = Visibility.Hidden;
            }
            else
            {
                imgEndCallNormal.Visibility = Visibility.Hidden;
                imgEndCallHover.Visibility = Visibility.Visible;
                imgEndCallClicked.Visibility = Visibility.Hidden;
            }
            // IAmClicked is cleared on release, so a later release without a new press inside
            // fires nothing.
            if (IAmClicked && OnClick != null)
                OnClick();
            IAmClicked = false;
        }
    }
}
