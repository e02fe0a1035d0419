/*
 * Maintains external email addresses in ams_EmailRepository for a grid and an edit popup. Reads go
 * through GetGridResults and RelationFactory. Save picks insert when ExternalEmailId is Guid.Empty
 * and update otherwise, and both refuse an address that is already stored, using
 * CheckDuplicateName. Delete removes the address together with the rows that refer to it in three
 * other tables, inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Diagnostics;
using System.Collections;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using WFM.Data.ViewModels;
using System.Web.Mvc;

namespace WFM.DataService
{
    public class EmailAddressService : LogicServiceBase<IEmailAddressService>, IEmailAddressService
    {
        private const string sqlGetEmailAddress = "SELECT * FROM ams_EmailRepository";

        /// <summary>
        /// gets all the email address to bind it in the grid
        /// </summary>
        /// <returns>returns email address</returns>
        public IEnumerable<EmailAddressList> GetEmailAddress()
        {
            return GetGridResults<EmailAddressList>(sqlGetEmailAddress);
        }

        /// <summary>
        /// {0} is filled with the id after its single quotes are doubled.
        /// </summary>
        private string sqlEditEmailAddress = "SELECT * FROM ams_EmailRepository WHERE ExternalEmailId='{0}'";

        /// <summary>
        /// gets the email address data to edit in the popup
        /// </summary>
        /// <param name="EmailAddressId">Email Address Id</param>
        /// <returns>return the email address data</returns>
        public EmailAddressEdit Edit(string EmailAddressId)
        {
            var emailAddressEdit = new EmailAddressEdit();

            if (string.IsNullOrEmpty(EmailAddressId))
            {
                return emailAddressEdit;
            }

            string strSql = string.Format(sqlEditEmailAddress, EmailAddressId.Replace("'", "''"));

            emailAddressEdit = AdminStudio.Data.RelationalObjects.RelationFactory.GetObjectResults<EmailAddressEdit>(dbProvider, typeof(EmailAddressEdit), strSql);                                                       
            return emailAddressEdit;
        }


        private string sqlInsertEmailAddress = "INSERT INTO ams_EmailRepository (ExternalEmailAddress) VALUES(@ExternalEmailAddress)";
        private string sqlUpdateEmailAddress = "UPDATE ams_EmailRepository SET ExternalEmailAddress = @ExternalEmailAddress WHERE  ExternalEmailID = @ExternalEmailID";

        /// <summary>
        /// Saves the email address.
        /// </summary>
        /// <param name="emailAddressEdit">object of type <see cref="EmailAddressEdit"/></param>
        /// <returns>bool</returns>
        public bool Save(EmailAddressEdit emailAddressEdit)
        {
            bool result = false;

            if (emailAddressEdit.ExternalEmailId == Guid.Empty)
            {
                result = addRecords(emailAddressEdit);                          
            }
            else
            {
                result = updateRecords(emailAddressEdit);
            }

            return result;
        }

        /// <summary>
        /// Delete the selected email address
        /// </summary>
        /// <param name="emailAddressEdit">selected email address to Delete</param>
        /// <returns>boolean True or False</returns>
        public bool Delete(EmailAddressEdit emailAddressEdit)
        {
            DeleteRecords(emailAddressEdit);
            return true;            
        }

        /// <summary>
        /// Inserts the data into ams_emailrepository table
        /// </summary>
        /// <param name="emailAddressEdit">email address to insert</param>
        /// <returns>bool</returns>
        private bool addRecords(EmailAddressEdit emailAddressEdit)
        {

            if (!CheckDuplicateName(emailAddressEdit.ExternalEmailAddress))
            {
                IDataParameter[] paramList = new IDataParameter[] { dbProvider.CreateParameter("@ExternalEmailAddress", emailAddressEdit.ExternalEmailAddress ?? string.Empty) };
                dbProvider.ExecuteNonQuery(CommandType.Text, sqlInsertEmailAddress, paramList);               
                return true;
            }          
            return false;
        }

        /// <summary>
        /// Updates the data into ams_emailrepository table
        /// </summary>
        /// <param name="emailAddressEdit">email address to update</param>
        /// <returns>bool</returns>
        private bool updateRecords(EmailAddressEdit emailAddressEdit)
        {       

            // An unchanged address counts as success with no write, which also keeps the duplicate
            // check from matching the record's own value. ExternalEmailAddress must not be null,
            // or Equals throws.
            if (emailAddressEdit.ExternalEmailAddress.Equals(emailAddressEdit.OldEmailAddress))
            {
                return true;
            }

            if (!CheckDuplicateName(emailAddressEdit.ExternalEmailAddress))
            {
                IDataParameter[] paramList = new IDataParameter[]
                {
                    dbProvider.CreateParameter("@ExternalEmailAddress", emailAddressEdit.ExternalEmailAddress),
                    dbProvider.CreateParameter("@ExternalEmailID", emailAddressEdit.ExternalEmailId.ToString())
                };
                dbProvider.ExecuteNonQuery(CommandType.Text, sqlUpdateEmailAddress, paramList);
                return true;
            }            
            return false;
        }

        /// <summary>
        /// Delete the record
        /// </summary>
        /// <param name="emailAddressEdit">email address to delete</param>
        private void DeleteRecords(EmailAddressEdit emailAddressEdit)
        {
            DBConnection dbConnection = dbProvider.GetConnection();

            // The connection is opened only when it isn't already open, because BeginTransaction
            // needs an open connection.
            if (dbConnection.State != ConnectionState.Open)
            {
                dbConnection.Open();
            }

            IDbTransaction dbTransaction = dbConnection.BeginTransaction();
            string strSQL = string.Empty;

            try
            {
                var id = emailAddressEdit.ExternalEmailId.ToString();
                id = id.Replace("'", "''").ToString();

                strSQL = "DELETE FROM AMS_GlobalEmails WHERE  ExternalEmailId = '" + id + "' ";
                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL, null);

                strSQL = "DELETE FROM AMS_ProjectEmails WHERE  ExternalEmailId = '" + id + "' ";
                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL, null);

                strSQL = "DELETE FROM AMS_ItemRole WHERE  ExternalEmailId = '" + id + "' ";
                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL, null);

                strSQL = "DELETE FROM ams_EmailRepository WHERE  ExternalEmailId = '" + id + "' ";
                dbProvider.ExecuteNonQuery(CommandType.Text, strSQL, null);

                dbTransaction.Commit();
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message);
                if (dbTransaction != null)
                    dbTransaction.Rollback();
                throw;
            }
            finally
            {
                if (dbConnection != null)
                    dbConnection.Close();
            }
        }

        private string sqlEmailAddrCount = "SELECT count(*) FROM ams_EmailRepository WHERE ExternalEmailAddress = @ExternalEmailAddress";

        /// <summary>
        /// Check Duplicate for email address
        /// </summary>
        /// <param name="strEmailAddress">Unique Email Address</param>
        /// <returns>bool</returns>
        private bool CheckDuplicateName(string strEmailAddress)
        {
            bool bReturn = false;
            IDataParameter parm = dbProvider.CreateParameter("@ExternalEmailAddress", strEmailAddress ?? string.Empty);

            if (Convert.ToInt32(dbProvider.ExecuteScalar(CommandType.Text, sqlEmailAddrCount, parm)) > 0)
            {
                bReturn = true;
            }

            return bReturn;
        }

    }
}
