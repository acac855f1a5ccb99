using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using VELTATIA.TRS.Common.Core.Interface.Models;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic.ValidationEngine
{
    /// <summary>
    /// Support vocabulary
    /// </summary>
    public class VocabularyXml : IVocabularyXml
    {
        /// <summary>
        /// Object Generator - Dependency Injection
        /// </summary>
        [Dependency]
        public Func<IObjectGenerator> CreateObjectGenerator { get; set; }

        /// <summary>
        /// For Caching
        /// </summary>
        private IObjectGenerator _objectGenerator;

        /// <summary>
        /// Get Lazy instance of the object generator instance. This lazy instance will cache the Object Generator Instance for further usage.
        /// </summary>
        public IObjectGenerator ObjectGeneratorInstance
        {
            // The generator is resolved once on first use and then reused. If no factory was
            // injected this returns null, and callers such as GetXmlProfileNames then throw.
            get
            {
                if (_objectGenerator == null && CreateObjectGenerator != null)
                {
                    _objectGenerator = CreateObjectGenerator();
                }
                return _objectGenerator;
            }
        }
        /// <summary>
        /// Load Controlled Vocabulary Files in the specified project
        /// </summary>
        public virtual string[] GetXmlProfileNames(string regionName, string dtdVersion)
        {
            // Code-list files are read from a "ControlledVocabulary" folder next to the
            // configuration file. Directory.GetFiles returns full paths and throws if the folder
            // does not exist.
            var config = ObjectGeneratorInstance.GetConfiguration(regionName, dtdVersion);
            var fileS = Path.GetDirectoryName(config.FilePath);
            var path = Path.Combine(fileS, "ControlledVocabulary");

            return Directory.GetFiles(path);
        }

        public virtual IList<Row> GetRows(string regionName, string dtdVersion, string fileName)
        {
            // Matching is by suffix only, so "codes.xml" also matches "othercodes.xml". The first
            // path returned by GetFiles wins.
            string[] xmlProfiles = GetXmlProfileNames(regionName, dtdVersion);
            List<Row> rows = new List<Row>();
            //Find the appropriate region XML file
            var file = xmlProfiles.FirstOrDefault(f => f.EndsWith(fileName));

            // When no file matches, an empty list is returned instead of an error.
            if (!String.IsNullOrEmpty(file))
            {
                //load the file with XMl
                XDocument xDoc = XDocument.Load(file);

                //Get the SimpleCodeList element which is the single root
                var cl = xDoc.Descendants("SimpleCodeList").FirstOrDefault();

                //Deserialize it to XML serializer.
                var ser = new XmlSerializer(typeof(SimpleCodeList));

                // The file must contain a SimpleCodeList element. Otherwise cl is null and this
                // line throws.
                using (var reader = new StringReader(cl.ToString()))
                {
                    //set the Rows
                    rows = (((SimpleCodeList)ser.Deserialize(reader))).Rows;

                    //Set values and map values to properties
                    foreach (var row in rows)
                    {
                        // Every row runs MapValuesToProperties before the list is returned.
                        row.MapValuesToProperties();
                    }
                }
            }
            return rows;
        }
        /// <summary>
        /// Get list of Values in the specified Region Project
        /// </summary>
        public virtual IList<Value> GetValues(string regionName, string dtdVersion, string fileName)
        {
            // Flattens the values of all rows, in row order and then value order. An unknown file
            // gives an empty list.
            var rows = GetRows(regionName, dtdVersion, fileName);
            List<Value> values = new List<Value>();
            foreach (var row in rows)
            {
                foreach (var value in row.Values)
                {
                    values.Add(value);
                }
            }
            return values;
        }
    }
}
