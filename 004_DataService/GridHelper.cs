/*
 * Persists each person's grid layouts in AMS_USERGRIDLAYOUT as grid-name and layout pairs. Reading
 * maps GridName to each pair's key and GridLayout to its value. Storing replaces a person's whole
 * set: it deletes every row for that person, then inserts one row per pair.
 */
using AdminStudio.Data.Model.RelationalObjects;
using AdminStudio.Data.RelationalObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Web;
using System.Web.Mvc;

namespace WFM.DataService
{
    public class GridHelper : LogicServiceBase<IGridHelper>, IGridHelper
    {
        public IEnumerable<KeyValuePair<string, string>> GetUserGridLayouts(string personid)
        {

            IList<KeyValuePair<string, string>> clsKeyValue = new List<KeyValuePair<string, string>>();
            // The column aliases make the SelectListItem mapper carry GridName in Value and
            // GridLayout in Text.
            string sqlGetGridLayouts = string.Format("SELECT GridName AS VALUE,GridLayout AS Text FROM  AMS_USERGRIDLAYOUT WHERE PersonId = '{0}'", (personid ?? string.Empty).Replace("'", "''"));
            IList<SelectListItem> gridLayouts = GetGridResults<SelectListItem>(sqlGetGridLayouts);
            foreach (var selectitem in gridLayouts)
            {
                clsKeyValue.Add(new KeyValuePair<string, string>(selectitem.Value, selectitem.Text));
            }
            return clsKeyValue;

        }

        public bool StoreUserGridLayouts(IEnumerable<KeyValuePair<string, string>> userLayoutSettings, string personid)
        {
            // Rows are written only if the delete succeeded, so a failed clear leaves the old
            // layouts in place, yet the method still returns true. Duplicate keys in the input
            // each get their own row.
            if (ClearExistingSettings(personid))     // Clear first
            {
                foreach (KeyValuePair<string, string> keyval in userLayoutSettings)
                {
                    StoreGridSettings(personid, keyval.Key, keyval.Value);
                }
            }

            return true;
        }

        private bool StoreGridSettings(string personId, string gridKey, string layoutVal)
        {
            bool isSuccess = true;
            // The insert is positional: values go in as new id, person, grid name and layout, so
            // they follow the table's column order. Single quotes in the layout text become double
            // quotes rather than being doubled, so the stored layout differs from the input
            // wherever it contained one.
            string sqlInsert = string.Format("INSERT INTO AMS_USERGRIDLAYOUT SELECT newid(),'{0}','{1}','{2}'", (personId ?? string.Empty).Replace("'", "''"), (gridKey ?? string.Empty).Replace("'", "''"), layoutVal.Replace("'", "\""));
            dbProvider.ExecuteNonQuery(CommandType.Text, sqlInsert);
            return isSuccess;
        }

        private bool ClearExistingSettings(string personId)
        {
            string sqlInsert = string.Format("DELETE AMS_USERGRIDLAYOUT WHERE PersonId = '{0}'", (personId ?? string.Empty).Replace("'", "''"));
            bool isSuccess = true;

            try
            {
                dbProvider.ExecuteNonQuery(CommandType.Text, sqlInsert);
                
            }
            catch (Exception e)
            {
                // The failure is traced and reported as false instead of being thrown.
                Trace.Write(e.Message);
                isSuccess = false;
            }

            return isSuccess;

        }
    }
}
