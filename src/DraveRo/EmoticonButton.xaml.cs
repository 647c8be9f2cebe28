/*
 * Provides a clickable emoticon tile with an image and a text, and draws its mouse states by
 * toggling which of several overlay rectangles is visible. MouseDown arms IsMouseDownOnMe,
 * MouseLeave disarms it, and MouseUp raises OnClick with the button itself only while armed. A
 * click therefore needs a press that begins on the control and does not leave it before the
 * release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DraveRo
{
    public partial class EmoticonButton : UserControl
    {
        #region public custom code

        // Delegate declaration 
        public delegate void Click(EmoticonButton me);

        //Event declaration
        public event Click OnClick;

        /// <summary>
        /// sets the image for this emoticon button
        /// </summary>
        public ImageSource ButtonImage
        {
            get
            {
                // imgButton is null until InitializeComponent has run; in that case the getter
                // returns null and the setter drops the value.
                if (imgButton != null)
                    return imgButton.Source;
                return null;
            }
            set
            {
                if (imgButton != null)
                    imgButton.Source = value;
            }
        }

        /// <summary>
        /// sets the text for emoticon
        /// </summary>
        public String EmoticonText
        {
            get { return emoticonText; }
            // The field keeps the value as set while txtEmoticon displays it; the two change
            // together only through this setter.
            set { emoticonText = value; txtEmoticon.Text = value; }
        }
        /// <summary>
        /// Shown as the button's label, as no emoticon art exists; OnClick passes the button itself
        /// so the handler can read it.
        /// </summary>
        String emoticonText = string.Empty;
        #endregion

        public EmoticonButton()
        {
            InitializeComponent();
        }

        #region MouseHandler
        private void LayoutRoot_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Each handler sets all five rectangles, so the visual state depends only on the last
            // mouse event and not on the order of earlier ones.
            rectBorder.Visibility = Visibility.Visible;
            rectCenter.Visibility = Visibility.Visible;
            rectMouseEnter.Visibility = Visibility.Visible;
            rectMouseDown.Visibility = Visibility.Collapsed;
            rectMouseLeave.Visibility = Visibility.Collapsed;           
        }

        private void LayoutRoot_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            rectBorder.Visibility = Visibility.Visible;
            rectCenter.Visibility = Visibility.Visible;
            rectMouseLeave.Visibility = Visibility.Visible;
            rectMouseEnter.Visibility = Visibility.Collapsed;
            rectMouseDown.Visibility = Visibility.Collapsed;
            // Disarming here means that pressing, dragging out, coming back and then releasing
            // raises no click.
            IsMouseDownOnMe = false;
         }

        bool IsMouseDownOnMe = false;
        private void LayoutRoot_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            rectMouseDown.Visibility = Visibility.Visible;
            rectBorder.Visibility = Visibility.Collapsed;
            rectCenter.Visibility = Visibility.Collapsed;
            rectMouseEnter.Visibility = Visibility.Collapsed;
            rectMouseLeave.Visibility = Visibility.Collapsed;
            IsMouseDownOnMe = true;
         }

        private void LayoutRoot_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            rectBorder.Visibility = Visibility.Visible;
            rectCenter.Visibility = Visibility.Visible;
            rectMouseEnter.Visibility = Visibility.Visible;
            rectMouseDown.Visibility = Visibility.Collapsed;
            rectMouseLeave.Visibility = Visibility.Collapsed;

            // The flag stays set after this release; only MouseLeave clears it.
            if (IsMouseDownOnMe)
                if (OnClick != null)
                    OnClick(this);

        }
        #endregion
    }
}
