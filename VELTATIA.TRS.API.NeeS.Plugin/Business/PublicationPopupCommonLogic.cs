using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Data for the publication popups: the publishing variables a field may hold, page sizes,
    /// and the DMS, volume, document type and attribute lists of the document source tab.
    /// </summary>
    public class PublicationPopupCommonLogic : BaseNeeSLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const double CentimetresPerInch = 2.54;

        [Dependency]
        public Func<IPubVariableHelper> GetPubVariableHelper { get; set; }

        #region Variables

        /// <summary>
        /// The variables of one kind (document bookmark, cross reference, DMS, output path, tab,
        /// volume naming, auto numbering or table). A hybrid publication only offers hybrid
        /// variables, and experimental variables only appear when they are allowed.
        /// </summary>
        public async Task<List<PubVariableModel>> GetVariables(bool isHybrid, VariableType variableType)
        {
            var helper = GetPubVariableHelper();
            bool allowExperimental = helper.AllowExperimentalVariables();
            var variables = Variables(helper.AllVariables)
                .Where(v => IsOfType(v, variableType))
                .Where(v => !isHybrid || v.IsHybridVariable)
                .Where(v => allowExperimental || !v.IsExperimental)
                .Select(ToModel)
                .ToList();
            return await Task.FromResult(variables);
        }

        /// <summary>
        /// The variables a format string refers to, each once.
        /// </summary>
        public async Task<List<PubVariableModel>> GetAllVarsFromValueFormat(string valueFormat)
        {
            var variables = string.IsNullOrEmpty(valueFormat)
                ? new List<PubVariableModel>()
                : Variables(GetPubVariableHelper().GetAllVarsFromFormatString(valueFormat)).Where(v => v != null).Select(ToModel).ToList();
            return await Task.FromResult(variables);
        }

        /// <summary>
        /// Converts a custom page size into the unit the user switched to: into inches when
        /// isInches is set (the values are centimetres), into centimetres otherwise. Values are
        /// read with either decimal separator and rounded to two decimals.
        /// </summary>
        public async Task<CustomSizeModel> ConverCustomSize(string width, string height, bool isInches)
        {
            double factor = isInches ? 1 / CentimetresPerInch : CentimetresPerInch;
            return await Task.FromResult(new CustomSizeModel(
                Math.Round(ParseSize(width) * factor, 2),
                Math.Round(ParseSize(height) * factor, 2),
                isInches));
        }

        #endregion

        #region DMS

        public async Task<List<string>> GetDMSList()
        {
            return await Task.FromResult(ServiceHelper.DmsManager.GetDriverNameList().OrderBy(d => d).ToList());
        }

        /// <summary>
        /// The volumes of a DMS; an unknown DMS has none.
        /// </summary>
        public async Task<List<string>> GetVolumeByDMSList(string dmsName)
        {
            var volumes = new List<string>();
            if (ServiceHelper.DmsManager.GetDriverNameList().Contains(dmsName))
            {
                using (var repository = ServiceHelper.GetDmsMetaRepository())
                {
                    volumes.AddRange(repository.Volumes(ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsName)).Select(v => v.Name).OrderBy(v => v));
                }
            }

            return await Task.FromResult(volumes);
        }

        /// <summary>
        /// The document types of a volume, sorted; an unknown DMS or volume has none.
        /// </summary>
        public async Task<List<string>> GetDocTypeList(string dmsName, string volume)
        {
            var docTypes = new List<string>();
            using (var repository = ServiceHelper.GetDmsMetaRepository())
            {
                var dmsVolume = FindVolume(repository, dmsName, volume);
                if (dmsVolume != null)
                {
                    docTypes.AddRange(repository.VolumeGetNativeDocTypes(dmsVolume).OrderBy(t => t));
                }
            }

            return await Task.FromResult(docTypes);
        }

        /// <summary>
        /// The attributes of a document type of a volume; an unknown DMS or volume has none.
        /// </summary>
        public async Task<List<string>> GetAttributeList(string dmsName, string volume, string docType)
        {
            var attributes = new List<string>();
            using (var repository = ServiceHelper.GetDmsMetaRepository())
            {
                var dmsVolume = FindVolume(repository, dmsName, volume);
                if (dmsVolume != null)
                {
                    attributes.AddRange(repository.VolumeGetAttributeList(dmsVolume, docType));
                }
            }

            return await Task.FromResult(attributes);
        }

        #endregion

        private DmsVolume FindVolume(WCF.DMS.Repository.Interface.IDmsMetaRepository repository, string dmsName, string volume)
        {
            if (string.IsNullOrEmpty(volume) || !ServiceHelper.DmsManager.GetDriverNameList().Contains(dmsName))
            {
                return null;
            }

            return repository.GetVolume(ServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsName), volume);
        }

        private static IEnumerable<IPubVariable> Variables(CollectionBase variables)
        {
            return variables?.OfType<IPubVariable>() ?? Enumerable.Empty<IPubVariable>();
        }

        private static bool IsOfType(IPubVariable variable, VariableType variableType)
        {
            switch (variableType)
            {
                case VariableType.IsDocumentBookmarkVariable: return variable.IsDocumentBookmarkVariable;
                case VariableType.IsCrossReferenceVariable: return variable.IsCrossReferenceVariable;
                case VariableType.IsDmsVariable: return variable.IsDmsVariable;
                case VariableType.IsOutputPathVariable: return variable.IsOutputPathVariable;
                case VariableType.IsTabVariable: return variable.IsTabVariable;
                case VariableType.IsVolumeNamingVariable: return variable.IsVolumeNamingVariable;
                case VariableType.IsAutoNumberingVariable: return variable.IsAutoNumberingVariable;
                case VariableType.IsTableVariable: return variable.IsTableVariable;
                default: return false;
            }
        }

        /// <summary>
        /// The model names the variable by its long title; FormatType holds the identifier that
        /// is written into a format string.
        /// </summary>
        private static PubVariableModel ToModel(IPubVariable variable)
        {
            PubVariableType variableType;
            if (!Enum.TryParse(variable.GetType().Name, out variableType))
            {
                variableType = PubVariableType.Other;
            }

            return new PubVariableModel(variable.LongTitle, variable.IsNumberFormatVariable, variable.IsVolumeNamingVariable,
                variable.IsAutoNumberingVariable, variable.IsCrossReferenceVariable, variable.IsDmsVariable,
                variable.IsDocumentBookmarkVariable, variable.IsExperimental, variable.IsHybridVariable,
                variable.IsOutputPathVariable, variable.IsPageVariable, variable.IsTableVariable, variable.IsTabVariable,
                variable.Identifier, variableType);
        }

        private static double ParseSize(string value)
        {
            double size;
            if (!double.TryParse((value ?? string.Empty).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out size))
            {
                Log.Warn($"The size {value} is not a number; 0 is used.");
                size = 0;
            }

            return size;
        }
    }
}
