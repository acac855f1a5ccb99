/*
 * Holds one DMS search in one of two forms: a free-text query, or a list of conditions with a
 * document type. Each initializer overload sets all five fields and nulls the ones the other form
 * uses, so a reused instance keeps no values from the previous search.
 */
using System.Collections.Generic;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.API.Core.Models
{
    public class DmsSearchInfo
    {
        public DmsVolume Volume;
        public string Query;
        public IList<SearchCondition> SearchConditions;
        public string DocumentType;
        public VELTATIA.TRS.WCF.DMS.Domain.DisplayMode DisplayMode;

        public void InitializeDmsSearchInfo(DmsVolume vol, string query, VELTATIA.TRS.WCF.DMS.Domain.DisplayMode displayMode)
        {
            Volume = vol;
            Query = query;
            SearchConditions = null;
            DocumentType = null;
            DisplayMode = displayMode;
        }

        public void InitializeDmsSearchInfo(DmsVolume vol, IList<SearchCondition> searchConditions, string docType,
            VELTATIA.TRS.WCF.DMS.Domain.DisplayMode displayMode)
        {
            Volume = vol;
            Query = null;
            SearchConditions = searchConditions;
            DocumentType = docType;
            DisplayMode = displayMode;
        }
    }
}
