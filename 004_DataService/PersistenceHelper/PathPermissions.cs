/*
 * Bit-flag path permissions whose values combine, so Read plus Upload gives 3.
 */
using System;

namespace WFM.DataService.PersistenceHelper
{
    /// <summary>
    /// Permissions
    /// </summary>
    [Flags]
    public enum PathPermissions
    {
        Read = 1,
        Upload = 2,
        Delete = 4
    }
}
