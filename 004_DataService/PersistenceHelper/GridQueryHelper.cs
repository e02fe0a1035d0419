/*
 * Wraps RelationFactory.GetResults so callers get a materialized IList of T from either a text
 * query or a stored procedure with parameters, plus an optional search text.
 */
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace WFM.DataService.PersistenceHelper
{
   public static class GridQueryHelper
    
    {
        public static IList<T> GetGridResults<T>(DBProvider dbProvider, string query, string searchText) where T : new()
        {
            return RelationFactory.GetResults<T>(dbProvider, typeof(T), query, searchText).ToList();
        }

        /// <summary>
        /// searchText defaults to null here, and ToList runs the query at once instead of deferring
        /// it to the caller's enumeration.
        /// </summary>
        public static IList<T> GetGridResults<T>(DBProvider dbProvider, string storedProc, IDataParameter[] commandParameters, string searchText = null) where T : new()
        {
            return RelationFactory.GetResults<T>(dbProvider, typeof(T), storedProc, commandParameters, searchText).ToList();
        }
    }
}
