using System.Collections.Generic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.Utilities
{
	public class ContentTypeUtils
	{
		private string contentType = string.Empty;

		private string pageModifier = string.Empty;

		private string[] contentTypesConfigs = null;

		public ContentTypeUtils()
		{
		}

		/// <summary>
		/// Format is contentType[:pageModifier], e.g. "pdf:2" gives "pdf" and "2". Anything after a
		/// second colon is dropped, and a null type throws.
		/// </summary>
		public ContentTypeUtils(string type)
		{
			string[] temp = type.Split(':');
			if (temp.Length >= 1)
				contentType = temp[0];
			if (temp.Length > 1)
				pageModifier = temp[1];
		}

		public ContentTypeUtils(string contentType, string pageModifier)
		{
			this.contentType = contentType;
			this.pageModifier = pageModifier;
		}

		/// <summary>
		/// Method to convert DOS extensions of contents (files attached to document at DOS layer) to ContentType
		/// </summary>
		/// <param name="dosExtension">DOS Extension of contents of document</param>
		/// <returns>list of mapped Doxis4 ContentTypes</returns>
		public IList<ContentType> DosExtToContentTypes(string dosExtension)
		{
		    // Strips leading dots so ".pdf" and "pdf" map alike; null is passed on to ContentType
		    // unchanged.
		    if (dosExtension != null)
		        dosExtension = dosExtension.TrimStart('.');
		    var result = new List<ContentType> {
																   new ContentType(dosExtension)
															   };
			return result;
		}

		public ContentType Parse(string contentType)
		{
			if (StringHelper.IsNullOrEmpty(contentType))
				return null;
			else
				return new ContentType(contentType);
		}

		/// <summary>
		/// Null or empty entries are skipped, so the result can be shorter than the input.
		/// </summary>
		public List<ContentType> Parse(IList<string> contentTypes)
		{
			List<ContentType> result = new List<ContentType>();
			foreach (string t0 in contentTypes)
			{
				if (StringHelper.IsNullOrEmpty(t0))
					continue;

				result.Add(Parse(t0));
			}
			return result;
		}

		/// <summary>
		/// The colon is added only when a page modifier is present, so "pdf" never becomes "pdf:".
		/// </summary>
		public override string ToString()
		{
			string strcontenttype = contentType;
			if (!StringHelper.IsNullOrEmpty(PageModifier))
			{
				strcontenttype += ":" + pageModifier;
			}
			return strcontenttype;
		}

		public string ToString(ContentType contentType)
		{
			return contentType == null ? null : contentType.Value;
		}

		public List<string> ToString(IEnumerable<ContentType> objContentTypes)
		{
			List<string> result = new List<string>();
			foreach (ContentType t0 in objContentTypes)
				result.Add(ToString(t0));
			return result;
		}

		public bool Equals(ContentType contentType1, ContentType contentType2)
		{
			string value2 = ToString(contentType2);
			return Equals(contentType1, value2);
		}

		public bool Equals(ContentType contentType1, string contentType2)
		{
			string value1 = ToString(contentType1);
			return Equals(value1, contentType2);
		}

		public bool Equals(string contentType1, string contentType2)
		{
			return StringHelper.Equals(contentType1, contentType2, true, true, true);
		}

		public bool IsNullOrEmpty(ContentType contentType)
		{
			return StringHelper.IsNullOrEmpty(ToString(contentType));
		}

		/// <summary>
		/// True when the list is null, empty, or every entry is null or has an empty value.
		/// </summary>
		public bool IsNullOrEmpty(List<ContentType> contentTypes)
		{
			if (contentTypes == null)
				return true;

			foreach (ContentType contentType in contentTypes)
			{
				if (!IsNullOrEmpty(contentType))
					return false;
			}
			return true;
		}


		public bool Exist(IList<ContentType> contentTypes, string contenttype)
		{
			if (contentTypes == null || contenttype == null)
				return false;

			foreach (ContentType t0 in contentTypes)
			{
				// Case-insensitive match on the lowercased values.
				if (t0.Value.ToLower().CompareTo(contenttype.ToLower()) == 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Gets or sets the contentType of the file and page modifier
		/// </summary>
		public string ContentType
		{
			get { return contentType; }
			set { contentType = value; }
		}

		/// <summary>
		/// Gets or sets the pageModifier of the content
		/// </summary>
		public virtual string PageModifier
		{
			get { return pageModifier; }
			set { pageModifier = value; }
		}

		public string[] ContentTypesConfigs
		{
			get { return contentTypesConfigs; }
			set { contentTypesConfigs = value; }
		}

		/// <summary>
		/// Determines if the current content type can use page modifier or not
		/// </summary>
		/// <returns>True if current content type can use page modifier, otherwise it will return false</returns>
		public virtual bool CanUsingPageModifier()
		{
			// Null config disables page modifiers, an empty array allows them for every type, and
			// otherwise the type must match a configured entry case-insensitively.
			if(contentTypesConfigs == null)
				return false;

			if(contentTypesConfigs.Length == 0)
				return true;
			foreach (string ct in contentTypesConfigs)
			{
				if (string.Compare(ct, contentType, true) == 0)
					return true;
			}
			return false;
		}
	}
}
