/*
 * Pairs an eCTD tree node or a leaf object with its DMS file record, and holds the lifecycle
 * operation chosen for that pair. The latest version label is worked out from the file's version
 * list on first read and then cached, unless a caller sets it first. Two instances count as equal
 * when their DMS files share an initial ID and their leaves share a parent folder.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class LifeCycleObj
    {
        private EctdTreeNode _node;
        private ILeafObject _leaf;
        private DmsFile _dmsFile;
        /// <summary>
        /// Stays OPERATION_NONE until a caller assigns an operation through the Operation property.
        /// </summary>
        private Operation _operation = VELTATIA.TRS.Common.Data.Interface.Enums.Operation.OPERATION_NONE;
        /// <summary>
        /// Cache behind LatestVersionLabel; null means the label has not been computed or was never
        /// found.
        /// </summary>
        private string _latestVersionLabel;

        /// <summary>
        /// Each constructor fills either the node or the leaf and leaves the other null; Leaf can
        /// be assigned later through its setter, but Node cannot.
        /// </summary>
        public LifeCycleObj(EctdTreeNode node, DmsFile dmsFile)
        {
            this._node = node;
            this._dmsFile = dmsFile;
        }

        public LifeCycleObj(ILeafObject leaf, DmsFile dmsFile)
        {
            this._leaf = leaf;
            this._dmsFile = dmsFile;
        }

        public EctdTreeNode Node
        {
            get
            {
                return this._node;
            }
        }

        public DmsFile DmsFile
        {
            get
            {
                return this._dmsFile;
            }
            set
            {
                this._dmsFile = value;
            }
        }

        public Operation Operation
        {
            get
            {
                return this._operation;
            }
            set
            {
                this._operation = value;
            }
        }

        public string LatestVersionLabel
        {
            get
            {
                // A null cache triggers the scan. GetLatestVersionLabel returns null when no
                // version qualifies, so for such a file the scan runs again on every read.
                if (this._latestVersionLabel == null)
                {
                    this._latestVersionLabel = GetLatestVersionLabel(this._dmsFile);
                }

                return this._latestVersionLabel;
            }
            set
            {
                this._latestVersionLabel = value;
            }
        }

        public ILeafObject Leaf
        {
            get
            {
                return this._leaf;
            }
            set
            {
                this._leaf = value;
            }
        }

        /// <summary>
        /// Equality ignores the node and the operation. It compares only DmsFile.InitialID and
        /// Leaf.ParentFolder, and it uses == on the folder type for the second.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is LifeCycleObj)
            {
                LifeCycleObj lifeCycleObj = obj as LifeCycleObj;

                return (lifeCycleObj.DmsFile.InitialID == DmsFile.InitialID
                    && lifeCycleObj.Leaf.ParentFolder == Leaf.ParentFolder);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Walks dmsFile.Versions, reading each item as a string and skipping any that
        /// VersionNumberHelper does not accept as a version number. It keeps the one that compares
        /// highest and returns null when none qualify.
        /// </summary>
        private string GetLatestVersionLabel(DmsFile dmsFile)
        {
            string latestVerNumber = null;
            VersionNumberHelper verCompare = new VersionNumberHelper();
            foreach (var item in dmsFile.Versions)
            {
                string verNumber = item as string;

                if (verCompare.IsVersionNumberFormat(verNumber))
                {
                    if (latestVerNumber == null)
                    {
                        latestVerNumber = verNumber;
                    }
                    else if (verCompare.Compare(latestVerNumber, verNumber) < 0)
                    {
                        // The kept value is replaced only when Compare ranks it lower, so of two
                        // versions that compare equal the first one seen stays.
                        latestVerNumber = verNumber;
                    }
                }
            }
            return latestVerNumber;
        }
    }
}
