namespace AdminStudio.Search.Criteria
{
  /// <summary>
  /// CriteriaType enum for different questions.
  /// </summary>
  public enum CriteriaType : int
  {
    /// <summary>
    /// Implicit values from 0; Text is the default of an unset CriteriaType.
    /// </summary>
    Text,
    Date,
    DropDownList,
    CheckBox,
    CheckBoxList
  }
}
