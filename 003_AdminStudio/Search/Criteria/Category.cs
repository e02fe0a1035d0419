using System;
using System.Collections;
using System.Management;

namespace AdminStudio.Search.Criteria
{
    /// <summary>
    /// Class that represents a category that holds any valid search criteria
    /// that can be used with a SearchQualifier.
    /// An instance of this class would be a NAME.  That would then be followed
    /// by a list of ISearchCriteria (abstract class) elements
    /// </summary>
    /// 
    public class Category
    {
        private String _Name;
        public String Name
        {
            set { _Name = value; }
            get { return _Name; }
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers can add or remove entries directly without
        /// going through Add.
        /// </summary>
        public ArrayList SearchTypes
        {
            get { return _searchTypes; }
        }

        private ArrayList _searchTypes = new ArrayList();

        public Category(string name)
        {
            _Name = name;
        }

        /// <summary>
        /// Appends with no null or duplicate check, keeping the order of calls.
        /// </summary>
        public void Add(ISearchCriteria iSC)
        {
            _searchTypes.Add(iSC);
        }

    }
}
