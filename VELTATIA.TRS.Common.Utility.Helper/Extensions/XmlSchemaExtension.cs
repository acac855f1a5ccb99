/*
 * Formats an XmlQualifiedName as prefix:name, taking the prefix from the last path segment of the
 * namespace URI. When the namespace does not parse as a URI, the error is logged and the whole
 * namespace is used as the prefix.
 */
using System;





using System.Xml;

using System.Xml.Schema;

using System.Reflection;

using log4net;



namespace VELTATIA.TRS.Common.Utility.Helper.Extensions

{
	public static class XmlSchemaExtension

	{

		// Define a static logger variable so that it references the

		// Logger instance named "XmlSchemaExtension".

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static string FullName(this XmlQualifiedName refName)

		{

			if (refName == null)

				return string.Empty;



			string ns = refName.Namespace;



			if (!string.IsNullOrEmpty(ns))

			{

				try

				{

					Uri nsUri = new Uri(ns);

					// The last segment keeps any trailing slash, so a namespace ending in /order/
					// gives the prefix "order/".
					ns = nsUri.Segments[nsUri.Segments.Length - 1];

				}

				catch (Exception e)

				{

					if (log.IsErrorEnabled)
						log.Error("FullName eating exception: ", e);
				}
			}

			// An empty namespace or an empty local name returns the bare local name, which may
			// itself be empty.
			if (string.IsNullOrEmpty(ns) ||
				string.IsNullOrEmpty(refName.Name))
				return refName.Name;

			return string.Format("{0}:{1}", ns, refName.Name);
		}
	}
}
