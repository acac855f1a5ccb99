namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary> Object types. </summary>
    public enum ObjectType
    {
        /// <summary> User.</summary>
        User = 1,
        /// <summary> Group.</summary>
        Group = 2,
        /// <summary> Application.</summary>
        Application = 3,
        /// <summary> Submission.</summary>
        Submission = 4,
        /// <summary> Module.</summary>
        Module = 5,
        /// <summary> Folder.</summary>
        Folder = 6,
        /// <summary> Leaf.</summary>
        Leaf = 7,
        /// <summary> File.</summary>
        File = 8,
        /// <summary> Report.</summary>
        Report = 9,
        /// <summary> Document.</summary>
        Document = 10,
        /// <summary> Page.</summary>
        Page = 11,
        /// <summary> Annotation.</summary>
        Annotation = 12,
        /// <summary> Comment.</summary>
        Comment = 13,
        /// <summary> Publication.</summary>
        Publication = 14,
        /// <summary> Volume.</summary>
        Volume = 15,
        /// <summary> Administration.</summary>
        Administration = 16,
        /// <summary> Region.</summary>
        Region = 101,
        /// <summary> PubExplorer.</summary>
        PubExplorer = 102,
        /// <summary> Product (product-wide privileges).</summary>
        Product = 17,
        /// <summary> Application library.</summary>
        Library = 18,
        /// <summary> Reports.</summary>
        Reports = 19,
        /// <summary> Connection.</summary>
        Connection = 20,
        /// <summary> Publication type, product and category: the explorer nodes above a publication.</summary>
        tmsPubType = PubExplorer,

        // Other names of the types above.
        UserGroup = Group,
        TRS_CLASS_USER = User,
        TRS_CLASS_USERGROUP = Group,
        TRS_CLASS_PRODUCT = Product,
        FolderNode = Folder,
        LeafNode = Leaf,
        tmsPublication = Publication,
        PUB_EXPLORER = PubExplorer,
        // The eCTD access panel's names of the region, application and sequence.
        BASEREGIONAL = Region,
        EFILING = Application,
        SUBMISSION = Submission,
        // Rights on the publication tree nodes (category, product, type) and on the publications.
        pOBJECTGRANTEDPUBLICATIONS = PubExplorer,
        pOBJECTPUBLISHING = Publication
    }
}
