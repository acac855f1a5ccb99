/*
 * ELNEREN schema built either over a template or over another schema, each stored in the matching
 * inherited field.
 */
using System;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.eCTD.Core.Base;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic
{
    public class Schema : VELTATIA.TRS.eCTD.Core.Base.Schema
    {
        #region Constructors

        /// <summary>
        /// Throws ArgumentNullException for a null template, so the stored template is never null.
        /// </summary>
        public Schema(ITemplate template)
        {
            if (template == null)
                throw new ArgumentNullException(@"template");

            this._template = template;
        }

        public Schema(ISchema schema)
        {
            if (schema == null)
                throw new ArgumentNullException(@"schema");

            this._schema = schema;
        }

        #endregion
    }
}
