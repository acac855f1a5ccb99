/*
 * Holds job options for the AutoXP product. Typed settings are stored through the JobOptions base,
 * and two more groups of string options are kept as elements in its XML document. Publication
 * options are child elements of a PublicationOptions element, each carrying its value in the
 * attribute named by Value. Publishing options are found and created through
 * AutoPublishingOptions, which chooses the nested container path from the option name and an
 * optional container filter. The string and boolean getters for each group share one private
 * lookup that returns the attribute text or a default.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using Unity;
using System;
using System.Xml;

namespace VELTATIA.TRS.Job.Logic.Automation
{
    public class AutoXPJobOptions : JobOptions, IAutoXPJobOptions
    {
        /// <summary>
        /// Returns an XML declaration followed by an empty root element named after the AutoXP
        /// member of TrsProducts, with version 5.1.
        /// </summary>
        protected override string Options
        {
            get
            {
                var product = Enum.GetName(typeof(TrsProducts), TrsProducts.AutoXP);
                return string.Format("<?xml version='1.0' encoding='utf-8' ?><{0} version='5.1' />", product);
            }
        }

        /// <summary>
        /// Stored as the enum's integer value; reads back as Normal when nothing has been stored.
        /// </summary>
        public ECTDTrackingType TrackingType
        {
            get
            {
                return (ECTDTrackingType)GetInt32Value(Names.TrackingType, (int)ECTDTrackingType.Normal);
            }
            set
            {
                SetValue(Names.TrackingType, (int)value);
            }
        }
        public string TrackingFileLocation
        {
            get
            {
                return GetStringValue(Names.TrackingFileLocation);
            }
            set
            {
                SetValue(Names.TrackingFileLocation, value);
            }
        }

        public string TrackingFileName
        {
            get
            {
                return GetStringValue(Names.TrackingFileName);
            }
            set
            {
                SetValue(Names.TrackingFileName, value);
            }
        }

        public string MappingFilePath
        {
            get
            {
                return GetStringValue(Names.MappingFilePath);
            }
            set
            {
                SetValue(Names.MappingFilePath, value);
            }
        }

        /// <summary>
        /// The boolean flags in this class read as false when no value has been stored.
        /// </summary>
        public bool IsConvertLink
        {
            get
            {
                return GetBooleanValue(Names.IsConvertLink, false);
            }
            set
            {
                SetValue(Names.IsConvertLink, value);
            }
        }

        public bool IsConvertBookmark
        {
            get
            {
                return GetBooleanValue(Names.IsConvertBookmark, false);
            }
            set
            {
                SetValue(Names.IsConvertBookmark, value);
            }
        }
        public bool IsSkipIfExist
        {
            get
            {
                return GetBooleanValue(Names.IsSkipIfExist, false);
            }
            set
            {
                SetValue(Names.IsSkipIfExist, value);
            }
        }
        public bool IsBypassICHNamingCheck
        {
            get
            {
                return GetBooleanValue(Names.IsBypassICHNamingCheck, false);
            }
            set
            {
                SetValue(Names.IsBypassICHNamingCheck, value);
            }
        }

        public string CompilationClusterName
        {
            get
            {
                return GetStringValue(Names.CompilationClusterName);
            }
            set
            {
                SetValue(Names.CompilationClusterName, value);
            }
        }

        public string CompilationClusterID
        {
            get
            {
                return GetStringValue(Names.CompilationClusterID);
            }
            set
            {
                SetValue(Names.CompilationClusterID, value);
            }
        }

        public string CompilationOptsJsonPath
        {
            get
            {
                return GetStringValue(Names.CompilationOptsJsonPath);
            }
            set
            {
                SetValue(Names.CompilationOptsJsonPath, value);
            }
        }
        public string PublicationOptsJsonPath
        {
            get
            {
                return GetStringValue(Names.PublicationOptsJsonPath);
            }
            set
            {
                SetValue(Names.PublicationOptsJsonPath, value);
            }
        }
        public string PublishingOptsJsonPath
        {
            get
            {
                return GetStringValue(Names.PublishingOptsJsonPath);
            }
            set
            {
                SetValue(Names.PublishingOptsJsonPath, value);
            }
        }

        public string ContentPlanName
        {
            get
            {
                return GetStringValue(Names.ContentPlanName);
            }
            set
            {
                SetValue(Names.ContentPlanName, value);
            }
        }

        /// <summary>
        /// The name is passed through XmlConvert.EncodeLocalName so it forms a valid element name;
        /// for example, "Doc Type" becomes "Doc_x0020_Type". An existing element is updated in
        /// place. Otherwise the option element is appended to a PublicationOptions element, which
        /// is created first if needed.
        /// </summary>
        public void SetPublicationOption(string name, string value)
        {
            var encodedName = System.Xml.XmlConvert.EncodeLocalName(name.ToString());
            var publishOptionsNode = XmlDocument.SelectSingleNode("//PublicationOptions/" + encodedName);
            XmlElement option = null;
            if (publishOptionsNode != null)
            {
                option = publishOptionsNode as XmlElement;
            }
            else
            {
                // A new PublicationOptions element is added under the document element only when
                // none exists anywhere, since the search above uses "//".
                var publicationOptionsNode = XmlDocument.SelectSingleNode("//PublicationOptions");
                if (publicationOptionsNode == null)
                {
                    var node = XmlDocument.CreateElement("PublicationOptions");
                    publicationOptionsNode = XmlDocument.DocumentElement.AppendChild(node);
                }
                option = XmlDocument.CreateElement(encodedName);
                var newNode = publicationOptionsNode.AppendChild(option);
            }
            option.SetAttribute(Value, value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Queries with the name as passed, without encoding. An element that lacks the attribute
        /// yields an empty string, because GetAttribute returns empty for a missing attribute. So
        /// defaultValue is returned only when the element itself is absent.
        /// </summary>
        private object GetPublicationOption(string name, object defaultValue)
        {
            var publishOptionsNode = XmlDocument.SelectSingleNode("//PublicationOptions/" + name);
            if (publishOptionsNode != null)
            {
                XmlElement option = publishOptionsNode as XmlElement;
                return option.GetAttribute(Value);
            }
            else
                return defaultValue;
        }
        public string GetStringPublicationOption(string name)
        {
            var str = GetPublicationOption(name, null);
            return str == null ? null : Convert.ToString(str, System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Convert.ToBoolean accepts stored "true" or "false" in any case. Other text, such as "T"
        /// or an empty attribute, throws FormatException. The default is returned unchanged only
        /// when the element is missing.
        /// </summary>
        public bool GetBooleanPublicationOption(string name, bool defaultValue)
        {
            return Convert.ToBoolean(GetPublicationOption(name, defaultValue), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Looks for an existing element under the encoded name first, and otherwise asks
        /// AutoPublishingOptions to create one under the container that declares the property. If
        /// neither step yields an element, for example because the name is unknown or the container
        /// filter excludes it, nothing is written.
        /// </summary>
        public void SetPublishingOption(string name, string value, string selectedContainer=null)
        {
            var encodedName = System.Xml.XmlConvert.EncodeLocalName(name.ToString());
            AutoPublishingOptions publishingOptions = new AutoPublishingOptions();
            XmlNode existPublishOptionsNode = publishingOptions.GetXmlNode(XmlDocument, encodedName, selectedContainer);
            XmlElement option = null;
            if (existPublishOptionsNode != null)
            {
                option = existPublishOptionsNode as XmlElement;
            }
            else
            {
                // Creation receives the unencoded name, and that name becomes the new element's
                // name.
                var publishOptionsNode = publishingOptions.CreateNewNode(XmlDocument, name, value, selectedContainer);
                if (publishOptionsNode != null)
                    option = publishOptionsNode as XmlElement;
            }
            if (option!=null)
                option.SetAttribute(Value, value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Uses the same lookup as SetPublishingOption, but with the name as passed. A found
        /// element returns its attribute text, which is empty when the attribute is missing.
        /// </summary>
        private object GetPublishingOption(string name, object defaultValue, string selectedContainer)
        {
            AutoPublishingOptions publishingOptions = new AutoPublishingOptions();
            var publishOptionsNode = publishingOptions.GetXmlNode(XmlDocument, name, selectedContainer);
            if (publishOptionsNode != null)
            {
                XmlElement option = publishOptionsNode as XmlElement;
                return option.GetAttribute(Value);
            }
            else
                return defaultValue;
        }
        public string GetStringPublishingOption(string name, string selectedContainer = null)
        {
            var str = GetPublishingOption(name, null, selectedContainer);
            return str == null ? null : Convert.ToString(str, System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Parsed with Convert.ToBoolean, so stored text other than true or false in any case
        /// throws FormatException.
        /// </summary>
        public bool GetBooleanPublishingOption(string name, bool defaultValue, string selectedContainer= null)
        {
            return Convert.ToBoolean(GetPublishingOption(name, defaultValue, selectedContainer), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unity uses this parameterless constructor when resolving the type; it passes a null
        /// option string on to the base constructor.
        /// </summary>
        [InjectionConstructor]
        public AutoXPJobOptions() : this(null)
        {
        }

        public AutoXPJobOptions(string optionString) : base(optionString)
        {
        }
    }
}
