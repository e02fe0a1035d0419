using System;
using System.Collections;
using System.Data;
using System.Text.RegularExpressions;
using AdminStudio.Data;
using AdminStudio.Trace;

namespace AdminStudio.Mail
{
    public class AMSTokenHelper
    {
        private DBProvider m_oDbProvider;

        private string _applicationID = "";
        private string _applicationItemID = "";
        private string _issueID = "";

        /// <summary>
        /// Tokens look like %%#name#%%. The name is one or more characters that are neither % nor
        /// #, so tokens cannot nest, and each delimiter is three characters long.
        /// </summary>
        private string _regEx = "%%#([^%%#])+#%%";

        /// <summary>
        /// Maps a bare token name to its resolved value for the life of this instance. Hashtable
        /// returns null for absent keys, and the cache checks rely on that.
        /// </summary>
        private Hashtable _processedTokensData = new Hashtable(30);

        public AMSTokenHelper(DBProvider dbProvider, string applicationID)
        {
            m_oDbProvider = dbProvider;
            _applicationID = applicationID;
            _applicationItemID = Convert.ToString(m_oDbProvider.GetZeroGuid());
            // The issue ID has no setter, so the logical-table query gets the zero GUID for its
            // {2} placeholder.
            _issueID = Convert.ToString(m_oDbProvider.GetZeroGuid());
        }


        /// <summary>
        /// GUID of Application that's about to be pushed
        /// </summary>
        public string ApplicationID
        {
            get { return _applicationID; }
            set { _applicationID = value; }
        }

        /// <summary>
        /// GUID of Applciation Item that this metadata belongs to
        /// </summary>
        public string ApplicationItemID
        {
            get { return _applicationItemID; }
            set { _applicationItemID = value; }
        }

        public string ReplaceTokens(string originalText)
        {

            string strResult = originalText;

            try
            {
                bool bResult = false;


                // do-while loop that processes all tokens until no tokens are found
                do
                {
                    // Each pass rescans the whole text, so tokens inside a substituted value are
                    // expanded too. Unresolved tokens become their bare name, which no longer
                    // matches, so the loop can end.
                    Regex re = new Regex(_regEx, RegexOptions.Compiled | RegexOptions.IgnoreCase);

                    // Find the token
                    Match tokenMatch = re.Match(strResult);
                    bResult = tokenMatch.Success; // No tokens left in the text, get out of the processing loop 

                    if (!bResult)
                        break; // No more tokens left to process

                    // Process token from the most outside, starting with the most leftmost.
                    strResult = ProcessToken(strResult, Convert.ToString(tokenMatch.Groups[0]), tokenMatch.Groups[0].Index);

                } while (bResult);
            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError("Error while parsing tokens: " + ex.ToString());
            }
            // On an exception, the text is returned with the replacements made so far.
            return strResult;

        }

        private string ProcessToken(string newText, string CurrentToken, int CurrentTokenIndex)
        {
            string NewText = newText;
            string strToken = CurrentToken; // We need to mark where the token ends in text
            try
            {
                // Trim DTEXT off
                CurrentToken = CurrentToken.Substring(3, CurrentToken.Length - 6);
                // Strips three characters from each end, so "%%#Name#%%" (10 chars) becomes
                // Substring(3, 4) = "Name". The bare name is both the fallback value and the cache
                // key.
                string resultValue = CurrentToken;
                //Check if the token's value was already looked up
                if (_processedTokensData[CurrentToken] != null)
                    resultValue = Convert.ToString(_processedTokensData[CurrentToken]);
                else
                {
                    // Find the result for it
                    if (!LogicalTableField(ref resultValue)) // This is a logical table token, it is processed inside LogicalTableField method call
                        resultValue = GetAppMetadataFieldValue(CurrentToken);
                    // Cache the looked-up value
                    if (_processedTokensData[CurrentToken] == null)
                        _processedTokensData[CurrentToken] = resultValue;
                }

                // Put the token value into the content text
                NewText = newText.Substring(0, CurrentTokenIndex) + resultValue + newText.Substring(CurrentTokenIndex + strToken.Length);
                newText = NewText;
            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError(string.Format("Error while parsing token '{0}': {1}", CurrentToken, ex.ToString()));
            }
            // On failure, the text comes back unchanged.
            return NewText;
        }

        private bool LogicalTableField(ref string resultValue)
        {
            bool found = false;

            IDataReader idr = null;

            try
            {
                // Doubling single quotes keeps the value inside the SQL string literal.
                string strSQL = string.Format("SELECT chEmailQuery FROM AMS_CViews_Fields WHERE DATALENGTH([chEmailQuery]) > 0 AND [chEmailField] = '{0}'", (resultValue ?? "").Replace("'", "''"));
                idr = m_oDbProvider.ExecuteDatareader(CommandType.Text, strSQL);

                if (idr.Read())
                {
                    string resultQuery = Convert.ToString(idr[0]);
                    // The first reader is closed before the stored query runs. The finally block
                    // closes whichever reader was opened last.
                    if (idr != null)
                        idr.Close();

                    // Modify the query and compose the token value
                    resultQuery = string.Format(resultQuery, (ApplicationID ?? "").Replace("'", "''"), (ApplicationItemID ?? "").Replace("'", "''"), (_issueID ?? "").Replace("'", "''"));
                    // The stored query is a format string: {0} is the application ID, {1} is the
                    // application item ID, and {2} is the issue ID.
                    idr = m_oDbProvider.ExecuteDatareader(CommandType.Text, resultQuery);

                    if (idr.Read())
                    {
                        resultValue = Convert.ToString(idr[0]);
                        // Only the first column of the first row is used. With no row, false is
                        // returned and the caller falls back to the metadata lookup.
                        found = true;
                    }
                }
            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError(string.Format("Exception {0}", ex.ToString()));
            }
            finally
            {
                if (idr != null)
                    idr.Close();
            }

            return found;

        }

        private string GetAppMetadataFieldValue(string resultValue)
        {

            // Returned as-is when no row matches or the query throws.
            string retValue = resultValue;

            string result = resultValue.Replace("'", "''");

            IDataReader idr = null; ;

            try
            {
                string strQueryForAppItemsByIssue = "SELECT DataText FROM AMS_ApplicationItem WHERE ApplicationID = '{0}' AND ItemID IN (SELECT DataMinorItemID FROM AMS_DataMinorItemTpl WHERE DataMinorItemDesc = '" + result + "')";
                idr = m_oDbProvider.ExecuteDatareader(CommandType.Text, string.Format(strQueryForAppItemsByIssue, (ApplicationID ?? "").Replace("'", "''")));

                if (idr != null && idr.Read())
                {
                    retValue = Convert.ToString(idr[0]);
                }
            }
            catch (Exception ex)
            {
                WebTrace.Instance.LogError(string.Format("Exception {0}", ex.ToString()));
            }
            finally
            {
                if (idr != null)
                    idr.Close();
            }
            return retValue;
        }

    }
}
