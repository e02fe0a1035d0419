/*
 * Exposes a user's active projects, their data groups and each group's data elements in two forms:
 * WorkflowManagerIntegration returns lists of small serializable classes, while ProjectManager
 * returns DataSets with one table each. Every method starts from the same query, all active
 * project ids for the session's servicer company, and matches the requested project id against it,
 * so a project outside that list gives an empty result rather than an error. Both classes depend
 * on an AesSession whose PersonServicerCompanyId was set by AuthenticateUser. Element listings
 * first confirm that the group belongs to the project's template, then attach option lists only
 * for data types 3 to 6.
 */
using System;
using System.Collections.Generic;

using AdminStudio.Public;
using System.Data;
using AdminStudio.Public.WorkflowManager.Exceptions;
using AdminStudio.Public.Session;
using AMSBusinessLayer;
using AdminStudio.Data;

namespace AdminStudio.Public.WorkflowManager
{
    /// <summary>
    /// Project id and contract name, as filled by WorkflowManagerIntegration.GetProjects.
    /// </summary>
    [Serializable]
    public class WFMProject
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Group id and name taken from one of a template's major items.
    /// </summary>
    [Serializable]
    public class WFMDataGroup
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// One minor item of a group; ValidOptions stays null unless its type is one of the
    /// enumerated-list types 3 to 6.
    /// </summary>
    [Serializable]
    public class WFMDataElement
    {
        public string ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Cast straight from the integer DataType, so enum values must match those numbers.
        /// </summary>
        public WFMDataElementType Type { get; set; }
        public bool IsRequired { get; set; }
        public bool IsCondition { get; set; }
        public WFMDataElementOptions[] ValidOptions { get; set; }
    }

    /// <summary>
    /// One allowed value of an enumerated element, paired with the id of its text entry.
    /// </summary>
    [Serializable]
    public class WFMDataElementOptions
    {
        public string ID { get; set; }
        public string Value { get; set; }
    }   

    /// <summary>
    /// WorkflowManagerIntegration
    /// </summary>
    [Serializable]
    public class WorkflowManagerIntegration
    {
        /// <summary>
        /// Supplies the provider and servicer company id for every query; this class does not check
        /// the session's token.
        /// </summary>
        AesSession _aesSession = null;


        /// <summary>
        /// WorkflowManagerIntegration Constructor
        /// </summary>
        /// <param name="aesSession"></param>
        public WorkflowManagerIntegration(AesSession aesSession)
        {
            _aesSession = aesSession;
        }

        //****************************************************************************************
        // Project related APIs
        //****************************************************************************************

        /// <summary>
        /// Gets all the active projects on a provided AES environment for a logged in user.
        /// </summary>
        public List<WFMProject> GetProjects()
        {
            List<WFMProject> projects = new List<WFMProject>();

            // Active project ids for the servicer company; each id then loads a full Project to
            // read its id and contract name, so cost grows with the number of projects.
            string[] contracts = (string[])AMSBusinessLayer.ProjectManager.GetAllProjects(_aesSession.Provider, _aesSession.PersonServicerCompanyId, AMSBusinessLayer.ProjectManager.EProjectStatusFilter.Active).ToArray(typeof(string));

            foreach (string contract in contracts)
            {
                Project project = new Project(_aesSession.Provider, contract);

                WFMProject data = new WFMProject();

                data.ID = project.ProjectID;
                data.Name = project.ContractName;

                projects.Add(data);
            }

            return projects;
        }

        /// <summary>
        /// Gets groups of data elements stored for given project
        /// </summary>
        public List<WFMDataGroup> GetDataGroups(string projectID, bool returnOnlyRequestSubmissionGroups)
        {
            List<WFMDataGroup> result = new List<WFMDataGroup>();

            string[] contracts = (string[])AMSBusinessLayer.ProjectManager.GetAllProjects(_aesSession.Provider, _aesSession.PersonServicerCompanyId, AMSBusinessLayer.ProjectManager.EProjectStatusFilter.Active).ToArray(typeof(string));

            foreach (string contract in contracts)
            {
                // Exact, case-sensitive match; when no active id matches, the list stays empty.
                if (contract.Equals(projectID))
                {
                    Project project = new Project(_aesSession.Provider, contract);
                    List<DataMajorItem> majorItems = project.Template.GetDataMajorItems2();

                    foreach (DataMajorItem majorItem in majorItems)
                    {
                        // With the flag set, groups whose UsedByWF equals 1 are skipped; with it
                        // clear, every group is returned. The single & evaluates both sides, which
                        // gives the same result as && here.
                        if (majorItem.UsedByWF == 1 & returnOnlyRequestSubmissionGroups)
                            continue;

                        WFMDataGroup group = new WFMDataGroup();

                        group.ID = majorItem.DataMajorItemID;
                        group.Name = majorItem.DataMajorItemName;

                        result.Add(group);
                    }
                }
            }

            return result;
        }

        public List<WFMDataElement> GetDataGroupElements(string projectID, string dataGroupID)
        {
            List<WFMDataElement> result = new List<WFMDataElement>();

            string[] contracts = (string[])AMSBusinessLayer.ProjectManager.GetAllProjects(_aesSession.Provider, _aesSession.PersonServicerCompanyId, AMSBusinessLayer.ProjectManager.EProjectStatusFilter.Active).ToArray(typeof(string));

            foreach (string contract in contracts)
            {
                if (contract.Equals(projectID))
                {
                    Project project = new Project(_aesSession.Provider, contract);
                    


                    // Skips the project when the group id is not one of its template's major
                    // items, so asking for a group from another project returns nothing.
                    if (!project.Template.GetDataMajorItems2().Exists(m => m.DataMajorItemID == dataGroupID))
                        continue;

                    // The group is loaded by id directly once membership has been confirmed.
                    DataMajorItem majorItem = new DataMajorItem(dataGroupID, _aesSession.Provider);
                    List<DataMinorItem> minorItems = majorItem.GetDataMinorItems2();

                    foreach (DataMinorItem minorItem in minorItems)
                    {
                        WFMDataElement element = new WFMDataElement();

                        element.ID = minorItem.DataMinorItemID;
                        element.Name = minorItem.DataMinorItemDesc;
                        element.Type = (WFMDataElementType)minorItem.DataType;
                        // Any non-zero flag counts as true, e.g. Required 2 gives IsRequired true
                        // and 0 gives false.
                        element.IsRequired = minorItem.Required == 0 ? false : true;
                        element.IsCondition = minorItem.IsCondition == 0 ? false : true;

                        if(minorItem.DataType == 3 || //EnumList Single Response
                           minorItem.DataType == 4 || //EnumList Colon Separated
                           minorItem.DataType == 5 || //EnumList Preceeding Values
                           minorItem.DataType == 6)   //EnumList Multiple Response
                        {
                            List<DataMinorItemText> validOptions = minorItem.GetDataMinorItemText2();
                            // The array is sized to the option count and filled in list order
                            // through index j.
                            element.ValidOptions = new WFMDataElementOptions[validOptions.Count];

                            int j = 0;
                            foreach (DataMinorItemText validOption in validOptions)
                            {
                                WFMDataElementOptions option = new WFMDataElementOptions();
                         
                                option.ID = validOption.DataMinorItemTextID;
                                option.Value = validOption.MinorItemText;

                                element.ValidOptions[j] = option;

                                j++;
                            }
                        }

                        result.Add(element);
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    ///  Project Manager
    /// </summary>
    [Serializable]
    public class ProjectManager
    {
        AesSession _aesSession = null;

        /// <summary>
        /// ProjectManager Constructor
        /// </summary>
        /// <param name="aesSession"></param>
        public ProjectManager(AesSession aesSession)
        {
            _aesSession = aesSession;
        }

        //****************************************************************************************
        // Project related APIs
        //****************************************************************************************

        /// <summary>
        /// Gets all the active projects on a provided AES environment for a logged in user.
        /// </summary>
        public DataSet GetProjects()
        {
            // Projects and groups share the column names ID and Value, so one consumer can bind
            // either table.
            DataSet dataSet = new DataSet("dsProject");
            DataTable dataTable = new DataTable("dtProject");
            {
                dataTable.Columns.Add(new DataColumn("ID"));
                dataTable.Columns.Add(new DataColumn("Value"));
            }

            string[] contracts = (string[])AMSBusinessLayer.ProjectManager.GetAllProjects(_aesSession.Provider, _aesSession.PersonServicerCompanyId, AMSBusinessLayer.ProjectManager.EProjectStatusFilter.Active).ToArray(typeof(string));

            foreach (string contract in contracts)
            {
                Project project = new Project(_aesSession.Provider, contract);

                DataRow dataRow = dataTable.NewRow();
                dataRow["ID"] = project.ProjectID;
                dataRow["Value"] = project.ContractName;
                dataTable.Rows.Add(dataRow);
            }

            dataSet.Tables.Add(dataTable);

            return dataSet;
        }

        /// <summary>
        /// Gets groups of data elements stored for given project
        /// </summary>
        public DataSet GetDataGroups(string projectID, bool returnOnlyRequestSubmissionGroups)
        {
            DataSet dataSet = new DataSet("dsDataGroup");
            DataTable dataTable = new DataTable("dtDataGroup");
            {
                dataTable.Columns.Add(new DataColumn("ID"));
                dataTable.Columns.Add(new DataColumn("Value"));
            }

            string[] contracts = (string[])AMSBusinessLayer.ProjectManager.GetAllProjects(_aesSession.Provider, _aesSession.PersonServicerCompanyId, AMSBusinessLayer.ProjectManager.EProjectStatusFilter.Active).ToArray(typeof(string));

            foreach (string contract in contracts)
            {
                if (contract.Equals(projectID))
                {
                    Project project = new Project(_aesSession.Provider, contract);
                    List<DataMajorItem> majorItems = project.Template.GetDataMajorItems2();

                    foreach (DataMajorItem majorItem in majorItems)
                    {
                        // Same skip rule as WorkflowManagerIntegration.GetDataGroups.
                        if (majorItem.UsedByWF == 1 & returnOnlyRequestSubmissionGroups)
                            continue;

                        DataRow dataRow = dataTable.NewRow();
                        dataRow["ID"] = majorItem.DataMajorItemID;
                        dataRow["Value"] = majorItem.DataMajorItemName;
                        dataTable.Rows.Add(dataRow);
                    }
                }
            }

            dataSet.Tables.Add(dataTable);

            return dataSet;
        }

        public DataSet GetDataGroupElements(string projectID, string dataGroupID)
        {
            DataSet dataSet = new DataSet("dsDataElement");
            DataTable dataTable = new DataTable("dtDataElement");
            {
                dataTable.Columns.Add(new DataColumn("ID"));
                dataTable.Columns.Add(new DataColumn("Value"));
                dataTable.Columns.Add(new DataColumn("DataType"));
                dataTable.Columns.Add(new DataColumn("IsRequired"));
                dataTable.Columns.Add(new DataColumn("IsCondition"));
                dataTable.Columns.Add(new DataColumn("ValidValues"));
            }

            string[] contracts = (string[])AMSBusinessLayer.ProjectManager.GetAllProjects(_aesSession.Provider, _aesSession.PersonServicerCompanyId, AMSBusinessLayer.ProjectManager.EProjectStatusFilter.Active).ToArray(typeof(string));

            foreach (string contract in contracts)
            {
                if (contract.Equals(projectID))
                {
                    Project project = new Project(_aesSession.Provider, contract);


                    // Same membership check as the list form: a group outside this project's
                    // template adds no rows.
                    if (!project.Template.GetDataMajorItems2().Exists(m => m.DataMajorItemID == dataGroupID))
                        continue;

                    DataMajorItem majorItem = new DataMajorItem(dataGroupID, _aesSession.Provider);
                    List<DataMinorItem> minorItems = majorItem.GetDataMinorItems2();

                    foreach (DataMinorItem minorItem in minorItems)
                    {
                        DataRow dataRow = dataTable.NewRow();
                        dataRow["ID"] = minorItem.DataMinorItemID;
                        dataRow["Value"] = minorItem.DataMinorItemDesc;
                        // Unlike the list form, DataType, IsRequired and IsCondition stay as the
                        // raw numbers.
                        dataRow["DataType"] = minorItem.DataType;
                        dataRow["IsRequired"] = minorItem.Required;
                        dataRow["IsCondition"] = minorItem.IsCondition;
                        if (
                            minorItem.DataType == 3 ||              //EnumList Single Response
                            minorItem.DataType == 4 ||              //EnumList Colon Separated
                            minorItem.DataType == 5 ||              //EnumList Preceeding Values
                            minorItem.DataType == 6               //EnumList Multiple Response
                            )
                        {
                            List<DataMinorItemText> validOptions = minorItem.GetDataMinorItemText2();
                            string[] validValues = new string[validOptions.Count];

                            int j = 0;
                            foreach (DataMinorItemText validOption in validOptions)
                            {
                                // Each option becomes "id~text" and the options are joined with
                                // "|"; options (a1, "Yes") and (a2, "No") give "a1~Yes|a2~No", and
                                // an enumerated item with no options gives an empty string.
                                string validValue = string.Format("{0}~{1}", validOption.DataMinorItemTextID, validOption.MinorItemText);

                                validValues[j] = validValue;
                                j++;
                            }
                            dataRow["ValidValues"] = String.Join("|", validValues);
                        }
                        else
                        {
                            dataRow["ValidValues"] = null;
                        }
                        dataTable.Rows.Add(dataRow);

                    }
                }
            }

            // The table is added after filling, so an unmatched project or group still returns a
            // table with all columns and no rows.
            dataSet.Tables.Add(dataTable);

            return dataSet;
        }
    }
}
