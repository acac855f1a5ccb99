/*
 * Abstract metadata entry that carries administrative submission fields and keeps named items in
 * MetaDataCollection in step with string values. SetProperty finds an item by name, then creates,
 * updates or deletes it, writing each change to the database. Only creation is audited, against
 * the owning publication. The injected factory and service helper must be set before SetProperty
 * adds an item.
 */
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using Unity;
using System;
using System.Globalization;
using System.Linq;
using VELTATIA.TRS.Common.Logging;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    public abstract class AdminMetadataEntry : MetaDataEntry, IAdminMetadataEntry
    {
        [Dependency]
        public Func<IPublicationMetaData> CreatePublicationMetaData { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        public DateTimeFormatInfo SubmissionDateFormat { get; protected set; } = new DateTimeFormatInfo();

        public AdminMetadataEntry()
        {
            SubmissionDateFormat.ShortDatePattern = "yyyy-MM-dd";
        }

        /// <summary>
        /// Ignores mdEntry, so SubmissionDateFormat keeps the default short date pattern of a new
        /// DateTimeFormatInfo instead of year-month-day.
        /// </summary>
        public AdminMetadataEntry(IMetaDataEntry mdEntry) { }

        #region Zulassungsnummer

        public virtual long ApplicationNumber { get; set; }

        #endregion

        #region Formtyp

        public virtual string ApplicationType { get; set; }

        #endregion

        #region Submissiontyp

        public virtual string SubmissionType { get; set; }

        #endregion

        #region Zulassungsdatum

        public virtual DateTime SubmissionDate { get; set; }

        #endregion

        #region Firmennamen

        public virtual string CompanyName { get; set; }

        #endregion

        #region Helper

        /// <summary>
        /// SingleOrDefault throws if two items share the key, and a null value with no matching
        /// item does nothing.
        /// </summary>
        protected void SetProperty(string key, string value)
        {
            var md = MetaDataCollection.
                SingleOrDefault(m => m.Name == key);

            if (md == null)
            {
                if (value != null)
                {
                    // Places the new item after the current highest SortOrder, so a maximum of 3
                    // gives 4, and an empty collection starts at 1.
                    double sortOrder = 1;

                    if (MetaDataCollection.Count > 0)
                        sortOrder = MetaDataCollection.Max(m => m.SortOrder) + 1;

                    md = CreatePublicationMetaData();
                    md.MetaDataEntry = this;
                    md.Name = key;
                    md.Value = value;
                    md.SortOrder = sortOrder;

                    md.InsertDb();
                    GetServiceHelper().AuditTrailService.Audit(new TrsHistory(Publication.ID, (int)Enums.eAuditTrailEventType.Publication, "AuditTrail.SubmissionMetadata.Created.2", md.Value, md.Name));

                    MetaDataCollection.Add(md);
                }
            }
            else if (!md.ValueEquals(value))
            {
                if (value == null)
                {
                    md.DeleteDb();
                    MetaDataCollection.Remove(md);
                }
                else
                {
                    md.Value = value;
                    md.UpdateDb();
                }                
            }
        }

        #endregion
    }
}
