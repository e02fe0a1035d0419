/*
 * Backs the form for one directory service connection: host, port, domain, base DN, admin
 * credentials, and the class and attribute names used for groups and users, plus three flags and
 * the service type.
 */
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using WFM.Data.Resources.DirectoryService;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class DirectoryServiceEdit
    {
        public string DirectoryServiceID { get; set; }

        [Required]
        public string DirectoryServiceName { get; set; }
        public string Description { get; set; }

        [Required]
        public string BaseDN { get; set; }

        [Required]
        public string HostName { get; set; }

        [Required]
        public string DomainName { get; set; }

        [Required]
        public string AdminUserName { get; set; }

        [Required]
        public string GroupClass { get; set; }

        [Required]
        public string GroupNameAttribute { get; set; }

        [Required]
        public string GroupMemberAttribute { get; set; }

        [Required]
        public string UserClass { get; set; }

        [Required]
        public string UserNameAttribute { get; set; }

        /// <summary>
        /// HostPort and the three flags are non-nullable ints, so Required alone never rejects
        /// them; an unset value reads as 0.
        /// </summary>
        [Required]
        public int HostPort { get; set; }

        [Required]
        public int SSLFlag { get; set; }

        [Required]
        public int AuthenticateFlag { get; set; }

        [Required]
        public int AnonymousFlag { get; set; }

        public string SelectedDirectoryService { get; set; }
        public WFMEnums.EDirectoryServiceType DirectoryServiceType { get; set; }

        /// <summary>
        /// AdminPassword is required like the other connection fields, so a form posted without it
        /// fails validation even when nothing else changed.
        /// </summary>
        [Required]
        public string AdminPassword { get; set; }
        public string txtTestCon { get; set; }

        public bool IsDeleteAllowed { get; set; }
        public bool isDirectoryServicesExists { get; set; }
    }
}
