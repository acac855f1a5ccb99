namespace VELTATIA.TRS.Pub.Framework.Interface.Enums
{
    /// <summary>
    /// Defines a set of values used with the WizType property.
    /// </summary>
    public enum WizType
    {
        /// <summary>
        /// Instructs a action to create a pub actions for a new publication.
        /// </summary>
        NewPub, // 0

        /// <summary>
        /// Instructs a action to create a pub actions with a template publication.
        /// </summary>
        NewPubWithTemplate, // 1

        /// <summary>
        /// Instructs a action to import an eCTD for a new publication.
        /// </summary>
        NewPubFromEctd, // 2

        /// <summary>
        /// Instructs a action to import an ixp/ixp3 for a publication.
        /// </summary>
        Import, // 3

        /// <summary>
        /// Instructs a action to set the pub actions for a publication.
        /// </summary>
        PubProperties, // 4

        /// <summary>
        /// Instructs a action to create a pub actions for a template publication.
        /// </summary>
        NewTemplate, // 5

        /// <summary>
        /// Instructs a action to create a pub actions for a copied publication.
        /// </summary>
        ClonedPub, // 6

        /// <summary>
        /// The wizard kinds of the publication explorer's completion: a publication from a
        /// template, a basic phase, a COA, a standalone building block, a work in progress.
        /// </summary>
        WIZTYPE_PUBLICATION, // 7
        WIZTYPE_BASIC_PHASE, // 8
        WIZTYPE_COA, // 9
        WIZTYPE_BB_STANDALONE, // 10
        WIZTYPE_WIP, // 11

        /// <summary>
        /// The web publication wizard's kinds: a template, a publication from eCTD submissions,
        /// one from a template, one of the original publication type.
        /// </summary>
        Template, // 12
        Submission, // 13
        SubmissionTemplate, // 14
        SubmissionOriginal, // 15
    }
}
