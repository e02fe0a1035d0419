/*
 * Search targets; a separate type from AdminStudio.Search.People.SearchType.
 */
namespace AdminStudio.Search
{
    public enum SearchType:int
	{
		SearchPackages,
		SearchApplications,
		Or
	}
}
