/*
 * Extends Leaf for EAEU submissions. FullPath joins the submission folder with the leaf's href and
 * turns the result into a backslash path. ModifiedLeafId cuts the leaf id out of ModifiedFile, and
 * the reference and description properties only store values.
 */
using VELTATIA.TRS.Common.Win.IO;
using System;
using System.Collections.Generic;
using System.IO;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.EAEU
{
    public class EAEULeaf : Leaf
    {
        public EAEULeaf(Submission sub, bool isRegional, bool isInprogress)
          : base(sub, isRegional, isInprogress)
        {
        }

        public EAEULeaf() { }

        public override string FullPath
        {
            get
            {
                string xlink = this.XlinkHref;
                string fullpath = System.IO.Path.Combine(this.Submission.SubmissionPath, xlink);
                // ResolveRelativePaths runs first, then every forward slash becomes a backslash,
                // so an href written with forward slashes comes out with Windows separators.
                fullpath = TRS.Common.Win.IO.Path.ResolveRelativePaths(fullpath).Replace("/", "\\");
                return fullpath;
            }
        }

        public override bool IsReferenceLeaf { get; set; }
        public override string ReferenceDossier { get; set; }
        public override string ReferenceSequence { get; set; }

        public List<DocumentDescription> DocumentDescriptions { get; set; }

        public override string ModifiedLeafId
        {
            get
            {
                string tempModifiedFile = this.ModifiedFile;
                if (string.IsNullOrEmpty(tempModifiedFile))
                {
                    return string.Empty;
                }
                // For "m1.xml#id42" the last '#' is at index 6, so "id42" is returned. Without a
                // '#', LastIndexOf gives -1, the start becomes 0 and the whole string comes back.
                return tempModifiedFile.Substring(tempModifiedFile.LastIndexOf('#') + 1);
            }
            set
            {
                
            }
        }
    }

    public class DocumentDescription
    {
        public string DocDescription { get; set; }

        public string DocumentTypeCode { get; set; }

        public string DocumentTypeName { get; set; }
    }


}
