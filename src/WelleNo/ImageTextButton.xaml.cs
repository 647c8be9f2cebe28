/*
 * A user control that draws a button from three stacked rounded rectangles and raises
 * OnButtonClicked when a press is completed. Layer1 is the resting face; Layer2 and Layer3 start
 * hidden and are toggled by the mouse handlers for hover and press feedback. The wrapper
 * properties forward to named XAML elements and fall back to a default when an element is missing.
 * ButtonColor rebuilds the gradient fills of Layer1 and Layer2 from one base color.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WelleNo
{
    public partial class ImageTextButton : UserControl
    {
        /// <summary>
        /// Opaque red is what ButtonColor returns until it is set. It is not painted onto the
        /// layers, which keep their XAML fills until the setter runs.
        /// </summary>
        private Color buttonColor = Color.FromArgb(0xFF, 0xFF, 0x00, 0x00);
        public ImageTextButton()
        {
            this.InitializeComponent();
            Layer2.Visibility = System.Windows.Visibility.Hidden;
            Layer3.Visibility = System.Windows.Visibility.Hidden;
        }

        public string Text
        {
            get
            {
                if (lblButtonText != null)
                    return lblButtonText.Text;
                return null;
            }
            set
            {
                if (lblButtonText != null)
                    lblButtonText.Text = value;
            }
        }

        /// <summary>
        /// Reads the radius from Layer1 alone but writes RadiusX and RadiusY on all three layers,
        /// so the layers stay matched as long as they are changed only through here.
        /// </summary>
        public double CornerRadius
        {
            get
            {
                if (Layer1 != null)
                    return Layer1.RadiusX;
                return 0;
            }
            set
            {
                if (Layer1 != null)
                    Layer1.RadiusX = Layer1.RadiusY = value;

                if (Layer2 != null)
                    Layer2.RadiusX = Layer2.RadiusY = value;

                if (Layer3 != null)
                    Layer3.RadiusX = Layer3.RadiusY = value;
            }
        }

        public ImageSource ButtonImage
        {
            get
            {
                if (imgButtonImage != null)
                    return imgButtonImage.Source;
                return null;
            }
            set
            {
                if (imgButtonImage != null)
                    imgButtonImage.Source = value;
            }
        }

        public double ImageHeight
        {
            get
            {
                if (imgButtonImage != null)
                    return imgButtonImage.Height;
                return 0;
            }
            set
            {
                if (imgButtonImage != null)
                    imgButtonImage.Height = value;
            }
        }

        public double ImageWidth
        {
            get
            {
                if (imgButtonImage != null)
                    return imgButtonImage.Width;
                return 0;
            }
            set
            {
                if (imgButtonImage != null)
                    imgButtonImage.Width = value;
            }
        }

        public Color ButtonColor
        {
            get
            {
                return buttonColor;
            }
            set
            {
                buttonColor = value;
                LinearGradientBrush brush = new LinearGradientBrush();
                brush.EndPoint = new Point(0.5,1);
                brush.StartPoint = new Point(0.5, 0);
                GradientStop gradStop = new GradientStop();
                // The darker shade subtracts 100 from each of R, G and B and clamps at 0, keeping
                // alpha. For example, A255 R200 G80 B30 becomes A255 R100 G0 B0.
                gradStop.Color = Color.FromArgb(value.A,
                    Convert.ToByte((value.R - 100) < 0 ? 0 : ((value.R - 100))),
                    Convert.ToByte((value.G - 100) < 0 ? 0 : ((value.G - 100))),
                    Convert.ToByte((value.B - 100) < 0 ? 0 : ((value.B - 100)))
                    );
                // In the first brush the dark stop sits at offset 1, the bottom, and the base
                // color keeps the default offset 0, the top. Layer1 therefore fades from the base
                // color down to the dark shade.
                gradStop.Offset = 1;

                brush.GradientStops.Add(gradStop);
                GradientStop gradStop2 = new GradientStop();
                gradStop2.Color = value;
                brush.GradientStops.Add(gradStop2);

                if (Layer1 != null)
                    Layer1.Fill = brush;

                LinearGradientBrush brush2 = new LinearGradientBrush();
                brush2.EndPoint = new Point(0.5, 1);
                brush2.StartPoint = new Point(0.5, 0);
                // The second brush reverses the stops: the dark shade keeps the default offset 0
                // and the base color is placed at 1. Layer2 therefore runs dark at the top to the
                // base color at the bottom, inverting Layer1 when it is shown over it.
                GradientStop gradStop3 = new GradientStop();
                gradStop3.Color = Color.FromArgb(value.A,
                    Convert.ToByte((value.R - 100) < 0 ? 0 : ((value.R - 100))),
                    Convert.ToByte((value.G - 100) < 0 ? 0 : ((value.G - 100))),
                    Convert.ToByte((value.B - 100) < 0 ? 0 : ((value.B - 100)))
                    );
                brush2.GradientStops.Add(gradStop3);
                GradientStop gradStop4 = new GradientStop();
                gradStop4.Color = value;
                gradStop4.Offset = 1;
                brush2.GradientStops.Add(gradStop4);

                // Layer3 gets no fill here and keeps whatever the XAML gives it.
                if (Layer2 != null)
                    Layer2.Fill = brush2;
                
            }
        }


        /// <summary>
        /// Raised only from LayoutRoot_MouseLeftButtonUp, with the button itself as the argument.
        /// </summary>
        public event ButtonClicked OnButtonClicked;

        public delegate void ButtonClicked(ImageTextButton itb);

        /// <summary>
        /// True between a left press inside the control and its release. Entering or leaving clears
        /// it, so pressing, dragging out and releasing raises no click.
        /// </summary>
        public bool IAmPressed = false;

        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            IAmPressed = false;
            // Hover shows both overlay layers above the face.
            Layer2.Visibility = System.Windows.Visibility.Visible;
            Layer3.Visibility = System.Windows.Visibility.Visible;
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            IAmPressed = false;
            Layer2.Visibility = System.Windows.Visibility.Hidden;
            Layer3.Visibility = System.Windows.Visibility.Hidden;
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IAmPressed = true;
            // While pressed, only Layer2 is shown over the face.
            Layer2.Visibility = System.Windows.Visibility.Visible;
            Layer3.Visibility = System.Windows.Visibility.Hidden;
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Release hides both overlays first. The click fires only if the press started inside
            // and a handler is attached. IAmPressed is cleared before the call, so a handler that
            // re-enters sees the reset state.
            Layer2.Visibility = System.Windows.Visibility.Hidden;
            Layer3.Visibility = System.Windows.Visibility.Hidden;
            if (IAmPressed && OnButtonClicked != null)
            {
                IAmPressed = false;
                OnButtonClicked(this);
            }
        }

    }
}
