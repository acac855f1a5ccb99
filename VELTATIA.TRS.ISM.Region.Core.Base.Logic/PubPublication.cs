/*
 * Adds publication queries that turn dataset rows from the publication repository into domain
 * objects. One query lists the submissions mapped to this publication, and the others list
 * publications without a submission mapping or without any metadata value. Each row gets a new
 * object from an injected factory with its data model filled from the row. Only the first table of
 * each returned dataset is read.
 */
using System;

using CoreIntf = VELTATIA.TRS.Common.Core.Interface;
using CoreLogic = VELTATIA.TRS.Common.Core.Logic;
using DomainIntf = VELTATIA.TRS.Common.Region.Core.Base.Interface;
using DomainLogic = VELTATIA.TRS.Common.Region.Core.Base.Logic;
using DBIntf = VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using Unity;
using VELTATIA.TRS.ISM.Region.Core.Base.Interface;

namespace VELTATIA.TRS.ISM.Region.Core.Base.Logic
{
    public class PubPublication : DomainLogic.PubPublication
    {
        /// <summary>
        /// Injected factories; each call creates a new submission or publication to receive one
        /// row.
        /// </summary>
        [Dependency]
        public Func<DomainIntf.IEctdSubmission> CreateSubmission { get; set; }
        [Dependency]
        public Func<Logic.PubPublication> CreatePubPublication { get; set; }
        /// <summary>
        /// Queries the submissions mapped to this publication's ID and converts each row with the
        /// new submission's own Data2Object; only DataModel is set, not DataRow.
        /// </summary>
        public DomainLogic.EctdSubmissionCollection GetMappedSubmissions()
        {
            System.Data.DataSet temp = this.DBPublicationRepository.GetMappedSubmissions(this.ID);
            DomainLogic.EctdSubmissionCollection subms = new DomainLogic.EctdSubmissionCollection();

            // Returns an empty collection when there are no rows, the same result the loop would
            // give.
            if (temp.Tables[0].Rows.Count < 1) return subms;

            foreach(System.Data.DataRow row in temp.Tables[0].Rows)
            {
                var model = this.CreateSubmission();
                model.DataModel = model.Data2Object(row);
                subms.Add(model);
            }
            return subms;
        }

        /// <summary>
        /// Get the publications not in SubPubMapping
        /// </summary>
        /// <returns></returns>
        public CoreLogic.PubPublicationCollection GetAllNotInSubPubMapping()
        {
            CoreLogic.PubPublicationCollection pubCols = new CoreLogic.PubPublicationCollection();
            var ds = this.DBPublicationRepository.GetPublicationsNotInSubPubMapping();
            foreach(System.Data.DataRow dr in ds.Tables[0].Rows)
            {
                var pub = CreatePubPublication();
                // The row is converted by this instance's Data2Object, not the new object's. The
                // new publication keeps both the model and the source row.
                pub.DataModel = this.Data2Object(dr);
                pub.DataRow = dr;

                pubCols.Add(pub);
            }
            return pubCols;
        }

        /// <summary>
        /// Get the publications with no metadata value
        /// </summary>
        /// <returns></returns>
        public CoreLogic.PubPublicationCollection GetAllWithNoMetadataValue()
        {
            CoreLogic.PubPublicationCollection pubCols = new CoreLogic.PubPublicationCollection();
            var ds = this.DBPublicationRepository.GetPublicationsWithNoMetadataValue();
            // Same conversion as GetAllNotInSubPubMapping, applied to the rows of publications
            // that have no metadata value.
            foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
            {
                var pub = CreatePubPublication();
                pub.DataModel = this.Data2Object(dr);
                pub.DataRow = dr;

                pubCols.Add(pub);
            }
            return pubCols;
        }
        #region IsmPubPublication
		#endregion IsmPubPublication
    }

}
