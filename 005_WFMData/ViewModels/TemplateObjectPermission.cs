/*
 * Permission and notification settings for one company and role on a template item.
 * PermissionValue takes a one-letter code and sets the View and Edit flags from it, and
 * GetPermission turns those flags back into a letter. Four notification flags share the int
 * NotificationEvent as a bitmask: Initiated is 1, RollBack 2, EditNotification 4 and Completed 8.
 * The flag getters test their bit in NotificationEvent.
 */
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class TemplateObjectPermission
    {
        /// <summary>
        /// Backing field for PermissionValue.
        /// </summary>
        private string _permissinValue;
        public bool inHerit;
        /// <summary>
        /// Running total of the notification bits set through the flag setters; it starts at 0.
        /// </summary>
        private int _NotificaitonEvent;
        public string CompanyId { get; set; }
        public string RoleId { get; set; }
        public string CompanyName { get; set; }
        public string RoleName { get; set; }
        public string ItemId { get; set; }
        public string PermissionValue
        {
            get { return _permissinValue; }
            // The setter stores the code and updates View and Edit: "W" sets both true, "R" sets
            // View only, and "N" sets neither. Any other value, including null, is stored but
            // leaves View and Edit unchanged.
            set
            {
                _permissinValue = value;
                switch (_permissinValue)
                {
                    case "W":
                        this.Edit = true;
                        this.View = true;
                        break;
                    case "R":
                        this.Edit = false;
                        this.View = true;
                        break;
                    case "N":
                        this.Edit = false;
                        this.View = false;
                        break;
                 
                }
            }
        }

        /// <summary>
        /// The getter is true when ItemId is non-empty. The setter writes the public field inHerit,
        /// which the getter does not read.
        /// </summary>
        public bool IsInHerited
        {
            get
            {
                if (!(string.IsNullOrEmpty(ItemId)))
                {
                    return true;
                }
                return false;
            }
            set
            {
                inHerit = value;
            }
        }
        /// <summary>
        /// Edit takes precedence: Edit true gives "W" whatever View is, View alone gives "R", and
        /// neither gives "N". So "W", "R" and "N" round-trip through PermissionValue.
        /// </summary>
        public string GetPermission()
        {
            if (!this.View && !this.Edit)
            {
                return 'N'.ToString();
            }
            else
            {
                if (this.Edit)
                {
                    return 'W'.ToString();
                }
                else
                {
                    if (this.View)
                    {
                        return 'R'.ToString();
                    }
                    else
                    {
                        return 'N'.ToString();
                    }

                }

            }
        }
        public bool View { get; set; }
        public bool Edit { get; set; }
        public int NotificationEvent { get; set; }
        public bool Initiated
        {
            get
            {
                if ((this.NotificationEvent & 1) > 0) return true;
                return false;
            }
            // Assigning true adds this bit to the private total and copies the total into
            // NotificationEvent; assigning false changes nothing. For example, setting Initiated
            // then Completed gives 1 and then 9, and both getters read true from 9.
            set
            {
                if (value)
                {
                    _NotificaitonEvent += 1;
                    this.NotificationEvent = _NotificaitonEvent;
                }
            }
        }
        public bool RollBack
        {

            get
            {
                if ((this.NotificationEvent & 2) > 0) return true;
                return false;
            }
            set
            {
                if (value)
                {
                    _NotificaitonEvent += 2;
                    this.NotificationEvent = _NotificaitonEvent;
                }
            }
        }
        public bool EditNotification
        {

            get
            {
                if ((this.NotificationEvent & 4) > 0) return true;
                return false;
            }
            set
            {
                if (value)
                {
                    _NotificaitonEvent += 4;
                    this.NotificationEvent = _NotificaitonEvent;
                }
            }
        }

        /// <summary>
        /// Completed reads bit 8; its setter adds 8 to the total in the same way as the other
        /// flags.
        /// </summary>
        public bool Completed
        {
            get
            {
                if ((this.NotificationEvent & 8) > 0) return true;
                return false;
            }
            set
            {
                if (value)
                {
                    _NotificaitonEvent += 8;
                    this.NotificationEvent = _NotificaitonEvent;
                }
            }
        }
        public int SubCount { get; set; }
        /// <summary>
        /// IsPersonPermission is held as an int.
        /// </summary>
        public int IsPersonPermission { get; set; }
        public int MajorMinorType { get; set; }
        public string PersonId { get; set; }
        public bool isLocked { get; set; }

    }


}
