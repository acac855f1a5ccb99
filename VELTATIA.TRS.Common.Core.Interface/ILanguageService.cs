/*
 * Exposes the available languages as an untyped ArrayList, so callers cast each element.
 */
using System.Collections;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ILanguageService : IService
    {
        /// <summary>
        /// Languages
        /// </summary>
        ArrayList Languages { get; }
    }
}
