/*
 * Exception whose message reports that no template mapping exists for the quoted name.
 */
using System;

namespace VELTATIA.TRS.eCTD.Core.Base.Exceptions
{
    public class TemplateMappingNotFoundException : Exception
    {
        public TemplateMappingNotFoundException(string name)
            : base(string.Format("TemplateMapping not found for '{0}'", name))
        {
        }
    }
}
