/*
 * Contract for validating an XML file against an XSD file, with an accompanying error message.
 */
namespace WFM.WebControls
{
    public interface IXMLValidator
    {
        bool ValidateXml(string XMLpath, string XSDPath);
        string ErrorMessage { get; }
    }
}
