/*
 * Prepares metadata values for XML output. Values for product, dosage form and dosage strength
 * first have every comma turned into a hyphen, and then all values are escaped.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    public class PublicationMetaData : Core.Logic.PublicationMetaData
    {
        private readonly MetadataVariable _metadataVariable = new MetadataVariable();

        public override string Escape(string name, string value)
        {
            // Names are compared by ordinal equality. For example "10 mg, 20 mg" becomes "10 mg-
            // 20 mg". Regex.Replace throws on a null value, so a null is only passed through for
            // other names.
            if (name == _metadataVariable.Product
                || name == _metadataVariable.DosageForm
                || name == _metadataVariable.DosageStrength)
                value = System.Text.RegularExpressions.Regex.Replace(value, ",", "-");

            return System.Security.SecurityElement.Escape(value);
        }
    }
}
