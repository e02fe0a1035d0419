/*
 * Declares numeric codes for company roles and for kinds of data element; CompanyType tells
 * servicer companies from requester companies.
 */
using System;

namespace AdminStudio.Public.WorkflowManager
{
    #region CompanyType Enumeration
    public enum CompanyType
    {
        Servicer = 1,
        Requester = 2
    };
    #endregion

    /// <summary>
    /// Internal list whose names and values match WFMDataElementType one to one, from 1 to 14, so
    /// an integer cast between the two keeps the same kind.
    /// </summary>
    enum DataType
    {
        SingleLineText = 1,
        MultiLineText = 2,
        SingleSelection = 3,
        MultiSelection = 4,
        CheckBox = 5,
        Radio = 6,
        DocumentUpload = 7,
        ApplicationUpload = 8,
        DependencyUpload = 9,
        Date = 10,
        FileUpload = 11,
        ADItem = 12,
        DynaPick = 13,
        DBDriven = 14
    }

    /// <summary>
    /// Determines what Data elements can be saved
    /// </summary>
    [Serializable]
    public enum WFMDataElementType
    {
        SingleLineText = 1,
        MultiLineText = 2,
        SingleSelection = 3,
        MultiSelection = 4,
        CheckBox = 5,
        Radio = 6,
        DocumentUpload = 7,
        ApplicationUpload = 8,
        DependencyUpload = 9,
        Date = 10,
        FileUpload = 11,
        ADItem = 12,
        DynaPick = 13,
        DBDriven = 14
    }
}
