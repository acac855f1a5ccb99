/*
 * Holds every IValidation export with its metadata, filled by MEF composition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using VELTATIA.TRS.Common.Validation.Package.Interface;
using VELTATIA.TRS.eCTD.Validation.Core.Interface;

namespace VELTATIA.TRS.Common.Validation.Package.Logic
{
    public class ValidationLocator
    {
        [ImportMany(typeof(IValidation))] public IEnumerable<Lazy<IValidation, IMetadata>> AllValidations;
    }
}
