/*
 * Abstract base for ICH servers that exposes clone, compiler, import and document-processor
 * factories injected by Unity, plus defaults that subclasses can override. The index file name
 * defaults to index.xml. Creation and SchemaConfigurationPath return null here, so derived servers
 * that read schemas need to override the path.
 */
using System;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Compile;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using IImport = VELTATIA.TRS.eCTD.ICH.Base.Interface.IImport;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// abstract class for server ich.
    /// </summary>
    public abstract class ServerIch : VELTATIA.TRS.Common.ICH.Base.Logic.ServerIch, IServerIch
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServerIch"/> class.
        /// </summary>
        protected ServerIch()
        {
        }

        [Dependency]
        public Func<IClone> Clone { get; set; }

        [Dependency]
        public Func<ICompiler> GetCompliler { get; set; }

        public virtual string IndexFileName { get; } = "index.xml";

        /// <summary>
        /// The injected factory is invoked on every read of this property.
        /// </summary>
        public virtual ICompiler Compile => GetCompliler();

        public virtual ICreation Creation
        {
            get { return null; }
        }

        [Dependency]
        public Func<IImportApplication, IXmlSubmission, IImport> CreateImport { get; set; }

        [Dependency]
        public Func<IApplicationBase, ISubmission, IXmlSubmission, ICompiler> CreateCompiler { get; set; }

        [Dependency]
        public Func<IContext, IDocumentProcessor> CreateDocumentProcessor1Param { get; set; }


        /// <summary>
        /// ServerIchDtd.ReadXmlSchema passes this path to the configuration reader, so the null
        /// default reaches that reader unless it is overridden.
        /// </summary>
        public virtual string SchemaConfigurationPath
        {
            get { return null; }
        }

    }
}
