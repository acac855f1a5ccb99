namespace VELTATIA.TRS.Common.Data.Domain
{
    using System;

    public class VelvovoProduct
    {
        public long Productkey { get; set; } // productkey (Primary key)
        public string ProductName { get; set; } // productname (length: 4000)
        public string ProductVersion { get; set; } // productversion (length: 4000)
        public DateTime? LastUpdated { get; set; } // lastupdated
        public string PatchNumber { get; set; } // PatchNumber (length: 4000)
    }

    // Velvovo_property
    #region VelvovoProperty

    // Generated from POCO Template by EF .NET Reverse POCO Generator
    [System.CodeDom.Compiler.GeneratedCode("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class VelvovoProperty
    {
        public long PropertyKey { get; set; } // PropertyKey (Primary key)
        public long? ParentKey { get; set; } // ParentKey
        public string Name { get; set; } // Name (length: 50)

        // Reverse navigation
        public virtual System.Collections.Generic.ICollection<EctdLeafnode> EctdLeafnodes { get; set; } // ECTD_LEAFNODE.FK_ECTD_LEAFNODE_VELVOVO_PROPERTY
        public virtual System.Collections.Generic.ICollection<IpubPublication> IpubPublications { get; set; } // IPUB_PUBLICATION.FK_IPUB_PUBLICATION_VELVOVO_PROPERTY
        public virtual System.Collections.Generic.ICollection<VelvovoProperty> VelvovoProperties { get; set; } // Velvovo_Property.FK_Velvovo_Property_Velvovo_Property
        public virtual System.Collections.Generic.ICollection<VelvovoPropertyValue> VelvovoPropertyValues { get; set; } // Velvovo_PropertyValue.FK_Velvovo_PropertyValue_Velvovo_Property

        // Foreign keys
        public virtual VelvovoProperty VelvovoProperty_ParentKey { get; set; } // FK_Velvovo_Property_Velvovo_Property

        public VelvovoProperty()
        {
            EctdLeafnodes = new System.Collections.Generic.List<EctdLeafnode>();
            IpubPublications = new System.Collections.Generic.List<IpubPublication>();
            VelvovoProperties = new System.Collections.Generic.List<VelvovoProperty>();
            VelvovoPropertyValues = new System.Collections.Generic.List<VelvovoPropertyValue>();
        }
    }

    // Velvovo_propertyvalue
    #endregion VelvovoProperty

    #region VelvovoPropertyValue

    public class VelvovoPropertyValue
    {
        public long PropertyValueKey { get; set; } // PropertyValueKey (Primary key)
        public long PropertyKey { get; set; } // PropertyKey
        public string Name { get; set; } // Name (length: 255)
        public int TypeCode { get; set; } // TypeCode
        public string Value { get; set; } // Value (length: 2048)

        // Foreign keys
        public virtual VelvovoProperty VelvovoProperty { get; set; } // FK_Velvovo_PropertyValue_Velvovo_Property
    }

    // Velvovo_registry
    #endregion VelvovoPropertyValue

    #region VelvovoRegistry

    // Generated from POCO Template by EF .NET Reverse POCO Generator
    [System.CodeDom.Compiler.GeneratedCode("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class VelvovoRegistry
    {
        public VelvovoRegistry()
        {
            VelvovoRegistries = new System.Collections.Generic.List<VelvovoRegistry>();
            VelvovoRegistryValues = new System.Collections.Generic.List<VelvovoRegistryValue>();
        }

        public long RegistryKey { get; set; } // RegistryKey (Primary key)
        public long? ParentKey { get; set; } // ParentKey
        public string Name { get; set; } // Name (length: 50)

        // Reverse navigation
        public virtual System.Collections.Generic.ICollection<VelvovoRegistry> VelvovoRegistries { get; set; } // Velvovo_Registry.FK_Velvovo_Registry_Velvovo_Registry
        public virtual System.Collections.Generic.ICollection<VelvovoRegistryValue> VelvovoRegistryValues { get; set; } // Velvovo_RegistryValue.FK_Velvovo_RegistryValue_Velvovo_Registry

        // Foreign keys
        public virtual VelvovoRegistry VelvovoRegistry_ParentKey { get; set; } // FK_Velvovo_Registry_Velvovo_Registry
    }

    // Velvovo_registryvalue
    #endregion VelvovoRegistry

    #region VelvovoRegistryValue

    public class VelvovoRegistryValue
    {
        public long RegistryValueKey { get; set; } // RegistryValueKey (Primary key)
        public long RegistryKey { get; set; } // RegistryKey
        public string Name { get; set; } // Name (length: 255)
        public long TypeCode { get; set; } // TypeCode
        public string Value { get; set; } // Value (length: 2048)

        // Foreign keys
        public virtual VelvovoRegistry VelvovoRegistry { get; set; } // FK_Velvovo_RegistryValue_Velvovo_Registry
    }

    // Velvovo_subpubmapping
    #endregion VelvovoRegistryValue

    #region VelvovoSubpubmapping

    public class VelvovoSubpubmapping
    {
        public long SubPubMappingKey { get; set; } // SubPubMappingKey (Primary key)
        public long? SubmissionKey { get; set; } // SubmissionKey
        public long? PublicationKey { get; set; } // PublicationKey
        public int? ParentKey { get; set; } // ParentKey
    }

    #endregion VelvovoSubpubmapping

    #region VelvovoUsergroup
    // Velvovo_usergroup

    [System.CodeDom.Compiler.GeneratedCode("EF.Reverse.POCO.Generator", "2.19.0.0")]
    [System.Runtime.Serialization.DataContract]
    public partial class VelvovoUsergroup
    {
        public VelvovoUsergroup()
        {
            IsDeleted = 0;
            EctdCustomfilters = new System.Collections.Generic.List<EctdCustomfilter>();
            VelvovoMyreviews = new System.Collections.Generic.List<VelvovoMyreview>();
            VelvovoUserhistories = new System.Collections.Generic.List<VelvovoUserhistory>();
            VelvovoUsermappings = new System.Collections.Generic.List<VelvovoUsermapping>();
        }

        [System.Runtime.Serialization.DataMember]
        public long UserKey { get; set; } // UserKey (Primary key)

        [System.Runtime.Serialization.DataMember]
        public int? Type { get; set; } // Type

        [System.Runtime.Serialization.DataMember]
        public string UserName { get; set; } // UserName (length: 255)

        [System.Runtime.Serialization.DataMember]
        public string Description { get; set; } // Description (length: 255)

        [System.Runtime.Serialization.DataMember]
        public int? IsSystem { get; set; } // IsSystem

        [System.Runtime.Serialization.DataMember]
        public string EncryptedPassword { get; set; } // EncryptedPassword (length: 255)

        [System.Runtime.Serialization.DataMember]
        public long? Status { get; set; } // Status

        [System.Runtime.Serialization.DataMember]
        public string FirstName { get; set; } // FirstName (length: 255)

        [System.Runtime.Serialization.DataMember]
        public string MiddleInitial { get; set; } // MiddleInitial (length: 255)

        [System.Runtime.Serialization.DataMember]
        public string LastName { get; set; } // LastName (length: 64)

        [System.Runtime.Serialization.DataMember]
        public string Email { get; set; } // Email (length: 255)

        [System.Runtime.Serialization.DataMember]
        public DateTime? LastLogOnDate { get; set; } // LastLogOnDate

        [System.Runtime.Serialization.DataMember]
        public DateTime? PasswordChangeDate { get; set; } // PasswordChangeDate

        [System.Runtime.Serialization.DataMember]
        public string Domain { get; set; } // Domain (length: 255)

        [System.Runtime.Serialization.DataMember]
        public string SsoProfile { get; set; } // SSOProfile (length: 255)

        [System.Runtime.Serialization.DataMember]
        public string FederatedUser { get; set; } // FederatedUser (length: 255)

        [System.Runtime.Serialization.DataMember]
        public int? UserCategory { get; set; } // UserCategory

        [System.Runtime.Serialization.DataMember]
        public int? IsDeleted { get; set; } // IsDeleted

        [System.Runtime.Serialization.IgnoreDataMember]
        public string MFASecretKey { get; set; } // for MFA Security

        // Reverse navigation
        public virtual System.Collections.Generic.ICollection<EctdCustomfilter> EctdCustomfilters { get; set; } // ECTD_CUSTOMFILTER.FK_ECTD_CUSTOMFILTER_VELVOVO_USERGROUP
        public virtual System.Collections.Generic.ICollection<VelvovoMyreview> VelvovoMyreviews { get; set; } // Velvovo_MyReview.FK_Velvovo_MyReview_Velvovo_UserGroup
        public virtual System.Collections.Generic.ICollection<VelvovoUserhistory> VelvovoUserhistories { get; set; } // Velvovo_UserHistory.FK_Velvovo_UserHistory_Velvovo_UserGroup
        public virtual System.Collections.Generic.ICollection<VelvovoUsermapping> VelvovoUsermappings { get; set; } // Velvovo_UserMapping.FK_Velvovo_UserMapping_Velvovo_UserGroup
    }

    // Velvovo_usermapping
    #endregion VelvovoUsergroup
    #region VelvovoUsermapping

    public class VelvovoUsermapping
    {
        public long UserMappingKey { get; set; } // UserMappingKey (Primary key)
        public long UserKey { get; set; } // UserKey
        public string Dms { get; set; } // Dms (length: 255)
        public string Volume { get; set; } // Volume (length: 255)
        public string MappedUserName { get; set; } // MappedUserName (length: 255)
        public string EncryptedPassword { get; set; } // EncryptedPassword (length: 255)

        // Foreign keys
        public virtual VelvovoUsergroup VelvovoUsergroup { get; set; } // FK_Velvovo_UserMapping_Velvovo_UserGroup
    }

    // Lm_annotation
    #endregion VelvovoUsermapping

    #region LmAnnotation

    public class LmAnnotation
    {
        public long AnnotationKey { get; set; } // AnnotationKey (Primary key)
        public long DocumentKey { get; set; } // DocumentKey
        public string Author { get; set; } // Author (length: 255)
        public string Owner { get; set; } // Owner (length: 255)
        public byte[] AnnotationData { get; set; } // AnnotationData
        public long Ismigrate { get; set; } // ismigrate
        public long Deleted { get; set; } // deleted
        public byte[] PrivateAnnotData { get; set; } // PrivateAnnotData

        // Foreign keys
        public virtual VelvovoDmsrendition VelvovoDmsrendition { get; set; } // FK_LM_ANNOTATION_VELVOVO_DMSRENDITION
    }

    // Lm_annotationgroup
    #endregion LmAnnotation

    #region LmAnnotationgroup

    public class LmAnnotationgroup
    {
        public long AnnotationgroupKey { get; set; } // AnnotationgroupKey (Primary key)
        public string AnnotationgroupName { get; set; } // AnnotationgroupName (length: 255)
    }

    // Lm_annotationrelationship
    #endregion LmAnnotationgroup

    #region LmAnnotationrelationship

    public class LmAnnotationrelationship
    {
        public long AnnotationgroupKey { get; set; } // AnnotationgroupKey
        public long AnnotationKey { get; set; } // AnnotationKey
    }

    // Lm_bookmark
    #endregion LmAnnotationrelationship

    #region LmBookmark

    [System.CodeDom.Compiler.GeneratedCode("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class LmBookmark
    {
        public LmBookmark()
        {
            LmBookmarkattributes = new System.Collections.Generic.List<LmBookmarkattribute>();
        }

        public long BookmarkKey { get; set; } // BookmarkKey (Primary key)
        public long DocumentKey { get; set; } // DocumentKey
        public string Title { get; set; } // Title (length: 255)
        public long Color { get; set; } // Color
        public long Style { get; set; } // Style
        public long Magnification { get; set; } // Magnification
        public string Nameddest { get; set; } // Nameddest (length: 255)
        public long Openinwindow { get; set; } // Openinwindow
        public long Pagejustification { get; set; } // Pagejustification
        public long ActionType { get; set; } // ActionType
        public long DestdocKey { get; set; } // DestdocKey
        public string Destdocname { get; set; } // Destdocname (length: 255)
        public long DestPg { get; set; } // DestPg
        public long Zoom { get; set; } // Zoom
        public long DestrectL { get; set; } // Destrect_l
        public long DestrectR { get; set; } // Destrect_r
        public long DestrectT { get; set; } // Destrect_t
        public long DestrectB { get; set; } // Destrect_b
        public long Isopen { get; set; } // isopen
        public long Indent { get; set; } // indent
        public long Sortorder { get; set; } // sortorder
        public long Parentkey { get; set; } // parentkey
        public int Deleted { get; set; } // deleted

        // Reverse navigation
        public virtual System.Collections.Generic.ICollection<LmBookmarkattribute> LmBookmarkattributes { get; set; } // Many to many mapping

        // Foreign keys
        public virtual VelvovoDmsrendition VelvovoDmsrendition { get; set; } // FK_LM_BOOKMARK_VELVOVO_DMSRENDITION
    }
}
#endregion LmBookmark
