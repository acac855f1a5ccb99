/*
 * A Uri resolved against a fixed base address, so relative folder paths can be normalised by Uri's
 * rules and then read back as a relative path.
 */
using System;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class FolderUri : Uri
    {
        private static Uri BaseUri = new Uri("http://HostName");

        public FolderUri(string uriString)
            : base(BaseUri, uriString)
        {

        }

        /// <summary>
        /// This hides Uri.AbsoluteUri and returns the path relative to the base, so "m1/eu" comes
        /// back as "m1/eu".
        /// </summary>
        public string AbsoluteUri
        {
            get
            {
                Uri relativeUri = BaseUri.MakeRelativeUri(this);
                return relativeUri.ToString();
            }
        }
    }
}
