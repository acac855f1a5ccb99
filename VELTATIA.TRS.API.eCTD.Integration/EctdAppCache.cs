/*
 * Plain holder pairing an application, typed only as object, with its history entries and a date.
 */
using VELTATIA.TRS.Common.AuditTrail.Interface;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Integration
{
    internal class EctdAppCache
    {
        #region --Properties--

        /// <summary>
        /// Defaults to DateTime.MinValue until assigned.
        /// </summary>
        public DateTime CacheDate { get; set; }
        public object Application { get; set; }
        public IEnumerable<IHistory> HistoryLeafs { get; set; }

        #endregion
    }
}
