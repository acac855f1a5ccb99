using System;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
    /// <summary>
    /// Node Type of the CWS Publication.
    /// </summary>
    // Hava to change here Carefully.
    [Serializable]
    public enum PubObjectType
    {
        //System Objects
        User = 1,
        /// <summary>
        /// Values are explicit and the type is serializable, so changing a number breaks data that
        /// has already been stored.
        /// </summary>
        Group = 2,

        //Publication objects
        //These are treated as nodes
        Publication = 3,
        /// <summary>
        /// Values 3 to 9 are the publication objects that are treated as nodes.
        /// </summary>
        Volume = 4,
        Module = 5,
        Folder = 6,
        Leaf = 7,
        File = 8,
        Report = 9,

        //Document objects
        Document = 10,
        Page = 11,
        Annotation = 12,
        Comment = 13,
    }
}
