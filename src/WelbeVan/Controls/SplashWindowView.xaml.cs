/*
 * Code-behind for the splash window. It loads the XAML and shuts the whole application down if
 * that loading throws.
 */
namespace WelbeVan.Controls
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Interop;

	/// <summary>
	/// Interaction logic for SplashWindowView.xaml
	/// </summary>
	public partial class SplashWindowView : Window
	{
		public SplashWindowView()
		{
			try
			{
				InitializeComponent(); 
			}
			catch
			{
				Application.Current.Shutdown();
			}
		}
	}
}
