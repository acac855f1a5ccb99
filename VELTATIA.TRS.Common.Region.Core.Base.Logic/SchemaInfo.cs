using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using System;
using System.CodeDom;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    /// It implements the Interface <see cref="VELTATIA.TRS.Common.Core.Interface.ISchemaInfo" />
    /// </summary>
    public class SchemaInfo : ISchemaInfo
    {
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public string Type { get; } = null;
        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version { get; } = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaInfo" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="version">The version.</param>
        /// <exception cref="ArgumentNullException">
        /// type
        /// or
        /// version
        /// </exception>
        public SchemaInfo(string type, string version)
        {
            // The true argument is passed to StringHelper.IsNullOrEmpty alongside the null check;
            // the shown code does not reveal what it changes.
            if (StringHelper.IsNullOrEmpty(type, true))
                throw new ArgumentNullException(nameof(type));

            if (StringHelper.IsNullOrEmpty(version, true))
                throw new ArgumentNullException(nameof(version));

            // Both values are stored in upper case, so comparisons between SchemaInfo values
            // ignore the case of the input.
            Type = type.ToUpper();
            Version = version.ToUpper();
        }
    }
}
