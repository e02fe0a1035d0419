/*
 * Notification event choices for a template root and role, stored together in the int EventType as
 * a bitmask. WFStatusChange is bit 1, DataSubmitReject 2, IssueResponded 4, IssueSubmited 8 and
 * SLARiskFail 16. Each getter tests its bit. Each setter sets its bit with OR or clears it with
 * AND NOT, so the other bits stay as they are. Assigning the same value twice has no further
 * effect.
 */
using System.ComponentModel.DataAnnotations;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class TemplateRootNotification
    {

        public string RoleId { get; set; }

        public string CompanyName { get; set; }

        public string RoleName { get; set; }
        /// <summary>
        /// The private bool fields record the last value assigned; the getters read EventType
        /// instead.
        /// </summary>
        private bool _dataSubmitReject;


        /// <summary>
        /// Worked example: starting from 0, setting IssueSubmited and SLARiskFail gives 24, and
        /// then clearing IssueSubmited gives 16.
        /// </summary>
        public int EventType { get; set; }

        public int IsPerson { get; set; }

        /// <summary>
        /// Bit 2; ~2 in the else branch clears only this bit.
        /// </summary>
        public bool DataSubmitReject
        {
            get
            {
                if ((this.EventType & 2) > 0) return true;
                return false;
            }
            set
            {
                _dataSubmitReject = value;
                if (_dataSubmitReject)
                {
                    EventType |= 2;
                }
                else
                {
                    EventType &= ~2;
                }
            }
        }
        private bool _IssueSubmited;
        public bool IssueSubmited
        {
            get
            {
                if ((this.EventType & 8) > 0) return true;
                return false;
            }
            set
            {
                _IssueSubmited = value;
                if (_IssueSubmited)
                {
                    EventType |= 8;
                }
                else
                {
                    EventType &= ~8;
                }
            }
        }

        private bool _IssueResponded;

        public bool IssueResponded
        {
            get
            {
                if ((this.EventType & 4) > 0) return true;
                return false;
            }
            set
            {
                _IssueResponded = value;
                if (_IssueResponded)
                {
                    EventType |= 4;
                }
                else
                {
                    EventType &= ~4;
                }
            }
        }
        private bool _WFStatusChange;

        public bool WFStatusChange
        {
            get
            {
                if ((this.EventType & 1) > 0) return true;
                return false;
            }
            set
            {
                _WFStatusChange = value;
                if (_WFStatusChange)
                {
                    EventType |= 1;
                }
                else
                {
                    EventType &= ~1;
                }
            }
        }
        private bool _SLARiskFail;

        /// <summary>
        /// SLARiskFail is bit 16, the highest bit used here.
        /// </summary>
        public bool SLARiskFail
        {
            get
            {
                if ((this.EventType & 16) > 0) return true;
                return false;
            }
            set
            {
                _SLARiskFail = value;
                if (_SLARiskFail)
                {
                    EventType |= 16;
                }
                else
                {
                    EventType &= ~16;
                }
            }
        }

    }
}
