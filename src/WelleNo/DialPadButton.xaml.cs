/*
 * A dial pad key control that shows a number label with an optional letters label and raises
 * OnClick on a completed press. Setting Number or Character stores the text and reruns UpdateView,
 * which sizes and places the labels; the mouse handlers swap normal, hover and clicked images and
 * track whether the press began on the key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelleNo
{
    /// <summary>
    /// Interaction logic for DialPadButton.xaml
    /// </summary>
    public partial class DialPadButton : UserControl
    {
        public delegate void Click();

        private string number = string.Empty;
        private string character = string.Empty;
        private bool IsMouseDownOnMe = false;

        public event Click OnClick;

        #region Properties.

        public string Number
        {
            get { return number; }
            set
            {
                number = value;
                UpdateView();
            }
        }

        public string Character
        {
            get { return character; }
            set
            {
                character = value;
                UpdateView();
            }
        }
        #endregion Properties.

        public DialPadButton()
        {
            InitializeComponent();
            // Applies the view to the initial empty texts: the letters label collapses and the
            // number font is 15.
            UpdateView();
        }

        /// <summary>
        /// Recomputes both labels from the stored texts; a null Number throws at the Length check.
        /// </summary>
        private void UpdateView()
        {
            lblNumber.Content = number;
            lblCharacter.Content = character;

            // An empty Character collapses its label, so keys without letters show only the
            // number.
            if (character == string.Empty)
                lblCharacter.Visibility = Visibility.Collapsed;
            else
                lblCharacter.Visibility = Visibility.Visible;

            // A single character gets size 28, anything longer or empty gets 15, and +, # and *
            // override both with 25.5. So 5 shows at 28, while * shows at 25.5 and is pushed down
            // by a 13-unit top margin; every other text keeps a -2 top margin.
            if (number.Length == 1)
                lblNumber.FontSize = 28;
            else
                lblNumber.FontSize = 15;

            if (number == "+" || number == "#" || number == "*")
                lblNumber.FontSize = 25.5;

            if (number == "*")
                lblNumber.Margin = new Thickness(0, 13, 0, 0);
            else
                lblNumber.Margin = new Thickness(0, -2, 0, 0);
        }

        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            imgNormal.Visibility = Visibility.Collapsed;
            imgHover.Visibility = Visibility.Visible;
            imgClicked.Visibility = Visibility.Collapsed;
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            imgNormal.Visibility = Visibility.Visible;
            imgHover.Visibility = Visibility.Collapsed;
            imgClicked.Visibility = Visibility.Collapsed;
            // Leaving cancels a pending press, so dragging off the key before release fires no
            // click.
            IsMouseDownOnMe = false;
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgNormal.Visibility = Visibility.Collapsed;
            imgHover.Visibility = Visibility.Collapsed;
            imgClicked.Visibility = Visibility.Visible;

            IsMouseDownOnMe = true;
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            imgNormal.Visibility = Visibility.Visible;
            imgHover.Visibility = Visibility.Collapsed;
            imgClicked.Visibility = Visibility.Collapsed;

            // A click needs both the press and the release over the key.
            if (IsMouseDownOnMe && OnClick != null)
                OnClick();
        }
    }
}
