using System.Windows;
using System.Windows.Controls;

namespace DraveRo
{
	/// <summary>
	/// Interaction logic for Window1.xaml
	/// </summary>
	public partial class Window1 : Window
	{
		/// <summary>
		/// Code-behind for the main window, whose XAML holds only an empty grid.
		/// </summary>
		public Window1()
		{
			// Loads the XAML content; named elements stay null before this call.
			this.InitializeComponent();
		}
	}
}
