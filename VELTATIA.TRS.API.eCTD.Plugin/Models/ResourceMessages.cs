/*
 * Resource keys for messages, kept as string constants so that callers refer to a name rather than
 * repeating the literal key text.
 */
using VELTATIA.TRS.API.Core.Models;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class ResourceMessages
    {
        /// <summary>
        /// Each key ends in a number that is part of the key itself. Changing it selects a
        /// different resource entry.
        /// </summary>
        public const string DocContentAlreadyExistsInELNEREN = "Message.Warning.ELNEREN.DocContentAlreadyExistsInELNEREN.2";
        public const string DocContentBelongToOtherELNEREN = "Message.Confirm.ELNEREN.DocContentBelongToOtherELNEREN.2";

        /// <summary>
        /// Three keys that differ only in their trailing number, exposed as _2, _3 and _4.
        /// </summary>
        public const string DocContentFileNameAlreadyExistsInELNEREN_2 = "Message.Confirm.ELNEREN.DocContentFileNameAlreadyExistsInELNEREN.2";
        public const string DocContentFileNameAlreadyExistsInELNEREN_3 = "Message.Confirm.ELNEREN.DocContentFileNameAlreadyExistsInELNEREN.3";
        public const string DocContentFileNameAlreadyExistsInELNEREN_4 = "Message.Confirm.ELNEREN.DocContentFileNameAlreadyExistsInELNEREN.4";
        
        public const string FileTagAlreadyAssigned = "Message.Confirm.ELNEREN.FileTagAlreadyAssigned.3";
        public const string SiteIdAlreadyAssigned = "Message.Confirm.ELNEREN.SiteIdAlreadyAssigned.4";

        /// <summary>
        /// The $ prefix has no placeholders, so the value is the literal text and still a
        /// compile-time constant.
        /// </summary>
        public const string RequireValue = $"Message.Error.Enter.1";
        public const string ContainsInvalidChars = $"Message.Error.InvalidChars.1";
    }
}
