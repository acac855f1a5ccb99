/*
 * Describes a comparable, named template with an options string, a read-only template type and an
 * attached DMS rendition document, mapped to the IpubTemplate data object.
 */
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IPubTemplate : System.IComparable, INamedObject, IWCFObject<IpubTemplate>
    {
        #region properties
        string Options { get; set; }
        TemplateType Type { get; }
        IDmsRendition Document { get; set; }
        #endregion

    }
}
