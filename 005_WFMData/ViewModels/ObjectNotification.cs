/*
 * Holds notification settings for one template node and person. These are template, major, minor
 * and person ids, an int notification value, a status string, the node type and the user name.
 */
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class ObjectNotification
    {
        public string TemplateID { get; set; }
        public string MajorID { get; set; }
        public string MinorID { get; set; }
        public string PersonID { get; set; }
        public int Notification { get; set; }
        public string NotificaitonStatus { get; set; }
        public string NodeType { get; set; }
        public string UserName { get; set; }

    }
}
