/*
 * Paging contract: a settable current page index plus moves to the first, previous, next and last
 * pages.
 */
namespace Cyrenex.SPMigrator.WPF.App.Pagination
{
    internal interface IPagination
    {
        int CurrentPageIndex { get; set; }        

        void First();

        void Previous();

        void Next();

        void Last();
    }
}
