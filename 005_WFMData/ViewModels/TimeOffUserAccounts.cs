/*
 * Grid row for a user account in time-off and assignment lists. PersonID is the grid key. Most
 * fields are read from the data-row columns named by DataRowKey.
 */
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class TimeOffUserAccounts
    {
        [DataRowKey("PersonID")]
        [GridKeyColumn(null, null, null)]
        [OptionalField]
        public string PersonID { get; set; }

        [DataRowKey("UserName")]
        [Name]
        public string UserName { get; set; }

        [DataRowKey("FullName")]
        public string FullName { get; set; }

        [OptionalField]
        [DataRowKey("email")]
        public string Email { get; set; }

        /// <summary>
        /// NextTimeOff is the only property here without a DataRowKey.
        /// </summary>
        public string NextTimeOff { get; set; }
        /// <summary>
        /// UserType and AppAssignedCount are held as strings.
        /// </summary>
        [DataRowKey("UserType")]
        public string UserType { get; set; }
        [DataRowKey("AppAssignedCount")]
        public string AppAssignedCount { get; set; }
    }
}
