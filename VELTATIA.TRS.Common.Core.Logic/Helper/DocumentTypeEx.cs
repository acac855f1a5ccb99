/*
 * Converts between document type strings and DocumentType objects and compares them as text,
 * dropping entries that StringHelper.IsNullOrEmpty reports empty. Every comparison goes through
 * ToString and then StringHelper.Equals with all three flags set.
 */
using System.Collections;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DMS.Domain;
using DocumentType = VELTATIA.TRS.WCF.DMS.Domain.DocumentType;

namespace VELTATIA.TRS.Common.Core.Logic.Helper
{
    public class DocumentTypeEx
    {
        public DocumentType Parse(string documentType)
        {
            // Blank input yields null instead of a DocumentType, which the array overload relies
            // on to skip it.
            if (StringHelper.IsNullOrEmpty(documentType, true)) return null;
            return new DocumentType(documentType);
        }

        public DocumentType[] Parse(string[] documentTypes)
        {
            var documentTypeEntities = new ArrayList();
            // A null array gives an empty array, never null.
            if (documentTypes != null) documentTypes.ForEach(dt => { var documentTypeEntity = Parse(dt); if (documentTypeEntity != null) documentTypeEntities.Add(documentTypeEntity); });
            return (DocumentType[])documentTypeEntities.ToArray(typeof(DocumentType));
        }

        public string ToString(DocumentType documentType)
        {
            // null maps to null, which IsNullOrEmpty and the Equals overloads then pass on to
            // StringHelper.
            return documentType == null ? null : documentType.Value;
        }

        public string[] ToString(DocumentType[] documentTypes)
        {
            var documentTypeStrings = new ArrayList();
            if (documentTypes != null)
            {
                foreach (var documentType in documentTypes)
                {
                    var documentTypeString = ToString(documentType);
                    // Null elements and blank values are left out, so the result can be shorter
                    // than the input.
                    if (!StringHelper.IsNullOrEmpty(documentTypeString, true))
                        documentTypeStrings.Add(documentTypeString);
                }
            }
            return (string[])documentTypeStrings.ToArray(typeof(string));
        }

        public bool Equals(string dt1, string dt2)
        {
            return StringHelper.Equals(dt1, dt2, true, true, true);
        }

        public bool Equals(DocumentType dt1, string dt2)
        {
            var dt1Text = ToString(dt1);
            return StringHelper.Equals(dt1Text, dt2, true, true, true);
        }

        public bool Equals(DocumentType dt1, DocumentType dt2)
        {
            var dt2Text = ToString(dt2);
            // Only dt2 is converted here; the DocumentType-and-string overload converts dt1.
            return Equals(dt1, dt2Text);
        }

        public bool IsNullOrEmpty(DocumentType dt)
        {
            var val = ToString(dt);
            return StringHelper.IsNullOrEmpty(val, true);
        } 
    }
}
