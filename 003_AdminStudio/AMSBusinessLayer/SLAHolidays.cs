/*
 * Holds the holiday calendar and work-day settings of one contract, identified by a contract ID
 * string; a null, empty or "-1" project ID becomes the provider's zero GUID, which
 * GlobalWorkDayLength also uses as the owner of global settings. Holidays are read from
 * AMS_Holidays on first need and cached in m_arrHolidays, which IsHoliday, Holidays and
 * GetHolidayList all share. AMS_SETTINGS values are queried on every property read, with contract
 * values falling back to global or built-in defaults, and each setter deletes the existing row
 * before inserting the new one.
 */
using System;
using System.Data;
using System.Collections;

using AdminStudio.Data;
using AdminStudio.Global;


namespace AMSBusinessLayer
{
    [Serializable]
    public class SLAHolidays
    {
        DBProvider m_oDbProvider;
        private string m_sContractID = string.Empty;

        /// <summary>
        /// Filled by GetHolidays; once it is non-empty it is not reloaded or cleared here, so later
        /// ProjectID changes or UpdateHolidays calls do not alter an already loaded list.
        /// </summary>
        protected ArrayList m_arrHolidays = new ArrayList();

        public SLAHolidays(String projectID, DBProvider dbProvider)
        {
            m_oDbProvider = dbProvider;

            if (projectID == null || projectID.Equals("-1") || projectID.Equals(""))
            {
                m_sContractID = m_oDbProvider.GetZeroGuid().ToString();
            }
            else
            {
                m_sContractID = projectID;
            }
        }
        public SLAHolidays(DBProvider dbProvider)
        {
            m_oDbProvider = dbProvider;
            //allow code using this contructor to explicitly specify the project/contract
            //Project can specify custom Holidays and WorkDayLength
            m_sContractID = m_oDbProvider.GetZeroGuid().ToString();
        }

        public string ProjectID
        {
            get { return m_sContractID; }
            // Only "-1" maps to the zero GUID here; an empty string is stored as is, making the
            // Length checks elsewhere return defaults, and a null value throws because Equals is
            // called on it.
            set
            {
                if (value.Equals("-1"))
                {
                    m_sContractID = m_oDbProvider.GetZeroGuid().ToString();
                }
                else
                {
                    m_sContractID = value;
                }
            }
        }
        public ArrayList Holidays
        {
            get
            {
                GetHolidays();
                return m_arrHolidays;
            }
        }
        /// <summary>
        /// Keys each cached holiday, loaded first if needed, by its Date.
        /// </summary>
        public Hashlist GetHolidayList()
        {
            ArrayList holidays = Holidays;
            Hashlist holidayList = new Hashlist();
            foreach (Holiday h in holidays)
            {
                holidayList.Add(h.Date, h);
            }
            return holidayList;
        }
        /// <summary>
        /// Reads the Work_Day_Length setting owned by the zero GUID; a missing row or DBNull gives
        /// 480.
        /// </summary>
        public int GlobalWorkDayLength
        {
            get
            {
                //Selects only the normal setting from global, not a contract override.
                string strSQL = "Select SETTINGVALUE FROM AMS_SETTINGS where SETTINGOWNER = @ContractID AND SETTINGCODE=@SettingCode";
                IDataParameter[] parameters = new IDataParameter[2];
                parameters[0] = m_oDbProvider.CreateParameter("@ContractID", m_oDbProvider.GetZeroGuid().ToString());
                parameters[1] = m_oDbProvider.CreateParameter("@SettingCode", (object)AMS_ENUM.AMSSettings.Work_Day_Length);
                object obj = m_oDbProvider.ExecuteScalar(CommandType.Text, strSQL, parameters);
                if (obj != null && !Convert.IsDBNull(obj))
                    return Convert.ToInt32(obj);
                return 480;
            }
        }
        public int WorkDayLength
        {
            get
            {
                // An empty contract ID, reachable only through the ProjectID setter, skips the
                // contract lookup.
                if (m_sContractID.Length <= 0)
                {
                    return GlobalWorkDayLength;
                }
                string strSQL = "Select SETTINGVALUE FROM AMS_SETTINGS where SETTINGOWNER = @ContractID AND SETTINGCODE=@SettingCode";
                IDataParameter[] parameters = new IDataParameter[2];
                parameters[0] = m_oDbProvider.CreateParameter("@ContractID", m_sContractID);
                parameters[1] = m_oDbProvider.CreateParameter("@SettingCode", (object)AMS_ENUM.AMSSettings.Work_Day_Length);
                object obj = m_oDbProvider.ExecuteScalar(CommandType.Text, strSQL, parameters);
                // A contract without its own value therefore reports the global length.
                if (obj != null && !Convert.IsDBNull(obj))
                    return Convert.ToInt32(obj);
                else
                    return GlobalWorkDayLength;
            }
            // Deletes any row for this owner and setting code, then inserts the new value, so
            // repeated sets do not add further rows; the statement results are not checked.
            set
            {
                int len = value;
                string strSQL = "DELETE FROM AMS_SETTINGS WHERE SETTINGOWNER = @SettingOwner AND SETTINGCODE = @SettingCode";
                IDataParameter[] parameters = new IDataParameter[2];
                parameters[0] = m_oDbProvider.CreateParameter("@SettingOwner", m_sContractID);
                parameters[1] = m_oDbProvider.CreateParameter("@SettingCode", (object)AMS_ENUM.AMSSettings.Work_Day_Length);
                m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSQL, parameters);
                strSQL = "INSERT INTO AMS_SETTINGS(SETTINGCODE, SETTINGVALUE, SETTINGOWNER) VALUES(@SettingCode, @SettingValue, @ContractID)";
                parameters = new IDataParameter[3];
                parameters[0] = m_oDbProvider.CreateParameter("@ContractID", m_sContractID);
                parameters[1] = m_oDbProvider.CreateParameter("@SettingCode", (object)AMS_ENUM.AMSSettings.Work_Day_Length);
                parameters[2] = m_oDbProvider.CreateParameter("@SettingValue", len);
                m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSQL, parameters);
            }
        }
        public bool ExcludeWeekends
        {
            get
            {
                // An empty contract ID or a missing setting both mean weekends are excluded.
                if (m_sContractID.Length <= 0)
                {
                    return true;
                }
                string strSQL = "Select SETTINGVALUE FROM AMS_SETTINGS where SETTINGOWNER = @ContractID AND SETTINGCODE=@SettingCode";
                IDataParameter[] parameters = new IDataParameter[2];
                parameters[0] = m_oDbProvider.CreateParameter("@ContractID", m_sContractID);
                parameters[1] = m_oDbProvider.CreateParameter("@SettingCode", (object)AMS_ENUM.AMSSettings.Exclude_Weekends);
                object obj = m_oDbProvider.ExecuteScalar(CommandType.Text, strSQL, parameters);
                if (obj != null)
                {
                    // Only the stored text "1" means true; any other returned value means false.
                    if (!obj.ToString().Equals("1"))
                        return false;
                    else
                        return true;
                }
                return true;
            }
            set
            {
                string strSQL = "DELETE FROM AMS_SETTINGS WHERE SETTINGOWNER = @SettingOwner AND SETTINGCODE = @SettingCode ";
                IDataParameter[] parameters = new IDataParameter[2];
                parameters[0] = m_oDbProvider.CreateParameter("@SettingOwner", m_sContractID);
                parameters[1] = m_oDbProvider.CreateParameter("@SettingCode", (object)AMS_ENUM.AMSSettings.Exclude_Weekends);
                m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSQL, parameters);
                strSQL = "INSERT INTO AMS_SETTINGS(SETTINGCODE, SETTINGVALUE, SETTINGOWNER) VALUES(@SettingCode, @SettingValue, @ContractID)";
                parameters = new IDataParameter[3];
                parameters[0] = m_oDbProvider.CreateParameter("@ContractID", m_sContractID);
                parameters[1] = m_oDbProvider.CreateParameter("@SettingCode", (object)AMS_ENUM.AMSSettings.Exclude_Weekends);
                // Stored as "1" or "0" to match the getter's test.
                parameters[2] = m_oDbProvider.CreateParameter("@SettingValue", (bool)value ? "1" : "0");
                m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSQL, parameters);
            }
        }
        /// <summary>
        /// ToShortDateString follows the current culture, so a match needs each holiday's Date to
        /// equal that exact string.
        /// </summary>
        public bool IsHoliday(DateTime dDate)
        {
            return IsHoliday(dDate.ToShortDateString());
        }
        /// <summary>
        /// Loads the cache if needed, then scans it linearly and returns true at the first holiday
        /// whose Date Equals sDate; an empty calendar gives false.
        /// </summary>
        public bool IsHoliday(string sDate)
        {
            GetHolidays();
            if (m_arrHolidays.Count <= 0)
            {
                return false;
            }
            for (int i = 0; i < m_arrHolidays.Count; i++)
            {
                if ((((Holiday)m_arrHolidays[i]).Date).Equals(sDate))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Queries only when the cache is empty and the contract ID is non-empty; a contract
        /// without holidays leaves the cache empty, so every later call queries again.
        /// </summary>
        private void GetHolidays()
        {
            if (m_arrHolidays.Count > 0)
                return;
            if (m_sContractID.Length <= 0)
                return;
            //get the holidays for the current contract
            string strSQL = "Select HolidayName, HolidayDate, HolidayID from AMS_Holidays where ContractID =@ContractID";
            IDataParameter parameter = m_oDbProvider.CreateParameter("@ContractID", m_sContractID);
            DataSet dsHoliday = m_oDbProvider.ExecuteDataset(CommandType.Text, strSQL, parameter);
            if (dsHoliday != null)
                PopulateArray(dsHoliday);
        }
        /// <summary>
        /// Clears the contract's holidays, then inserts arrIn: an empty arrIn just clears and
        /// returns true, a failed delete skips the inserts, and a null arrIn throws on Count.
        /// </summary>
        public bool UpdateHolidays(ArrayList arrIn)
        {
            return (this.DeleteHolidays() && (arrIn.Count <= 0 || SetHolidays(arrIn)));
        }
        public bool DeleteHolidays()
        {
            string strSQL = " DELETE FROM AMS_Holidays WHERE ContractID =@ContractID";
            IDataParameter parameter = m_oDbProvider.CreateParameter("@ContractID", m_sContractID);
            // Zero affected rows still counts as success, so clearing a contract with no holidays
            // returns true.
            if (m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSQL, parameter) >= 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Null or empty input returns false; each non-null Holiday is inserted as its own row, and
        /// one that affects no rows makes the result false while the remaining rows are still
        /// inserted.
        /// </summary>
        public bool SetHolidays(ArrayList arrIn)
        {
            if (arrIn == null || arrIn.Count == 0)
            {
                return false;
            }
            bool bSuccess = true;
            string strSQL = " INSERT INTO AMS_Holidays(ContractID, HolidayName, HolidayDate) VALUES(@ContractID, @HolidayName, @HolidayDate)";
            for (int i = 0; i < arrIn.Count; i++)
            {
                Holiday holiday = (Holiday)arrIn[i];
                if (holiday != null)
                {
                    IDataParameter[] parameters = new IDataParameter[3];
                    parameters[0] = m_oDbProvider.CreateParameter("@ContractID", m_sContractID);
                    parameters[1] = m_oDbProvider.CreateParameter("@HolidayName", holiday.Name);
                    // The date is written as month/day/year text and parsed back by
                    // Convert.ToDateTime, which reads it using the current culture.
                    DateTime d = Convert.ToDateTime(string.Format("{0:MM/dd/yyyy}", holiday.Date));
                    parameters[2] = m_oDbProvider.CreateParameter("@HolidayDate", d);
                    if (m_oDbProvider.ExecuteNonQuery(CommandType.Text, strSQL, parameters) <= 0 && arrIn.Count > 0)
                    {
                        bSuccess = false;
                    }
                }
            }
            return bSuccess;
        }
        /// <summary>
        /// Appends one Holiday per row of the first table; a DataSet with no tables adds nothing.
        /// </summary>
        private void PopulateArray(DataSet dsIn)
        {
            if (dsIn.Tables.Count <= 0)
                return;
            DataRowCollection rows = dsIn.Tables[0].Rows;
            Holiday holiday = null;
            foreach (DataRow row in rows)
            {
                holiday = new Holiday(row);
                m_arrHolidays.Add(holiday);
            }
        }
    }
}
