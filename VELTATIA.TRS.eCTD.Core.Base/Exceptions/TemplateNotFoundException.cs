/*
 * Exception reporting a missing template, found either by a schema's name and version or by the
 * template's own name.
 */
using VELTATIA.TRS.eCTD.Core.Interface;
using System;

namespace VELTATIA.TRS.eCTD.Core.Base.Exceptions
{
    public class TemplateNotFoundException : Exception
    {
        /// <summary>
        /// A null schema throws NullReferenceException while the message is built.
        /// </summary>
        public TemplateNotFoundException(ISchema schema) :
            base(string.Format("Template not found for '{0} {1}'", schema.Name, schema.Version))
        {
        }

        public TemplateNotFoundException(string name)
            : base(string.Format("Template '{0}' not found", name))
        {

        }
    }
}
