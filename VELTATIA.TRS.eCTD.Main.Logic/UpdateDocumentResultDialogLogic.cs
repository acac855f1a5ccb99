using System;
using System.Collections.Generic;

using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.eCTD.Main.Logic
{
    public class UpdateDocumentResultDialogLogic
    {
        // Returns true if the specified list of content types has a "pdf" rendition.
        public bool HasPdfRendition(IList<String> contentTypes)
        {
            foreach (String contentType in contentTypes)
            {
                if (contentType.ToLower().IndexOf("pdf") != -1)
                {
                    return true;
                }
            }

            return false;
        }

        // Returns true if the specified list of content types has the specified rendition
        public bool HasRendition(IList<String> contentTypes,
                                 String sourceContentType)
        {
            if ( StringHelper.IsNullOrEmpty( sourceContentType, true ) )
            {
                return false;
            }

            foreach ( String contentType in contentTypes )
            {
                if ( StringHelper.Equals( contentType, sourceContentType, true, true, true ) )
                {
                    return true;
                }
            }

            return false;
        }

        // Returns the PDF content type from the specified list of content types.
        public String GetPdfContentType(IList<String> contentTypes,
                                        String orgContentType)
        {
            Boolean isOrgCtPdf = orgContentType.ToLower().IndexOf("pdf") > -1;
            String candidate = null;
            foreach (String contentType in contentTypes)
            {
                // If the original content type is PDF, return the specified
                // content type.
                if (isOrgCtPdf && StringHelper.Equals(orgContentType, contentType, true, true, true))
                {
                    // Returns the list's own spelling, not the original's.
                    return contentType;
                }

                // If the specified content type is PDF, take it.
                // Otherwise, save it as a candidate, and take the first one.
                if (StringHelper.Equals(contentType, "pdf", true, true, true))
                {
                    // Overrides any earlier PDF-like candidate. Returns lowercase "pdf" whatever
                    // case the list used.
                    candidate = "pdf";
                }
                else if (candidate == null)
                {
                    if (contentType.ToLower().IndexOf("pdf") > -1)
                    {
                        candidate = contentType;
                    }
                }
            }

            return (candidate != null) ? candidate : orgContentType;
        }
    }
}
