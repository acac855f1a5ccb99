/*
 * Turns each AttributeName value into the exact attribute name string used in the XML, with one
 * switch that returns a literal for each handled member. Callers get text such as "checksum-type"
 * or "xlink:href" without spelling attribute names themselves, and any value with no case ends in
 * an exception rather than a default string.
 */
using System;
using System.ComponentModel;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;

namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
    /// <summary>
    /// This class holds a hard coded list of attributes that are returned based on the incoming enumeration
    /// </summary>
    public class AttributeNameConverter : IAttributeNameConverter
    {
        /// <summary>
        /// This finction returns the attribute based on the incoming enumeration.
        /// </summary>
        /// <param name="attributeName">attribute enumeration</param>
        public string ToString(AttributeName attributeName)
        {
            // Each case returns at once, so no case falls through and only a value without a
            // matching case reaches the throw below.
            switch (attributeName)
            {
                case AttributeName.ApplicationType:
                    return "application-type";
                case AttributeName.SubmissionType:
                    return "submission-type";
                case AttributeName.ModifiedFile:
                    return "modified-file";
                case AttributeName.Checksum:
                    return "checksum";
                case AttributeName.Type:
                    return "type";
                case AttributeName.Version:
                    return "version";
                case AttributeName.Name:
                    return "name";
                case AttributeName.InformationType:
                    return "info-type";
                // The returned string includes the "xlink" prefix, so it is a qualified name, not
                // a bare local name.
                case AttributeName.XLink_Href:
                    return "xlink:href";
                // The upper-case "ID" differs from the lower-case names around it; XML names are
                // case-sensitive, so "id" would not name the same attribute.
                case AttributeName.Id:
                    return "ID";
                case AttributeName.Operation:
                    return "operation";
                case AttributeName.Country:
                    return "country";
                // "xml:lang" uses the reserved xml prefix, which is always bound to the XML
                // namespace.
                case AttributeName.XML_Lang:
                    return "xml:lang";
                case AttributeName.Language:
                    return "language";
                case AttributeName.ChecksumType:
                    return "checksum-type";
                case AttributeName.ApplicationVersion:
                    return "application-version";
                case AttributeName.XLink_Type:
                    return "xlink:type";
                // From here on the names are camelCase and are returned exactly as written, since
                // changing their case would change the attribute they name.
                case AttributeName.registrationFileIndicator:
                    return "registrationFileIndicator";
                case AttributeName.docId:
                    return "docId";
                case AttributeName.docCode:
                    return "docCode";
                case AttributeName.docName:
                    return "docName";
                case AttributeName.drugRegistrationDocCode:
                    return "drugRegistrationDocCode";
                case AttributeName.drugRegistrationDocName:
                    return "drugRegistrationDocName";
                case AttributeName.drugRegistrationFileCode:
                    return "drugRegistrationFileCode";
                case AttributeName.drugRegistrationFileName:
                    return "drugRegistrationFileName";
                case AttributeName.docCreationDate:
                    return "docCreationDate";
                case AttributeName.docValidityDate:
                    return "docValidityDate";
                case AttributeName.businessEntityName:
                    return "businessEntityName";
                case AttributeName.drugAttributeEnumText:
                    return "drugAttributeEnumText";
                case AttributeName.anyDetails:
                    return "anyDetails";
                case AttributeName.mode:
                    return "mode";
            }
            // Reached for any value with no case above, such as an integer cast to AttributeName
            // outside the listed members; the exception is created without an argument name or
            // message.
            throw new InvalidEnumArgumentException();
        }
    }
}
