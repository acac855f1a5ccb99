/*
 * Checks whether a named metadata item may be edited, using an XML privileges file next to the
 * loaded assembly.
 */
using log4net;
using System;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class CommonLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public virtual bool CanEditMetadata(string region, string name)
        {
            // The file is resolved from the assembly's own directory, not the working directory.
            string path = VELTATIA.TRS.Common.Win.IO.Path.Combine(VELTATIA.TRS.Common.Win.IO.Path.GetDirectoryName(this.GetType().Assembly.Location), "MetadataPrivileges.xml");
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            try
            {
                doc.Load(path);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                // A missing or unreadable file is logged and means no permission.
                return false;
            }
            var root = doc.SelectSingleNode("MetadataPrivileges");
            if (root != null)
            {
                foreach (System.Xml.XmlNode node in root.ChildNodes)
                {
                    // Editing is granted on the first enable element whose name matches and whose
                    // value is true.
                    if (VELTATIA.TRS.Common.Utility.Helper.StringHelper.Equals(node.Name, "enable", true, true, true) && VELTATIA.TRS.Common.Utility.Helper.StringHelper.Equals(node.Attributes.GetNamedItem("name").Value, name, true, true, true) && VELTATIA.TRS.Common.Utility.Helper.StringHelper.Equals(node.Attributes.GetNamedItem("value").Value, "true", true, true, true))
                    {
                        return true;
                    }
                }
            }
            // Also reached when the root element is absent or no child matches.
            return false;
        }
    }
}
