/*
 * Validates an XML file against an XSD schema. Schema errors reach ValidationCallBack, which
 * appends their messages; reader exceptions replace the message. Both fields only ever move toward
 * failure, so a reused instance keeps earlier failures and messages.
 */
namespace WFM.WebControls
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Schema;


    public class XmlValidator : IXMLValidator
    {
        #region Private attributes

        private bool _ISXmlvalid = true;
        private string _ErrorMessage = String.Empty;

        #endregion

        #region Zugriffmethoden

        public string ErrorMessage
        {
            get { return _ErrorMessage; }
        }

        #endregion

        #region Public Operations

        public bool ValidateXml(string XMLpath,string XSDPath)
        {
            // Exit if file doesn't exist
            if (File.Exists(XMLpath))
            {

                // Declare objects to read the XML correctly
                XmlReader XmlVr = null;
                XmlReaderSettings XmlSc = new XmlReaderSettings { ValidationType = ValidationType.Schema };
                XmlSc.Schemas.Add("", XSDPath);

                // Get XML into the reader (Mono's XmlValidatingReader does not apply a schema without target namespace)
                XmlSc.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
                // Setting XmlResolver to null stops the reader from resolving external resources
                // referenced by the XML.
                XmlVr = XmlReader.Create(new XmlTextReader(XMLpath) { XmlResolver = null }, XmlSc);

                try
                {
                    // Try and validate it
                    while (XmlVr.Read())
                    {
                        // Validation errors are collected by the ValidationEventHandler
                    }
                }
                catch (Exception ex)
                {
                    // An exception such as malformed XML overwrites any collected validation
                    // messages instead of appending to them.
                    _ErrorMessage = ex.Message;
                    _ISXmlvalid = false;
                }
                finally
                {
                    XmlVr.Close();
                }
            }

            return _ISXmlvalid;
        }

        #endregion

        #region Private Methods

        private void ValidationCallBack(object sender, System.Xml.Schema.ValidationEventArgs args)
        {
            // Messages are concatenated with no separator between them.
            _ErrorMessage = _ErrorMessage + args.Message;
            _ISXmlvalid = false;
        }

        #endregion

    }
}
