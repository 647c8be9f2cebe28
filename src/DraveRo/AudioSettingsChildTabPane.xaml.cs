/*
 * WPF user control whose constructor only loads its XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;


namespace DraveRo
{
    public partial class AudioSettingsChildTabPane : UserControl
    {
        public AudioSettingsChildTabPane()
        {
            // Builds the elements declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
