/*
 * Builds the navigation bar model by merging an optional extension navigation XML file into the
 * default one and deserializing the result into WFMNav. The three paths are fixed at construction.
 * IsValid checks only the extension file against the XSD and keeps the validator's message in
 * ValidationErrors. GetNavBar does not call IsValid. It appends the SubItem children of each
 * extension Main to the default Main whose Name matches, ignoring ASCII case. An extension Main
 * with no match is added whole. Any failure is logged and yields null.
 */
using AdminStudio.Trace;
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
namespace WFM.WebControls
{
    public class NavExtension : INavExtension
    {
        public string ValidationErrors { get { return _validationErrors; } }
        private string _validationErrors = string.Empty;
        public string _DefaultNavPath = string.Empty;
        public string _ExtNavPath = string.Empty;
        public string _xsdPath = string.Empty;
        string ErrorReason = string.Empty;
        public NavExtension(string defaultNavPath, string extNavPath, string xsdPath)
        {
            _DefaultNavPath = defaultNavPath;
            _ExtNavPath = extNavPath;
            _xsdPath = xsdPath;
        }
        /// <summary>
        /// Validates the extension file at _ExtNavPath, not the default file, and replaces
        /// ValidationErrors on every call.
        /// </summary>
        public bool IsValid()
        {
            return IsValid(_xsdPath, _ExtNavPath);
        }
        private bool IsValid(string xsdPath, string XMLPath)
        {
            IXMLValidator objValidator = new XmlValidator();
            // Arguments go in XML-then-schema order, which is the reverse of the private method's
            // parameters.
            bool isXmlValid = objValidator.ValidateXml(XMLPath,xsdPath);
            _validationErrors=objValidator.ErrorMessage;
            return isXmlValid;
        }
        /// <summary>
        /// Builds an XPath string literal, because XPath 1.0 has no escape character. The value is
        /// wrapped in whichever quote it lacks. A value with both quote kinds becomes a concat
        /// call. For example, a'b"c becomes concat('a',"'",'b"c').
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (!value.Contains("'")) { return "'" + value + "'"; }
            if (!value.Contains("\"")) { return "\"" + value + "\""; }
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
        public WFMNav GetNavBar()
        {
            System.Xml.XmlDocument _extNav = null;
            WFMNav _youlink = null;
            System.Xml.XmlDocument _defaultNav = new System.Xml.XmlDocument();
            try
            {
                _defaultNav.Load(_DefaultNavPath);
                // When the extension file is absent, the default document is deserialized
                // unchanged.
                if (File.Exists(_ExtNavPath))
                {
                    try
                    {
                        _extNav = new System.Xml.XmlDocument();
                        _extNav.Load(_ExtNavPath);
                    }
                    catch (Exception _logEx)
                    {
                        // A load failure is logged here and the merge below still runs.
                        WebTrace.Instance.LogError("Error while loading Navbar", _logEx);
                    }

                    XmlNodeList defMainList = _defaultNav.SelectNodes("/WFM.Nav/Main");
                    XmlNodeList extMainList = _extNav.SelectNodes("/WFM.Nav/Main");
                    foreach (XmlNode extMainChild in extMainList)
                    {
                        // Main elements without children are skipped.
                        if (extMainChild.HasChildNodes)
                        {
                            // The extension name is lowercased so it can be compared with the
                            // default names, which the translate call in XPath lowercases (A–Z
                            // only).
                            string name = (extMainChild.SelectSingleNode("Name")).InnerText.ToLower();
                            if (_defaultNav.SelectNodes("/WFM.Nav/Main/Name[translate(text(),'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz') =" + ToXPathLiteral(name) + "]").Count > 0)
                            {
                                XmlNodeList subNodes = extMainChild.SelectNodes("SubItem");
                                foreach (XmlNode SubItem in subNodes)
                                {
                                    // ImportNode makes a deep copy owned by the default document,
                                    // which AppendChild requires for nodes from another document.
                                    // If several default Mains share the name, SelectSingleNode
                                    // picks the first.
                                    System.Xml.XmlNode currMainNode = _defaultNav.SelectSingleNode("/WFM.Nav/Main/Name[translate(text(),'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')=" + ToXPathLiteral(name) + "]").OwnerDocument.ImportNode(SubItem, true);
                                    // The copied SubItem goes after the existing children of the
                                    // matching Main.
                                    _defaultNav.SelectSingleNode("/WFM.Nav/Main/Name[translate(text(),'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')=" + ToXPathLiteral(name) + "]").ParentNode.AppendChild(currMainNode);
                                }
                            }
                            else
                            {
                                // An unmatched Main is copied and appended to the parent of the
                                // first default Main, placing it after the existing entries.
                                System.Xml.XmlNode newMainNode = _defaultNav.SelectSingleNode("/WFM.Nav/Main").OwnerDocument.ImportNode(extMainChild, true);
                                _defaultNav.SelectSingleNode("/WFM.Nav/Main").ParentNode.AppendChild(newMainNode);
                            }
                        }
                    }
                }

                // The merged document goes through a string so XmlSerializer can map it onto
                // WFMNav.
                string _outerXML = _defaultNav.OuterXml;
                XmlSerializer objXmlserializer = new XmlSerializer(typeof(WFMNav));
                StringReader stringReader = new StringReader(_outerXML);
                _youlink = (WFMNav)objXmlserializer.Deserialize(stringReader);
                return _youlink;
            }
            catch (Exception ex)
            {
                // _youlink is assigned only by a successful deserialize, so every earlier failure
                // returns null here.
                WebTrace.Instance.LogError("Error while loading Navbar", ex);
                return _youlink;
            }
            finally
            {
                if (_extNav != null) { _extNav = null; }
                if (_defaultNav != null) { _defaultNav = null; }
            }
        }
    }
}
