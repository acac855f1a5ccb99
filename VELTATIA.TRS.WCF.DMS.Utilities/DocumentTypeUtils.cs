/*
 * Converts document type names to DocumentType objects and back, and compares them by their string
 * Value. Parse and ToString both drop null or empty entries, so array results can be shorter than
 * the input. Every comparison ends in StringHelper.Equals with the same three flags.
 */
using System.Collections;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.Utilities
{
	public class DocumentTypeUtils
	{
		public DocumentType Parse(string documentType)
		{
			if (StringHelper.IsNullOrEmpty(documentType))
				return null;
			else
				return new DocumentType(documentType);
		}

		public DocumentType[] Parse(string[] documentTypes)
		{
			ArrayList result = new ArrayList();
			if (documentTypes != null)
			{
				foreach (string t0 in documentTypes)
				{
					DocumentType dt = Parse(t0);
					if(dt != null)
						result.Add(dt);
				}
			}
			// ArrayList.ToArray with typeof(DocumentType) gives a typed array; for input {"A", "",
			// null} it holds one element.
			return (DocumentType[])result.ToArray(typeof(DocumentType));
		}

		public string ToString(DocumentType documentType)
		{
			return documentType == null ? null : documentType.Value;
		}

		public string[] ToString(DocumentType[] documentTypes)
		{
			ArrayList result = new ArrayList();
			if (documentTypes != null)
			{
				foreach (DocumentType t0 in documentTypes)
				{
					var dt = ToString(t0);
					// Entries whose Value is null or empty are skipped, not turned into null
					// slots.
					if (!StringHelper.IsNullOrEmpty(dt))
						result.Add(dt);
				}
			}
			return (string[])result.ToArray(typeof(string));
		}

		public bool Equals(string dt1, string dt2)
		{
			return StringHelper.Equals(dt1, dt2, true, true, true);
		}

		public bool Equals(DocumentType dt1, string dt2)
		{

			var dtStr1 = ToString(dt1);
			return StringHelper.Equals(dtStr1, dt2, true, true, true);
		}

		/// <summary>
		/// dt2 becomes a string here, and the next overload converts dt1, so a null object compares
		/// like a null string.
		/// </summary>
		public bool Equals(DocumentType dt1, DocumentType dt2)
		{
			string value2 = ToString(dt2);
			return Equals(dt1, value2);
		}

		public bool IsNullOrEmpty(DocumentType dt)
		{
			return StringHelper.IsNullOrEmpty(ToString(dt));
		}
	}
}
