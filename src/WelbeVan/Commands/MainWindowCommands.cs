/*
 * Declares five routed commands for the main window. MainWindowViewModel.OnCommandBindingExecuted
 * dispatches on their Name strings, so changing a string here stops its case there from running.
 */
namespace WelbeVan.Commands
{
	using System.Windows.Input;

	public static class MainWindowCommands
	{
		public static readonly RoutedCommand HideTab = new RoutedCommand("HideTab", typeof(MainWindowCommands));
		public static readonly RoutedCommand ShowTab = new RoutedCommand("ShowTab", typeof(MainWindowCommands));
		public static readonly RoutedCommand Search = new RoutedCommand("Search", typeof(MainWindowCommands));
		public static readonly RoutedCommand PageBack = new RoutedCommand("PageBack", typeof(MainWindowCommands));
		public static readonly RoutedCommand PageForward = new RoutedCommand("PageForward", typeof(MainWindowCommands));
	}
}
