/*
 * Stores a list of objects on an IProperty as JSON text split into numbered chunks of at most 1000
 * characters, and reads it back by joining the chunks and parsing them as EAEUProperties.
 * SaveDocumentDetail writes DocumentDescription0 to DocumentDescriptionN-1 and then the chunk
 * count under DocumentDetailTotalChunk. GetDocumentDetail reads that count first, so chunks
 * without a stored count are never read. When no count is stored, one entry is built from three
 * separate Att properties instead. Both methods log exceptions and do not rethrow them.
 */
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.eCTD.Core.Base.Model;
using VELTATIA.TRS.eCTD.Core.Interface;
using Newtonsoft.Json;
using IProperty = VELTATIA.TRS.Common.Data.Interface.IProperty;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    /// <summary>
    /// This class is responsible to take care of fetching the leaf Properties(IProperty)
    /// </summary>
    public class LeafProperty : ILeafProperty
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string DocumentDescription = "DocumentDescription";
        private const string DocumentDetailTotalChunk = "DocumentDetailTotalChunk";
        private const string AttEnumTextProperty = "AttEnumText";
        private const string AttKindEnumCodeProperty = "AttKindEnumCode";
        private const string AttKindNameProperty = "AttKindName";

        /// <summary>
        /// To save data in document properties
        /// </summary>
        /// <param name="leafProperty"></param>
        /// <param name="docDesc"></param>
        public virtual void SaveDocumentDetail(IProperty leafProperty, List<object> docDesc)
        {
            try
            {               
                var data = JsonConvert.SerializeObject(docDesc.ToArray());
                // For example, 2500 characters of JSON give chunks of 1000, 1000 and 500, stored
                // as DocumentDescription0 to DocumentDescription2 with a count of 3.
                var splitted = this.Split(data, 1000);

                int num = 0;
                if (splitted.Any())
                {
                    foreach (var item in splitted)
                    {
                        // Keys are the DocumentDescription prefix plus a zero-based index, which
                        // GetDocumentDetail rebuilds in the same order.
                        leafProperty.SetValue($"{DocumentDescription}{num}", item);
                        num = num + 1;
                    }

                }
                // store total chunk count 
                leafProperty.SetValue(DocumentDetailTotalChunk, splitted.Count());
            }
            catch (Exception ex)
            {
                // If a SetValue call throws, chunks already written stay in place and the count is
                // not written.
                Log.Error(ex);
            }

        }

        /// <summary>
        /// To fetch value from document properties
        /// </summary>
        /// <param name="leafProperty"></param>
        /// <returns></returns>

        public virtual IList<object> GetDocumentDetail(IProperty leafProperty)
        {
            IList<object> docInfoDetailsList = new List<object>();
            try
            {
                var docDetails = new EAEUProperties();
                var totalChunk = leafProperty.GetValue(DocumentDetailTotalChunk)?.ToString();
                docDetails.AttEnumText = leafProperty.GetValue(AttEnumTextProperty)?.ToString();
                docDetails.AttKindEnumCode = leafProperty.GetValue(AttKindEnumCodeProperty)?.ToString();
                docDetails.AttKindName = leafProperty.GetValue(AttKindNameProperty)?.ToString();
                if (!String.IsNullOrEmpty(totalChunk))
                {
                    int chunkCount = 0;
                    // A count that does not parse leaves chunkCount at 0, so the loop below reads
                    // no chunks.
                    int.TryParse(totalChunk, out chunkCount);
                    string jsonString = string.Empty;

                    for (int i = 0; i < chunkCount; i++)
                    {
                        // A missing chunk adds empty text, so the remaining chunks are still
                        // joined in order.
                        jsonString = jsonString + (leafProperty.GetValue($"{DocumentDescription}{i}")?.ToString() ?? string.Empty);
                    }
                    // This replaces the list with the parsed array; the three Att values read
                    // above are not used in this branch.
                    docInfoDetailsList = JsonConvert.DeserializeObject<EAEUProperties[]>(jsonString);
                }
                else if (!(string.IsNullOrEmpty(docDetails.AttEnumText) &&
                          string.IsNullOrEmpty(docDetails.AttKindEnumCode)) ||
                          !string.IsNullOrEmpty(docDetails.AttKindName))

 
                {
                    // Reached only without a chunk count, when AttKindName is set or at least one
                    // of AttEnumText and AttKindEnumCode is set.
                    docInfoDetailsList.Add(new EAEUProperties
                    {
                        AttEnumText = docDetails.AttEnumText,
                        AttKindEnumCode = docDetails.AttKindEnumCode,
                        AttKindName = docDetails.AttKindName
                    });
                }
            }
            catch (Exception ex)
            {
                // On failure the list is returned as it stood, which is empty here.
                Log.Error(ex);
            }
            return docInfoDetailsList;
        }

        private IEnumerable<string> Split(string str, int chunkSize)
        {
            // Rounds up so a shorter tail still gets its own chunk; an empty string gives 0
            // chunks, so a count of 0 is stored.
            int numChunks = (int)Math.Ceiling(str.Length / (double)chunkSize);
            var chunks = new String[numChunks];

            for (int i = 0; i < numChunks; ++i)
            {
                int start = i * chunkSize;
                // Only the last chunk can be shorter than chunkSize.
                int length = Math.Min(chunkSize, str.Length - start);
                chunks[i] = str.Substring(start, length);
            }

            return chunks;
        }
    }
}
