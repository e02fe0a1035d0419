/*
 * Holds one integration error: receipt id, serial number, error text and result message.
 */
namespace WFM.Data.ViewModels
{
    public class ASIntegrationErrorDetails
    {
        public string ReceiptId { get; set;}
        public int  SerialNo { get; set; }
        public string ErrorText { get; set; }
        public string ResultMessage { get; set; }
    }
}
