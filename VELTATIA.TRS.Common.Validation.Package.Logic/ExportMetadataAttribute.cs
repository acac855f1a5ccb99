/*
 * Marks a class or property as a MEF export under the IValidation contract and attaches its rule
 * name, job option, region, version, category, dependency, type and run condition as metadata, so
 * importers can filter validations before creating them.
 */
using System;
using System.ComponentModel.Composition;
using VELTATIA.TRS.Common.Validation.Package.Interface;
using VELTATIA.TRS.eCTD.Validation.Core.Interface;
using VELTATIA.TRS.Job.Interface.Enums;

namespace VELTATIA.TRS.Common.Validation.Package.Logic
{
    /// <summary>
    /// Because of MetadataAttribute, MEF publishes each public property below as a metadata entry
    /// keyed by its property name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    [MetadataAttribute] // Mark the attribute class as a metadata attribute.
    public class ExportMetadataAttribute : ExportAttribute, IMetadata
    {
        /// <summary>
        /// Only the first four arguments are required; the rest default to all categories, package
        /// type and the individual-package condition.
        /// </summary>
        public ExportMetadataAttribute(string frsName, Names option, string region, string version,
            ValidationCategory category = ValidationCategory.All, string frsDepedency = "",
            ValidationType type = ValidationType.Package,
            ValidationCondition executingCondition = ValidationCondition.IndividualPackage)
            : base(typeof(IValidation))
        {
            FRSID = frsName;
            JobOption = option;
            Category = category;
            Depedency = frsDepedency;
            Region = region;
            Version = version;
            Type = type;
            Condition = executingCondition;
        }

        public ValidationCategory Category { get; } = ValidationCategory.All;

        public string Depedency { get; } = string.Empty;

        public string FRSID { get; }

        public Names JobOption { get; }

        public string Region { get; }

        public string Version { get; }

        public ValidationType Type { get; } = ValidationType.Package;

        public ValidationCondition Condition { get; } = ValidationCondition.IndividualPackage;
    }
}
