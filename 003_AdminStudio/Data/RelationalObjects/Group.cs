using System;

namespace AdminStudio.Data.RelationalObjects
{
    /// <summary>Row of cstblGroups: a group of the application catalog; its Properties column holds the group's type.</summary>
    [Serializable]
    public class Group : Relation
    {
        /// <summary>Values of cstblGroups.Properties (the code selects application groups with Properties = 16).</summary>
        public enum GroupType
        {
            /// <summary>
            /// 16 is the Properties value that marks an application group.
            /// </summary>
            GT_APPLICATION = 16
        }

        public Group(DBProvider provider) : base(provider, "cstblGroups", "RowID", true) { }
        public static Group get_Instance(DBProvider provider, int rowId) { return (Group)RelationFactory.LoadOne(provider, typeof(Group), rowId); }

        /// <summary>
        /// RowID is a long while get_Instance takes an int, so rows with IDs above int.MaxValue
        /// cannot be loaded through it.
        /// </summary>
        public long RowID
        {
            get { return L(); }
            set { V(value); }
        }
        public string GroupName
        {
            get { return S(); }
            set { V(value); }
        }
    }
}
