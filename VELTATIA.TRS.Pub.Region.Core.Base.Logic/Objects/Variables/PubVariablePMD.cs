using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Core.Logic;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
    /// <summary>
    /// Defines the PubVariablePMD type.
    /// </summary>
    public class PubVariablePMD : PubVariable
    {
        #region Constructors

        /// <summary>
        /// Extended from PubVariable
        /// </summary>
        public PubVariablePMD()
        {
        }

        /// <summary>
        /// Capturing the metadata variable name allowed characters for use with regular expression methods in this class. 
        /// </summary>
        private readonly string _metadataFormat = @"([\w|\s|-]+\[[1-9]\d*\]\\)*[\w|\s|-]+(\[\d+\])?";

        #endregion

        /// <summary>
        /// A collection of variables definition types and min and max, if that variable
        /// allows for min and max occurence of the current variable.
        /// TOP LEVEL METADATA 
        /// </summary>
        public override CollectionBase Definitions
        {
            get
            {
                if (_definitions == null)
                {

                    VariableDefinitionCollection collection = new VariableDefinitionCollection(this);
                    // Three definitions, for category, name and number, are registered together;
                    // RetrieveValue and GetValue look each one up by type at index 0.
                    collection.Add(new MetadataCategoryVariableDefinition());
                    collection.Add(new MetadataVariableDefinition(_metadataFormat));
                    collection.Add(new NumberFormatVariableDefinition());

                    _definitions = collection;
                }

                return _definitions;
            }
        }

        /// <summary>
        /// Identifier property
        /// </summary>
        public override string Identifier
        {
            get { return "PMD"; }
        }

        /// <summary>
        /// Long title
        /// </summary>
        public override string LongTitle
        {
            get { return "Publication Metadata"; }
        }

        /// <summary>
        /// Bool that determines if the <PMD> variable is for headers and footers variable. If the value is false, it is a RegEx variable.
        /// </summary>
        public override bool IsTabVariable
        {
            get { return true; }
        }

        /// <summary>
        /// This method will be invoked by the VariableEvaluator.
        /// 
        /// If an error occurs in the method, an error is devised as follows: return the variable entity encapsulated with 
        /// angled braces and remove the identifier, the short code.  For example, if an error occurs when trying to 
        /// indentify the RV volume running head variable (&lt;RV&gt;), then nofing will be printed.  There should be no 
        /// way that this method can fail; it will just print the entity name.
        /// </summary>
        /// <param name="matchValues">A hashtable containing values for formatting identified in the {} braces (i.e. date format).</param>
        /// <param name="pub">The publication object.</param>
        /// <param name="logger">A reference to the current LogWriter.</param>
        /// <returns>A string of the value identified in the database or an error string, defined above.</returns>
        [PubVariableEvaluationMethod]
        private string Eval(Hashtable matchValues, IPublication pub, log4net.ILog logger)
        {
            string rValue = string.Empty;

            try
            {
                // This overload checks only for the name key; a missing category key throws later
                // in RetrieveValue and ends in the catch below.
                if (!matchValues.ContainsKey(new MetadataVariableDefinition().MetadataVarName))
                {
                    string error = "Publication metadata variable was improperly formatted.  Publication metadata ";
                    error += "variables must contain one ':', with the metadata category and name separated by ':' following it.";
                    logger.Warn(error);
                    return pub.PubOptions.NoValueStamp;
                }

                rValue = RetrieveValue(matchValues, pub);

                return rValue;
            }
            catch (Exception ex)
            {

                // The name key is known to exist here only when the exception came after the check
                // above; otherwise this line can itself throw out of the catch.
                string md = matchValues[new MetadataVariableDefinition().MetadataVarName].ToString();
                string error = "Could not apply publication metdata '{0}' .";
                error = string.Format(error, md);
                logger.Warn(error, ex);

                return pub.PubOptions.NoValueStamp;
            }
        }

        [PubVariableEvaluationMethod]
        private string Eval(Hashtable matchValues, IPublication pub, ILogWriter logger)
        {
            string rValue = string.Empty;

            try
            {
                // This overload requires both the name and the category keys before any lookup is
                // done.
                if (!matchValues.ContainsKey(new MetadataVariableDefinition().MetadataVarName) ||
                    !matchValues.ContainsKey(new MetadataCategoryVariableDefinition().MetadataCategoryVarName))
                {
                    string error = "Publication metadata variable was improperly formatted.  Publication metadata ";
                    error += "variables must contain one ':', with the metadata category and name separated by ':' following it.";
                    logger.Write(error, MessageSeverity.Severe, string.Empty);
                    return pub.PubOptions.NoValueStamp;
                }

                rValue = RetrieveValue(matchValues, pub);

                return rValue;
            }
            catch (Exception ex)
            {

                string md = matchValues[new MetadataVariableDefinition().MetadataVarName].ToString();
                string error = "Could not apply publication metdata '{0}' .";
                error = string.Format(error, md);
                logger.Write(error, ex, MessageSeverity.Severe, string.Empty);

                return pub.PubOptions.NoValueStamp;
            }
        }

        /// <summary>
        /// Temporary value retrieval bit, until refactoring occurs, just wantedt to clean out functionality from
        /// and if statement.
        /// </summary>
        /// <param name="matchValues"></param>
        /// <param name="pub"></param>
        /// <returns></returns>
        private string RetrieveValue(Hashtable matchValues, IPublication pub)
        {
            string rValue = string.Empty;

            #region Options from variable

            // Category and name are read with ToString, so a key that exists with a null value
            // throws and is handled by the caller's catch.
            string mdCategory = matchValues[new MetadataCategoryVariableDefinition().MetadataCategoryVarName].ToString();
            string mdName = matchValues[new MetadataVariableDefinition().MetadataVarName].ToString();

            VariableDefinitionCollection col = _definitions;

            NumberFormatVariableDefinition nfvd = col.GetWithType(typeof(NumberFormatVariableDefinition))[0] as NumberFormatVariableDefinition;
            // numToRetrieve is computed but not used further; it still makes the number definition
            // lookup a required step.
            int numToRetrieve = nfvd.GetNumberOption(matchValues);

            #endregion


            IList<IMetaDataEntry> mdEntries = new List<IMetaDataEntry>();
            // Category matching ignores case, so "ich" and "ICH" both select ICH metadata. Any
            // other category returns an empty string, not the no value stamp.
            if (string.Compare(mdCategory, "ICH", true) == 0)
            {
                rValue = RetrieveICHMetadata(pub, mdName);
            }
            else if (string.Compare(mdCategory, "Regional", true) == 0)
            {
                rValue = RetrieveRegionalMetadata(pub, mdName, mdCategory);
            }

            return rValue;
        }

        /// <summary>
        /// Expands the variable in the metadata, with no index, no keys, just 
        /// to print out the metadata where in the product we have the cursor.
        /// </summary>
        /// <param name="pub">Incoming publication.</param>
        /// <param name="mdName"></param>
        /// <returns>String epxression of current metadata given on current publication.</returns>
        private string RetrieveICHMetadata(IPublication pub, string mdName)
        {
            IList<IMetaDataEntry> metaDataEntries = new List<IMetaDataEntry>();
            metaDataEntries = pub.IchMetaDataEntries;

            // When there are no ICH entries the no value stamp is printed; the search then starts
            // at the top level with no parent entry.
            if (metaDataEntries.Count == 0)
                return pub.PubOptions.NoValueStamp;

            string value = GetValue(pub, mdName, null, metaDataEntries);

            return value;

        }

        /// <summary>
        /// Populates variable syntax given where metadata is currenltey set in publication. Goal is to have
        /// a printing mechanism based upon cursor, not based upon top-level metadata.
        /// </summary>
        /// <param name="pub"></param>
        /// <param name="mdName"></param>
        /// <param name="region"></param>
        /// <returns></returns>
        private string RetrieveRegionalMetadata(IPublication pub, string mdName, string region)
        {
            string value = string.Empty;

            VariableDefinitionCollection col = _definitions;
            MetadataVariableDefinition mvd = col.GetWithType(typeof(MetadataVariableDefinition))[0] as MetadataVariableDefinition;
            IList<KeyValuePair<string, int>> metadataKeyValues = mvd.GetMetadadaOptins(mdName);

            // If the path cannot be parsed into keys, the raw metadata name is printed unchanged.
            if (metadataKeyValues == null || metadataKeyValues.Count == 0)
                return mdName;

            string metadataName = string.Empty;

            // Only the first root entry, one with no parent, is used; other root entries are never
            // searched.
            IMetaDataEntry entry = pub.RegionalMetaDataEntries.FirstOrDefault(e => e.ParentEntry == null);
            if (entry == null)
                return pub.PubOptions.NoValueStamp;


            value = GetValue(pub, mdName, entry, entry.ChildEntries);
            value = value.TrimEnd();


            return value;
        }

        /// <summary>
        /// Walks the parsed key path down from childEntries. A value of -1 marks the final metadata
        /// field name. A value of 0 on the last key means print every entry with that name. A
        /// positive n chooses the n-th match by SortOrder, counting from 1. The output is "Name:
        /// Value" pairs joined by spaces.
        /// </summary>
        private string GetValue(IPublication pub, string mdName, IMetaDataEntry parentEntry,
                  IList<IMetaDataEntry> childEntries)
        {

            string value = string.Empty;

            VariableDefinitionCollection col = _definitions;
            MetadataVariableDefinition mvd = col.GetWithType(typeof(MetadataVariableDefinition))[0] as MetadataVariableDefinition;
            IList<KeyValuePair<string, int>> metadataKeyValues = mvd.GetMetadadaOptins(mdName);

            if (metadataKeyValues == null || metadataKeyValues.Count == 0)
                return mdName;

            string metadataName = string.Empty;
            string entryName = string.Empty;
            bool allEntries = false;

            int keyCount = 0;
            foreach (KeyValuePair<string, int> me in metadataKeyValues)
            {
                keyCount++;

                if (me.Value == -1)
                {
                    //last key
                    metadataName = me.Key;
                    break;
                }
                if (me.Value == 0)
                {
                    // An index of 0 is only accepted on the final key; anywhere else the raw name
                    // is returned.
                    if (keyCount == metadataKeyValues.Count())
                    {
                        entryName = me.Key;
                        allEntries = true;
                    }
                    else
                        return mdName;
                }
                else if (keyCount <= metadataKeyValues.Count)
                {
                    var mdEntries = childEntries.Where(e => e.Name == me.Key).OrderBy(e => e.SortOrder);

                    // If fewer entries match than the requested index, for example [3] with only
                    // two matching entries, the result is an empty string and not the no value
                    // stamp.
                    if (!(mdEntries != null && mdEntries.Count() != 0) || mdEntries.Count() < me.Value)
                        return string.Empty;


                    // The index counts from 1, so [1] becomes list index 0 of the entries ordered
                    // by SortOrder.
                    parentEntry = mdEntries.ToList()[me.Value - 1];
                    childEntries = parentEntry.ChildEntries;

                }

            }


            if (allEntries)
            {
                var mdEntries = childEntries.Where(e => e.Name == entryName).OrderBy(e => e.SortOrder);

                foreach (var metaDataEntry in mdEntries)
                {
                    foreach (IPublicationMetaData meta in metaDataEntry.MetaDataCollection)
                    {
                        value += string.Format("{0}: {1} ", meta.Name, meta.Value);
                    }
                }
            }
            else
            {

                // A path with only a -1 key at the ICH root leaves parentEntry null, and an empty
                // string is returned.
                if (parentEntry == null)
                {
                    return value;
                }

                if (metadataName != string.Empty)
                {
                    IPublicationMetaData m = parentEntry.MetaDataCollection.FirstOrDefault(e => e.Name == metadataName);
                    if (m == null)
                        return pub.PubOptions.NoValueStamp;

                    value += string.Format("{0}: {1} ", m.Name, m.Value);
                }
                else
                {
                    foreach (IPublicationMetaData m in parentEntry.MetaDataCollection)
                    {
                        value += string.Format("{0}: {1} ", m.Name, m.Value);
                    }
                }
            }

            // Removes the trailing space that each formatted pair adds, for example "A: 1 B: 2 "
            // becomes "A: 1 B: 2".
            value = value.TrimEnd();

            return value;

        }



    }
}
