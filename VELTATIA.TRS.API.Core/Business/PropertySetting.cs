/*
 * Maps one language-code property between an XML settings document and the languagecode field. It
 * reads the value on the way in and overwrites the matching Property element's value attribute on
 * the way out, with both directions keyed on the _VALUE_KEY constant.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System;
using System.Reflection;
using System.Xml;

namespace VELTATIA.TRS.API.Core.Business
{
    public class PropertySetting : IXmlConvertable, IDisposable
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger((System.Reflection.MethodBase.GetCurrentMethod().DeclaringType));
        private const string _VALUE_KEY = "VELTATIA.TRS.Common.Win.UI.Dialogs.FileUploadDialog.LanguageCodeSelected";
        public string languagecode { get; set; }
        public PropertySetting()
        {
        }

        public object FromXmlElement(XmlElement element)
        {
            // Returns a fresh instance rather than filling this one; if the lookup throws, the
            // error is logged and the new instance comes back with languagecode unset.
            PropertySetting propertySetting = new PropertySetting();
            try
            {
                propertySetting.languagecode = element.ChildNodes[0].SelectSingleNode(_VALUE_KEY).InnerText;
            }
            catch (Exception ex)
            {
                Log.Error("FromXmlElement thrown error", ex);
            }
            return propertySetting;
        }

        public XmlElement ToXmlElement(XmlDocument doc)
        {
            var allNodes = doc.GetElementsByTagName("Property");

            XmlElement selectedNode = null;
            foreach (XmlElement node in allNodes)
            {
                if (node.Name == "Property")
                {
                    // Only the first Property element whose key attribute equals _VALUE_KEY is
                    // changed in the passed document, and that element is returned; with no match
                    // the result is null.
                    if (node.Attributes["key"].Value == _VALUE_KEY)
                    {
                        node.Attributes["value"].Value = languagecode;
                        selectedNode = node;
                        return selectedNode;
                    }
                }
            }
            return selectedNode;
        }

        public void Dispose()
        {
        }
    }
}
