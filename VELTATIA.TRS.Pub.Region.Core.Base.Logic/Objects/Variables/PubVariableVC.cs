/*
 * Defines the "VC" variable, which yields the number of volumes in a publication, passed through a
 * number format definition. Definitions lazily creates a collection holding that single format
 * definition. Both Eval overloads read it straight from the _definitions field, so Definitions
 * must have been read before Eval runs. Hybrid publications and any exception produce the no-value
 * stamp.
 */
using System.Collections;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.VariableDefinitions;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using System;
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
	/// Comments: Class representing the publication variable for volume count.
	public class PubVariableVC : PubVariable
	{
		#region Class Overrides
		/// <summary>
		/// Created once and cached; the single entry is the format definition that Eval later
		/// fetches by type.
		/// </summary>
		public override CollectionBase Definitions
		{
			get
			{
				if(_definitions==null)
				{
					VariableDefinitionCollection definitions
						=new VariableDefinitionCollection(this);

					definitions.Add(new NumberFormatVariableDefinition());

					_definitions=definitions;
				}

				return _definitions;
			}
		}

		public override string Identifier
		{
			get {return "VC";}
		}

		public override string LongTitle
		{
			get {return "Volume Count";}
		}

		public override bool IsVolumeNamingVariable
		{
			get {return true;}
		}

		/// <summary>
		/// Reported as not a hybrid variable, which matches Eval returning the no-value stamp for
		/// hybrid output.
		/// </summary>
		public override bool IsHybridVariable
		{
			get {return false;}
		}
		
		public override bool IsTabVariable
		{
			get {return true;}
		}

		public override bool IsAutoNumberingVariable
		{
			get {return true;}
		}

		#endregion

		#region Evaluation Methods
		[PubVariableEvaluationMethod]
		private string Eval(Hashtable matchValues,IPublication pub,ILogWriter logger)
		{
			try
			{
				// Hybrid output is checked first, so no volume count or formatting is attempted
				// for it.
				if (HasNoValue(pub)) { return pub.PubOptions.NoValueStamp; }

				// Example: a publication with 3 volumes gives "3", which the format definition may
				// then restyle according to options in matchValues.
				string volumeCount=Convert.ToString(pub.Volumes.Count);

				VariableDefinitionCollection definitions=this._definitions;

				// Index 0 refers to the only NumberFormatVariableDefinition added in Definitions.
				NumberFormatVariableDefinition formatDef=
					definitions.GetWithType(typeof(NumberFormatVariableDefinition))[0] as NumberFormatVariableDefinition;

				volumeCount=formatDef.FormatNumber(matchValues,volumeCount,pub,logger);

				return volumeCount;
			}
			catch (Exception e)
			{
				string message="There was an error retrieving Publisher variable volume ";
				message+="count for publication {0}";
				message=string.Format(message,pub.Name);
				logger.Write(message,e,MessageSeverity.Warning, string.Empty);

				return pub.PubOptions.NoValueStamp;
			}
		}
		/// <summary>
		/// log4net counterpart of the overload above with identical steps; only the logging call
		/// differs.
		/// </summary>
		[PubVariableEvaluationMethod]
		private string Eval(Hashtable matchValues,IPublication pub,log4net.ILog logger)
		{
			try
			{
				if (HasNoValue(pub)) { return pub.PubOptions.NoValueStamp; }

				string volumeCount=Convert.ToString(pub.Volumes.Count);

				VariableDefinitionCollection definitions=this._definitions;

				NumberFormatVariableDefinition formatDef=
					definitions.GetWithType(typeof(NumberFormatVariableDefinition))[0] as NumberFormatVariableDefinition;

				volumeCount=formatDef.FormatNumber(matchValues,volumeCount,pub,logger);

				return volumeCount;
			}
			catch (Exception e)
			{
				string message="There was an error retrieving Publisher variable volume ";
				message+="count for publication {0}";
				message=string.Format(message,pub.Name);
				logger.Warn(message,e);

				return pub.PubOptions.NoValueStamp;
			}
		}

		/// <summary>
		/// The three overloads answer one question from different starting points (page counter,
		/// publication or node). Each returns true only when the publication's output type is
		/// Hybrid.
		/// </summary>
		private bool HasNoValue(IPageCounter counter)
		{
			IPubNode node=counter.PubNode;
			if (node.Publication.OutputType==OutputType.Hybrid) { return true; }
			return false;
		}
		private bool HasNoValue(IPublication pub)
		{
			if (pub.OutputType==OutputType.Hybrid) { return true; }
			return false;
		}
		private bool HasNoValue(IPubNode node)
		{
			if (node.Publication.OutputType==OutputType.Hybrid) { return true; }
			return false;
		}
		#endregion
	}
}
