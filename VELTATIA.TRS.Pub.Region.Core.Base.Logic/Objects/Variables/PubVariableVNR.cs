/*
 * Defines the "VNR" variable, the range of volume numbers a node spans. The range runs from its
 * own volume's position through the position of its last child's volume, each formatted and joined
 * with " to ". Definitions lazily holds a join definition and a number format definition. Eval
 * reads _definitions directly, so Definitions must be read first. When no end number is found, the
 * formatted start alone is returned; hybrid publications and exceptions yield the no-value stamp.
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
	/// Comments: Class representing the publication variable for volume number range.
	public class PubVariableVNR : PubVariable
	{
		#region Class Overrides
		/// <summary>
		/// Built once and cached; Eval fetches each entry with GetWithType by passing its type.
		/// </summary>
		public override CollectionBase Definitions
		{
			get
			{
				if(_definitions==null)
				{
					VariableDefinitionCollection definitions=new VariableDefinitionCollection(this);

					definitions.Add(new JoinVariableDefinition());
					definitions.Add(new NumberFormatVariableDefinition());

					_definitions=definitions;
				}

				return _definitions;
			}
		}

		public override string Identifier
		{
			get {return "VNR";}
		}

		public override string LongTitle
		{
			get {return "Volume Number Range";}
		}

		public override bool IsHybridVariable
		{
			get {return false;}
		}
		#endregion

		#region Evaluation Methods
		[PubVariableEvaluationMethod]
		private string Eval(Hashtable matchValues,IPageCounter counter,IPublication pub,ILogWriter logger)
		{
			try
			{

				VariableDefinitionCollection definitions=this._definitions;

				// Hybrid output is checked through the counter's node before any numbers are read.
				if (HasNoValue(counter.PubNode)) { return pub.PubOptions.NoValueStamp; }

				// The start number is the counter's own volume number, not a search of the volume
				// list.
				string startVolNumber=counter.VolumeNumber.ToString();

				NumberFormatVariableDefinition formatDef=
					definitions.GetWithType(typeof(NumberFormatVariableDefinition))[0] as NumberFormatVariableDefinition;

				startVolNumber=formatDef.FormatNumber(matchValues,startVolNumber,counter.PubNode,logger);

				string endVolNumber=string.Empty;
				// An end number is computed only when the node has children, using the volume of
				// its last child.
				if ((counter.PubNode.ChildNodes!=null)&&
					(counter.PubNode.ChildNodes.Count>0))
				{
					VolumeCollection ivs=pub.Volumes as VolumeCollection;
					// IndexOf is zero-based: a last child whose volume sits at index 4 gives "5".
					endVolNumber=(ivs.IndexOf(counter.PubNode.LastChildNode.Volume)+1).ToString();
				}
				// With no children the end stays empty, and the formatted start number is returned
				// without any join.
				if ((endVolNumber=="-1")||
					(endVolNumber==string.Empty))
				{
					return startVolNumber;
				}

				endVolNumber=formatDef.FormatNumber(matchValues,endVolNumber,counter.PubNode,logger);

				JoinVariableDefinition joinDef=
					definitions.GetWithType(typeof(JoinVariableDefinition))[0] as JoinVariableDefinition;

				// Example: start "2" and end "5", left unchanged by formatting, are joined with "
				// to " into the range for this node.
				return joinDef.Join(matchValues," to ",startVolNumber,endVolNumber);
			}
			catch (Exception e)
			{
				string message="There was an error retrieving Publisher variable volume title for node {0}";
				message=string.Format(message,counter.PubNode.Name);
				logger.Write(message,e,MessageSeverity.Warning, string.Empty);

				return pub.PubOptions.NoValueStamp;
			}
		}

		/// <summary>
		/// Node overload; the start number comes from the node's volume position in pub.Volumes
		/// instead of from a page counter.
		/// </summary>
		[PubVariableEvaluationMethod]
		private string Eval(Hashtable matchValues,IPubNode node,IPublication pub,log4net.ILog logger)
		{
			try
			{
				VolumeCollection ivs=pub.Volumes as VolumeCollection;

				VariableDefinitionCollection definitions=this._definitions;

				// A null node returns the stamp before HasNoValue would read node.Publication.
				if ((node==null)
					|| (HasNoValue(node)==true)) { return pub.PubOptions.NoValueStamp; }

				// Example: a node whose volume is at index 1 gets start "2".
				string startVolNumber=Convert.ToString(ivs.IndexOf(node.Volume)+1);

				NumberFormatVariableDefinition formatDef=
					definitions.GetWithType(typeof(NumberFormatVariableDefinition))[0] as NumberFormatVariableDefinition;

				startVolNumber=formatDef.FormatNumber(matchValues,startVolNumber,node,logger);

				string endVolNumber=string.Empty;
				if ((node.ChildNodes!=null)&&
					(node.ChildNodes.Count>0))
				{
					endVolNumber=(ivs.IndexOf(node.LastChildNode.Volume)+1).ToString();
				}
				if ((endVolNumber=="-1")||
					(endVolNumber==string.Empty))
				{
					return startVolNumber;
				}

				endVolNumber=formatDef.FormatNumber(matchValues,endVolNumber,node,logger);

				JoinVariableDefinition joinDef=
					definitions.GetWithType(typeof(JoinVariableDefinition))[0] as JoinVariableDefinition;

				return joinDef.Join(matchValues," to ",startVolNumber,endVolNumber);

			}
			catch (Exception e)
			{
				string message="There was an error retrieving Publisher variable volume title for node {0}";
				message=string.Format(message,node.Name);
				logger.Warn(message,e);

				return pub.PubOptions.NoValueStamp;
			}
		}
		#endregion

		#region Constructors
        /// <summary>
        /// Returns true only when the node's publication has Hybrid output type, which makes both
        /// Eval overloads return the no-value stamp.
        /// </summary>
        private bool HasNoValue(IPubNode node)
        {
            return (node.Publication.OutputType == OutputType.Hybrid);
        }
		public PubVariableVNR():base()
		{}
		#endregion
	}
}
