/*
 * Manages document subtypes through ISubTypeDBAccess: listing them with duplicate display orders
 * repaired, inserting and updating them only when their criteria names a ".pdf" file, and deleting
 * a subtype together with its related dossiers. Most methods do nothing, or return null or false,
 * when no data access object was supplied.
 */
namespace VELTATIA.TRS.Viewer.Administration.Logic
{
    using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
    using VELTATIA.TRS.Viewer.Administration.Entity;
    using VELTATIA.TRS.Viewer.Administration.Interface;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Manage insertion, deletion, updation of subtypes
    /// </summary>
    public class SubtypeManagerBusiness : ISubtypeManagerBusiness
    {
        /// <summary>
        /// Logger for logging exception
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(SubtypeManagerBusiness));

        /// <summary>
        /// Instantiate database access object
        /// </summary>
        private ISubTypeDBAccess _dbAccess = null;

        /// <summary>
        /// Initialize an instance of SubtypeManagerBusiness
        /// </summary>
        /// <param name="dbAccess">Database access object</param>
        public SubtypeManagerBusiness(ISubTypeDBAccess dbAccess)
        {
            _dbAccess = dbAccess;
        }

        /// <summary>
        /// Get subtype collection
        /// </summary>
        /// <returns>Subtype collection</returns>
        public IEnumerable<Subtype> GetSubtypes()
        {
            if (_dbAccess == null) return null;
            // Reading the list can also write to the database, because duplicate orders are
            // renumbered and saved.
            return UpdateDuplicateOrder(_dbAccess.GetSubtypes());
        }

        /// <summary>
        /// Insert a subtype
        /// </summary>
        /// <param name="subtype">A subtype instance</param>
        /// <returns>Return true if the insert is succeed</returns>
        public bool InsertSubtype(Subtype subtype)
        {
            // Inserts only subtypes whose Criteria ends in ".pdf", and succeeds only when exactly
            // one row is added.
            if (_dbAccess == null || subtype == null || !IsValidCriteriaSubtype(subtype))
            {
                return false;
            }
            return _dbAccess.InsertSubtype(subtype) == 1;
        }
        /// <summary>
        /// Update an optional subtype
        /// 
        /// </summary>
        /// <param name="subtype"></param>
        /// <param name="deleteDossiersRelatedToSubType"></param>
        /// <returns></returns>
        public bool UpdateSubtype(Subtype subtype, bool deleteDossiersRelatedToSubType)
        {
            if (_dbAccess == null || !IsValidCriteriaSubtype(subtype)) return false;
            if (deleteDossiersRelatedToSubType)
            {
                // Related dossiers are deleted before the update runs and stay deleted even if the
                // update then affects no row.
                DeleteDossiersRelatedToSubType(subtype.Key);
            }

            return _dbAccess.UpdateSubtype(subtype) == 1;
        }

        /// <summary>
        /// Delete a subtype which specified by its key
        /// </summary>
        /// <param name="deleteTypeKey">The key of subtype want to delete</param>
        /// <returns>Return true if the deletion is successful</returns>
        public bool DeleteSubtype(int deleteTypeKey)
        {
            if (_dbAccess == null)
            {
                return false;
            }

            // Related dossiers are removed first, and they stay removed even if the subtype delete
            // then fails.
            DeleteDossiersRelatedToSubType(deleteTypeKey);

            int deleteCount = _dbAccess.DeleteSubtype(deleteTypeKey);
            // Success only when exactly one subtype row is deleted.
            if (deleteCount != 1)
            {
                return false;
            }

            return true;
        }

        public void DeleteDossiersRelatedToSubType(int subTypeKey)
        {
            if (_dbAccess == null) return;
            _dbAccess.DeleteDossiersRelatedToSubType(subTypeKey);
        }

        public bool ExistNonEctdDossiersSetFavorite(int subTypeKey)
        {
            try
            {
                if (_dbAccess == null)
                    return false;

                return _dbAccess.ExistNonEctdDossiersSetFavorite(subTypeKey);
            }
            catch (Exception ex)
            {
                _log.Error("Fail to get dossier set favorites: " + ex.Message, ex);
                // The failure is logged, then rethrown as a plain Exception whose message adds the
                // original text.
                throw new Exception("Fail to get dossier set favorites \r\n" + ex.Message);
            }
        }
        /// <summary>
        /// Update subtype order
        /// </summary>
        /// <param name="subtypeList">Subtype list</param>
        /// <returns>Updated subtype list</returns>
        private IEnumerable<Subtype> UpdateDuplicateOrder(List<Subtype> subtypeList)
        {
            // Groups subtypes by Order and keeps only the groups with more than one member. Orders
            // 1, 2, 2, 5 make a duplicate group, while 1, 3, 7 do not and are returned unchanged.
            var groupedSubtypes = subtypeList.GroupBy(subtype => subtype.Order)
                                                     .Where(grouped => grouped.Count() > 1);
            if (groupedSubtypes.Any())
            {
                // Any duplicate renumbers the whole list 1 to n in the order the data layer
                // returned it, saving each one. So 1, 2, 2, 5 becomes 1, 2, 3, 4, with four
                // UpdateOrder calls.
                for (int index = 1; index <= subtypeList.Count; index++)
                {
                    Subtype subtype = subtypeList[index - 1];
                    subtype.Order = index;
                    _dbAccess.UpdateOrder(subtype.Key, index);
                }

                return subtypeList;
            }
            return subtypeList;
        }

        /// <summary>
        /// Get subtype according to the given key
        /// </summary>
        /// <param name="key">Subtype key</param>
        /// <returns>Subtype instance</returns>
        public Subtype GetSubtype(int key)
        {
            if (_dbAccess == null)
            {
                return null;
            }
            return _dbAccess.GetSubtype(key);
        }

        /// <summary>
        /// Update subtype order
        /// </summary>
        /// <param name="key">Subtype key</param>
        /// <param name="order">Subtype order</param>
        public void UpdateSubtypeOrder(int key, int order)
        {
            try
            {
                // A missing data access object raises NullReferenceException. The catch below logs
                // it a second time and rethrows it, as it does any UpdateOrder failure.
                if (_dbAccess == null)
                {
                    _log.Error("DB access is null");
                    throw new NullReferenceException("DB Acess is null");
                }
                _dbAccess.UpdateOrder(key, order);
            }
            catch (Exception e)
            {
                _log.Error("Can't update subtype order", e);
                throw e;
            }
        }


        private bool IsValidCriteriaSubtype(Subtype subtype)
        {
            // The extension must be exactly ".pdf" in lower case: "form.pdf" passes, while
            // "form.PDF" and a Criteria with no extension fail.
            string extention = Path.GetExtension(subtype.Criteria);
            if (extention == ".pdf")
            {
                return true;
            }
            return false;

        }

    }
}
