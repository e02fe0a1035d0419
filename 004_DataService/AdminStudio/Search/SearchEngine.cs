/*
 * Finds catalog packages from a list of search criteria and reads the criteria list from an XML
 * file. Execute turns each criterion into one SQL condition: a column of cstblPackage is tested
 * directly, and a column of any other table is tested inside a subquery that yields the PkgRowID_
 * of matching rows. Operator adds each value to the shared parameter list as a numbered parameter,
 * and Typed converts values of non-Text criteria to dates or numbers. The matching RowIDs are then
 * loaded as Package objects. LoadSearchConfiguration is static and runs apart from Execute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using AdminStudio.Data;
using AdminStudio.Data.RelationalObjects;
using AdminStudio.Search.Criteria;

namespace AdminStudio.Search
{
    /// <summary>
    /// Searches the AdminStudio catalog's packages (cstblPackage) by search criteria. A criterion on another
    /// catalog table matches the packages that table's rows belong to (by their PkgRowID_ column).
    /// </summary>
    public class SearchEngine
    {
        /// <summary>
        /// Criterion tables are compared to this name ignoring case, so "CSTBLPACKAGE" also counts
        /// as a direct package condition.
        /// </summary>
        private const string PackageTable = "cstblPackage";
        /// <summary>
        /// Serves the query, the parameter creation in Operator and the package loads in Execute.
        /// </summary>
        private readonly DBProvider dbProvider;

        public SearchEngine(DBProvider provider)
        {
            dbProvider = provider;
        }

        /// <summary>
        /// Reads the search configuration: Category elements (attribute Name) holding Criterion elements, each either
        /// naming a criterion class (attribute Class, e.g. AdminStudio.Search.Criteria.PackageCode) or giving
        /// Title, Table, Column and Type (a CriteriaType name) itself.
        /// </summary>
        /// <returns>the categories (Category) in file order</returns>
        public static ArrayList LoadSearchConfiguration(string configurationFile)
        {
            var categories = new ArrayList();
            // Descendants finds Category elements at any depth. A Category without a Name
            // attribute gets a null name, because casting a missing XAttribute to string yields
            // null.
            foreach (XElement categoryElement in XDocument.Load(configurationFile).Descendants("Category"))
            {
                var category = new Category((string)categoryElement.Attribute("Name"));
                foreach (XElement criterion in categoryElement.Elements("Criterion"))
                {
                    string className = (string)criterion.Attribute("Class");
                    if (!string.IsNullOrEmpty(className))
                    {
                        // The assembly that defines SearchCriteria is searched first, and there a
                        // miss returns null. Type.GetType then throws on an unknown name.
                        // CreateInstance needs a public parameterless constructor, and the cast
                        // throws if the type is not an ISearchCriteria.
                        Type type = typeof(SearchCriteria).Assembly.GetType(className, false) ?? Type.GetType(className, true);
                        category.Add((ISearchCriteria)Activator.CreateInstance(type));
                    }
                    else
                    {
                        // A missing Type attribute falls back to "Text". The name is matched
                        // ignoring case, and an unknown name makes Enum.Parse throw. Missing
                        // Title, Table or Column attributes pass null.
                        category.Add(new ConfiguredCriteria((string)criterion.Attribute("Title"), (string)criterion.Attribute("Table"),
                            (string)criterion.Attribute("Column"), (CriteriaType)Enum.Parse(typeof(CriteriaType), (string)criterion.Attribute("Type") ?? "Text", true)));
                    }
                }
                categories.Add(category);
            }
            return categories;
        }

        /// <summary>Finds the packages matching all (SearchType other than Or) or any (Or) of the criteria.</summary>
        /// <returns>the packages (Package)</returns>
        public ArrayList Execute(ArrayList criteria, SearchType searchType)
        {
            // Holds one condition per criterion, in criteria order. The parameter list is shared
            // with Operator so that parameter names stay unique across all criteria.
            var conditions = new List<string>();
            var parameters = new List<IDataParameter>();
            foreach (ISearchCriteria criterion in criteria)
            {
                // The alias p is the outer package table and t is the subquery's table.
                string column = criterion.Table.Equals(PackageTable, StringComparison.OrdinalIgnoreCase) ? "p." + criterion.Column : "t." + criterion.Column;
                string test = column + " " + Operator(criterion, parameters);
                // Example: a Contains criterion on table T, column C, as the first criterion,
                // becomes "p.RowID IN (SELECT t.PkgRowID_ FROM T t WHERE t.C LIKE @p0)".
                conditions.Add(criterion.Table.Equals(PackageTable, StringComparison.OrdinalIgnoreCase)
                    ? "(" + test + ")"
                    : "p.RowID IN (SELECT t.PkgRowID_ FROM " + criterion.Table + " t WHERE " + test + ")");
            }
            string sql = "SELECT p.RowID FROM " + PackageTable + " p";
            // With no criteria, no WHERE clause is added and every package row is returned.
            if (conditions.Count > 0)
                sql += " WHERE " + string.Join(searchType == SearchType.Or ? " OR " : " AND ", conditions);

            // All ids are read and the reader is disposed before any package is loaded.
            var rowIds = new List<long>();
            using (IDataReader reader = dbProvider.ExecuteDatareader(CommandType.Text, sql, parameters.ToArray()))
            {
                while (reader.Read())
                    rowIds.Add(Convert.ToInt64(reader[0]));
            }
            var packages = new ArrayList();
            foreach (long rowId in rowIds)
            {
                // Ids for which get_Instance returns null are dropped, so the result can be
                // shorter than the id list.
                Package package = Package.get_Instance(dbProvider, rowId);
                if (package != null)
                    packages.Add(package);
            }
            return packages;
        }

        /// <summary>
        /// Returns the SQL operator followed by its parameter placeholders and appends the matching
        /// parameters to the list.
        /// </summary>
        private string Operator(ISearchCriteria criterion, List<IDataParameter> parameters)
        {
            // A null value is searched as an empty string.
            string value = criterion.Value ?? string.Empty;
            Func<object, string> param = v =>
            {
                // The name comes from the current count, so the first parameter of an Execute call
                // is @p0, the next is @p1, and so on.
                string name = "@p" + parameters.Count;
                parameters.Add(dbProvider.CreateParameter(name, v));
                return name;
            };
            switch (criterion.Operator)
            {
                case Comparison.Contains:
                    // Example: the value abc is bound as %abc%, which matches any text containing
                    // abc.
                    return "LIKE " + param("%" + value + "%");
                case Comparison.In:
                    // Example: "a, b,c" with an empty list gives "IN (@p0, @p1, @p2)" bound to a,
                    // b and c. An empty value gives a single empty-string parameter.
                    return "IN (" + string.Join(", ", value.Split(',').Select(v => param(v.Trim()))) + ")";
                case Comparison.LessThan:
                    return "< " + param(Typed(criterion, value));
                case Comparison.GreaterThan:
                    return "> " + param(Typed(criterion, value));
                default:
                    // Every other Comparison value is treated as equality.
                    return "= " + param(Typed(criterion, value));
            }
        }

        /// <summary>
        /// For non-Text criteria a date parse is tried first, then a number parse, both in the
        /// current culture. A value that parses as a date is therefore sent as a DateTime even for
        /// a numeric criterion. Text criteria and unparsable values stay strings.
        /// </summary>
        private static object Typed(ISearchCriteria criterion, string value)
        {
            DateTime date;
            double number;
            if (criterion.Type != CriteriaType.Text && DateTime.TryParse(value, out date)) return date;
            if (criterion.Type != CriteriaType.Text && double.TryParse(value, out number)) return number;
            return value;
        }

        /// <summary>A criterion the search configuration describes itself.</summary>
        private class ConfiguredCriteria : SearchCriteria
        {
            /// <summary>
            /// Sets the base class's fields directly; the class adds no behaviour of its own.
            /// </summary>
            public ConfiguredCriteria(string title, string table, string column, CriteriaType type)
            {
                _title = title;
                _table = table;
                _column = column;
                _criteriaType = type;
            }
        }
    }
}
