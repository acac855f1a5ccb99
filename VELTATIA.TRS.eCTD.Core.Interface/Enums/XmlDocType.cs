/*
 * Lists the kinds of XML document recognised; Unknown comes first, so it is both zero and the
 * enum's default value.
 */
namespace VELTATIA.TRS.eCTD.Core.Interface.Enums
{
    public enum XmlDocType
    {
        Unknown,
        Regional,
        ConfigXml,
        DefineXml,
        ViewXL
    }
}
