/*
 * Reads profile names, rows and values from vocabulary XML chosen by region and DTD version, and
 * for rows and values also by file name.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface.Models;

namespace VELTATIA.TRS.Common.Core.Interface.ValidationEngine
{
    public interface IVocabularyXml
    {
        string[] GetXmlProfileNames(string regionName, string dtdVersion);

        IList<Row> GetRows(string regionName, string dtdVersion, string fileName);
        IList<Value> GetValues(string regionName, string dtdVersion, string fileName);
    }
}
