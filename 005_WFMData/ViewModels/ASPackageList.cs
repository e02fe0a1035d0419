/*
 * Serializable grid row for a package list. PackageId is the grid key, and two flags are marked as
 * internal fields for selection and editing state.
 */
using System;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    [Serializable]
    public class ASPackageList
    {
        /// <summary>
        /// GridKeyColumn marks PackageId as the row key; all three of its arguments are null.
        /// </summary>
        [GridKeyColumn(null, null, null)]
        public string PackageId { get; set; }

        public string PackageName { get; set; }

        public string GroupName { get; set; }
        [InternalField(false)]
        public bool IsSelected { get; set; }
        [InternalField(false)]
        public bool IsEditable { get; set; }

    }
}
