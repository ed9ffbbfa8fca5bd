/*
 * Holds the main help window's code-behind and its per-window state. MainWindowView loads its
 * XAML, then creates a MainWindowViewModel with itself. Every event handler only forwards to a
 * view-model method and swallows any exception. MainWindowModel stores layout and search state:
 * normal bounds, tab panel visibility and width, search results, and whether a search ran. It
 * reaches the window through the view model's View.
 */
using WelbeVan.Classes;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace WelbeVan.Controls
{
    /// <summary>
    /// Параметры, относящиеся к View конкретного представления параметров MainWindow.xaml
    /// </summary>
    public class MainWindowModel
    {
        private MainWindowViewModel _viewModel;
        public Rect NormalWindowSize { get; set; }
        public bool IsTabPanelVisible { get; set; }
        public GridLength TabPanelWidth { get; set; }
        public List<HelpPage> SearchResultPages { get; set; }

        public bool SearchIsPerformed { get; set; }

        /// <summary>
        /// Captures the tab column's current width and the window's left, top, width and height as
        /// the starting state. If View is null, the exception is swallowed, and properties not yet
        /// assigned keep their defaults.
        /// </summary>
        public MainWindowModel(MainWindowViewModel viewModel)
        {
            try
            {
                _viewModel = viewModel;
                IsTabPanelVisible = true;
                TabPanelWidth = View.MainTabColumn.Width;
                SearchResultPages = new List<HelpPage>();
                NormalWindowSize = new Rect(View.Left, View.Top, View.Width, View.Height);
                SearchIsPerformed = false;
            }
            catch { }
        }

        /// <summary>
        /// Returns null instead of throwing when _viewModel is null.
        /// </summary>
        MainWindowView View
        {
            get
            {
                try
                {
                    return _viewModel.View;
                }
                catch
                {
                    return null;
                }
            }
        }
    }

    public partial class MainWindowView
    {
        public MainWindowViewModel ViewModel { get; private set; }

        public MainWindowView()
        {
            try
            {
                // InitializeComponent runs first so the named elements exist before the view model
                // is built around this window. A failure in either step shuts the whole
                // application down.
                InitializeComponent();
                ViewModel = new MainWindowViewModel(this);
            }
            catch
            {
                Application.Current.Shutdown();
                return;
            }
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            try
            {
                ViewModel.OnWindowActivated(sender, e);
            }
            catch { }
        }

        private void PagesTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                ViewModel.OnSelectTreeItem(e);
            }
            catch { }
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ViewModel.OnSearchTextBoxTextChanged(sender, e);
            }
            catch { }
        }

        private void SearchTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Only the Return key starts a search. Text edits reach the view model separately
                // through TextChanged.
                if (e.Key == Key.Return)
                    ViewModel.RunSearch();
            }
            catch { }
        }

        private void SearchListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ViewModel.OnSearchListBoxSelectionChanged(sender, e);
            }
            catch { }
        }

        private void PageWebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            try
            {
                ViewModel.OnPageLoad();
            }
            catch { }
        }

        private void CommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            try
            {
                ViewModel.OnCommandBindingExecuted(sender, e);
            }
            catch { }
        }
    }
}
