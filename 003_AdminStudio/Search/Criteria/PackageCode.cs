using System.Management;

namespace AdminStudio.Search.Criteria
{
    /// <summary>
    /// Class representing  a Package Code Search Criterion
    /// </summary>
    public class PackageCode : SearchCriteria
    {
        /// <summary>
        /// Binds this criterion to cstblPackage.PackageCode as text; Value and Operator come later.
        /// </summary>
        public PackageCode()
        {
            _title = "Package code:";
            _table = "cstblPackage";
            _column = "PackageCode";
            _criteriaType = CriteriaType.Text;
        }
    }
}
