/*
 * Names session entries; members take implicit values from zero in declared order, so reordering
 * them changes each underlying number.
 */
namespace WFM.DataService
{
    /// <summary>
    /// Session Ids 
    /// </summary>
    public enum SessionId
    {
        CompanyId,
        PersonID,
        UserName,
        DirectoryServiceID,
        DistinguishedName,
        UserCompanyName,
        PreventAutoLogon,
        DbProvider,
        ClientOffset,
        IsServicerCompanyUser,
        CompanyLogo
    }
}
