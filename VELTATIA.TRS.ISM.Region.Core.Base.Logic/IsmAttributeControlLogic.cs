/*
 * Keeps pending custom metadata edits for one owner object and writes them to the database on
 * Save. Callers fill the delete, add and modify lists and set curData to the publication or
 * submission being edited. Save then applies deletions, additions and modifications in that order,
 * writes one audit entry for each, and empties all three lists. The helper methods check write
 * privileges on granted submissions and admin mapping rights, test whether a submission is
 * unpublished, and search or trim these collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using SecIntf = VELTATIA.TRS.Common.Security.Interface;
using CoreIntf = VELTATIA.TRS.Common.Core.Interface;

using ResIntf = VELTATIA.TRS.ISM.Main.Interface;
using ResBase = VELTATIA.TRS.ISM.Main.Base;

using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.ISM.Region.Core.Base.Interface;
using Unity;

namespace VELTATIA.TRS.ISM.Region.Core.Base.Logic
{
    public class IsmAttributeControlLogic : IIsmAttributeControlLogic
    {
        protected const string _Property_Name =  "Property Name";	
        protected const string _Property_Value = "Property Value";


        public string Property_Name
        {
            get
            {
                return _Property_Name;
            }
        }

        public string Property_Value
        {
            get
            {
                return _Property_Value;
            }
        }

        public StringCollection nodeGroups
        {
            get { return this._nodeGroups;}
            set { this._nodeGroups = value;}
        }

        /// <summary>
        /// Pending deletions. Save calls DeleteDb on each entry and writes a CustomMetadataRemoved
        /// audit entry for it.
        /// </summary>
        public MetadataNameValueCollection delList
        {
            get { return this._delList;}
            set { this._delList = value;}
        }

        /// <summary>
        /// Pending insertions. Save calls InsertDb on each entry, and FindFromAddList and
        /// RemoveFromAddList search this list.
        /// </summary>
        public MetadataNameValueCollection addList
        {
            get { return this._addList;}
            set { this._addList = value;}
        }

        /// <summary>
        /// Pending updates. Save calls UpdateDb on each entry and records both the old and the new
        /// value in the audit trail.
        /// </summary>
        public MetadataNameValueCollection modList
        {
            get { return this._modList;}
            set { this._modList = value;}
        }

        /// <summary>
        /// Owner of the edits. Save checks whether it is a PubPublication or an IEctdSubmission to
        /// fill the audit category and owner text; any other value leaves both empty.
        /// </summary>
        public object curData
        {
            get { return this._curData;}
            set { this._curData = value;}
        }
        /// <summary>
        /// Factories supplied by Unity injection; each call creates a new service helper, metadata
        /// value or application object.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        [Dependency]
        public Func<IMetadataValue> CreateMetadataValue { get; set; }
        [Dependency]
        public Func<EctdApplication> CreateEctdApplication { get; set; }

        protected StringCollection _nodeGroups = new StringCollection();
        public MetadataNameValueCollection _delList = new MetadataNameValueCollection();
        public MetadataNameValueCollection _addList = new MetadataNameValueCollection();
        public MetadataNameValueCollection _modList = new MetadataNameValueCollection();
        public object _curData = null;

        public IsmAttributeControlLogic()
        {
        }
        /// <summary>
        /// Only the first record whose Submission.ID matches subm.ID decides the result: true if it
        /// grants workspace write, submission write or submission owner privilege, otherwise false.
        /// Later records with the same ID are not checked, and an empty collection or no match
        /// gives false.
        /// </summary>
        public bool IsGranted(GrantedSubmissionCollection gSubms, IEctdSubmission subm)
        {
		    foreach(GrantedSubmission rec in gSubms)
		    {
			    if(rec.Submission.ID == subm.ID)
			    {
				    if(rec.Privileges.GetPrivilege(VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges.WORKSPACE_WRITE) ||
                        rec.Privileges.GetPrivilege(VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges.SUBMISSION_WRITE) ||
					    rec.Privileges.GetPrivilege(VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges.SUBMISSION_OWNER))
					    return true;
				    return false;
			    }
		    }
		    return false;
	    }   

	    /// <summary>
	    /// A submission counts as new when none of its publication mappings has a PublicationKey
	    /// set. With no mappings at all, the result is true.
	    /// </summary>
	    public bool IsSubmissionNew(IEctdSubmission subm)
	    {
		    SubPubMappingCollection subPubMappings = subm.GetSubPubMappings() as SubPubMappingCollection;
		    foreach(SubPubMapping mapping in subPubMappings)
			    if(mapping.DataModel.PublicationKey != null) return false;
		    return true;
	    }	

	    /// <summary>
	    /// Matches on MetadataValue.Equals only and ignores the metadata name, so equal values
	    /// under different names still count as found.
	    /// </summary>
	    public bool Find(MetadataNameValueCollection namesValues, MetadataNameValue nameValue)
	    {
            foreach (MetadataNameValue nv in namesValues)
			    if(nv.MetadataValue.Equals(nameValue.MetadataValue)) return true;
		    return false;
	    }

	    /// <summary>
	    /// Returns the first entry whose NodeGroupKey equals key and also removes it from the
	    /// caller's list. The immediate return after Remove ends the enumeration before the changed
	    /// collection is read again. Gives null when nothing matches.
	    /// </summary>
	    public EctdMetadata FindNodeGroupKey(EctdMetadataCollection list, long key)
	    {
            foreach (EctdMetadata m in list)
			    if(m.NodeGroupKey.Value == key)
			    {
					list.Remove(m);
				    return m;			
			    }
		    return null;
	    }

        /// <summary>
        /// Base filter accepts every metadata record; subclasses override it to exclude some.
        /// </summary>
        public virtual bool FilterEctdMetadata(IEctdMetadata metadata) { return true; }

	    /// <summary>
	    /// Returns false when there is no login service, no logged-in user or no combined
	    /// privileges for "DEFAULT" with an empty second argument. Otherwise it is true for admins
	    /// or for holders of the publication-mapping admin privilege.
	    /// </summary>
	    public bool HasEditPermission()
	    {
		    IServiceHelper obj = GetServiceHelper();

            if (obj.LoginService == null || obj.LoginService.User == null) return false;

            SecIntf.IPrivileges privileges = obj.LoginService.User.GetCombinedPrivileges("DEFAULT", String.Empty);

            if (privileges == null) return false;

            SecIntf.IUser user = obj.LoginService.User;
            return (user.IsAdmin() || privileges.GetPrivilege(VELTATIA.TRS.Common.Data.Interface.Enums.AdminPrivileges.ADMIN_PUBLICATION_MAPPING));
	    }

        /// <summary>
        /// The three lists are cleared only after all loops finish. If a database or audit call
        /// throws, every list keeps all its entries, including those already written.
        /// </summary>
        public void Save()
        {
            IServiceHelper obj = GetServiceHelper();
            // Used only to look up the application name when the owner is a submission.
            var ea = CreateEctdApplication();
            foreach (MetadataNameValue mnv in this._delList)
            {
                mnv.DeleteDb();
                string category = string.Empty, owner = string.Empty;
                if (_curData is PubPublication)
                {
                    var pub = _curData as PubPublication;
                    owner = pub.DataModel.PublicationName;
                    category = "Publication";
                }
                else if (_curData is IEctdSubmission)
                {
                    var subm = _curData as IEctdSubmission;
                    // Owner text is the application name, a colon, and the sequence number padded
                    // to four digits. For example, application "ABC" with sequence 7 gives
                    // "ABC:0007".
                    owner = ea.GetApplication(subm.ApplicationKey).Name + (":") + subm.SequenceNumber.Value.ToString("0000");
                    category = "Application:Submission";
                }
                

                obj.AuditTrailService.Audit(new TrsHistory(obj.LoginService.User.ID,
                                    TrsHistory.MessageType.INFORMATION,
                                    "AuditTrail.User.CustomMetadataRemoved.4",
                                    new string[] { mnv.MetadataName.Name,
                                            mnv.MetadataValue.Value,
                                            category,owner }));
                
            }


            foreach (MetadataNameValue mnv in this._addList)
            {
                mnv.InsertDb();

                string category = string.Empty, owner = string.Empty;
                if (_curData is PubPublication)
                {
                    var pub = _curData as PubPublication;
                    owner = pub.DataModel.PublicationName;
                    category = "Publication";
                }
                else if (_curData is IEctdSubmission)
                {
                    var subm = _curData as IEctdSubmission;
                    owner = ea.GetApplication(subm.ApplicationKey).Name + (":") + subm.SequenceNumber.Value.ToString("0000");
                    category = "Application:Submission";
                }

                obj.AuditTrailService.Audit(new TrsHistory(obj.LoginService.User.ID,
                                    TrsHistory.MessageType.INFORMATION,
                                    "AuditTrail.User.CustomMetadataCreated.4",
                                    new string[] { mnv.MetadataName.Name,
                                            mnv.MetadataValue.Value,
                                            category, owner }));
            }
            foreach (MetadataNameValue mnv in this._modList)
            {
                // The stored value is read before UpdateDb so that the audit entry can show the
                // old value next to the new one; reading it after the update would return the new
                // value twice.
                var mea = this.CreateMetadataValue().GetMetadataValue(mnv.MetadataValue.MetadataValueKey.Value);
                mnv.UpdateDb();

                string category = string.Empty, owner = string.Empty;
                if (_curData is PubPublication)
                {
                    var pub = _curData as PubPublication;
                    owner = pub.DataModel.PublicationName;
                    category = "Publication";
                }
                else if (_curData is IEctdSubmission)
                {
                    var subm = _curData as IEctdSubmission;
                    owner = ea.GetApplication(subm.ApplicationKey).Name + (":") + subm.SequenceNumber.Value.ToString("0000");
                    category = "Application:Submission";
                }

                // This message takes five arguments: name, old value, new value, category and
                // owner.
                obj.AuditTrailService.Audit(new TrsHistory(obj.LoginService.User.ID,
                                    TrsHistory.MessageType.INFORMATION,
                                    "AuditTrail.User.CustomMetadataModified.5",
                                    new string[] { mnv.MetadataName.Name,
                                            mea,
                                            mnv.MetadataValue.Value,
                                            category, owner }));
            }
            // Clearing prevents a second Save from writing the same deletions, insertions or
            // updates again.
            this._delList.Clear();
            this._addList.Clear();
            this._modList.Clear();
        }
        #region Interface ISM
        /// <summary>
        /// Only unsaved values, whose MetadataValueKey is null, can match. A match is an add-list
        /// entry whose Tag equals the given Tag under ==.
        /// </summary>
        public bool FindFromAddList(MetadataNameValue nameValue)
        {
            if(nameValue.MetadataValue.MetadataValueKey != null) return false;

            foreach(MetadataNameValue mnv in this._addList)
                if(mnv.Tag == nameValue.Tag) return true;
            return false;

        }

        /// <summary>
        /// Looks for an add-list entry with the same metadata name and value text. On a match it
        /// removes the passed-in mnv instance, not the matched element, and the break stops the
        /// enumeration right after the collection changes.
        /// </summary>
        public void RemoveFromAddList(MetadataNameValue mnv)
        {
            foreach(MetadataNameValue metadatanamevalue in this._addList)
            {
                if(mnv.MetadataName.Name == metadatanamevalue.MetadataName.Name &&      
                    mnv.MetadataValue.Value == metadatanamevalue.MetadataValue.Value)
                {
                    this._addList.Remove(mnv);
                    break;
                }
            }
        }
        #endregion Interface ISM
    }
}
