using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Pagination;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Core
{
    /// <summary>
    /// Base of the paged job lists (completed jobs, scheduled jobs, a job's history). The derived
    /// screen queries one page with GridSettings and copies TotalItems, TotalPages and
    /// CurrentPageIndex back from it; the pager buttons (First, Previous, Next, Last) move
    /// GridSettings.PageIndex and ask the screen to load that page through RefreshData.
    /// </summary>
    public abstract class PaginationBaseScreen : Screen, IPagination
    {
        private GridSettings gridSettings;
        private bool isBusy;
        private bool hasItems;
        private int totalItems;
        private int totalPages;
        private int currentPageIndex = 1;
        private string searchText;

        public GridSettings GridSettings
        {
            get { return gridSettings; }
            set { gridSettings = value; NotifyOfPropertyChange(() => GridSettings); }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set { isBusy = value; NotifyOfPropertyChange(() => IsBusy); }
        }

        public bool HasItems
        {
            get { return hasItems; }
            set { hasItems = value; NotifyOfPropertyChange(() => HasItems); }
        }

        public int TotalItems
        {
            get { return totalItems; }
            set { totalItems = value; NotifyOfPropertyChange(() => TotalItems); }
        }

        public int TotalPages
        {
            get { return totalPages; }
            set
            {
                totalPages = value;
                NotifyOfPropertyChange(() => TotalPages);
                NotifyPagerState();
            }
        }

        /// <summary>The page shown (1-based), as the last query left it.</summary>
        public int CurrentPageIndex
        {
            get { return currentPageIndex; }
            set
            {
                currentPageIndex = value;
                NotifyOfPropertyChange(() => CurrentPageIndex);
                NotifyPagerState();
            }
        }

        /// <summary>Text the derived screen's query filters by; empty lists everything.</summary>
        public string SearchText
        {
            get { return searchText; }
            set { searchText = value; NotifyOfPropertyChange(() => SearchText); }
        }

        public bool CanFirst => CurrentPageIndex > 1;

        public bool CanPrevious => CurrentPageIndex > 1;

        public bool CanNext => CurrentPageIndex < TotalPages;

        public bool CanLast => CurrentPageIndex < TotalPages;

        /// <summary>Loads the page GridSettings.PageIndex names.</summary>
        protected abstract Task RefreshData();

        public async void First()
        {
            await GoToPage(1);
        }

        public async void Previous()
        {
            await GoToPage(CurrentPageIndex - 1);
        }

        public async void Next()
        {
            await GoToPage(CurrentPageIndex + 1);
        }

        public async void Last()
        {
            await GoToPage(TotalPages);
        }

        /// <summary>
        /// Pages outside 1..TotalPages are not asked for; with no pages at all only page 1 is.
        /// </summary>
        private async Task GoToPage(int pageIndex)
        {
            if (pageIndex > TotalPages) pageIndex = TotalPages;
            if (pageIndex < 1) pageIndex = 1;
            if (GridSettings == null) GridSettings = new GridSettings();
            GridSettings.PageIndex = pageIndex;
            await RefreshData();
        }

        private void NotifyPagerState()
        {
            NotifyOfPropertyChange(() => CanFirst);
            NotifyOfPropertyChange(() => CanPrevious);
            NotifyOfPropertyChange(() => CanNext);
            NotifyOfPropertyChange(() => CanLast);
        }
    }
}
