/*
 * Reads package records and their validation and conflict results from the database through the
 * session's provider, wrapping each package ID in a Package object. Packages come only from
 * GetPackages, which lists the packages registered to an application request, or from GetPackage,
 * which wraps a given ID without checking that it exists. Every query is built by string
 * formatting with the ID passed through SqlEscape, and each call or property read runs a fresh
 * query. Results come back as ArrayLists of ConflictData or ValidationData structs, or as strings.
 */
using System;
using System.Collections;
using System.Data;
using AdminStudio.Public;
using AdminStudio.Public.Data;


using AdminStudio.Public.Session;


namespace AdminStudio.Public.ConflictSolver
{
    public class Package
    {
        private AesSession _session = null;

        /// <summary>
        /// Read-only pair of an ACE rule name and its display message, one per conflict result row.
        /// </summary>
        public struct ConflictData
        {
            private string ACERule;
            private string message;

            public ConflictData(string ACERule, string message)
            {
                this.ACERule = ACERule;
                this.message = message;
            }

            public string ACE
            {
                get { return ACERule; }
            }

            public string Message
            {
                get { return message; }
            }
        }

        /// <summary>
        /// Read-only ICE rule name, severity and message, one per validation result row.
        /// </summary>
        public struct ValidationData
        {
            private string ICERule;
            private string severity;
            private string message;

            public ValidationData(string ICERule, string severity, string message)
            {
                this.ICERule = ICERule;
                this.severity = severity;
                this.message = message;
            }

            public string ICE
            {
                get { return ICERule; }
            }

            public string Severity
            {
                get { return severity; }
            }

            public string Message
            {
                get { return message; }
            }
        }

        private string _packageID = string.Empty;

        /// <summary>
        /// Private, so instances are made only by GetPackages and GetPackage.
        /// </summary>
        private Package(AesSession session, string PackageID)
        {
            _session = session;
            this._packageID = PackageID;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside the quoted SQL literal, e.g. it's
        /// becomes it''s; null becomes an empty string.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// Checks authentication, then creates one Package per registered package ID in the order
        /// the query returns them; no matches give an empty list.
        /// </summary>
        public static ArrayList GetPackages(AesSession session, string ApplicationID)
        {
            ArrayList packageList = new ArrayList();
            session.ValidateAuthentication();
            ArrayList assignedPackages = GetAssociatedPackages(session, ApplicationID);
            foreach (string str in assignedPackages)
            {
                Package package = new Package(session, str);
                packageList.Add(package);
            }

            return packageList;
        }

        public static Package GetPackage(AesSession session, string PackageID)
        {
            session.ValidateAuthentication();
            return new Package(session, PackageID);
        }

        public ArrayList GetValidationResults()
        {
            _session.ValidateAuthentication();
            ArrayList list = new ArrayList();
            string sqlExecute = string.Format("SELECT ICERule, Severity, ErrorString from cstblValidationResults where PkgRowID_ = '{0}'", SqlEscape(this._packageID));
            DataSet data = _session.Provider.ExecuteDataset(CommandType.Text, sqlExecute);
            // Rows keep the query's order; a database NULL in a column becomes an empty string
            // through DBNull.ToString.
            foreach (DataRow r in data.Tables[0].Rows)
            {
                ValidationData vd = new ValidationData(r["ICERule"].ToString(), r["Severity"].ToString(), r["ErrorString"].ToString());
                list.Add(vd);
            }

            return list;
        }

        public ArrayList GetConflictResults()
        {
            ArrayList list = new ArrayList();
            string sqlExecute = string.Format("SELECT ACERule, DisplayString from cstblConflictResults where PkgRowID_ = '{0}'", SqlEscape(this._packageID));
            DataSet data = _session.Provider.ExecuteDataset(CommandType.Text, sqlExecute);
            foreach (DataRow r in data.Tables[0].Rows)
            {
                ConflictData cd = new ConflictData(r["ACERule"].ToString(), r["DisplayString"].ToString());
                list.Add(cd);
            }

            return list;
        }

        /// <summary>
        /// Returns the application request GUID from the first registration row for this package,
        /// or an empty string when the dataset is null or has no rows.
        /// </summary>
        public string GetAssociatedApplicationRequestID()
        {
            _session.ValidateAuthentication();
            string retVal = string.Empty;
            string sqlExecute = "SELECT AMSAppGUID from asAMSAppRegistrations where PkgRowID_ = '{0}'";
            sqlExecute = string.Format(sqlExecute, SqlEscape(this._packageID));

            DataSet results = _session.Provider.ExecuteDataset(CommandType.Text, sqlExecute);

            if (results == null)
            {
                return retVal;
            }
            else if (results.Tables[0].Rows.Count == 0)
            {
                return retVal;
            }

            // The lookup finds the AMSAppGUID column from the query because DataRow column names
            // fall back to a case-insensitive match when there is no exact one.
            retVal = results.Tables[0].Rows[0]["AMSAppGuid"].ToString();
            return retVal;
        }

        /// <summary>
        /// Joins registrations with cstblPackage, so only IDs that have a package row are returned;
        /// a null session or no rows give an empty list.
        /// </summary>
        private static ArrayList GetAssociatedPackages(AesSession session, string ApplicationID)
        {
            ArrayList packageList = new ArrayList();

            if (session == null)
            {
                return packageList;
            }

            string sqlExecute = "SELECT PkgRowID_ from asAMSAppRegistrations R, cstblPackage P where AmsAppGUID = '{0}' AND R.PkgrowID_ = P.RowID";

            sqlExecute = String.Format(sqlExecute, SqlEscape(ApplicationID));

            DataSet packages = session.Provider.ExecuteDataset(CommandType.Text, sqlExecute);

            if (packages == null)
            {
                return packageList;
            }
            else if (packages.Tables[0].Rows.Count == 0)
            {
                return packageList;
            }

            foreach (DataRow r in packages.Tables[0].Rows)
            {
                // Registrations with the ID -1 are skipped and never become Package objects.
                if (r["PkgRowID_"].ToString().Equals("-1"))
                {
                    continue;
                }

                packageList.Add(r["PkgRowID_"].ToString());
            }
            return packageList;
        }

        /// <summary>
        /// Queried on every read; no matching row gives an empty string, and any exception from the
        /// query is swallowed and also gives an empty string.
        /// </summary>
        public string ProductName
        {
            get
            {
                string productname = string.Empty;

                try
                {
                    string sqlExecute = string.Format("Select ProductName from cstblPackage where RowID = '{0}'", SqlEscape(this._packageID));
                    object name = _session.Provider.ExecuteScalar(CommandType.Text, sqlExecute);
                    if (name == null)
                    {
                        return productname;
                    }
                    productname = name.ToString();
                }
                catch (Exception)
                {
                }

                return productname;
            }
        }

        /// <summary>
        /// Works like ProductName; the result is the database value's ToString text, so if the
        /// column holds a date its format follows the current culture.
        /// </summary>
        public string ImportDate
        {
            get
            {
                string importDate = string.Empty;

                try
                {
                    string sqlExecute = string.Format("Select ImportDate from cstblPackage where RowID = '{0}'", SqlEscape(this._packageID));
                    object date = _session.Provider.ExecuteScalar(CommandType.Text, sqlExecute);
                    if (date == null)
                    {
                        return importDate;
                    }
                    importDate = date.ToString();

                }
                catch (Exception)
                {
                }
                return importDate;
            }
        }
    }
}
