/*
 * Abstract base for tree content, holding the owning Submission, its place in the tree and a list
 * of lifecycle strings. Only Submission, TreeParentFullPath, Module and SortOrder are data
 * members, so the data contract does not carry the other properties.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    public abstract class Content : IContent
    {
        private List<string> _lifeCycleList;
     
        /// <summary>
        /// When the field is null, the getter creates the list on first read, so callers get a list
        /// even on an instance built without running a constructor.
        /// </summary>
        public List<string> LifecycleList
        {
            get { if (_lifeCycleList == null)
                { _lifeCycleList = new List<string>(); }
                return _lifeCycleList; }
            set { _lifeCycleList = value; }
        }

        /// <summary>
        /// If it is left unset or set to null, it reads back as this instance.
        /// </summary>
        public Content OriginalContent
        {
            get { if (_originalContent == null) { _originalContent = this; } return _originalContent; }
            set { _originalContent = value; }
        }

        private Content _originalContent = null;

        public List<DescriptionTitle> DescriptionTitle { get; set; } = new List<DescriptionTitle>();

        /// <summary>
        /// Leaves Submission null, and OriginalContent falls back to this instance on first read.
        /// </summary>
        public Content() { }
        protected Content(Submission sub)
        {
            Submission = sub;
            OriginalContent = this;
            LifecycleList = new List<string>();
        }

        [DataMember]
        public Submission Submission { get; set; }

        [DataMember]
        public string TreeParentFullPath { get; set; }

        [DataMember]
        public string Module { get; set; }

        [DataMember]
        public string SortOrder { get; set; }

        public virtual string Title { get; set; }
    }
}
