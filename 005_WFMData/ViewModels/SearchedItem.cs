/*
 * Base for search result rows; LinkText and EditParam match the column aliases the search queries
 * select.
 */
namespace WFM.Data.ViewModels
{
    abstract public class SearchedItem
    {
        public string LinkText { get; set; }

        public string EditParam { get; set; }       
    }
}
