using AdminStudio.Data;
using AdminStudio.Trace;
using AdminStudio.Data.RelationalObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using WFM.Data;
using WFM.Data.ViewModels;
using System.Web.Mvc;

namespace WFM.DataService
{   
    /// <summary>
    /// Time Off Data service
    /// </summary>
    public class TimeOffService : LogicServiceBase<ITimeOffService>, ITimeOffService
    {
        /// <summary>
        /// ServicerCompanyID takes precedence whenever it is set; a null or empty value falls back
        /// to the user's own CompanyId.
        /// </summary>
        private string GetCompanyId()
        {
            string CompanyID = string.Empty;
            if (string.IsNullOrEmpty(CurrentUser.ServicerCompanyID))
            {
                CompanyID = CurrentUser.CompanyId;
            }
            else
            {
                CompanyID = CurrentUser.ServicerCompanyID;
            }
            return CompanyID;
        }
        /// <summary>
        /// Gets the Time Off data for All Customer users
        /// 
        /// </summary>
        /// <param name="all"> Get All Time Off</param>
        /// <returns>Time Off Collection</returns>
        public IEnumerable<TimeOff> GetTimeOffData(bool all = true)
        {
            var trace = WebTrace.Instance;
            trace.LogInfo("GetTimeOffData...");
            IEnumerable<TimeOff> result = new List<TimeOff>();
            var personId = CurrentUser.PersonID;
            var isAdmin = CurrentUser.HasPermission(WFMEnums.WFM_UI_Permission.UPLOAD_SHIFT);
            string query = string.Format(@"
						SELECT t.TimeOffID , t.PersonID ,t.BeginDate, t.EndDate, 
								Description,  p.UserName AS UserName,   
								p1.UserName AS LastUpdatedBy,  LastUpdatedDate 
						FROM AMS_TimeOff t 
						INNER JOIN AMS_Person p1 ON p1.personid = t.LastUpdatedByID  
						INNER JOIN AMS_Person p ON p.personID = t.personID ");

            // Holders of UPLOAD_SHIFT see time off for every company accessible from their own.
            // Everyone else sees only their own entries.
            if (isAdmin)
            {
                ICompanyService _companyService = DependencyResolver.Current.GetService(typeof(ICompanyService)) as ICompanyService;
                List<string> Ids = _companyService.GetAccessibleCompanyIds(CurrentUser.CompanyId);
                Ids = Ids.Select(s =>
                {
                    // Each company id is quoted for the IN list, e.g. A,B becomes 'A','B'.
                    s = "'" + s + "'";
                    return s;
                }).ToList<string>();
                string idstr = string.Join(",", Ids);
                query += string.Format(@"Where  p.CompanyID in ({0}) ", idstr);
            }
            else
            {
                trace.LogInfo("Not an admin...");
                query += "WHERE t.PersonID = '" + personId + "'";
            }

            trace.LogInfo(string.Format("Query: {0}", query));
            result = GetGridResults<TimeOff>(query);

            if (!all)
            {
                trace.LogInfo("Show active time off visible to user...");
                // Active here means the entry ends today or later, by local date.
                return result.Where(m => m.EndDate.Date >= DateTime.Now.Date).ToList();
            }
            else
            {
                trace.LogInfo("Show All time off visible to user...");
                return result;
            }
        }


        /// <summary>
        /// Add new Time Off
        /// </summary>
        /// <param name="timeOff">Time Off</param>
        /// <returns>
        /// 1 if Time Off Added Successfully.
        /// a negative number if error occurs.
        /// </returns>
        public int AddTimeOff(TimeOff timeOff)
        {
            // The INSERT has no column list, so values must follow the table's column order:
            // PersonId, BeginDate, EndDate, Description, LastUpdatedById, LastUpdatedDate. Dates
            // are stored in UTC.
            string insertSql = string.Format(@"INSERT INTO AMS_TimeOff Values ('{0}','{1}','{2}','{3}','{4}', '{5}')",
                timeOff.PersonId, timeOff.BeginDate.ToUniversalTime(), timeOff.EndDate.ToUniversalTime(), WFMUtilities.EscapeSqlValue(timeOff.Description),
                                        timeOff.LastUpdatedById, DateTime.UtcNow);

            return dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, insertSql);
        }

        /// <summary>
        /// Updates Time Off Details 
        /// </summary>
        /// <param name="timeOff">TimeOff</param>
        /// <param name="isDaterangeExists">is time off date has the other person request within the date range </param>
        /// <returns>
        /// number of rows updated.
        /// a negative number if error occurs.
        /// </returns>
        public int UpdateTimeOff(TimeOff timeOff, bool isDaterangeExists = false)
        {
            string updaetQuery = string.Empty;
            if (!isDaterangeExists)
            {
                updaetQuery = string.Format(@"UPDATE AMS_TimeOff SET BeginDate = '{0}', EndDate = '{1}', Description = '{2}', LastUpdatedById = '{3}', LastUpdatedDate = '{4}' where TimeOffID = '{5}'", timeOff.BeginDate.ToUniversalTime(), timeOff.EndDate.ToUniversalTime(), WFMUtilities.EscapeSqlValue(timeOff.Description), timeOff.LastUpdatedById, DateTime.UtcNow, timeOff.TimeOffID);
            }
            else
            {
                // When another request already covers the range, BeginDate is left unchanged and
                // only the description, end date and audit fields are written.
                updaetQuery = string.Format(@"UPDATE AMS_TimeOff SET  Description = '{0}', EndDate = '{1}', LastUpdatedById = '{2}', LastUpdatedDate = '{3}' where TimeOffID = '{4}'", WFMUtilities.EscapeSqlValue(timeOff.Description), timeOff.EndDate.ToUniversalTime(), timeOff.LastUpdatedById, DateTime.UtcNow, timeOff.TimeOffID);
            }
            return dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, updaetQuery);
        }

        /// <summary>
        /// Deletes Selected Time Offs
        /// </summary>
        /// <param name="timeOffIds">String of Time Off Ids</param>
        /// <returns>
        /// number of rows affected.
        /// a negative number if error occurs.
        /// </returns>

        public int DeleteTimeOff(String timeOffIds)
        {
            long parsedId;
            // Each id is trimmed of spaces and single quotes, so " '12', 7 " becomes "12,7". Null
            // or empty input yields one empty entry, which fails parsing.
            var ids = (timeOffIds ?? string.Empty).Split(',').Select(s => s.Trim().Trim('\'').Trim()).ToList();
            // One non-numeric entry rejects the whole batch with -1 before any SQL is built.
            if (ids.Any(s => !long.TryParse(s, out parsedId)))
            {
                return -1;
            }
            string deleteQuery = string.Format(@"DELETE FROM AMS_TimeOff where TimeOffID in ( {0} )", string.Join(",", ids));
            return dbProvider.ExecuteNonQuery(System.Data.CommandType.Text, deleteQuery);
        }

        /// <summary>
        /// Checks if request Time Off date range is already exist or not
        /// </summary>
        /// <param name="timeOff">Time Off</param>
        /// <returns>true if there is a overlapping between two time off personId and date range</returns>
        public bool IsTimeOffExist(TimeOff timeOff)
        {
            string selectSql = string.Empty;
            bool isExist = true;
            // isExist starts as true, so if the query throws, the error is logged and the check
            // still reports an overlap.
            try
            {
                if (timeOff.TimeOffID > 0)
                {
                    // Overlap means the new begin or end falls inside an existing range, or the
                    // new range encloses one. BETWEEN is inclusive, so ranges that only touch on a
                    // boundary still count. Edits exclude their own row by TimeOffID.
                    selectSql = string.Format(@"SELECT 1 FROM AMS_TimeOff 
					WHERE
						personID = '{0}'
						and ('{1}' between BeginDate and EndDate
						or '{2}' between BeginDate and EndDate
						or('{3}' <= BeginDate and '{4}' >= EndDate)) and TimeOffID <> '{5}'",
                    timeOff.PersonId, timeOff.BeginDate.ToUniversalTime(), timeOff.EndDate.ToUniversalTime(), timeOff.BeginDate.ToUniversalTime(),
                    timeOff.EndDate.ToUniversalTime(), timeOff.TimeOffID);


                }
                else
                {
                    selectSql = string.Format(@"SELECT 1 FROM AMS_TimeOff 
					WHERE
						personID = '{0}'
						and ('{1}' between BeginDate and EndDate
						or '{2}' between BeginDate and EndDate
						or('{3}' <= BeginDate and '{4}' >= EndDate))",
                    timeOff.PersonId, timeOff.BeginDate.ToUniversalTime(), timeOff.EndDate.ToUniversalTime(), timeOff.BeginDate.ToUniversalTime(),
                    timeOff.EndDate.ToUniversalTime());

                }
                // A null scalar means no row matched, so the range is free; any returned row
                // counts as an overlap.
                if (dbProvider.ExecuteScalar(System.Data.CommandType.Text, selectSql) != null)
                {
                    return true;
                }
                else
                {
                    isExist = false;
                }
            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError(ex);
            }
            return isExist;
        }

        /// <summary>
        /// Check if user exists or not 
        /// If User does not exist Into the Person table, insert user and get Person Id
        /// </summary>
        /// <param name="timeoffUser">User whose time off is being created or updated</param>
        /// <returns>true if user exists in ams table and insert if not exists</returns>
        public bool IsUserExists(ref TimeOff timeoffUser)
        {

            Guid myuuid = Guid.Empty;
            bool isUserExists = false;

            // A GUID value means the PersonId is already known and is looked up directly. Any
            // other value is read as "distinguishedName~directoryServiceId~companyId".
            bool isGuid = Guid.TryParse(timeoffUser.DirectoryServiceName, out myuuid);
            Person m_Person = null;

            if (!isGuid)
            {
                if (!string.IsNullOrEmpty(timeoffUser.DirectoryServiceName))
                {
                    var values = timeoffUser.DirectoryServiceName.Split('~');
                    string uniqueGuid = values[0];
                    string user = uniqueGuid.Split(',')[0];
                    m_Person = Person.get_Instance_By_DistinguishedName(base.dbProvider, uniqueGuid);
                    if (m_Person != null)
                    {
                        timeoffUser.PersonId = m_Person.PersonID;
                        isUserExists = true;
                    }
                    else
                    {
                        isUserExists = false;
                    }
                }
                else
                {
                    // An empty directory name is treated as an existing user without any lookup.
                    isUserExists = true;
                }

            }
            else
            {
                m_Person = Person.get_Instance(this.dbProvider, timeoffUser.PersonId);
                if (m_Person != null)
                {
                    isUserExists = true;
                }
                else
                {
                    isUserExists = false;
                }
            }

            if (!isUserExists)
            {
                var values = timeoffUser.DirectoryServiceName.Split('~');
                //Check for the user in the Person table first and if not exists, add user and assign user Id
                string uniqueGuid = values[0];
                string userName = timeoffUser.UserName;
                m_Person = Person.get_Instance_By_DistinguishedName(base.dbProvider, uniqueGuid);
                // A missing person is inserted only when all three '~' parts are present. With
                // fewer parts the method returns false and PersonId is left unchanged.
                if (m_Person == null && values.Length >= 3)
                {
                    //Code to insert user
                    string companyId = values[2];
                    string directoryServiceId = values[1];
                    Person person = new Person(base.dbProvider);
                    person.CompanyID = companyId;
                    person.UserName = userName;
                    person.DistinguishedName = values[0];
                    person.DirectoryServiceID = directoryServiceId;
                    person.IsAutoImported = 1;
                    person.Insert();
                    // The new PersonID is written back through the ref parameter so the caller can
                    // save the time off against it.
                    timeoffUser.PersonId = person.PersonID;
                    isUserExists = true;

                }

            }
            return isUserExists;
        }
        /// <summary>
        /// Gets the Upcoming time off for Person
        /// 
        /// </summary>
        /// <param name="personId">Person Id</param>
        /// <param name="period">Number of months ahead to include; 0 for all upcoming time off</param>
        /// <returns>Time Off String</returns>
        public string GetTimeOff(string personId, int period = 0)
        {
            string query = string.Format(@"SELECT t.TimeOffID , t.PersonID ,t.BeginDate, t.EndDate
						FROM AMS_TimeOff t
						WHERE t.personID = '{0}' ", WFMUtilities.EscapeSqlValue(personId));
            List<TimeOff> timeOffResult = GetGridResults<TimeOff>(query).ToList();
            List<TimeOff> upcomingDates = null;
            if (period == 0)
                upcomingDates = timeOffResult.Where(m => m.EndDate.Date > DateTime.Now.Date).ToList();
            else
                upcomingDates = timeOffResult.Where(m => m.EndDate.Date > DateTime.Now.Date && m.BeginDate <= DateTime.Now.Date.AddMonths(period)).ToList();

            StringBuilder upcoming = new StringBuilder();
            foreach (TimeOff to in upcomingDates)
            {
                // Single-day entries print one date, e.g. "3/4". Ranges print "3/4-3/12". The day
                // check uses the stored values, while the printed dates are converted to local
                // time.
                if (to.BeginDate.ToString("d") == to.EndDate.ToString("d"))
                {
                    upcoming.Append(to.BeginDate.ToLocalTime().ToString("M/d"));
                }
                else
                {
                    upcoming.Append(to.BeginDate.ToLocalTime().ToString("M/d") + "-" + to.EndDate.ToLocalTime().ToString("M/d"));
                }
                // The separator goes between entries only, so the string has no trailing ", ".
                if (!upcomingDates.Last().Equals(to))
                {
                    upcoming.Append(", ");
                }
            }

            return upcoming.ToString();
        }
    }
}
