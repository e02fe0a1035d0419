using System;
using System.Management;

namespace AdminStudio.Search.Criteria
{
    /// <summary>
    /// Base for every criterion. Subclasses must set _title, _table, _column and _criteriaType in
    /// their constructors, since these have no public setters and otherwise stay null or default.
    /// </summary>
    public abstract class SearchCriteria : ISearchCriteria
    {
        protected String _title;
        protected String _table;
        protected String _column;
        protected CriteriaType _criteriaType;
        /// <summary>
        /// Null until Value is assigned, and kept exactly as entered, with no trimming or checks.
        /// </summary>
        protected string _userEnteredValue;
        /// <summary>
        /// Holds the enum's zero value until Operator is set.
        /// </summary>
        protected Comparison _sqlOperator;
        
        /// <summary>
        /// Gets the text of the title
        /// </summary>
        public String Title
        {
            get { return _title; }
        }
        
        /// <summary>
        /// Gets the name of the table that contains the search criterion
        /// </summary>
        public String Table
        {
            get { return _table; }
        }
        
        /// <summary>
        /// Gets the name of the column row that contains the search criterion
        /// </summary>
        public String Column
        {
            get { return _column; }
        }
        
        /// <summary>
        /// Gets or sets the value of the search criterion
        /// </summary>
        public string Value
        {
            get { return _userEnteredValue; }
            set { _userEnteredValue = value; }
        }

        /// <summary>
        /// Gets the data type of the search criterion
        /// </summary>
        public CriteriaType Type
        {
            get { return _criteriaType; }
        }

        /// <summary>
        /// Gets or sets the operator used in this search criterion
        /// </summary>
        public Comparison Operator
        {
            get { return _sqlOperator; }
            set { _sqlOperator = value; }
        }
    }
}
