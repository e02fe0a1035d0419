/*
 * Describes one row of the attribute list. The names and alias are shown, and the service Guid and
 * attribute id are tagged internal. A Delete column is rendered through the ShowLinkButton
 * template, with an IsAttributeInUse flag kept beside it.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using WFM.Data.Resources.DirectoryService;
using WFM.CommonHelper.DataAnotation;

namespace WFM.Data.ViewModels
{
    public class DirectoryServiceAttributeList
    {
        public string AttributeName { get; set; }
        public string AttributeAlias { get; set; }
        [InternalField(false)]
        public Guid DirectoryServiceID { get; set; }
        public string DirectoryServiceName { get; set; }
        [InternalField(false)]
        public int AttributeID { get; set; }
        [DisplayName(@"Delete")]
        [ValueTemplate("ShowLinkButton")]
        public string Delete { get; set; }
        [InternalField(false)]
        public bool IsAttributeInUse { get; set; }
    }
}
