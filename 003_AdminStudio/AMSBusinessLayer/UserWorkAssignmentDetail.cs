using System;
using AdminStudio.Data;

namespace AMSBusinessLayer
{
    /// <summary>
    /// Custom class for Supervisor->Work Assignment page
    /// 
    /// This is NOT a db-mapped class. 
    /// This is a custom class that encapsulates all the info needed to display the work assignment
    /// page. Use this class to send the data to the view.
    /// </summary>
    /// 
    public class UserWorkAssignmentDetail
    {
        // default ctor
        public UserWorkAssignmentDetail() { }

        /// <summary>
        /// Role ID
        /// </summary>
        public String roleID;

        /// <summary>
        /// Role name
        /// </summary>
        public String roleName;

        /// <summary>
        /// Login name of the person assigned to the application
        /// </summary>
        public String personID;

        /// <summary>
        /// Person assigned to work on this application
        /// </summary>
        public String userName;

        /// <summary>
        /// Filled by whoever builds the row. It is zero unless set, since the constructor sets
        /// nothing.
        /// </summary>
        public int applicationCount;

        /// <summary>
        /// False unless the caller sets it. The view receives the value exactly as assigned.
        /// </summary>
        public bool usersExistInRole;


    }
}
