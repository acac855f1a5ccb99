/*
 * Lists backbone XML attribute names as enum members, numbered implicitly from 0 in declaration
 * order.
 */
namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    /// <summary>
    /// Attributes of backbone XML elements. The spellings after mode name the same attributes as
    /// earlier values (DocumentID is docId, HRef and Href are XLink_Href, ...).
    /// </summary>
    public enum AttributeName
    {
        /// <summary>
        /// Inserting a member shifts the number of every later member; adding after xmllang keeps
        /// the existing numbers.
        /// </summary>
        ApplicationType,
        SubmissionType,
        ModifiedFile,
        Checksum,
        Type,
        Version,
        Name,
        InformationType,
        XLink_Href,
        Id,
        Operation,
        Country,
        XML_Lang,
        Language,
        ChecksumType,
        ApplicationVersion,
        XLink_Type,
        registrationFileIndicator,
        docId,
        docCode,
        docName,
        drugRegistrationDocCode,
        drugRegistrationDocName,
        drugRegistrationFileCode,
        drugRegistrationFileName,
        docCreationDate,
        docValidityDate,
        businessEntityName,
        drugAttributeEnumText,
        anyDetails,
        mode,
        /// <summary>
        /// C# enum names are case-sensitive, so AnyDetails and anyDetails are separate members with
        /// different values.
        /// </summary>
        AnyDetails,
        BusinessEntityName,
        DocCreationDate,
        DocValidityDate,
        DocumentID,
        DocumentName,
        DrugAttributeEnumText,
        DrugRegistrationDocCode,
        DrugRegistrationDocName,
        DrugRegistrationFileCode,
        DrugRegistrationFileName,
        /// <summary>
        /// HRef and Href are likewise two distinct members.
        /// </summary>
        HRef,
        Href,
        /// <summary>
        /// ID and Id are distinct members as well.
        /// </summary>
        ID,
        RegistrationFileIndicator,
        applicationVersion,
        xlink_Type,
        xmllang
    }
}
