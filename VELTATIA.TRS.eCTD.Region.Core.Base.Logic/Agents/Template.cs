/*
 * Region-level template that adds nothing to the core eCTD Template. Each of its four constructors
 * passes its arguments straight to the matching base constructor.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Agents
{
    public class Template : eCTD.Core.Base.Agents.Template
    {
        public Template()
        {

        }

        public Template(IEctdTemplate template) : base(template)
        {

        }

        /// <summary>
        /// The two overloads that take settings and a schema are protected, so outside code can use
        /// only the parameterless form or the IEctdTemplate form.
        /// </summary>
        protected Template(IConfigurationSettings settings, ISchema regional) : base(settings, regional)
        {

        }
        protected Template(IConfigurationSettings settings, ISchema regional, IEctdTemplate template) : base(settings, regional, template)
        {

        }
    }
}
