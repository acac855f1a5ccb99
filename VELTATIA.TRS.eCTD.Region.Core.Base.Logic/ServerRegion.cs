using VELTATIA.TRS.Common.Core.Interface;
using System;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
	/// <summary>
	/// Abstract eCTD server region that exposes injected factories for cloning, compiling, document
	/// processing, import and metadata variables. Concrete regions derive from it.
	/// </summary>
	public abstract class ServerRegion : Common.Region.Core.Base.Logic.ServerRegion, Interface.IServerRegion
	{
		#region Instance Dependency Properties

		[Dependency]
		public Func<Interface.IClone> Clone { get; set; }

		#endregion

      #region Instance Properties

      /// <summary>
      /// Get-only properties; this class provides no code that assigns them.
      /// </summary>
      public Interface.IArchive Archive { get; }
      public Interface.ICompiler Compile { get; }
      #endregion

      #region Instance Dependency Properties

      [Dependency]
      public Func<eCTD.Core.Interface.Agents.IApplicationBase, ISubmission, 
         eCTD.Core.Interface.Xml.IXmlSubmission, Interface.ICompiler> CreateCompiler
      { get; set; }

      /// <summary>
      /// Produces a document processor for a given context.
      /// </summary>
      [Dependency]
      public Func<eCTD.Core.Interface.IContext, eCTD.Core.Interface.Compile.IDocumentProcessor> 
         CreateDocumentProcessor1Param { get; set; }

      /// <summary>
      /// Virtual so a region can replace how import objects are built from an import application
      /// and an XML submission.
      /// </summary>
      [Dependency]
      public virtual Func<eCTD.Core.Interface.Import.IImportApplication, eCTD.Core.Interface.Xml.IXmlSubmission, 
         Interface.IImport> CreateImport { get; set; }

      [Dependency]
      public Func<IMetadataVariable> CreateMetadataVariableInstance { get; set; }

      #endregion

      #region Instance Methods

      /// <summary>
      /// Does nothing here; subclasses that hold resources override it.
      /// </summary>
      public virtual void Dispose() { }

      #endregion

      #region Implement the abstract methods or properites of base class


      /// <summary>
      /// Calls the injected factory on every read, so it does not cache an instance.
      /// </summary>
      public override IMetadataVariable MetadataVariable
      { get { return CreateMetadataVariableInstance(); } }

		#endregion

		#region Constructors

		protected ServerRegion() { }

      #endregion
   }
}
