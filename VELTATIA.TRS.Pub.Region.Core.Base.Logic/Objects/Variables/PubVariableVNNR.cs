/*
 * Defines the "VNNR" variable, which reports the span of node numbers a volume covers as its start
 * and end node numbers joined with " to ". Definitions lazily holds one join definition. Both Eval
 * overloads reject hybrid publications with a warning. They substitute the no-value stamp for a
 * missing start or end number and return the stamp outright when both are missing or an exception
 * is thrown. They differ in whether the volume comes from a page counter's node or is passed in
 * directly, and in logger type.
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
	/// Comments: Class representing the publication variable for volume node number range.
	public class PubVariableVNNR : PubVariable
	{
		#region Class Overrides
		/// <summary>
		/// Created once and cached; its single join definition is fetched by type in Eval.
		/// </summary>
		public override CollectionBase Definitions
		{
			get
			{
				if(_definitions==null)
				{
					VariableDefinitionCollection definitions
						=new VariableDefinitionCollection(this);

					definitions.Add(new JoinVariableDefinition());

					_definitions=definitions;
				}

				return _definitions;
			}
		}

        public override string Identifier
        {
            get { return "VNNR"; }
        }

        public override string LongTitle
        {
            get { return "Volume Node Number Range"; }
        }

        public override bool IsVolumeNamingVariable
        {
            get { return true; }
        }

        public override bool IsHybridVariable
        {
            get { return false; }
        }
		#endregion

		#region Evaluation Methods
		[PubVariableEvaluationMethod]
		private string Eval(Hashtable matchValues,IPageCounter counter,IPublication pub,ILogWriter logger)
		{
			try
			{
				// Hybrid output is tested from the publication options and stops evaluation with a
				// warning naming the volume.
				IPubOptions pubOptions=pub.PubOptions;
				if (pubOptions.OutputType==OutputType.Hybrid)
				{
					string message="Variable VNNR for volume {0} could not be calculated.  There are no volumes in a hybrid publication.";
					message=string.Format(message,counter.PubNode.Volume.Name);
					logger.Write(message, MessageSeverity.Warning, string.Empty);
					return pubOptions.NoValueStamp;
				}
				// The volume is taken from the counter's node; a null volume ends with a warning
				// and the stamp before StartNode is read.
				IVolume v=counter.PubNode.Volume;
				if(v == null)
				{
					logger.Write("There was an error retrieving Publisher variable volume node number range. Volume cannot be null.",MessageSeverity.Warning, string.Empty);
					return pub.PubOptions.NoValueStamp;
				}
				string startNode=v.StartNode.NodeNumber;
				string endNode=v.EndNode.NodeNumber;
				// When both numbers are empty, the stamp is returned alone rather than joined as
				// "stamp to stamp".
				if (StringHelper.IsNullOrEmpty(startNode) &&
					StringHelper.IsNullOrEmpty(endNode))
				{
					return pub.PubOptions.NoValueStamp;
				}
				// Only one side can be replaced here, because the both-empty case already
				// returned. Example: start "" and end "12" become the stamp joined with "12".
				if (StringHelper.IsNullOrEmpty(startNode))
				{
					startNode=pub.PubOptions.NoValueStamp;
				}
				else if (StringHelper.IsNullOrEmpty(endNode))
				{
					endNode=pub.PubOptions.NoValueStamp;
				}

				VariableDefinitionCollection definitions=this._definitions;

				JoinVariableDefinition joinDef=
					definitions.GetWithType(typeof(JoinVariableDefinition))[0] as JoinVariableDefinition;

				// The " to " separator is passed in together with matchValues for the join
				// definition to combine the two numbers.
				return joinDef.Join(matchValues," to ",startNode,endNode);
			}
			catch (Exception e)
			{
				logger.Write("There was an error retrieving Publisher variable volume node number range.",e,MessageSeverity.Warning, string.Empty);

				return pub.PubOptions.NoValueStamp;
			}
		}

		/// <summary>
		/// Takes the volume directly instead of through a page counter; after the hybrid check, the
		/// steps are the same as the overload above.
		/// </summary>
		[PubVariableEvaluationMethod]
		private string Eval(Hashtable matchValues,IVolume vol,IPublication pub,log4net.ILog logger)
		{
			try
			{
				IPubOptions pubOptions=pub.PubOptions;
				if (pubOptions.OutputType==OutputType.Hybrid)
				{
					string message="Variable VNNR for volume {0} could not be calculated.  There are no volumes in a hybrid publication.";
					message=string.Format(message,vol.Name);
					logger.Warn(message);
					return pubOptions.NoValueStamp;
				}

				string startNode=vol.StartNode.NodeNumber;
				string endNode=vol.EndNode.NodeNumber;
				if (StringHelper.IsNullOrEmpty(startNode) &&
					StringHelper.IsNullOrEmpty(endNode))
				{
					return pub.PubOptions.NoValueStamp;
				}
				if (StringHelper.IsNullOrEmpty(startNode))
				{
					startNode=pub.PubOptions.NoValueStamp;
				}
				else if (StringHelper.IsNullOrEmpty(endNode))
				{
					endNode=pub.PubOptions.NoValueStamp;
				}

				VariableDefinitionCollection definitions=this._definitions;

				JoinVariableDefinition joinDef=
					definitions.GetWithType(typeof(JoinVariableDefinition))[0] as JoinVariableDefinition;

				return joinDef.Join(matchValues," to ",startNode,endNode);
			}
			catch (Exception e)
			{
				logger.Warn("There was an error retrieving Publisher variable volume node number range.",e);

				return pub.PubOptions.NoValueStamp;
			}
		}
		#endregion
	}
}
