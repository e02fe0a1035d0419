using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace AdminStudio.Reporting.Definition.Reader
{
    /// <summary>A report the AdminStudio Application Catalog defines, with the group it is listed under.</summary>
    public class AdminStudioReport
    {
        public string ReportName { get; set; }
        public string SubGroup { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Equality ignores case and Description. Two entries with the same name and subgroup count
        /// as the same report.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as AdminStudioReport;
            return other != null && string.Equals(ReportName, other.ReportName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(SubGroup, other.SubGroup, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Uses the same case-insensitive comparer as Equals and treats null as "", so equal
            // reports hash alike in sets and Distinct.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(ReportName ?? "") ^ StringComparer.OrdinalIgnoreCase.GetHashCode(SubGroup ?? "");
        }
    }

    /// <summary>
    /// Reads the Application Catalog's report definition file: Report elements (attribute Name, optional
    /// SubGroup and Description) inside Group elements (attribute Name), which may nest; a Report inside
    /// a Report is one of its sub-reports.
    /// </summary>
    public class AdminStudioReportDefinitionReader
    {
        private readonly string definitionFile;
        private readonly string groupName;

        /// <param name="definitionFile">path of the report definition XML file</param>
        /// <param name="groupName">only the reports of this group; empty for all</param>
        public AdminStudioReportDefinitionReader(string definitionFile, string groupName)
        {
            this.definitionFile = definitionFile;
            this.groupName = groupName;
        }

        /// <summary>The reports that are not sub-reports of another report.</summary>
        public IEnumerable<AdminStudioReport> GetTopLevelReports()
        {
            // The file is read again on every call; nothing is cached.
            XDocument doc = XDocument.Load(definitionFile);
            // Matching on LocalName accepts elements in any XML namespace. A Report nested at any
            // depth inside another Report is left out as a sub-report.
            return doc.Descendants().Where(e => e.Name.LocalName == "Report" && !e.Ancestors().Any(a => a.Name.LocalName == "Report"))
                .Select(e => new AdminStudioReport
                {
                    ReportName = (string)e.Attribute("Name"),
                    SubGroup = (string)e.Attribute("SubGroup") ?? e.Ancestors().Where(a => a.Name.LocalName == "Group").Select(a => (string)a.Attribute("Name")).FirstOrDefault(),
                    Description = (string)e.Attribute("Description")
                })
                .Where(r => !string.IsNullOrEmpty(r.ReportName) && (string.IsNullOrEmpty(groupName) || string.Equals(r.SubGroup, groupName, StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }
    }
}
