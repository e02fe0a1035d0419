namespace AdminStudio.Search.Criteria
{
  using System;

  /// <summary>
  /// This will be the interface for search criteria class.
  /// Set up the database table and column, comparison operator.
  /// </summary>
  public interface ISearchCriteria
  {
    /// <summary>
    /// The title of the search criteria
    /// </summary>
    string Title { get; }

    /// <summary>
    /// Table associated with this search criteria.
    /// </summary>
    string Table { get; }

    /// <summary>
    /// The column associated with this search criteria.
    /// </summary>
    string Column { get; }

    /// <summary>
    /// Value to compare against the database values
    /// </summary>
    string Value { get; set; }

    /// <summary>
    /// Type of the search criteria.
    /// </summary>
    CriteriaType Type { get; }

    /// <summary>
    /// The comparison operator
    /// </summary>
    Comparison Operator { get; set; }
  }
}
