namespace VELTATIA.TRS.Common.Data.Domain
{
    #region IpubTab
    using System;

    public class IpubTab
    {
        public long TabKey { get; set; } // TabKey (Primary key)
        public long? TabTemplateKey { get; set; } // TabTemplateKey
        public long? MasterPageKey { get; set; } // MasterPageKey
        public long? IsFaceOut { get; set; } // IsFaceOut
        public long? UseNodeNumber { get; set; } // UseNodeNumber
        public int? Isdeleted { get; set; } // Isdeleted

        public IpubTab()
        {
            IsFaceOut = 0;
            UseNodeNumber = 0;
            Isdeleted = 0;
        }
    }

    // Ipub_tableentrynode
    #endregion IpubTab

    #region IpubTableentrynode

    public class IpubTableentrynode
    {
        public int TableEntryNodeKey { get; set; } // TableEntryNodeKey (Primary key)
        public long TableNodeId { get; set; } // TableNodeID
        public long ReferenceObjectId { get; set; } // ReferenceObjectID
        public string Text { get; set; } // Text (length: 1000)
        public int IsOmitted { get; set; } // IsOmitted
        public int TableEntryType { get; set; } // TableEntryType
    }

    // Ipub_template
    #endregion IpubTableentrynode

    #region IpubTemplate

    public class IpubTemplate
    {
        public long TemplateKey { get; set; } // TemplateKey (Primary key)
        public string Name { get; set; } // Name (length: 255)
        public long? Type { get; set; } // Type
        public long? DmsRenditionKey { get; set; } // DmsRenditionKey
        public string Options { get; set; } // Options (length: 255)
        public int? Isdeleted { get; set; } // Isdeleted

        public IpubTemplate()
        {
            Isdeleted = 0;
        }
    }

    // Ipub_toc
    #endregion IpubTemplate

    #region IpubToc

    public class IpubToc
    {
        public long TocKey { get; set; } // TocKey (Primary key)
        public long? Type { get; set; } // Type
        public string FormatString { get; set; } // FormatString (length: 255)
        public long? TocTemplateKey { get; set; } // TOCTemplateKey
        public long? MasterpageKey { get; set; } // MasterpageKey
        public long? PublicationKey { get; set; } // PublictionKey
        public long? UseNodeNumber { get; set; } // UseNodeNumber
        public long? AddParentNode { get; set; } // AddParentNode
        public long? IncludeTableNodes { get; set; } // IncludeTableNodes
        public long? DoNotLinkExtraColumns { get; set; } // DoNotLinkExtraColumns
        public long? IgnoreEmptyOutlineNodes { get; set; } // IgnoreEmptyOutlineNodes
        public long? UseShortNodeTitle { get; set; } // UseShortNodeTitle
        public int? Isdeleted { get; set; } // Isdeleted
        public int? Tablecontenttype { get; set; } // Tablecontenttype
        public string Matchrules { get; set; } // Matchrules (length: 4000)

        public IpubToc()
        {
            Isdeleted = 0;
        }
    }

    // Ipub_toccontent
    #endregion IpubToc

    #region IpubToccontent

    public class IpubToccontent
    {
        public long TocContentKey { get; set; } // TOCContentKey (Primary key)
        public long? TocPdfObjectKey { get; set; } // TOCPDFObjectKey
        public long? TocWordObjectKey { get; set; } // TOCWORDObjectKey
        public long? TocKey { get; set; } // TOCKey
        public string BookmarkLevels { get; set; } // BookmarkLevels (length: 4000)

        public long? ReferenceObjectKey
        {
            get; // ReferenceObjectKey
            set;
        }

        public int? Isdeleted { get; set; } // Isdeleted
        public int? Gotolevel { get; set; } // Gotolevel
        public string Matchrules { get; set; } // Matchrules (length: 4000)

        public IpubToccontent()
        {
            Isdeleted = 0;
        }
    }

    // Ipub_volume
    #endregion IpubToccontent

    #region IpubVolume

    public class IpubVolume
    {
        public long VolumeKey { get; set; } // VolumeKey (Primary key)
        public string VolumeName { get; set; } // VolumeName (length: 255)
        public long? PublicationKey { get; set; } // PublicationKey
        public int? IsLocked { get; set; } // IsLocked
        public long? CoverPageKey { get; set; } // CoverPageKey
        public long? MasterPageKey { get; set; } // MasterPageKey
        public long? MasterPageType { get; set; } // MasterPageType
        public long? OutputObjectKey { get; set; } // OutputObjectKey
        public double? SortOrder { get; set; } // SortOrder
        public string OutputLocation { get; set; } // OutputLocation (length: 255)
        public int? Isdeleted { get; set; } // Isdeleted
        public long? Printeroutputfilekey { get; set; } // Printeroutputfilekey
        public string Outputpdfversion { get; set; } // Outputpdfversion (length: 255)

        public IpubVolume()
        {
            Isdeleted = 0;
        }
    }

    // Velvovo_aclentry
    #endregion IpubVolume

    #region VelvovoAclentry

    public class VelvovoAclentry
    {
        public long AclEntryKey { get; set; } // AclEntryKey (Primary key)
        public long? ObjectKey { get; set; } // ObjectKey
        public int? ObjectType { get; set; } // ObjectType
        public long? UserKey { get; set; } // UserKey
        public long? Privilege { get; set; } // Privilege
        public int? ProductKey { get; set; } // ProductKey
    }

    // Velvovo_attrmapping
    #endregion VelvovoAclentry

    #region VelvovoAttrmapping

    [System.CodeDom.Compiler.GeneratedCode("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class VelvovoAttrmapping
    {
        public long MapKey { get; set; } // MapKey (Primary key)
        public long MapType { get; set; } // MapType
        public string VelvovoAttr { get; set; } // VelvovoAttr (length: 255)
        public string DmsAttr { get; set; } // DmsAttr (length: 255)
        public long DmsAttrType { get; set; } // DmsAttrType
        public string Dms { get; set; } // Dms (length: 255)
        public string Volume { get; set; } // Volume (length: 255)
        public string DocType { get; set; } // DocType (length: 255)
        public long? Inherit { get; set; } // Inherit
        public string Label { get; set; } // Label (length: 255)
        public long? ShowLabel { get; set; } // ShowLabel
        public long? ProductKey { get; set; } // ProductKey

        // Reverse navigation
        public virtual System.Collections.Generic.ICollection<VelvovoAttrvaluemapping> VelvovoAttrvaluemappings { get; set; } // Many to many mapping

        public VelvovoAttrmapping()
        {
            VelvovoAttrvaluemappings = new System.Collections.Generic.List<VelvovoAttrvaluemapping>();
        }
    }

    // Velvovo_attrvaluemapping
    #endregion VelvovoAttrmapping

    #region VelvovoAttrvaluemapping

    public class VelvovoAttrvaluemapping
    {
        public long ValueKey { get; set; } // ValueKey (Primary key)
        public long? MapKey { get; set; } // MapKey
        public string DmsValue { get; set; } // DmsValue (length: 255)
        public string VelvovoValue { get; set; } // VelvovoValue (length: 255)

        // Foreign keys
        public virtual VelvovoAttrmapping VelvovoAttrmapping { get; set; } // FK_Velvovo_AttrValueMapping_Velvovo_AttrMapping
    }

    // Velvovo_cachedchecksum
    #endregion VelvovoAttrvaluemapping

    #region VelvovoCachedchecksum

    public class VelvovoCachedchecksum
    {
        public long ChecksumKey { get; set; } // ChecksumKey (Primary key)
        public long DmsRenditionKey { get; set; } // DMSRenditionKey
        public System.DateTime? CreationTime { get; set; } // CreationTime
        public System.DateTime? LastWriteTime { get; set; } // LastWriteTime
        public long? Length { get; set; } // Length
        public string Checksum { get; set; } // Checksum (length: 255)

        // Foreign keys
        public virtual VelvovoDmsrendition VelvovoDmsrendition { get; set; } // FK_Velvovo_CachedChecksum_Velvovo_DMSRendition
    }

    // Velvovo_config
    #endregion VelvovoCachedchecksum

    #region VelvovoConfig

    public class VelvovoConfig
    {
        public long ConfigKey { get; set; } // ConfigKey (Primary key)
        public string ConfigName { get; set; } // ConfigName (length: 4000)
        public string ValueName { get; set; } // ValueName (length: 4000)
        public string StringValue { get; set; } // StringValue (length: 4000)
    }

    // Velvovo_customstatus
    #endregion VelvovoConfig

    #region VelvovoCustomstatus

    public class VelvovoCustomstatus
    {
        public long CustomStatusKey { get; set; } // CustomStatusKey (Primary key)
        public string StatusName { get; set; } // StatusName (length: 4000)
        public string StatusType { get; set; } // StatusType (length: 4000)
        public int IsSystem { get; set; } // IsSystem
    }

    // Velvovo_dmsdocument
    #endregion VelvovoCustomstatus

    #region VelvovoDmsdocument

    public class VelvovoDmsdocument
    {
        public long DmsDocumentKey { get; set; } // DMSDocumentKey (Primary key)
        public string Dms { get; set; } // Dms (length: 4000)
        public string Volume { get; set; } // Volume (length: 4000)
        public string InitialId { get; set; } // InitialId (length: 4000)
        public string ReferencePath { get; set; } // ReferencePath (length: 4000)
        public string Name { get; set; } // Name (length: 4000)
        public System.DateTime? CreationDate { get; set; } // CreationDate
    }

    // Velvovo_dmsrendition
    #endregion VelvovoDmsdocument

    #region VelvovoDmsrendition

    [System.CodeDom.Compiler.GeneratedCode("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class VelvovoDmsrendition
    {
        public VelvovoDmsrendition()
        {
            VelvovoCachedchecksums = new System.Collections.Generic.List<VelvovoCachedchecksum>();
            LmAnnotations = new System.Collections.Generic.List<LmAnnotation>();
            LmBookmarks = new System.Collections.Generic.List<LmBookmark>();
            LmHyperlinks = new System.Collections.Generic.List<LmHyperlink>();
        }

        public long DmsRenditionKey { get; set; } // DMSRenditionKey (Primary key)
        public long DmsVersionKey { get; set; } // DMSVersionKey
        public string ContentType { get; set; } // ContentType (length: 4000)
        public int IsPrimaryRendition { get; set; } // IsPrimaryRendition
        public long? PageCount { get; set; } // PageCount
        public string Status { get; set; } // Status (length: 4000)

        // Reverse navigation
        public virtual System.Collections.Generic.ICollection<VelvovoCachedchecksum> VelvovoCachedchecksums { get; set; } // Many to many mapping
        public virtual System.Collections.Generic.ICollection<LmAnnotation> LmAnnotations { get; set; } // Many to many mapping
        public virtual System.Collections.Generic.ICollection<LmBookmark> LmBookmarks { get; set; } // Many to many mapping
        public virtual System.Collections.Generic.ICollection<LmHyperlink> LmHyperlinks { get; set; } // Many to many mapping
    }

    // Velvovo_dmsversion
    #endregion VelvovoDmsrendition

    #region VelvovoDmsversion

    public class VelvovoDmsversion
    {
        public long DmsVersionKey { get; set; } // DMSVersionKey (Primary key)
        public long? DmsDocumentKey { get; set; } // DMSDocumentKey
        public string VersionId { get; set; } // VersionId (length: 4000)
        public string VersionLabel { get; set; } // VersionLabel (length: 4000)
        public System.DateTime? UpdatedDate { get; set; } // UpdatedDate
    }

    // Velvovo_favorite
    #endregion VelvovoDmsversion

    #region VelvovoFavorite

    public class VelvovoFavorite
    {
        public long FavoriteKey { get; set; } // FavoriteKey (Primary key)
        public string Title { get; set; } // Title (length: 4000)
        public string Link { get; set; } // Link (length: 4000)
        public System.DateTime? Lastupdate { get; set; } // lastupdate
        public System.DateTime? Lastcheckdate { get; set; } // lastcheckdate
        public int? Isdeleted { get; set; } // isdeleted
        public long UserKey { get; set; } // UserKey
        public long? AccessType { get; set; } // AccessType
        public int? ProductKey { get; set; } // ProductKey

        public VelvovoFavorite()
        {
            Isdeleted = 0;
        }
    }
}
#endregion VelvovoFavorite
