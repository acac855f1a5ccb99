namespace VELTATIA.TRS.Job.Logic
{
    using System;
    using System.Xml;
    using System.Collections;

    using VELTATIA.TRS.Common.Utility.Helper;
    using VELTATIA.TRS.Job.Interface;

    using log4net;
    using Newtonsoft.Json.Linq;

    using global::Unity;

    /// <summary>
    /// A class that holds parameters to be passed to the JobHandler
    /// </summary>
    public class PubJobOptions : JobOptions
    {
        /// <summary>
        /// Logger used when reading or writing the node ID fails.
        /// </summary>
        readonly ILog Log = LogManager.GetLogger(typeof(PubJobOptions));
        /// <summary>
        /// Built the first time Keys is read; cleared by SetNodeID when it adds an option, so it is
        /// rebuilt on the next read.
        /// </summary>
        private ArrayList _keyList = null;

        protected override string Options
        {
            get
            {
                // Default document used when no option string is given.
                return "<?xml version='1.0' encoding='utf-8' ?>" +
                       "<VELVOVOPublisher version='3.0' />";
            }
        }

        [InjectionConstructor]
        public PubJobOptions() : this(null) { }

        public PubJobOptions(string optionString) : base(optionString) { }

        /// <value>
        /// The Corp Pub version
        /// </value>
        public string Version
        {
            get
            {
                return XmlDocument.DocumentElement.Attributes["version"].Value;
            }
        }

        /// <summary>
        /// Gets the value of the option with the given key
        /// </summary>
        public override string this[string key]
        {
            get
            {
                // The key must be in the cached Keys list before the XML is queried.
                if ((Keys as ArrayList).Contains(key))
                {
                    // The key goes into the XPath as it is, so a key containing an apostrophe
                    // breaks the query.
                    XmlNodeList nodes = XmlDocument.SelectNodes(
                        string.Format("//JobOptions/Option[@name='{0}']", key));

                    if (nodes.Count > 0)
                    {
                        return nodes[0].Attributes[Value].Value;
                    }
                }
                return null;
            }

        }

        /// <value>
        /// Gets a collection of the keys of this job options object
        /// </value>
        public override ICollection Keys
        {
            get
            {
                if (_keyList == null)
                {
                    _keyList = new ArrayList();

                    XmlNodeList nodes = XmlDocument.SelectNodes("//JobOptions/Option");

                    foreach (XmlNode node in nodes)
                    {
                        _keyList.Add(node.Attributes["name"].Value);
                    }
                }

                return _keyList;
            }
        }

        /// <value>
        /// The job options as a string of xml
        /// </value>
        public string XmlString
        {
            get
            {
                return ToString();
            }
        }

        /// <summary>
        /// Sets the node ID in the options of the job
        /// </summary>
        /// <param name="newNodeID">New node ID value</param>
        /// <returns>false on failure</returns>
        public bool SetNodeID(long newNodeID)
        {
            try
            {
                // Updates an existing NodeId option in place, adding its value attribute if it is
                // missing.
                XmlElement optionElement = (XmlElement)XmlDocument.SelectSingleNode("//Option[@name='NodeId']");

                if (optionElement != null)
                {
                    XmlAttribute atr = optionElement.Attributes[Value];
                    if (atr == null)
                    {
                        atr = optionElement.OwnerDocument.CreateAttribute(Value);
                        optionElement.Attributes.Append(atr);
                    }

                    atr.Value = newNodeID.ToString();

                    return true;
                }

                // If there is no NodeId option, one is appended to JobOptions. Without a
                // JobOptions element this returns false.
                XmlElement jobOptionsElement = (XmlElement)XmlDocument.SelectSingleNode("//JobOptions");
                if (jobOptionsElement == null)
                {
                    return false;
                }

                optionElement = jobOptionsElement.OwnerDocument.CreateElement("Option");

                jobOptionsElement.AppendChild(optionElement);

                XmlAttribute attrN = jobOptionsElement.OwnerDocument.CreateAttribute("name");
                attrN.Value = "NodeId";
                optionElement.Attributes.Append(attrN);

                XmlAttribute attrV = jobOptionsElement.OwnerDocument.CreateAttribute(Value);
                attrV.Value = newNodeID.ToString();
                optionElement.Attributes.Append(attrV);
                _keyList = null;

                return true;

            }
            catch (Exception ex)
            {
                this.Log.Error("An exception occurred setting the new node ID in the job options", ex);

                return false;
            }
        }

        /// <summary>
        /// return the node ID from the options of the job
        /// </summary>
        public long GetNodeID()
        {
            try
            {
                XmlElement optionElement = (XmlElement)XmlDocument.SelectSingleNode("//Option[@name='NodeId']");

                if (optionElement != null)
                {
                    XmlAttribute atr = optionElement.Attributes[Value];

                    if (atr != null)
                    {
                        // -1 is returned when the option or attribute is missing or the value does
                        // not parse.
                        return Convert.ToInt64(atr.Value);
                    }
                }

            }
            catch (Exception ex)
            {
                this.Log.Error("An exception occurred getting the node ID in the job options", ex);
                return -1;
            }

            return -1;
        }

        /// <summary>
        /// Required for Clone job
        /// </summary>
        public override object Clone()
        {
            // Builds the copy from the serialized XML, so it shares no document with the original.
            return new PubJobOptions(ToString());
        }
    }
}
