/*
 * Turns a named document-management attribute of a publication node's file into text for a page
 * stamp. Definitions lazily builds the variable's definitions: one naming the attribute and one
 * for number formatting. Eval first uses a metadata repository to check that the node's DMS
 * supports attributes and that the node has a file. It then fetches the file's attributes and
 * joins the matching attribute's values with commas. A numeric result is passed through the
 * number-format definition, and a "Documentum" version-label attribute can be cut to one label by
 * a configured index. Missing values and errors yield the publication's NoValueStamp.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    public class PubVariableATT : PubVariable
    {
        /// <summary>
        /// Set by Unity property injection; Eval calls it once for each repository scope it opens,
        /// so it must be set before any evaluation.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Class logger; besides normal logging it is handed to the DMS timer that wraps the
        /// attribute fetch.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public PubVariableATT() { }

        public override System.Collections.CollectionBase Definitions
        {
            get
            {
                // Built once on first read; Eval later reads the number-format definition from
                // this same field by type, and skips formatting if the field was never built.
                if (_definitions == null)
                {
                    _definitions = new VariableDefinitionCollection(this);
                    _definitions.Add(new AttributeVariableDefinition());
                    _definitions.Add(new NumberFormatVariableDefinition());
                }
                return _definitions;
            }
        }

        public override string Identifier
        {
            // The tag this variable is matched under, as the warning text below calls it the ATT
            // tag.
            get { return "ATT"; }
        }
        public override string LongTitle
        {
            get { return "DMS Attribute"; }
        }
        // private methods
        [PubVariableEvaluationMethod()]
        private string Eval(Hashtable matchValues, IPageCounter counter, IPublication pub, ILogWriter logger)
        {

            // Declared outside the try so the catch block can name the attribute in its log
            // message.
            string attributeName = string.Empty;

            // This first repository scope is used only for the support checks and is disposed
            // before the fetch, including on the early returns inside it.
            using (IDmsMetaRepository ms = GetServiceHelper().GetDmsMetaRepository())
            {
                // Yields the key of the first EndPointToDriver entry whose value equals the node
                // document's Dms name, ignoring case, or null when nothing matches; the
                // null-conditionals keep a missing document from throwing here.
                string dmsName = (from x in ms.EndPointToDriver
                                  where string.Compare(x.Value, counter?.PubNode?.GetDocument()?.DmsDocument?.Dms, true) == 0
                                  select x.Key)?.FirstOrDefault();

                //if data manager does not support attribs
                //dm wont have components, or routes
                if (counter.PubNode.GetDocument() == null || !ms.CanSupportAttribute(dmsName))
                    return pub.PubOptions.NoValueStamp;

                // Without a file there is nothing to query; this returns the stamp before the try,
                // so nothing is logged.
                if (counter.DmsFile == null)
                    return pub.PubOptions.NoValueStamp;
            }
            try
            {
                // The attribute name is read from matchValues under the key a fresh
                // AttributeVariableDefinition reports, so parsing and lookup agree on the key.
                if (matchValues.ContainsKey(new AttributeVariableDefinition().AttributeVarName))
                {
                    attributeName = matchValues[new AttributeVariableDefinition().AttributeVarName].ToString();
                }
                else
                {
                    // It has the ATT tag, but no attribute found.  This is an error on the user's part.
                    string msg = "Dms Attribute variable was improperly formatted for node {0}.  Dms Attribute ";
                    msg += "variables must contain at least one ':', with the attribute name following it.";
                    msg = string.Format(msg, counter.PubNode.Name);
                    logger.Write(msg, MessageSeverity.Warning, string.Empty);
                    return pub.PubOptions.NoValueStamp;
                }
                IList<DmsAttribute> dmsAttributes;
                // The fetch opens a second, separate repository scope and is timed under the label
                // "methodname".
                using (LogTimerFactory.DMSTimer(Log, "methodname"))
                {
                    using (IDmsMetaRepository bs = GetServiceHelper().GetDmsMetaRepository())
                    {
                        dmsAttributes = bs.FileGetAttributes(counter.DmsFile);
                    }
                }
                // Matches the first attribute whose type name equals the requested name ignoring
                // case; with none, the stamp is returned.
                var att =
                    dmsAttributes.Where(
                        s =>
                        attributeName.Equals(s.AttributeType.Name, StringComparison.InvariantCultureIgnoreCase))
                        .FirstOrDefault();

                string attribute = string.Empty;
                if (att == null)
                    return pub.PubOptions.NoValueStamp;
                var vals = att.Values;
                // Non-null values are appended with a trailing comma that is trimmed afterwards,
                // e.g. values A, null, B give "A,B,", then "A,B".
                if (vals != null)
                {
                    foreach (object o in vals)
                    {
                        if (o != null)
                            attribute += o.ToString() + ",";
                    }

                    attribute = attribute.TrimEnd(new char[] { ',' });
                }
                // An empty result is replaced by the stamp, and processing continues with the
                // stamp as the value.
                if (StringHelper.IsNullOrEmpty(attribute, true))
                    attribute = pub.PubOptions.NoValueStamp;
                // Only numeric results are formatted, using the first
                // NumberFormatVariableDefinition in the collection.
                if (new StringFormatValidator().IsNumeric(attribute, true, true))
                {
                    var def = _definitions?.GetWithType(typeof(NumberFormatVariableDefinition))[0] as NumberFormatVariableDefinition;
                    if (def != null)
                        attribute = def.FormatNumber(matchValues, attribute, counter.PubNode, logger);
                }

                //handle r_version_label ,so parent document (eg. 7.0.2-7.0.3) will display as child version(7.0.2)
                if (attributeName.IndexOf("r_version_label", StringComparison.Ordinal) >= 0 && counter.PubNode.GetDocument().DmsDocument.Dms == "Documentum")
                {
                    // Runs only when the name contains "r_version_label" (ordinal, case-sensitive)
                    // and the DMS is exactly "Documentum". The value is split on commas and the
                    // configured VersionLabelIndex picks one entry: "a,b,c" with index 1 gives
                    // "b". An index past the end leaves the value unchanged. A negative or
                    // non-numeric index throws and is caught, which also leaves it unchanged.
                    int versionIndex = 0;
                    ConfigRetrievalHelper crd = new ConfigRetrievalHelper();
                    // Without a VersionLabelIndex setting, the joined value is returned unchanged.
                    if (crd.GetConfig("VersionLabelIndex") != null)
                    {
                        try
                        {
                            string[] liststrVersionLabel = attribute.Split(new char[] { ',' });

                            if (liststrVersionLabel.Length == 0)
                            {
                                // if size is zero & if there are any issue in attribute then no need to apply any operation. Assign the attribute value & return 
                                return attribute;
                            }
                            versionIndex = Convert.ToInt32(crd.GetConfig("VersionLabelIndex"));
                            if (versionIndex > liststrVersionLabel.Length - 1)
                            {
                                // if index is more than of size of array then no need to apply any operation. Assign the attribute value & return
                                return attribute;
                            }
                            attribute = liststrVersionLabel[versionIndex];
                        }
                        catch
                        {
                            // Any exception while getting configuration then return the attribute value. No any operation required on attributes value.
                            return attribute;
                        }
                    }
                }
                return attribute;
            }
            catch (Exception e)
            {
                // The reason appended to the warning depends only on whether the counter has a
                // file; either way the stamp is returned.
                string msg = "Could not apply Documentum Attribute '{0}' for node {1}.";
                if (counter.DmsFile == null)
                    msg += " Reason: File was null, probably an outline node or tab.";
                else
                    msg += " Reason: Could not retrieve attributes. Probably File System file.";
                msg = string.Format(msg, attributeName, counter.PubNode.Name);
                logger.Write(msg, e, MessageSeverity.Warning, string.Empty);
                return pub.PubOptions.NoValueStamp;
            }
        }
    }
}
