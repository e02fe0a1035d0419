/*
 * Holds an owner's id, marked as the data-annotation key, plus first and last name.
 */
using System.ComponentModel.DataAnnotations;


namespace WFM.Data.ViewModels
{
    public class DarOwner
    {
        [Key]
        public string OwnerID { get; set; }       
        public string OwnerFName { get; set; }
        public string OwnerLName { get; set; }
    }
}
