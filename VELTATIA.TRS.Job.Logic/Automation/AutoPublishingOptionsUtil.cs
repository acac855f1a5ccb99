/*
 * Builds publishing-option XML in two ways. The first creates any missing path elements and
 * appends an option element, but only when the name matches a property declared by a given options
 * object; the options classes use this to tie a name to the level that declares it. The second
 * serialises the string properties of the hybrid or CTD options type into a flat JobOptions
 * string, reading each value from an IAutoXPJobOptions source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace VELTATIA.TRS.Job.Logic.Automation
{
    public class AutoPublishingOptionsUtil
    {
        /// <summary>
        /// Walks the slash-separated path one segment at a time, reusing the first matching element
        /// and creating missing ones under the previous level. For "/A/B" the empty leading segment
        /// is skipped. "//A" is searched and A is appended to the document element if absent; then
        /// "//A/B" is searched and B is appended under A if absent. B is returned. A path with no
        /// non-empty segment returns the document element.
        /// </summary>
        public static XmlNode GetOrCreateParentNode(string path, XmlDocument xmlDocument)
        {
            string[] splitedPath = path.Split('/');
            string relativePath = "//";
            var parentNode = xmlDocument.DocumentElement;
            foreach (var curPath in splitedPath)
            {
                if (string.IsNullOrEmpty(curPath))
                {
                    continue;
                }
                // The accumulated path starts with "//", so the first segment matches an element
                // at any depth, not only directly under the root.
                var curParent = xmlDocument.SelectSingleNode(relativePath + curPath);
                if (curParent == null)
                {
                    var newNode = xmlDocument.CreateElement(curPath);
                    curParent = parentNode.AppendChild(newNode);
                }
                parentNode = curParent as XmlElement;
                relativePath = relativePath + curPath + "/";
            }

            return parentNode;
        }

        /// <summary>
        /// Returns null when another container is selected, or when no public instance property
        /// declared on target's own type matches name ignoring case. Otherwise it appends a new
        /// empty element named exactly as name was passed, and the caller sets its value
        /// afterwards.
        /// </summary>
        public static XmlNode CreateNewNode(object target, string containerName, XmlDocument xmlDocument, string name, string value, string parentPath, string selectedContainer)
        {
            if (!string.IsNullOrEmpty(selectedContainer) && !string.Equals(containerName, selectedContainer))
                return null;
            var properties = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance |
                              BindingFlags.DeclaredOnly | BindingFlags.SetProperty);
            foreach (PropertyInfo property in properties)
            {
                if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    var parent = AutoPublishingOptionsUtil.GetOrCreateParentNode(parentPath + "/" + containerName, xmlDocument);
                    var node = xmlDocument.CreateElement(name);
                    return parent.AppendChild(node);
                }
            }
            return null;
        }

        public static string ConvertToPublishingOptionsXml(bool isHybrid, VELTATIA.TRS.Job.Interface.IAutoXPJobOptions autoXPJobOptions)
        {
            List<PropertyInfo> properties = new List<PropertyInfo>();
            if (isHybrid)
            {
                var hybridOption = new AutoHybridOptions();
                properties = hybridOption.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance |
                              BindingFlags.DeclaredOnly | BindingFlags.SetProperty).ToList();
            }
            else
            {
                var ctdOption = new AutoCtdOptions();
                properties = ctdOption.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance |
                              BindingFlags.DeclaredOnly | BindingFlags.SetProperty).ToList();
            }
            var joboptionsXml = "<JobOptions>";
            foreach (PropertyInfo property in properties)
            {
                // Only string properties are emitted, so nested option objects such as the CTD
                // printer options do not appear in the output.
                if (!string.Equals(property.PropertyType.Name, typeof(string).Name))
                    continue;
                else
                {
                    var value = string.Empty;
                    // Priority is never written into the JobOptions string.
                    if (string.Equals(property.Name, "Priority"))
                        continue;
                    else if (string.Equals(property.Name, "AttributeMapping"))
                    {
                        // AttributeMapping is read only from the HybridOptions or CtdOptions
                        // container, while other names are looked up without a container
                        // restriction.
                        value = autoXPJobOptions.GetStringPublishingOption(property.Name,
                            isHybrid ? "HybridOptions" : "CtdOptions");
                    }
                    else
                        value = autoXPJobOptions.GetStringPublishingOption(property.Name);
                    // Options with a missing or empty value are left out entirely rather than
                    // written with an empty value.
                    if (string.IsNullOrEmpty(value))
                        continue;
                    // Boolean-like values are normalised ignoring case: "t" or "TRUE" become
                    // value="true", and "f" or "False" become value="false".
                    if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(value, "T", StringComparison.OrdinalIgnoreCase))
                    {
                        joboptionsXml = joboptionsXml + "<Option name=\"" + property.Name + "\" value=\"true\"/>";
                    }
                    else if (string.Equals(value, "false", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(value, "F", StringComparison.OrdinalIgnoreCase))
                    {
                        joboptionsXml = joboptionsXml + "<Option name=\"" + property.Name + "\" value=\"false\"/>";
                    }
                    else
                    {
                        // Other values are escaped for use inside an XML attribute.
                        joboptionsXml = joboptionsXml + "<Option name=\"" + property.Name + "\" value=\"" + System.Security.SecurityElement.Escape(value) +
                            "\"/>";
                    }
                }
            }
            // Version is read from the publication options, not the publishing options, and is
            // added in both modes.
            var version = autoXPJobOptions.GetStringPublicationOption("Version");
            if (!string.IsNullOrEmpty(version))
            {
                joboptionsXml = joboptionsXml + "<Option name=\"Version\" value=\"" + System.Security.SecurityElement.Escape(version) + "\"/>";
            }
            if (!isHybrid)
            {
                // Stored under DocumentType but emitted as DMSDocumentType, and only for CTD
                // output.
                var DMSDocumentType = autoXPJobOptions.GetStringPublicationOption("DocumentType");
                if (!string.IsNullOrEmpty(DMSDocumentType))
                {
                    joboptionsXml = joboptionsXml + "<Option name=\"DMSDocumentType\" value=\"" + System.Security.SecurityElement.Escape(DMSDocumentType) +
                        "\"/>";
                }
            }
            joboptionsXml = joboptionsXml + "</JobOptions>";
            return joboptionsXml;
        }
    }

}
