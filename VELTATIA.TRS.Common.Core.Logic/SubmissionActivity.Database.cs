using System.Data;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using SubmissionActivityEntity = VELTATIA.TRS.Common.Data.Domain.SubmissionActivity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public partial class SubmissionActivity
    {
        /// <summary>
        /// A row (submission, user, last activity, displayed name) as the entity.
        /// </summary>
        public SubmissionActivityEntity Data2Object(DataRow row)
        {
            return row.ConvertToModel<SubmissionActivityEntity>();
        }

        public void InsertDb()
        {
            DBSubmissionActivityRepository.AddNew(DataModel);
        }

        public void UpdateDb()
        {
            DBSubmissionActivityRepository.Update(DataModel);
        }

        /// <summary>
        /// The row is found by its submission and user.
        /// </summary>
        public void DeleteDb()
        {
            DBSubmissionActivityRepository.Delete(DataModel);
        }
    }
}
