using System;
using System.Data;
using AdminStudio.Data;

namespace AMSBusinessLayer
{
    /// <summary>
    /// Impersonation configured in the database: the system settings (AMS_SETTINGS rows owned by the zero id)
    /// ImpersonationType (an ImpersonationType name or number), ImpersonationUserName, ImpersonationPassword and
    /// ImpersonationDomain choose whose identity reaches the file share. Only USE_PROVIDED_CREDENTIALS logs on
    /// as another account (Windows LogonUser, through AdminStudio.SMS.ImpersonateUser); the other types keep the
    /// identity the web application runs as.
    /// </summary>
    public class ImpersonateUser
    {
        /// <summary>
        /// These defaults stand when no matching rows exist: LOGGED_IN_USER with empty credentials.
        /// </summary>
        private readonly ImpersonationType _type = ImpersonationType.LOGGED_IN_USER;
        private readonly string _userName = string.Empty;
        private readonly string _password = string.Empty;
        private readonly string _domain = string.Empty;
        private bool _impersonating;

        public ImpersonateUser(DBProvider dbProvider)
        {
            IDataReader reader = null;
            try
            {
                // The zero id owns the system-wide settings; the LIKE pattern fetches only the
                // four Impersonation codes.
                reader = dbProvider.ExecuteDatareader(CommandType.Text,
                    "SELECT SETTINGCODE, SETTINGVALUE FROM AMS_SETTINGS WHERE SETTINGOWNER = @Owner AND SETTINGCODE LIKE 'Impersonation%'",
                    dbProvider.CreateParameter("@Owner", dbProvider.GetZeroGuid().ToString()));
                while (reader != null && reader.Read())
                {
                    string value = Convert.ToString(reader["SETTINGVALUE"]);
                    // Unknown codes are ignored. If a code appears twice, the later row overwrites
                    // the earlier one.
                    switch (Convert.ToString(reader["SETTINGCODE"]))
                    {
                        case "ImpersonationType": _type = GetImpersonationType(value); break;
                        case "ImpersonationUserName": _userName = value; break;
                        case "ImpersonationPassword": _password = value; break;
                        case "ImpersonationDomain": _domain = value; break;
                    }
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>The account whose identity is used.</summary>
        public string UserName
        {
            get
            {
                // Types other than USE_PROVIDED_CREDENTIALS report the account the process runs
                // as.
                if (_type != ImpersonationType.USE_PROVIDED_CREDENTIALS)
                    return Environment.UserName;
                // For example, domain "DOM" and user "svc" give "DOM\svc"; an empty domain gives
                // "svc".
                return string.IsNullOrEmpty(_domain) ? _userName : _domain + "\\" + _userName;
            }
        }

        public bool Impersonate()
        {
            // Reports success without a logon, and _impersonating stays false, so
            // UndoImpersonation does nothing.
            if (_type != ImpersonationType.USE_PROVIDED_CREDENTIALS)
                return true;
            try
            {
                _impersonating = AdminStudio.SMS.ImpersonateUser.impersonateValidUser(_userName, _domain, _password);
            }
            catch (Exception e)
            {
                AdminStudio.Trace.WebTrace.Instance.LogError(string.Format("ImpersonateUser: logon as {0} failed: {1}", UserName, e.Message));
                _impersonating = false;
            }
            return _impersonating;
        }

        public void UndoImpersonation()
        {
            // Reverts only a logon this instance made, so calling it twice or after a failed logon
            // is harmless.
            if (_impersonating)
            {
                AdminStudio.SMS.ImpersonateUser.undoImpersonation();
                _impersonating = false;
            }
        }

        /// <summary>Reads a stored authentication type (its number or its name) as an ImpersonationType.</summary>
        public static ImpersonationType GetImpersonationType(string authenticationType)
        {
            ImpersonationType type;
            // Accepts a name in any case or a number. Enum.TryParse accepts any number, so
            // IsDefined rejects undefined ones. A stored but unreadable value gives
            // ANONYMOUS_USER, while a missing row keeps LOGGED_IN_USER.
            if (!string.IsNullOrEmpty(authenticationType) && Enum.TryParse(authenticationType.Trim(), true, out type) && Enum.IsDefined(typeof(ImpersonationType), type))
                return type;
            return ImpersonationType.ANONYMOUS_USER;
        }

        public static ImpersonationType GetImpersonationType(int authenticationType)
        {
            return GetImpersonationType(authenticationType.ToString());
        }
    }
}
