/*
 * Holds the loaded help tree (AllHelp) and the page being shown. Setting CurrentPage first
 * rebuilds CurrentHelp and only then stores the page. CurrentHelp groups the direct children of
 * AllHelp whose culture matches the new page's culture, so AllHelp must be filled before
 * CurrentPage is set for CurrentHelp to list anything. Errors during the rebuild are swallowed,
 * and the page is still stored.
 */
using System;
using System.Windows;

namespace WelbeVan
{
    public class AppModel
    {
        public App App
        {
            get { return Application.Current as App; }
        }

        public Classes.HelpPage AllHelp { get; set; }
        private Classes.HelpPage _currentPage;
        public Classes.HelpPage CurrentPage 
        {
            get
            {
                try
                {
                    return _currentPage;
                }
                catch
                {
                    return new Classes.HelpPage();
                }
            }
            set
            {
                try
                {
                    SetCurrentHelp(value);
                    _currentPage = value;
                }
                catch { }
            }
        }
        public Classes.HelpPage CurrentHelp { get; set; }

        public AppModel()
        {
            try
            {
                AllHelp = new Classes.HelpPage();
                CurrentPage = new Classes.HelpPage();
            }
            catch { }
        }

        private void SetCurrentHelp(Classes.HelpPage newCurrentPage)
        {
            try
            {
                // The trimmed culture is what is compared. A blank culture leaves CurrentHelp as
                // it was, and a null page throws here, which the catch swallows.
                string currentCulture = newCurrentPage.Culture.Trim();
                if (string.IsNullOrEmpty(currentCulture))
                    return;

                if(AllHelp != null)
                {
                    // Nothing is rebuilt while CurrentHelp already reports the same culture, so
                    // moving between pages of one culture keeps the existing grouping.
                    if (CurrentHelp != null && CurrentHelp.Culture == currentCulture)
                        return;
                    // Выделяем Help для текущей культуры в CurrentHelp. Также сюда будет включен и список выпусков для текущей культуры.
                    Classes.HelpPage helpForCurrentCulture = new Classes.HelpPage(currentCulture, string.Empty, string.Empty, string.Empty);
                    // Only the top-level children of AllHelp are checked, and the matching page
                    // objects themselves are added to the new group.
                    foreach (Classes.HelpPage page in AllHelp.Children)
                        if (currentCulture == page.Culture)
                            helpForCurrentCulture.Children.Add(page);
                    CurrentHelp = helpForCurrentCulture;
                }
            }
            catch { }
        }
    }
}
