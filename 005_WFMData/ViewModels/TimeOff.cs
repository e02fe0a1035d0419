/*
 * One person's time-off entry, with a key, a required begin and end date and a description of up
 * to 250 characters. It also holds person, directory and audit fields marked InternalField. IsEdit
 * is computed from EndDate and today's date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class TimeOff
    {
        [Key]
        public int TimeOffID { get; set; }

        [InternalField(true)]
        public string PersonId { get; set; }

        public string UserName { get; set; }

        [InternalField(true)]
        public string DistinguishedName { get; set; }

        [InternalField(true)]
        public int UserType { get; set; }

        [Required]
        public DateTime BeginDate { get; set; }

        [Required]
        public DateTime EndDate { get; set; }

        [StringLength(250, ErrorMessage = "Field length can not be more than 250")]
        public string Description { get; set; }

        [InternalField(false)]
        public string LastUpdatedById { get; set; }

        [InternalField(false)]
        public string LastUpdatedBy { get; set; }

        [InternalField(false)]
        public DateTime LastUpdatedDate { get; set; }

        [InternalField(true)]
        public bool IsTimeOffAdmin { get; set; }

        [InternalField(true)]
        public string DirectoryServiceName { get; set; }



        [InternalField(true)]
        public string RoleId { get; set; }



        [ValueTemplate("Template/EditCommandView")]
        public bool IsEdit
        {
            get
            {
                bool status = false;
                DateTime tDate = DateTime.Now.Date;
                if (EndDate >= tDate)
                {
                    status = true;
                }
                else if (EndDate < tDate)
                {
                    status = false;
                }
                return status;
            }
        }
    }
}
