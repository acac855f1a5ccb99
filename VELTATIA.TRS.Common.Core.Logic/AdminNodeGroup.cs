using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// AdminNodeGroup implementation
    /// </summary>
    // ReSharper disable once InconsistentNaming
    [ExcludeFromCodeCoverage]
    public class AdminNodeGroup : NodeGroup, IAdminNodeGroup
    {
        /// <summary>
        /// This is a private, writable instance, so changing its pattern never touches the current
        /// culture's formatting.
        /// </summary>
        private readonly DateTimeFormatInfo _submissionDateFormat = new DateTimeFormatInfo();

        /// <summary>
        /// Constructor for AdminNodeGroup, sets up SubmissionDateFormat
        /// </summary>
        [InjectionConstructor]
        public AdminNodeGroup()
        {
            // Short dates formatted with this info use a four-digit year, then a two-digit month
            // and day, separated by hyphens.
            _submissionDateFormat.ShortDatePattern = "yyyy-MM-dd";
        }

        /// <summary>
        /// Copy constructor for AdminNodeGroup using the model types so that they are initialized.
        /// It is important to pass through INodeGroup object, so it is not null when used here.
        /// </summary>
        /// <param name="nodeGroup"><see cref="INodeGroup"/></param>
        public AdminNodeGroup(INodeGroup nodeGroup) : this()
        {
            // Copy only object information, e.g. The DB values
            DataModel = nodeGroup.DataModel;
            // nodeGroup must not be null. CreateMetaData4Params is not copied; Unity sets it only
            // on instances the container resolves, so SetProperty on a manually created copy
            // cannot add new keys.
            OwnerSubmission = nodeGroup.OwnerSubmission;
            Template = nodeGroup.Template;
            NodeGroups = nodeGroup.NodeGroups;
            ParentGroup = nodeGroup.ParentGroup;
            ParentTemplateNodeID = nodeGroup.ParentTemplateNodeID;
            SortOrder = nodeGroup.SortOrder;
            Properties = nodeGroup.Properties;
            RootFolder = nodeGroup.RootFolder;
            ID = nodeGroup.ID;

        }

        /// <summary>
        /// Format for the submission date in DMS
        /// </summary>
        public DateTimeFormatInfo SubmissionDateFormat => _submissionDateFormat;

        /// <summary>
        /// Factory creating a meta data object for a node group from its key, value and order
        /// </summary>
        [Dependency]
        public Func<INodeGroup, string, string, long, IMetaData> CreateMetaData4Params { get; set; }

        /// <summary>
        /// ApplicationNumber property
        /// </summary>
        public virtual long ApplicationNumber
        {
            get => throw new NotImplementedException();
            set
            {
                if (value == ApplicationNumber) return;
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// ApplicationType property
        /// </summary>
        public virtual string ApplicationType
        {
            get => throw new NotImplementedException();
            set
            {
                if (value == ApplicationType) return;
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// SubmissionType property
        /// </summary>
        public virtual string SubmissionType
        {
            get => throw new NotImplementedException();
            set
            {
                if (value == SubmissionType) return;
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// SubmissionDate property
        /// </summary>
        public virtual DateTime SubmissionDate
        {
            get => throw new NotImplementedException();
            set
            {
                if (value == SubmissionDate) return;
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// CompanyName property
        /// </summary>
        public virtual string CompanyName
        {
            get => throw new NotImplementedException();
            set
            {
                if (value == CompanyName) return;
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// SequenceNumber property
        /// </summary>
        public virtual int SequenceNumber
        {
            get => throw new NotImplementedException();
            set
            {
                if (value == SequenceNumber) return;
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// SetProperty method
        /// </summary>
        /// <param name="key">The key to the meta data property.</param>
        /// <param name="value">The value for the meta data property.</param>
        public virtual void SetProperty(string key, string value)
        {
            // Only a MetaDataCollection is kept in sync; for any other Properties type the call
            // does nothing.
            if (Properties is MetaDataCollection properties)
            {
                IMetaData data = properties.GetMetaData(key);
                // A null value for an absent key needs no database change and leaves everything as
                // it was.
                if (data is null)
                {
                    if (value is not null)
                    {
                        // New entries go after the highest existing order, e.g. MaxOrder 4 gives
                        // order 5.
                        long order = properties.MaxOrder + 1L;
                        // The row is inserted into the database before it is added to the
                        // collection, so a failed insert leaves the collection unchanged.
                        data = CreateMetaData4Params(this, key, value, order);
                        data.InsertDb();
                        properties.Add(data);
                    }
                }
                else if (!data.ValueEquals(value))
                {
                    // A null value means removal: the database row is deleted first, then the
                    // entry leaves the collection.
                    if (value is null)
                    {
                        data.DeleteDb();
                        properties.Remove(data);
                    }
                    else
                    {
                        // The value must be set before UpdateDb so the update persists the new
                        // value.
                        data.Value = value;
                        data.UpdateDb();
                    }
                }
                // The same collection is assigned back so the Properties setter runs after the
                // change.
                Properties = properties;
            }
        }
    }
}
