/*
 * Implements a small green or red dialer button whose background image follows normal, hover and
 * pressed states and whose icon shows making or ending a call. ButtonType picks the image set, and
 * every mouse handler switches on the stored buttonType to choose the matching background. A left
 * press arms IAmPressed, leaving the control disarms it, and a left release raises the
 * argumentless OnClick only while armed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using WelleNo;
using WelleNo.Common.Services;

namespace DraveRo
{
    public partial class SmallDialerActionButton : UserControl
    {
        public delegate void Action();
        public event Action OnClick;

        public enum ActionButtonType { Green, Red };
        /// <summary>
        /// Defaults to Green, but no image is loaded until the ButtonType setter runs; before that
        /// the mouse handlers still swap in the Green backgrounds.
        /// </summary>
        private ActionButtonType buttonType;
        private bool showButtonImage = true;

        public bool ShowButtonImage
        {
            get { return showButtonImage; }
            set
            {
                showButtonImage = value;
                // Collapsed removes the image from layout instead of only hiding it.
                imgButton.Visibility = showButtonImage ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public String ButtonLabel
        {
            get
            {
                // Returns the string form of whatever the label currently holds, including a value
                // set in XAML.
                return lblButtonText.Content.ToString();
            }
            set
            {
                lblButtonText.Content = value;
            }
        }

        public ActionButtonType ButtonType
        {
            get { return buttonType; }
            set
            {
                buttonType = value;
                // Red pairs the red background with the end-call icon, Green the green background
                // with the make-call icon; afterwards hover and press change only the background
                // and the icon stays.
                switch (buttonType)
                {
                    case ActionButtonType.Green:
                        {
                            imgButtonBG.Source = IMImages.DialerActionSmallGreen_Normal;
                            imgButton.Source = IMImages.MakeCallIcon;
                        }
                        break;
                    case ActionButtonType.Red:
                        {
                            imgButtonBG.Source = IMImages.DialerActionSmallRed_Normal;
                            imgButton.Source = IMImages.EndCallIcon;
                        }
                        break;
                }
            }
        }

        public SmallDialerActionButton()
        {
            InitializeComponent();
        }

        #region MouseHandler
        bool IAmPressed = false;
        private void LayoutRoot_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            switch (buttonType)
            {
                case ActionButtonType.Green:
                    {
                        imgButtonBG.Source = IMImages.DialerActionSmallGreen_Hover;
                    }
                    break;
                case ActionButtonType.Red:
                    {
                        imgButtonBG.Source = IMImages.DialerActionSmallRed_Hover;
                    }
                    break;
            }
        }

        private void LayoutRoot_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            switch (buttonType)
            {
                case ActionButtonType.Green:
                    {
                        imgButtonBG.Source = IMImages.DialerActionSmallGreen_Normal;
                    }
                    break;
                case ActionButtonType.Red:
                    {
                        imgButtonBG.Source = IMImages.DialerActionSmallRed_Normal;
                    }
                    break;
            }
            // Clearing the flag means that a press which leaves the control and is released after
            // coming back raises no click.
            IAmPressed = false;
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            switch (buttonType)
            {
                case ActionButtonType.Green:
                    {
                        imgButtonBG.Source = IMImages.DialerActionSmallGreen_Pressed;
                    }
                    break;
                case ActionButtonType.Red:
                    {
                        imgButtonBG.Source = IMImages.DialerActionSmallRed_Pressed;
                    }
                    break;
            }
            // Armed for the matching left-button release.
            IAmPressed = true;
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Back to hover rather than normal, since the pointer is still over the control on
            // release.
            switch (buttonType)
            {
                case ActionButtonType.Green:
                    {
                        imgButtonBG.Source = IMImages.DialerActionSmallGreen_Hover;
                    }
                    break;
                case ActionButtonType.Red:
                    {
                        imgButtonBG.Source = IMImages.DialerActionSmallRed_Hover;
                    }
                    break;
            }
            // IAmPressed is not cleared here, so it stays true until the pointer leaves.
            if (IAmPressed)
                if (OnClick != null)
                    OnClick();
        }
        #endregion
    }
}
