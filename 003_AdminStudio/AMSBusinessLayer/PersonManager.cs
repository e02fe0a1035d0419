/*
 * Builds user lists for the administration screens by querying the AMS_Person, AMS_PersonRole and
 * AMS_Company tables through a DBProvider and, for directory groups, asking LDAP for their
 * members. Role and name lookups return a SortedList keyed by display name, status and company
 * lookups return PersonID lists or DataSets for grids, and GetUser resolves one Person for login.
 * Every method is static and opens its own IDataReader, closing it in a finally block. Most
 * methods swallow exceptions and return null, an empty DataSet or a partial result instead of
 * throwing.
 */
using System;
using System.Data;
using System.Collections;
using AdminStudio.Data;
using AdminStudio.Global;

namespace AMSBusinessLayer
{
	public class PersonManager
	{
		public PersonManager()
		{
		}

		//Gets a list of all user
		public static SortedList GetAllUsers(DBProvider dbProvider)
		{
			// A null role means the query is not restricted to any role.
			return GetAllUsers(dbProvider, null);
		} 

		//Gets a list of all user based on the specified role
		public static SortedList GetAllUsers(DBProvider dbProvider, string roleID)
		{
			// No name filter and no directory service suffix on values, so group members map to
			// their bare member string.
			return GetAllUsersMatching(dbProvider, roleID, null, false); 
		}

        //Gets a list of all user based on the specified filter
        public static SortedList GetAllUsers(DBProvider dbProvider, string roleID, string strFilter)
        {
            return GetAllUsersMatching(dbProvider, roleID, strFilter, false);
        }

		public static SortedList GetAllUsersMatching(DBProvider dbProvider, string roleID, string strFilter, bool bReturnDirectoryServiceID)
		{
			SortedList userList = null; 
			IDataReader dataReader = null;  
			try
			{				
					// strFilter goes into LIKE unchanged, so the caller supplies any wildcards,
					// e.g. "ad%" matches "admin" but "ad" matches only "ad".
					int bFilterGiven = (strFilter == null ? 0 : 1);

					System.Text.StringBuilder sbSQLStringBuilder = new System.Text.StringBuilder();
					System.Collections.Generic.List<IDataParameter> parameters = new System.Collections.Generic.List<IDataParameter>();

					// The AMS_Person table is joined only when filtering by user name, because the
					// role-only query needs nothing from it.
					if(bFilterGiven == 1) // if user filter specified
						sbSQLStringBuilder.Append("SELECT DISTINCT PR.PersonID from AMS_PersonRole PR, AMS_Person P");
					else
						sbSQLStringBuilder.Append("SELECT DISTINCT PR.PersonID from AMS_PersonRole PR");

				if(bFilterGiven == 1) // if user filter specified
				{
					sbSQLStringBuilder.Append(" WHERE P.UserName LIKE @Filter AND P.PersonID = PR.PersonID");
					parameters.Add(dbProvider.CreateParameter("@Filter", strFilter));

                    // With a filter the role condition is chained with AND; without one it must
                    // open the WHERE clause itself, hence the two branches.
                    if (roleID != null)
                    {
					    sbSQLStringBuilder.Append(" AND PR.RoleID =@RoleID  ");
					    parameters.Add(dbProvider.CreateParameter("@RoleID", roleID));
                    }
				}
                else
				{
                    if (roleID != null)
                    {
					    sbSQLStringBuilder.Append(" WHERE PR.RoleID =@RoleID  ");
					    parameters.Add(dbProvider.CreateParameter("@RoleID", roleID));
                    }
				}
	
				dataReader = dbProvider.ExecuteDatareader(CommandType.Text, sbSQLStringBuilder.ToString(), parameters.ToArray());  
				
				// Every ID is buffered before any Person is built, so the reader is closed before
				// the Person constructors and LDAP calls below run against dbProvider.
				ArrayList personList = new ArrayList();

				while(dataReader.Read())
				{
					string personID = Convert.ToString(dataReader[dataReader.GetOrdinal("PersonID")]);
					personList.Add(personID); 					
				}	

				if(dataReader != null)
				{
					dataReader.Close();
					// Set to null so the finally block does not close it a second time.
					dataReader = null;
				}
				//Note that individual users may appear in multiple groups and it can be expensive
				//and time consuming to eliminate duplicates
				userList = new SortedList();
				foreach(string personID in personList)
				{
					Person person = new Person(dbProvider, personID);  
					// Disabled and auto-imported people are skipped whether they are users or
					// groups.
					if(! person.IsDisabled && ! person.IsAutoImported /* not a demographic user */)
					{
						if(! person.IsGroup) //a user
						{
							if(! userList.Contains(person.UserNameEx)) 
							{
								userList.Add(person.UserNameEx, personID);
							}
						}
						else
						{
							DirectoryServiceConnection	dsc = new DirectoryServiceConnection(dbProvider, person.DirectoryServiceID);
							LdapUtil ldap = new LdapUtil(dsc); 							
							// The same name filter is passed to LDAP so group members are filtered
							// as well as direct users.
							string[] members = ldap.GetGroupMembers(person.DistinguishedName, strFilter, true, false);
							if(members != null)
							{
								foreach(string m in members)
								{
									System.Text.StringBuilder userNameBuilder = new System.Text.StringBuilder();
									// Key example: service "CORP" and member user name "jsmith"
									// give "CORP\jsmith".
									userNameBuilder.AppendFormat("{0}\\{1}", dsc.DirectoryServiceName, ldap.GetUserName(m)); 
									if(! userList.Contains(userNameBuilder.ToString()))
									{
										// With bReturnDirectoryServiceID the value is
										// "member~DirectoryServiceID", which callers must split on
										// '~'.
										if(! bReturnDirectoryServiceID)
											userList.Add(userNameBuilder.ToString(), m); 
										else
											userList.Add(userNameBuilder.ToString(), m + "~" + person.DirectoryServiceID); 								
									}
								}
							}
						}
					}
				} 
			}
			finally
			{
				if(dataReader != null)
				{
					dataReader.Close();
				}
			}
				
			return userList; 
		}

        /// <summary>
        /// Numeric values match the AMS_Person Disabled column: Active 0 selects Disabled=0 and
        /// Inactive 1 selects Disabled=1. All is 2 and adds no status condition. The View_ names
        /// are aliases with the same values.
        /// </summary>
        public enum EPersonStatusFilter
        {
            epsfInactive = 1,
            epsfActive = 0,
            epsfAll = 2,
            View_All = epsfAll,
            View_Disabled = epsfInactive,
            View_Enabled = epsfActive
        };

		/// <summary>
		/// Returns PersonIDs of non-imported people ordered by CompanyID, excluding the row whose
		/// PersonID equals dbProvider.GetZeroGuid(). On any exception it returns null if the
		/// failure came before the list was created, otherwise the rows read so far.
		/// </summary>
		public static ArrayList GetUsers(DBProvider dbProvider, EPersonStatusFilter eStatusFilter)
		{  
			IDataReader dataReader = null;   			
			ArrayList personList = null; 			
			try
			{
                string sSQL = null;

                if (eStatusFilter == EPersonStatusFilter.epsfActive || eStatusFilter == EPersonStatusFilter.epsfInactive)
                {
                    sSQL = string.Format(@"SELECT PersonID FROM AMS_Person WHERE IsAutoImported=0 and PersonID <> '{0}' AND disabled=@Status ORDER BY CompanyID", dbProvider.GetZeroGuid().ToString()); 
                    // The enum itself is the parameter value; its numeric value lines up with the
                    // Disabled column as described on the enum.
                    IDataParameter paraStatus = dbProvider.CreateParameter("@Status", eStatusFilter); 
                    dataReader = dbProvider.ExecuteDatareader(CommandType.Text, sSQL, paraStatus); 
                }
                else
                {
                    sSQL = string.Format(@"SELECT PersonID FROM AMS_Person WHERE IsAutoImported=0 and PersonID <> '{0}' ORDER BY CompanyID", dbProvider.GetZeroGuid().ToString()); 
                    dataReader = dbProvider.ExecuteDatareader(CommandType.Text, sSQL); 
                }

                personList = new ArrayList();
				
				// A null reader is treated as no rows rather than an error.
				while(dataReader != null && dataReader.Read())
				{
					personList.Add(Convert.ToString(dataReader[0])); 
				}
			}
			catch
			{}
			finally
			{
				if(dataReader != null)
					dataReader.Close(); 
			}
			return personList; 
		}

        /// <summary>
        /// The null is matched to the string company parameter, so no company restriction applies.
        /// </summary>
        public static DataSet GetUsersForDisplay(DBProvider dbProvider, EPersonStatusFilter eStatusFilter)
        {
            return GetUsersForDisplay(dbProvider, null, eStatusFilter);
        }

        public static DataSet GetUsersForDisplay(DBProvider dbProvider, EPersonStatusFilter eStatusFilter, string userFilter)
        {
            // Forwards to the overload that takes a comma-separated company list, with a null
            // list.
            return GetUsersForDisplay(dbProvider, null, eStatusFilter, userFilter);
        }
		
        /// <summary>
        /// Returns column 0 of each matching AMS_Person row for one company. Under the WFM or
        /// SpecialEditionLite features it also includes companies linked to it through
        /// AMS_ServiceCompanyJoin with ServiceCompanyID equal to the given company. Failure
        /// behaviour matches the other GetUsers.
        /// </summary>
        public static ArrayList GetUsers(DBProvider dbProvider, string strCompanyID, EPersonStatusFilter eStatusFilter)
		{  
			IDataReader dataReader = null;   			
			ArrayList personList = null;
            string strCondition = "";
            // The same @CompanyID parameter appears twice in the joined condition, once for the
            // company itself and once for its serviced companies.
            if (Activation.Instance.IsAvailable(Activation.Feature.WFM) || Activation.Instance.IsAvailable(Activation.Feature.SpecialEditionLite))
            {
                strCondition = "and (CompanyID=@CompanyID OR CompanyID IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID=@CompanyID))";
            }
            else
            {
                strCondition = "and CompanyID=@CompanyID";
            }
			try
			{
                string sSQL = null;
                if (eStatusFilter == EPersonStatusFilter.epsfActive || eStatusFilter == EPersonStatusFilter.epsfInactive)
                {
                    sSQL = string.Format(@"SELECT * FROM AMS_Person WHERE IsAutoImported=0 {0} AND Disabled=@Status ORDER BY CompanyID", strCondition); 
                    IDataParameter paraCompanyID = dbProvider.CreateParameter("@CompanyID", strCompanyID);
                    IDataParameter paraStatus = dbProvider.CreateParameter("@Status", eStatusFilter); 
                    dataReader = dbProvider.ExecuteDatareader(CommandType.Text, sSQL, paraCompanyID, paraStatus); 
                }
                else
                {
                    sSQL = string.Format(@"SELECT * FROM AMS_Person WHERE IsAutoImported=0 {0} ORDER BY CompanyID", strCondition); 
                    IDataParameter paraCompanyID = dbProvider.CreateParameter("@CompanyID", strCompanyID);
                    dataReader = dbProvider.ExecuteDatareader(CommandType.Text, sSQL, paraCompanyID); 
                }
								
                personList = new ArrayList();
				
				while(dataReader != null && dataReader.Read())
				{
					personList.Add(Convert.ToString(dataReader[0])); 
				}
			}
			catch
			{}
			finally
			{
				if(dataReader != null)
					dataReader.Close(); 
			}
			return personList; 
		}

        /// <summary>
        /// Loads PersonID, UserName, DistinguishedName and company name into table "PersonList" of
        /// a DataSet named "DSSTATUS", ordered by company name. A null company means all companies,
        /// excluding the GetZeroGuid PersonID. If the query fails the DataSet is returned with no
        /// table.
        /// </summary>
        public static DataSet GetUsersForDisplay(DBProvider dbProvider, string strCompanyID, EPersonStatusFilter eStatusFilter)
        {
            IDataReader dataReader = null;
            DataSet d = new DataSet("DSSTATUS");
            try
            {
                System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
                System.Text.StringBuilder sbComAppend = new System.Text.StringBuilder();
                System.Text.StringBuilder sbComNotEqual = new System.Text.StringBuilder();
                if (strCompanyID == null)
                {
                    sbComNotEqual.AppendFormat(" AND (AMS_Person.PersonID <> '{0}')", dbProvider.GetZeroGuid().ToString()); 
                }
                else
                {
                    sbComAppend.Append("AND (AMS_Person.CompanyID=@CompanyID");
                    // provider and consumer in the same public view
                    if (Activation.Instance.IsAvailable(Activation.Feature.WFM) || Activation.Instance.IsAvailable(Activation.Feature.SpecialEditionLite) || Activation.Instance.IsAvailable(Activation.Feature.ProfessionalEdition))
                    {
                        sbComAppend.Append(" OR AMS_Person.CompanyID IN (SELECT CompanyID FROM AMS_ServiceCompanyJoin WHERE ServiceCompanyID=@CompanyID))"); 
                    }
                    else
                    {
                        // Closes the parenthesis opened above, so both branches produce a balanced
                        // condition.
                        sbComAppend.Append(")"); 
                    }
                }

                sbSQL.Append("SELECT AMS_Person.PersonID, ");
                sbSQL.Append("AMS_Person.UserName, AMS_Person.DistinguishedName, AMS_Company.CompanyName AS Company ");
                sbSQL.Append("FROM AMS_Person INNER JOIN AMS_Company ON AMS_Person.CompanyID = AMS_Company.CompanyID ");
                sbSQL.AppendFormat("WHERE (AMS_Person.IsAutoImported = 0) {0} {1}", sbComAppend.ToString(), sbComNotEqual.ToString()); 
                if (eStatusFilter == EPersonStatusFilter.epsfActive || eStatusFilter == EPersonStatusFilter.epsfInactive)
                {
                    sbSQL.Append("AND (AMS_Person.Disabled = ");
                    // The status is written as an integer literal rather than a parameter, e.g.
                    // epsfInactive gives "AND (AMS_Person.Disabled = 1) ".
                    sbSQL.Append((int)eStatusFilter);
                    sbSQL.Append(") ");
                }
                sbSQL.Append("ORDER BY Company");
                // The parameter is created only when the SQL references @CompanyID; otherwise the
                // call passes none.
                if (strCompanyID == null)
                {
                    dataReader = dbProvider.ExecuteDatareader(CommandType.Text, sbSQL.ToString());
                }
                else
                {
                    IDataParameter paraCompanyID = dbProvider.CreateParameter("@CompanyID", strCompanyID);
                    dataReader = dbProvider.ExecuteDatareader(CommandType.Text, sbSQL.ToString(), paraCompanyID);
                }
                d.Load(dataReader, LoadOption.OverwriteChanges, "PersonList");
            }
            catch
            { }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            return d;
        }

        /// <summary>
        /// Like the single-company overload, but strCompanyIDs is a comma-separated list and
        /// UserName must contain fliterUser. No service-company expansion is done here.
        /// </summary>
        public static DataSet GetUsersForDisplay(DBProvider dbProvider, string strCompanyIDs, EPersonStatusFilter eStatusFilter, string fliterUser)
        {
            IDataReader dataReader = null;
            DataSet d = new DataSet("DSSTATUS");
            try
            {
                System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
                System.Text.StringBuilder sbComAppend = new System.Text.StringBuilder();
                System.Text.StringBuilder sbComNotEqual = new System.Text.StringBuilder();
                System.Collections.Generic.List<IDataParameter> parameters = new System.Collections.Generic.List<IDataParameter>();
                if (strCompanyIDs == null)
                {
                    sbComNotEqual.AppendFormat(" AND (AMS_Person.PersonID <> '{0}')", dbProvider.GetZeroGuid().ToString());
                }
                else
                {
                    System.Text.StringBuilder sbInList = new System.Text.StringBuilder();
                    string[] companyIDs = strCompanyIDs.Split(',');
                    for (int i = 0; i < companyIDs.Length; i++)
                    {
                        // Strips spaces and single quotes, so "'A', 'B'" yields A and B. Each is
                        // bound to its own parameter, giving "IN (@CompanyID0, @CompanyID1)". An
                        // empty string still yields one parameter with an empty value.
                        string companyID = companyIDs[i].Trim().Trim('\'').Trim();
                        string paramName = "@CompanyID" + i;
                        if (i > 0)
                            sbInList.Append(", ");
                        sbInList.Append(paramName);
                        parameters.Add(dbProvider.CreateParameter(paramName, companyID));
                    }
                    sbComAppend.Append(" AND AMS_Person.CompanyID IN (" + sbInList.ToString() + ")");
                }

                sbSQL.Append("SELECT AMS_Person.PersonID, ");
                sbSQL.Append("AMS_Person.UserName, AMS_Person.DistinguishedName, AMS_Company.CompanyName AS Company ");
                sbSQL.Append("FROM AMS_Person INNER JOIN AMS_Company ON AMS_Person.CompanyID = AMS_Company.CompanyID ");
                sbSQL.AppendFormat("WHERE (AMS_Person.IsAutoImported = 0) {0} {1} and AMS_Person.UserName like @UserFilter ", sbComAppend.ToString(), sbComNotEqual.ToString());
                if (eStatusFilter == EPersonStatusFilter.epsfActive || eStatusFilter == EPersonStatusFilter.epsfInactive)
                {
                    sbSQL.Append("AND (AMS_Person.Disabled = ");
                    sbSQL.Append((int)eStatusFilter);
                    sbSQL.Append(") ");
                }
                sbSQL.Append("ORDER BY Company");
                // The filter is wrapped in wildcards, so "ann" matches "joanne". A null filter
                // becomes "%%", which matches any non-null user name.
                IDataParameter paraUserFilter = dbProvider.CreateParameter("@UserFilter", "%" + fliterUser + "%");
                parameters.Add(paraUserFilter);
                dataReader = dbProvider.ExecuteDatareader(CommandType.Text, sbSQL.ToString(), parameters.ToArray());
                d.Load(dataReader, LoadOption.OverwriteChanges, "PersonList");
            }
            catch
            { }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            return d;
        }

        //This function gets person records with a given username and in a given directory service
        //this is used to provide a record of a user so that they can authenticate and login without
        //having to wait for the LDAP sync process
        public static Person GetUser(DBProvider dbProvider, string strUserName, string strDirectoryServiceID, string strDistinguishedName = "")
		{	
			IDataReader dataReader = null;

            Person person = null;
			
			try
			{
                string sSQL = null;
                
                //Get exact match if DN is supplied - this handles case where there are 2+ users with the same username in the same directory service
				if(strDistinguishedName != null && strDistinguishedName.Length > 0)
				{	
                    sSQL = string.Format(@"SELECT PersonID FROM AMS_Person WHERE DistinguishedName = @DistinguishedName "); 
                    IDataParameter paraDistinguishedName = dbProvider.CreateParameter("@DistinguishedName", strDistinguishedName); 
                    dataReader = dbProvider.ExecuteDatareader(CommandType.Text, sSQL, paraDistinguishedName) ; 
				}
				else if(strDirectoryServiceID != null)
				{					
                    sSQL = string.Format(@"SELECT PersonID FROM AMS_Person WHERE UserName = @UserName AND DirectoryServiceID = @DirectoryServiceID "); 
                    IDataParameter paraDirectoryServiceID = dbProvider.CreateParameter("@DirectoryServiceID", strDirectoryServiceID);
                    IDataParameter paraUserName = dbProvider.CreateParameter("@UserName", strUserName); 
                    dataReader = dbProvider.ExecuteDatareader(CommandType.Text, sSQL, paraDirectoryServiceID, paraUserName);
				}
				else
				{																			
                    sSQL = string.Format(@"SELECT PersonID FROM AMS_Person WHERE UserName = @UserName AND DirectoryServiceID IS NULL"); 
                    IDataParameter paraUserName = dbProvider.CreateParameter("@UserName", strUserName);
                    dataReader = dbProvider.ExecuteDatareader(CommandType.Text, sSQL, paraUserName) ;
				}

                string strPersonID = null; 
				// The reader is closed before the Person is constructed, and set to null so the
				// finally block skips it.
				if(dataReader != null && dataReader.Read()) 
                {
                    strPersonID = Convert.ToString(dataReader[0]); 
                    dataReader.Close(); 
                    dataReader = null; 
                }

				if(strPersonID != null)
				{
                    person = new Person(dbProvider, strPersonID); 					
				}
			}
			catch
			{
			}
			finally
			{
				if(dataReader != null)
				{
					dataReader.Close();
				}
			}		
			
			return person; 
		}
		
		//Gets a list of all Groups in the specified Directory Service
		public static SortedList GetDirectoryServiceGroups(DBProvider dbProvider, string strDirectoryServiceID, bool recurse)
		{
            // Groups are the AMS_Person rows of this directory service with IsGroup = 1.
            string strDNQuery = "SELECT PersonID, DistinguishedName FROM AMS_Person WHERE DirectoryServiceID = @DirectoryServiceID AND IsGroup = 1 ";
			
			IDataReader dataReader = null; 			
			
			SortedList personList = null;			
				
			try
			{
				//get all the groups from AMS, build up sortedlist of PersonID + DNs
                IDataParameter paraDirectoryServiceID = dbProvider.CreateParameter("@DirectoryServiceID", strDirectoryServiceID); 
				dataReader = dbProvider.ExecuteDatareader( CommandType.Text, strDNQuery, paraDirectoryServiceID );
				
                // Keys are distinguished names compared without case. Two DNs differing only in
                // case make Add throw; the catch below then leaves the list holding only the rows
                // read before that.
                personList = new SortedList(StringComparer.CurrentCultureIgnoreCase);
				while(dataReader != null && dataReader.Read())
				{
					string pid = Convert.ToString(dataReader[0]); 
					string dn = dataReader.GetString(1);   
	
					personList.Add(dn, pid); 					
				}
			}
			catch
			{
			}
			finally
			{
				if(dataReader != null)
				{
					dataReader.Close();
				}
			}

            //just return them
            if (!recurse)
                return personList;

            //return fully recursed collection
            SortedList nestedMemberList = new SortedList();
            LdapUtil ldap = new LdapUtil(new DirectoryServiceConnection(dbProvider, strDirectoryServiceID) ); 
            foreach (System.Collections.DictionaryEntry personEntry in personList)
            {
				SortedList members = ldap.GetGroupsRecursively(personEntry.Key.ToString());
				members.GetEnumerator();
				foreach (System.Collections.DictionaryEntry nestedMember in members)
				{
					if (!nestedMemberList.Contains(nestedMember.Key))
					{
						nestedMemberList.Add(nestedMember.Key, personEntry.Value);
					}
				}
            }
            
            return nestedMemberList;
		}

		public static SortedList GetDirectoryServiceGroups(DBProvider dbProvider, string strDirectoryServiceID)
		{
			// The two-argument form always recurses through LDAP.
			return GetDirectoryServiceGroups(dbProvider, strDirectoryServiceID, true); 
		}
	}
}
