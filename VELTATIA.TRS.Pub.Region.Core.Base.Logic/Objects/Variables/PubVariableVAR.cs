/*
 * Defines the "VAR" custom variable, whose value comes from the publication's own custom variables
 * table. Definitions builds a collection holding one attribute definition the first time it is
 * read. The two Eval overloads do the same work and differ only in logger type. Each reads the
 * attribute name from the match values and looks it up in pub.CustomVars. When the attribute entry
 * is absent, the name is unknown or the lookup throws, it logs a warning and returns the
 * publication's no-value stamp instead of failing.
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
	/// Comments: Class representing the publication variable for custom variable.
	public class PubVariableVAR : PubVariable
	{
		#region Class Overrides
		/// <summary>
		/// Built on first read and cached in _definitions, so later reads return the same
		/// collection instance and any change to its contents persists for this variable object.
		/// </summary>
		public override CollectionBase Definitions
		{
			get
			{
				if(_definitions==null)
				{
					VariableDefinitionCollection definitions=new VariableDefinitionCollection(this);

					definitions.Add(new AttributeVariableDefinition());

					_definitions=definitions;
				}

				return _definitions;
			}
		}

		public override string Identifier
		{
			get {return "VAR";}
		}

		public override string LongTitle
		{
			get {return "Custom Variable";}
		}

		public override bool IsVolumeNamingVariable
		{
			get {return true;}
		}
		
		public override bool IsTabVariable
		{
			get {return true;}
		}

		public override bool IsOutputPathVariable
		{
			get {return true;}
		}

		public override bool IsAutoNumberingVariable
		{
			get {return true;}
		}
		#endregion

		#region Evaluation Methods
		
		/// <summary>
		/// Example: if matchValues maps the attribute key to "Region" and pub.CustomVars maps
		/// "Region" to "North", the result is "North"; an unknown name such as "Area" gives the
		/// no-value stamp plus a warning.
		/// </summary>
		[PubVariableEvaluationMethod]
		private string Eval(Hashtable matchValues,IPublication pub,ILogWriter logger)
		{
			string attributeValue=string.Empty;

			// Execute
			try
			{
                // A throwaway AttributeVariableDefinition is created only to read its
                // AttributeVarName, which is the key the parsed match values are stored under.
                if (matchValues.ContainsKey((new AttributeVariableDefinition()).AttributeVarName))
                {
                    attributeValue = matchValues[(new AttributeVariableDefinition()).AttributeVarName].ToString();

                    // The attribute text is used exactly as stored in matchValues; whether the
                    // match is case-sensitive depends on the comparer of the CustomVars table.
                    if (pub.CustomVars.ContainsKey(attributeValue))
                    {
                        return pub.CustomVars[attributeValue].ToString();
                    }
                    else
                    {
                        string message = "Custom Variable attribute {0} was not found.  Custom Variable attributes ";
                        message += "must be defined in the custom variables tab in the publication options.";
                        message = string.Format(message, attributeValue);

                        logger.Write(message, MessageSeverity.Warning, string.Empty);

                        // An undefined custom variable does not stop evaluation; the output
                        // receives the no-value stamp and only a warning is recorded.
                        return pub.PubOptions.NoValueStamp;
                    }
                }
                else
                {
                    // Reached when matchValues holds no entry at all for the attribute key.
                    string message = "Custom Variable attribute was improperly formatted.  Custom Variable attributes ";
                    message += "must contain at least one ':', with the attribute name following it.";
                    logger.Write(message, MessageSeverity.Warning, string.Empty);
                    return pub.PubOptions.NoValueStamp;
                }
			}
			catch(Exception ex)
			{
				// attributeValue is still empty if the failure happened before it was assigned, so
				// the message then names no attribute.
				string longmsg = "There was an error retrieving Publisher Custom Variable {0}";
				longmsg=string.Format(longmsg,attributeValue);
				
				logger.Write(longmsg,ex, MessageSeverity.Warning, string.Empty);

				return pub.PubOptions.NoValueStamp;
			}
		}

		/// <summary>
		/// Same steps as the ILogWriter overload, but warnings go through log4net's Warn; a change
		/// to one overload needs the same change in the other.
		/// </summary>
		[PubVariableEvaluationMethod]
		private string Eval(Hashtable matchValues,IPublication pub,log4net.ILog logger)
		{
			string attributeValue=string.Empty;

			// Execute
			try
			{
                if (matchValues.ContainsKey((new AttributeVariableDefinition()).AttributeVarName))
                {
                    attributeValue = matchValues[(new AttributeVariableDefinition()).AttributeVarName].ToString();

                    if (pub.CustomVars.ContainsKey(attributeValue))
                    {
                        return pub.CustomVars[attributeValue].ToString();
                    }
                    else
                    {
                        string message = "Custom Variable attribute {0} was not found.  Custom Variable attributes ";
                        message += "must be defined in the custom variables tab in the publication options.";
                        message = string.Format(message, attributeValue);

                        logger.Warn(message);

                        return pub.PubOptions.NoValueStamp;
                    }
                }
                else
                {
                    string message = "Custom Variable attribute was improperly formatted.  Custom Variable attributes ";
                    message += "must contain at least one ':', with the attribute name following it.";
                    logger.Warn(message);
                    return pub.PubOptions.NoValueStamp;
                }
			}
			catch(Exception ex)
			{
				string longmsg = "There was an error retrieving Publisher Custom Variable {0}";
				longmsg=string.Format(longmsg,attributeValue);
				
				logger.Warn(longmsg,ex);

				return pub.PubOptions.NoValueStamp;
			}
		}
		#endregion
		
		#region Constructors
		public PubVariableVAR():base()
		{}
		#endregion
	}
}
