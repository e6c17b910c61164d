using System;

namespace UserControls
{
    /// <summary>
    /// The page a PageNavigator flipped to (1 is the first page).
    /// </summary>
    public class PageNavigationArgs : EventArgs
    {
        private int currentPage;

        public PageNavigationArgs(int currentPage)
        {
            this.currentPage = currentPage;
        }

        public int CurrentPage
        {
            get { return currentPage; }
        }
    }
}
