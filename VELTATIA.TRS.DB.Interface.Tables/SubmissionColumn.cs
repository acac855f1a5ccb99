namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary> SubmissionColumn constants. </summary>
    public static class SubmissionColumn
    {
        /// <summary> submission key.</summary>
        public const string SubmissionKey = "SubmissionKey";
        /// <summary> application key.</summary>
        public const string ApplicationKey = "ApplicationKey";
        /// <summary> sequence number of the submission.</summary>
        public const string SequenceNumber = "SequenceNumber";
        /// <summary> description of the submission.</summary>
        public const string Description = "Description";
        /// <summary> destination of the submission.</summary>
        public const string Destination = "Destination";
        /// <summary> default copy folder.</summary>
        public const string DefaultCopyFolder = "DefaultCopyFolder";
        /// <summary> creation date of the submission.</summary>
        public const string CreationDate = "CreationDate";
        /// <summary> status of the submission.</summary>
        public const string Status = "Status";
        /// <summary> locator id.</summary>
        public const string LocatorID = "LocatorID";
        /// <summary> primary submission key.</summary>
        public const string PrimarySubmissionKey = "PrimarySubmissionKey";
        /// <summary> primary application key.</summary>
        public const string PrimaryApplicationKey = "PrimaryApplicationKey";
        /// <summary> primary application number.</summary>
        public const string PrimaryApplicationNumber = "PrimaryApplicationNumber";
        /// <summary> primary sequence number.</summary>
        public const string PrimarySequenceNumber = "PrimarySequenceNumber";
        /// <summary> primary app type description.</summary>
        public const string PrimaryAppTypeDescription = "PrimaryAppTypeDescription";
        /// <summary> non primary app count.</summary>
        public const string NonPrimaryAppCount = "NonPrimaryAppCount";
        /// <summary> is deleted.</summary>
        public const string IsDeleted = "IsDeleted";
        /// <summary> region version.</summary>
        public const string RegionVersion = "RegionVersion";
        /// <summary> region type.</summary>
        public const string RegionType = "RegionType";
        /// <summary> ich version.</summary>
        public const string IchVersion = "IchVersion";
        /// <summary> elneren version.</summary>
        public const string ElnerenVersion = "ElnerenVersion";
        /// <summary> Detached Flag.</summary>
        public const string IsDetached = "IsDetached";
        /// <summary> deleted date.</summary>
        public const string DeletedDate = "DeletedDate";
    }
}
