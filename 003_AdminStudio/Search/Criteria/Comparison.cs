namespace AdminStudio.Search.Criteria
{
  /// <summary>
  /// Name of the comparison operators.
  /// </summary>
  public enum Comparison : int
  {
    /// <summary>
    /// Values count up from zero in declaration order, so reordering or inserting members renumbers
    /// them.
    /// </summary>
    Like,
    LessThan,
    GreaterThan,
    Equals,
    IN,
    Equal,
    Contains,
    In
  }
}
