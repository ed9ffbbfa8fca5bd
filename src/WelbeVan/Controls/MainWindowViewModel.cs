/*
 * Drives the main help window. It fills the tree view from the application's CurrentHelp tree,
 * binds the search list box and points the embedded WebBrowser at local .htm files. Each tree
 * item's Tag holds the page's StringOfParams. That string turns a selection back into the
 * application's current page and lets ShowWindowOnCurrentPage find the item to select. Routed
 * commands arrive in OnCommandBindingExecuted and are dispatched by name. Members wrap their work
 * in catch-all blocks, so a failure leaves the window as it was.
 */
namespace WelbeVan.Controls
{
	using WelbeVan.Classes;
	using WelbeVan.Commands;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Reflection;
	using System.Windows.Threading;

	public class MainWindowViewModel
	{
		#region Properties

		#region CurrentObjects

		public App MainApp
		{
			get
			{
				try
				{
					// Null when the current application is not an App.
					return Application.Current as App;
				}
				catch
				{
					return null;
				}
			}
		}

		public AppModel MainAppModel
		{
			get
			{
				try
				{
					// Any missing link in the chain gives null instead of an exception.
					return this.MainApp.ViewModel.Model;
				}
				catch
				{
					return null;
				}
			}
		}

		public AppViewModel MainAppViewModel
		{
			get
			{
				try
				{
					return this.MainApp.ViewModel;
				}
				catch
				{
					return null;
				}
			}
		}

		public MainWindowView View { get; private set; }

		public MainWindowModel Model { get; private set; }

		#endregion

		#endregion

		#region Constructor

		public MainWindowViewModel(MainWindowView view)
		{
			try
			{
				this.View = view;
				// The model is created before the bindings, since BindListBoxWithSearchPages reads
				// its search results.
				this.Model = new MainWindowModel(this);



				this.BindTreeViewWithPages();
				this.BindListBoxWithSearchPages();

				// The handler only queues work on the view's dispatcher, so whoever raises the
				// event does not touch the window directly.
				this.MainApp.ViewModel.ShowWindowOnCurrentPageEvent += this.OnShowWindowOnCurrentPage;
			}
			catch
			{
			}
		}

		#endregion

		#region Tree View Pages

		private void BindTreeViewWithPages()
		{
			try
			{
				HelpPage helpPage = this.MainAppModel.CurrentHelp;
				if (helpPage == null)
				{
					return;
				}

				// Only the root's children become top-level items. A root with no children leaves
				// the existing items untouched.
				if (helpPage.Children.Count > 0)
				{
					ItemCollection items = this.View.PagesTreeView.Items;
					// Cleared first because ShowWindowOnCurrentPage rebuilds the tree on every
					// show.
					items.Clear();

					foreach (var child in helpPage.Children)
					{
						AddTreeViewItem(items, child);
					}
				}
			}
			catch
			{
			}
		}

		private void AddTreeViewItem(ItemCollection items, HelpPage page)
		{
			try
			{
				TreeViewItem item = new TreeViewItem();
				item.Header = page.Title;
				// The Tag string links the item back to its page and is what OnSelectTreeItem and
				// GetTreeViewItemByHelpPage read.
				item.Tag = page.StringOfParams;
				foreach (var child in page.Children)
				{
					AddTreeViewItem(item.Items, child);
				}

				items.Add(item);
			}
			catch
			{
			}
		}

		#endregion

		#region Search Pages

		private void BindListBoxWithSearchPages()
		{
			try
			{
				// RunSearch stores a new result list in the model, so this runs again after each
				// search to point the list box at that list.
				this.View.SearchListBox.ItemsSource = this.Model.SearchResultPages;
			}
			catch
			{
			}
		}

		#endregion

		#region Navigation between pages

		public void SetWebBrowserSourceByPageName(HelpPage page)
		{
			try
			{
				if (page != null)
				{
					// For culture "en", issue "setup" and name "install" this is the executing
					// assembly's folder plus Help\en\setup\install.htm.
					string pageFileFull = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Help", page.Culture, page.Issue, page.Name + ".htm");
					Uri pageUri = new Uri("file:///" + pageFileFull);
					View.PageWebBrowser.Source = pageUri;
				}
			}
			catch
			{
			}
		}

		#endregion

		#region TreeView hooks

		public void OnSelectTreeItem(RoutedPropertyChangedEventArgs<Object> e)
		{
			try
			{
				// A cleared selection gives a null NewValue, and the failed access is caught, so
				// nothing happens. The browser navigates only when the app view model accepts the
				// key, and then shows the page stored as CurrentPage.
				String paramString = (e.NewValue as TreeViewItem).Tag.ToString();
				if (this.MainAppViewModel.TrySetCurrentPageByParamString(paramString))
				{
					this.SetWebBrowserSourceByPageName(this.MainAppModel.CurrentPage);
				}
			}
			catch
			{
			}
		}
		#endregion

		#region WhenShowOnActiveIssue

		public void OnShowWindowOnCurrentPage(object sender, EventArgs e)
		{
			try
			{
				// Send is the highest dispatcher priority, so this work runs ahead of other queued
				// work on the view's thread.
				this.View.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ShowWindowOnCurrentPageHandler(ShowWindowOnCurrentPage));
			}
			catch
			{
			}
		}

		private delegate void ShowWindowOnCurrentPageHandler();

		public void ShowWindowOnCurrentPage()
		{
			try
			{
				// The tree is rebuilt before anything is selected, because rebuilding clears the
				// items.
				this.View.Show();
				this.BindTreeViewWithPages();
				// Resolves the current page to its node inside CurrentHelp, whose Parent links
				// GetHierachyStack follows.
				HelpPage currentPage = this.MainAppModel.CurrentHelp.GetPageByParams(this.MainAppModel.CurrentPage);
				SelectTreeViewItemOnCurrentPage(currentPage);
				this.View.Activate();
			}
			catch
			{
			}
		}

		private void SelectTreeViewItemOnCurrentPage(HelpPage currentPage)
		{
			try
			{
				if (currentPage == null)
				{
					return;
				}

				Stack<HelpPage> stack = currentPage.GetHierachyStack();
				if (stack.Count > 0)
				{
					// Walks from the outermost ancestor down. Each found level is expanded and
					// selected, and its child items are searched for the next page. For A above B,
					// A is found among the top-level items and expanded, then B is found under A
					// and selected. A level that is not found stops the walk.
					HelpPage page = stack.Pop();
					TreeViewItem item = this.GetTreeViewItemByHelpPage(this.View.PagesTreeView.Items, page);

					while (stack.Count > 0 && item != null)
					{
						item.IsExpanded = true;
						item.IsSelected = true;

						page = stack.Pop();
						item = this.GetTreeViewItemByHelpPage(item.Items, page);
					}
					if (item != null)
					{
						item.IsSelected = true;
					}
				}
			}
			catch
			{
			}
		}

		private TreeViewItem GetTreeViewItemByHelpPage(ItemCollection items, HelpPage page)
		{
			if (items == null || page == null)
			{
				return null;
			}

			try
			{
				foreach (TreeViewItem item in items)
				{
					// Matches by tag string on one level only. A non-TreeViewItem entry makes the
					// cast throw, and the method returns null.
					if (item.Tag.Equals(page.StringOfParams))
					{
						return item;
					}
				}
			}
			catch
			{
			}

			return null;
		}

		#endregion

		#region WindowState

		public void OnWindowActivated(object sender, EventArgs e)
		{
			try
			{
				this.SetWindowButtonsVisibility();
			}
			catch
			{
			}
		}

		public void OnWindowClosing(object sender, CancelEventArgs e)
		{
		}

		public void SetWindowButtonsVisibility()
		{
			try
			{
				// The show-tab button appears only while the tab panel is hidden.
				this.View.ShowTabButton.Visibility = this.Model.IsTabPanelVisible ? Visibility.Collapsed : Visibility.Visible;
			}
			catch
			{
			}

		}

		#endregion

		#region Page Buttons

		public void OnPageLoad()
		{
			try
			{
				// Keeps the buttons in step with the browser's history.
				this.View.PageBackButton.IsEnabled = this.View.PageWebBrowser.CanGoBack;
				this.View.PageForwardButton.IsEnabled = this.View.PageWebBrowser.CanGoForward;
			}
			catch
			{
			}
		}

		public void OnPageBackButtonClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.View.PageWebBrowser.CanGoBack)
				{
					this.View.PageWebBrowser.GoBack();
				}
			}
			catch
			{
			}
		}

		public void OnPageForwardButtonClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.View.PageWebBrowser.CanGoForward)
				{
					this.View.PageWebBrowser.GoForward();
				}
			}
			catch
			{
			}
		}


		#endregion

		#region Search hooks

		public void OnSearchTextBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// Search needs at least three characters after trimming, so "  ab " counts as two
				// and keeps the button disabled.
				this.View.SearchButton.IsEnabled = this.View.SearchTextBox.Text.Trim().Length >= 3;
			}
			catch
			{
			}
		}

		private void ChangeSearchState(Boolean isRunSearch)
		{
			try
			{
				this.Model.SearchIsPerformed = isRunSearch;
				// Both the text box and the button are disabled while a search runs and re-enabled
				// when it ends.
				this.View.SearchTextBox.IsEnabled = this.View.SearchButton.IsEnabled = !this.Model.SearchIsPerformed;
				this.View.SearchWaitMessageTextBlock.Visibility = this.Model.SearchIsPerformed ? Visibility.Visible : Visibility.Collapsed;
			}
			catch
			{
			}
		}

		public void RunSearch()
		{
			try
			{
				// The search runs synchronously, and the catch resets the state so a failure still
				// re-enables the controls.
				this.ChangeSearchState(true);
				if (this.Model.SearchIsPerformed)
				{
					this.Model.SearchResultPages = this.MainAppModel.CurrentHelp.SearchPagesByTitles(this.View.SearchTextBox.Text);
					this.BindListBoxWithSearchPages();
					this.ChangeSearchState(false);
				}
			}
			catch
			{
				this.ChangeSearchState(false);
			}
		}

		public void OnSearchListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (e.AddedItems.Count > 0)
				{
					HelpPage selectedHelpPage = e.AddedItems[0] as HelpPage;
					// Unlike tree selection, the browser navigates even if the app view model
					// rejects the key.
					this.MainAppViewModel.TrySetCurrentPageByParamString(selectedHelpPage.StringOfParams);
					this.SetWebBrowserSourceByPageName(selectedHelpPage);
				}
			}
			catch
			{
			}
		}

		#endregion

		#region CommandBinding

		public void OnCommandBindingExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				if (e == null || e.Command == null)
				{
					return;
				}

				String commandName = String.Empty;

				try
				{
					// A command that is not a RoutedCommand makes this throw, which is caught and
					// leaves the name empty.
					commandName = (e.Command as RoutedCommand).Name;
				}
				catch
				{
				}

				if (String.IsNullOrWhiteSpace(commandName))
				{
					return;
				}

				// Names match those declared in MainWindowCommands, and unknown names are ignored.
				switch (commandName)
				{
					case "ShowTab":
						{
							this.SetTabVisibility(true);
							break;
						}
					case "HideTab":
						{
							this.SetTabVisibility(false);
							break;
						}
					case "Search":
						{
							this.RunSearch();
							break;
						}
					case "PageBack":
						{
							if (this.View.PageWebBrowser.CanGoBack)
							{
								this.View.PageWebBrowser.GoBack();
							}
							break;
						}
					case "PageForward":
						{
							if (this.View.PageWebBrowser.CanGoForward)
							{
								this.View.PageWebBrowser.GoForward();
							}
							break;
						}
				}
			}
			catch
			{
			}
		}

		private void SetTabVisibility(Boolean isSetVisible)
		{
			try
			{
				this.Model.IsTabPanelVisible = isSetVisible;
				// MinWidth drops to 0 when hiding so the column can shrink to nothing.
				this.View.MainTabColumn.MinWidth = isSetVisible ? this.View.MainTabControl.MinWidth : 0;
				if (isSetVisible)
				{
					this.View.MainTabColumn.Width = this.Model.TabPanelWidth;
				}
				else
				{
					// Hiding saves the current width in the model and showing restores it, so a
					// Show after a Hide returns the panel to its earlier width.
					this.Model.TabPanelWidth = this.View.MainTabColumn.Width;
					this.View.MainTabColumn.Width = new GridLength(0, GridUnitType.Pixel);
				}
				this.View.MainTabControl.Visibility = this.View.MainSplitter.Visibility = isSetVisible ? Visibility.Visible : Visibility.Collapsed;
				this.SetWindowButtonsVisibility();
			}
			catch
			{
			}
		}
		#endregion
	}
}
