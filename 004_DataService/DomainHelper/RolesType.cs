namespace WFM.DataService.DomainHelper
{
    /// <summary>
    /// Role Id from DB
    /// </summary>
    public enum RolesType
    {
        /// <summary>
        /// These values are role ids stored in the database, so renumbering a member would break
        /// existing rows.
        /// </summary>
        None = 0,
        /// <summary>
        /// Each name maps to the role id shown beside it.
        /// </summary>
        WFM = 1,
        AES = 2,
        DAR =3
    }
}
