/*
 * Names three kinds of document data that a caller can choose between.
 */
using VELTATIA.TRS.API.Core.Models;
using System.Xml.Serialization;

namespace VELTATIA.TRS.API.NeeS.Plugin.Attributes
{
    public enum DataTypeDocumentAttribute
    {
        DocumentTSandP,
        DocumentVersion,
        DocumentMetaData
    }
}
