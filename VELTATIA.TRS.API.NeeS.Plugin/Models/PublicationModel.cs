/*
 * Builds a view model of a publication from IPublication. It copies scalar settings and converts
 * printer options, publication options, the default cover page, tables and volumes into nested
 * models. Every optional source is null-checked, so missing parts stay null, and a null
 * publication leaves only base data. Volumes passed in by the caller replace those read from the
 * publication. Privileges become a list of the granted AccessPrivileges names plus precomputed
 * modify and rename flags.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PublicationModel : NamedObjectModel
    {
        #region Extended NamedObject

        /// <summary>
        /// The pattern needs at least one character and forbids double quotes, single quotes, &lt;
        /// and &gt;, so "Pub A" passes and "O'Neil" fails; the length limit is 100.
        /// </summary>
        [RegularExpression("^[^\"'<>]*[^\"'<>]$")]
        [StringLength(100)]
        [Required]
        public override string Name { get; set; }

        #endregion

        #region Properties

        public PublicationExplorerModel<PublicationTypeModel> PublicationType { get; set; }
        public long CategoryID { get; set; }
        public long ProductID { get; set; }
        public long PublicationTypeID { get; set; }
        public string OutputLocation { get; set; }
        public string TableLocation { get; set; }
        public long VolumeSize { get; set; }
        public OutputType OutputType { get; set; }
        public long PublicationTemplateID { get; set; }
        public bool SelectFromeCTD { get; set; }
        public bool LeaveEmptyOutline { get; set; }
        public bool PdfRenditionOnly { get; set; }
        public bool NotMigrateLinks { get; set; }
        public bool HasPublicationModifyPrivilege { get; set; }
        public bool HasPublicationRenamePrivilege { get; set; }
        public bool IsTemplate { get; set; }
        /// <summary>
        /// Starts as an empty list, and no constructor here fills it.
        /// </summary>
        public List<NeeSSubmissionInfoModel> NeesSubmissionInfo { get; set; } = new List<NeeSSubmissionInfoModel>();

        #endregion

        #region Optional Additional Properties
        /// <summary>
        /// Copies only named-object base data; every publication property keeps its default.
        /// </summary>
        public PublicationModel(INamedObject namedObject) : base(namedObject)
        {
        }

        public PubOptionCommonModel PubOptions { get; set; }
        public PrinterOptionModel PrinterOptions { get; set; }
        public CoverPageObjectModel DefaultNodeCoverPage { get; set; }
        public IList<PrivilegeModel> Privileges { get; set; }
        public IList<TableObjectModel> Tables { get; set; }
        public IList<VolumeObjectModel> Volumes { get; set; }
        public bool HasPublicationDeletePrivilege { get; set; }
        public bool HasPublicationClonePrivilege { get; set; }
        public bool IsEnabledExecutesRecreateTablesCoverPages { get; set; }
        public bool IsVolumized { get; set; }
        public bool UsePropertiesPubTemplate { get; set; }

        //Root node of publication
        public PublicationNodeModel RootNode { get; set; }
        #endregion 



        #region Constructors
        public PublicationModel(IPublication publication, List<VolumeObjectModel> volumes = null) : base(publication)
        {
            if (publication != null)
            {
                this.OutputType = publication.OutputType;
                this.IsTemplate = publication.IsTemplate;
                this.VolumeSize = publication.VolumeSize;
                this.OutputLocation = publication.OutPutLocation;
                this.TableLocation = publication.TableLocation;
                // Built without a null check on publication.RootNode.
                this.RootNode = new PublicationNodeModel(publication.RootNode);
                // Any exception while reading IsVolumized is swallowed and the flag becomes false,
                // so the rest of the model still builds.
                try
                {
                    this.IsVolumized = publication.IsVolumized;
                }
                catch (Exception)
                {
                    this.IsVolumized = false;
                }

                IPrivileges priv = publication.Privileges;
                // With no privileges object, Privileges stays null and both privilege flags stay
                // false.
                if (priv != null)
                {
                    string[] privilegeNames = Enum.GetNames(typeof(AccessPrivileges));

                    // Every AccessPrivileges name is parsed back to its value and kept only if
                    // granted. For example, if only PublicationModify and PublicationRename are
                    // granted, the list holds two models whose type is "AccessPrivileges".
                    Privileges = privilegeNames.Where(w => priv.GetPrivilege(Enum.Parse(typeof(AccessPrivileges), w))).Select(s => new PrivilegeModel()
                    {
                        PrivilegeType = typeof(AccessPrivileges).Name,
                        PrivilegeKey = s
                    }).ToList();
                    this.HasPublicationModifyPrivilege = priv.GetPrivilege(AccessPrivileges.PublicationModify);
                    var r = priv.GetPrivilege(AccessPrivileges.PublicationRename);
                    // Modify implies rename: with rename false and modify true, the rename flag is
                    // true.
                    this.HasPublicationRenamePrivilege = r || this.HasPublicationModifyPrivilege;
                }
                if (publication.PubOptions != null)
                {
                    this.PubOptions = new PubOptionCommonModel(publication.PubOptions);
                }
                if (publication.PrinterOptions != null)
                {
                    this.PrinterOptions = new PrinterOptionModel(publication.PrinterOptions);
                }
                if (publication.DefaultNodeCoverPage != null)
                {
                    this.DefaultNodeCoverPage = new CoverPageObjectModel(publication.DefaultNodeCoverPage);
                }
                if (publication.Tables != null)
                {
                    this.Tables = new List<TableObjectModel>();
                    // Each table is converted in source order.
                    foreach (ITable tableObj in publication.Tables)
                    {
                        this.Tables.Add(new TableObjectModel(tableObj));
                    }
                }

                // A caller-supplied list is stored by reference and skips conversion. Otherwise
                // volumes come from the publication, or stay null if it has none.
                if (volumes != null)
                {
                    this.Volumes = volumes;
                }
                else
                {
                    if (publication.Volumes != null)
                    {
                        this.Volumes = new List<VolumeObjectModel>();
                        foreach (IVolume volumeObj in publication.Volumes)
                        {
                            Volumes.Add(new VolumeObjectModel(volumeObj));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Leaves everything at defaults except NeesSubmissionInfo, which is an empty list.
        /// </summary>
        public PublicationModel() : base()
        {
        }


        #endregion
    }
}
