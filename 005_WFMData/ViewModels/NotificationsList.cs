using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    /// <summary>A row of MyNotifications' table: one notification of the user and whether it is on.</summary>
    public class NotificationsList
    {
        public string NotificationObject { get; set; }
        public string Event { get; set; }
        public bool State { get; set; }
        public string Comment { get; set; }
        public string ProjectName { get; set; }
        /// <summary>
        /// The internal fields match NotificationItems' members, so a row maps onto one field for
        /// field, with State becoming Status.
        /// </summary>
        [InternalField(false)]
        public string ObjectID { get; set; }
        [InternalField(false)]
        public int ObjectType { get; set; }
        [InternalField(false)]
        public int EventType { get; set; }
        [InternalField(false)]
        public string SourceRowID { get; set; }
        [InternalField(false)]
        public bool Inherited { get; set; }
        [InternalField(false)]
        public bool IsVirtual { get; set; }
    }

    /// <summary>A notification the user switches on (Status true) or off.</summary>
    public class NotificationItems
    {
        public int ObjectType { get; set; }
        public int EventType { get; set; }
        public string ObjectID { get; set; }
        public bool Status { get; set; }
        public string SourceRowID { get; set; }
        public bool Inherited { get; set; }
        public bool IsVirtual { get; set; }
    }
}
