using System;
using Unity.Resolution;
using Unity.Lifetime;
using Unity;
using Unity;
using System.Text.RegularExpressions;
using System.Text;
using log4net;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
namespace VELTATIA.TRS.Common.Core.Logic
{
	/// <summary>
	/// PubVariableEvaluator is a class that evaluates strings with variables to their
	/// true values.  The user defines strings with variables to denote in a view properties.  These can be published using regular
	/// text or display javascript in the output.  At publication time, the PubVariableEvaluator is called and sent the format string.
	/// The publisher is also sent along as well.  The PubVariableEvaluator uses the reg ex object to find matches of variables in
	/// the string.  Then, the reg ex to the match handles setting up calling the proper method to evaluate the variables.  The
	/// method returns the value.  The evaluator then does a String.Replace to replace the variable in the format string with
	/// its true value.  This is useful for getting the definition, term, etc of a variable.  The use of writing this class as a static
	/// method is future support for custom variables that a user may define.
	/// </summary>
	public class PubVariableEvaluator : IPubVariableEvaluator
	{
		
		#region Private Variables
		
		private IPageCounter _pageCounter;
		private IPubVariableHelper _pubVariableHelper;
								
		private string _formatRegex = null;
		
		#endregion

		public PubVariableEvaluator()
		{
		}

		[Dependency]
		public Func<IPageCounter> GetPageCounter { get; set; }
		/// <summary>
		/// Resolved once through the injected factory and kept. If the factory is unset this stays
		/// null and is retried on the next access.
		/// </summary>
		protected IPageCounter PageCounter
		{
			get
			{
				if (_pageCounter == null && GetPageCounter != null) _pageCounter = GetPageCounter();
				return _pageCounter;
			}
		}

		[Dependency]
		public Func<IPubVariableHelper> GetPubVariableHelper { get; set; }
		protected IPubVariableHelper PubVariableHelper
		{
			get
			{
				if (_pubVariableHelper == null && GetPubVariableHelper != null) _pubVariableHelper = GetPubVariableHelper();
				return _pubVariableHelper;
			}
		}


		[Dependency]
		public Func<PubDmsHelper> CreatePubDmsHelper { get; set; }


		#region IPubVariableEvaluator Members

		/// <summary>
		/// Gets a Regex string built off of the variables in PubVariable.  This Regex string is used in the EvaluateVariables methods.
		/// </summary>
		public string FormatStringRegex
		{
			get
			{
				// The pattern is built once and cached for the life of this instance. Variables
				// added to AllVariables later are not reflected.
				if (_formatRegex == null)
				{
					PubVariableCollection allVariables = this.PubVariableHelper.AllVariables as PubVariableCollection;
					StringBuilder regex = new StringBuilder();
					if (allVariables != null)
					{
						foreach (IPubVariable pub in allVariables)
						{
							// Each variable's full pattern becomes one alternative. Variables with
							// patterns A and B give "A|B|" before the trim below gives "A|B".
							regex.Append((pub.Definitions as VariableDefinitionCollection).GetFullRegexString());
							regex.Append("|");
						}
					}

					//Remove the final "|"
					regex.Remove(regex.Length - 1, 1);
					_formatRegex = regex.ToString();
				}
				return _formatRegex;
			}
		}
        

		/// <summary>
		/// Evaluates strings that contain variables for dynamic text in a format string.  See IPubVariableEvaluator for details.
		/// </summary>
		/// <param name="formatString">The string that contains variables to evaluate</param>
		/// <param name="counter">The page counter used to help evaluate PAGE</param>
		/// <param name="pageNumber">The page number used to evaluate variables for a page</param>
		/// <param name="job">The IJob used to help evaluate certain variables like BUILD</param>
		/// <param name="pub">The IPublication used to evaluate variables like PUBLICATION. NOTE: Must not be null.</param>
		/// <param name="logger">The log writer used to write errors to</param>
		/// <returns>The value of the variable</returns>
		public string EvaluateVariables(string formatString, IPageCounter counter, int pageNumber, IJob job,
                                        IPublication pub, ILogWriter logger)
		{
			string message;
			string value = formatString;
			Regex regex = new Regex(FormatStringRegex);
			
			// These keys are the arguments handed to each variable's Eval. This overload passes
			// counter, pageNumber, job, pub and logger, but no node.
			Hashtable parms = new Hashtable();
			parms.Add("counter", counter);
			parms.Add("pageNumber", pageNumber);
			parms.Add("job", job);
			parms.Add("pub", pub);
			parms.Add("logger", logger);

			try
			{
				MatchCollection matches = regex.Matches(formatString);
				// counter and pub must be non-null, since the catch block dereferences both as
				// well.
				IPubNode node = counter.PubNode;
				foreach (Match m in matches)
				{
					string identifier = this.PubVariableHelper.GetIdentifierFromMatch(m);
					IPubVariable variable = ((PubVariableCollection)this.PubVariableHelper.AllVariables).GetWithIdentifier(identifier);
					// An identifier missing from AllVariables leaves variable null. The exception
					// lands in the catch, so the whole string becomes NoValueStamp.
					string newValue = variable.Eval(m, parms);
					
					// A null result affects only this match: it is logged and stamped, and the
					// other matches are still evaluated.
					if (newValue == null)
					{
						message = "Unknown variable found - {0}.  Check variable setup and regex.";
						message = string.Format(message, m.Value);
						logger.Write(message, Common.Data.Interface.Enums.MessageSeverity.Warn, string.Empty);
						newValue = pub.PubOptions.NoValueStamp;
					}

					// Replace swaps every occurrence of the matched text, not just this position.
					// A later identical match therefore finds nothing left to replace.
					value = value.Replace(m.Value, newValue);
				}
			}
			catch (Exception e)
			{
				message = "Variable {0} in node {1} on document page {2} could not be calculated.  This variable will not be applied to the published output. Exception: {3}";
				message = string.Format(message, formatString, counter.PubNode.Name, pageNumber, e.ToString());
				logger.Write(message, Common.Data.Interface.Enums.MessageSeverity.Error, message);		
				// Any failure discards all substitutions made so far and returns only the stamp.
				return pub.PubOptions.NoValueStamp;
			}

			return value.Trim();
		}


        /// <summary>
        /// Evaluates strings that contain variables for use in the user interface. 
        /// </summary>
        /// <param name="formatString">The string that contains variables to evaluate</param>
        /// <param name="node">The node to pass to variables that evaluate node values, most do not use this.</param>
        /// <param name="pageNumber">The page number to use for variables that evaluate page values, most do not need this.</param>
        /// <returns>The value of the variable</returns>
        public string EvaluateVariables( string formatString, IPubNode node, int pageNumber )
		{
			string message;
			string value = formatString;
			Regex regex = new Regex( FormatStringRegex );
			// node must be non-null; it supplies the publication used for the stamp.
			IPublication pub = node.Publication;

            // Get the logger
            ILog logger = LogManager.GetLogger(typeof(PubVariableEvaluator));

			//The argument list will be passed into the methods that evaluate the variables.
			//It is defined by the signature declared with PubVariableEvaluationMethodAttribute.
			//The current signatures used are: 1) node and page number, 2) node, page number and pub.
			Hashtable parms = new Hashtable();
			parms.Add( "node", node );
			parms.Add( "logger", logger );
			parms.Add( "pub", pub );
			parms.Add("pageNumber", pageNumber);

			try
			{
				MatchCollection matches = regex.Matches( formatString );
				
				foreach( Match m in matches )
				{
					string identifier = this.PubVariableHelper.GetIdentifierFromMatch( m );
					IPubVariable variable = ((PubVariableCollection)this.PubVariableHelper.AllVariables).GetWithIdentifier( identifier );
					string newValue = variable.Eval(m,parms);
					
					if( newValue == null )
					{
						message = "Unknown variable found - {0}.  Check variable setup and regex.";
						message = string.Format( message, m.Value );
                        // In this overload unknown variables are logged only at Debug, not as
                        // warnings.
                        logger.Debug(message);
                        newValue = pub.PubOptions.NoValueStamp;
					}

					value = value.Replace( m.Value, newValue );
				}
			}				
			catch( Exception ex )
			{
				message = "Exception occurred while evaluating a publication's variables. Exception: {0}";
				logger.Warn( string.Format( message, ex.ToString() ) );
				return pub.PubOptions.NoValueStamp;
			}             

			return value.Trim();
		}

		/// <summary>
		/// Evaluates strings that contain variables for the publication output. 
		/// If a volume is passed in, the variables are evaluated at the volume level.
		/// </summary>
		/// <param name="job">The IJob used to help evaluate certain variables like PUB NAME</param>
		/// <param name="formatString">The string that contains variables to evaluate</param>
		/// <param name="pub">The IPublication used to evaluate variables like PUBLICATION. NOTE: Must not be null.</param>
		/// <param name="vol">The pub variable evaluation can be run against a particular volume or the whole publcation .</param>
		/// <returns>The value of the variable</returns>
		public string EvaluatePublicationOutputVariables(IJob job, string formatString, IPublication pub, IVolume vol)
		{
			string message;
			string value = formatString;
			Regex regex = new Regex(FormatStringRegex);

			//Find the logger
			ILog logger = LogManager.GetLogger(typeof(PubVariableEvaluator));

			//The argument list will be passed into the methods that evaluate the variables.
			//It is defined by the signature declared with PubVariableEvaluationMethodAttribute.
			//The current signatures used are: 1) node and page number, 2) node, page number and pub.
			Hashtable parms = new Hashtable();
			// No node or page number is passed here, so only variables that work from job, volume
			// or publication can resolve.
			parms.Add("job", job);
			parms.Add("vol", vol);
			parms.Add("pub", pub);
			parms.Add("logger", logger);

			try
			{
				MatchCollection matches = regex.Matches(formatString);

				foreach (Match m in matches)
				{
					string identifier = this.PubVariableHelper.GetIdentifierFromMatch(m);
					IPubVariable variable = ((PubVariableCollection)this.PubVariableHelper.AllVariables).GetWithIdentifier(identifier);
					string newValue = variable.Eval(m, parms);

					if (newValue == null)
					{
						message = "Unknown variable found - {0}.  Check variable setup and regex.";
						message = string.Format(message, m.Value);
						logger.Debug(message);
						newValue = pub.PubOptions.NoValueStamp;
					}

					value = value.Replace(m.Value, newValue);
				}
			}
			catch (Exception ex)
			{
				message = "Exception occurred while evaluating a publication's variables. Exception: {0}";
				logger.Warn(string.Format(message, ex.ToString()));
				return pub.PubOptions.NoValueStamp;
			}

			return value.Trim();
		}


		public string EvaluateVolumeVariables(string formatString, IVolume vol)
		{
			string message;
			// vol is dereferenced outside the try, so a null volume throws to the caller instead
			// of returning the stamp.
			IPubNode node = vol.StartNode;
			string value = formatString;
			Regex regex = new Regex(FormatStringRegex);
			IPublication pub = vol.Publication;

			// Get the logger
			ILog logger = LogManager.GetLogger(typeof(PubVariableEvaluator));

			//The argument list will be passed into the methods that evaluate the variables.
			//It is defined by the signature declared with PubVariableEvaluationMethodAttribute.
			//The current signatures used are: 1) node and page number, 2) node, page number and pub.
			Hashtable parms = new Hashtable();
			parms.Add("node", node);
			parms.Add("pub", pub);
			parms.Add("logger", logger);
			parms.Add("vol", vol);

			try
			{
				MatchCollection matches = regex.Matches(formatString);

				foreach (Match m in matches)
				{
					string identifier = this.PubVariableHelper.GetIdentifierFromMatch(m);
					IPubVariable variable = ((PubVariableCollection)this.PubVariableHelper.AllVariables).GetWithIdentifier(identifier);
					string newValue = variable.Eval(m, parms);

					if (newValue == null)
					{
						message = "Unknown variable found - {0}.  Check variable setup and regex.";
						message = string.Format(message, m.Value);
						logger.Debug(message);
						newValue = pub.PubOptions.NoValueStamp;
					}

					value = value.Replace(m.Value, newValue);
				}
			}
			catch (Exception ex)
			{
				message = "Exception occurred while evaluating a publication's variables. Exception: {0}";
				logger.Warn(string.Format(message, ex.ToString()));
				return pub.PubOptions.NoValueStamp;
			}

			return value.Trim();
		}

		/// <summary>
		/// Evaluates strings that contain variables for dynamic text in a format string.  See IPubVariableEvaluator for details.
		/// </summary>
		/// <param name="formatString">The string that contains variables to evaluate</param>
		/// <param name="vol">The volume used to find the start node and publication when no counter node is given</param>
		/// <param name="counter">The page counter used to help evaluate PAGE</param>
		/// <param name="logger">Optional parameter. The log writer used to write errors to</param>
		/// <param name="job">The IJob used to help evaluate certain variables like BUILD</param>
		/// <returns>The value of the variable</returns>
		public string EvaluateDmsVariables(string formatString, IVolume vol, IPageCounter counter, 
										ILogWriter logger, IJob job)
		{
			string message;

			IPubNode node = null;
			// Node and publication are chosen in opposite precedence. The node comes from the
			// counter first, then from the volume's start node. The publication comes from the
			// volume first, then from the counter's node.
			if (counter != null && counter.PubNode != null)
			{
				node = counter.PubNode;
			}
			else if (vol != null)
			{
				node = vol.StartNode;
			}

			string value = formatString;
			Regex regex = new Regex(FormatStringRegex);
			IPublication pub = null;

			if (vol != null)
			{
				pub = vol.Publication;
			}
			else if (counter != null && counter.PubNode != null)
			{
				pub = counter.PubNode.Publication;
			}

			Hashtable parms = new Hashtable();

			//Variables require node not null to evaluate!
			if (counter != null)
			{
				parms.Add("counter", counter);

				if (node != null)
					parms.Add("node", node);
			}
			else if (node != null)
			{
				// With no counter, one is built from the chosen node.
				counter = PageCounter.CreatePageCounter(node, null, job);

				if (counter != null)
				{
					// Evaluate the pub colors of the current node or the next node within the same document by type
					var nodeTypeFilter = new ArrayList();
					// Node Types
					nodeTypeFilter.Add(NodeType.ODCPart);
					nodeTypeFilter.Add(NodeType.ODC);

					// Walks forward from the node to the first ODCPart or ODC node that has a
					// document in the same volume. It stops when no further node exists or when
					// the next one lies in another volume.
					IPubNode nextNode = node; // Evaluate the current node first
					while (nextNode != null)
					{
						// Then get the colors for each content block node of a document, within the volume, by type
						IPubNode primaryColorNode = nextNode.GetNextNodeWithType(nodeTypeFilter); // Get a node of a document, through all documents inside volume
						if (primaryColorNode == null)
						{
							break; // No node available, done looking. Break and go forward..
						}

						if (primaryColorNode.Document != null && node.Volume == primaryColorNode.Volume)
						{
							// Get the document for each content block, render content and append to a page counter to do processing on at another time.
							IDmsRendition rendition = primaryColorNode.Document.DmsRendition;
							// DMS content is attached only when rendition, pub and job are all
							// present. Otherwise the counter built from the original node is kept,
							// although node still moves to the found node.
							if (rendition != null && pub != null && job != null)
							{
								var dmsFile = CreatePubDmsHelper().GetUserMappingDmsFile(job, rendition);
								string contentType = rendition.ContentType;

								counter = PageCounter.CreatePageCounter(primaryColorNode, null, job);
								counter.SetDmsContent(new DmsContent(dmsFile, contentType));
							}

							node = primaryColorNode;
							break; // This part of the loop is the match we want, break out here..
						}
						else
						{
							// Exit condition, if we can't find a node, then the loop will exit.
							if (node.Volume != primaryColorNode.Volume)
							{
								break;
							}
						}

						// The found node had no document but is in the same volume, so the search
						// continues past it.
						nextNode = primaryColorNode;
					}

					// The counter is added only if one was created; the node is added either way.
					parms.Add("counter", counter);
				}

				parms.Add("node", node);
			}

			//Note that pub will be null when evalauting vol id variables etc at the job level.
			//As long as all the defintions just return on error and not a variable, this is ok.
			parms.Add("pub", pub);

			// Get the logger
			ILog messageLogger = LogManager.GetLogger(typeof(PubVariableEvaluator));
			// A caller's logger takes precedence for unknown-variable warnings. Exceptions are
			// always logged through log4net.
			if (logger != null)
				parms.Add("logger", logger);
			else
				parms.Add("logger", messageLogger);

			if (vol != null)
				parms.Add("vol", vol);

			if (job != null)
				parms.Add("job", job);

			try
			{
				MatchCollection matches = regex.Matches(formatString);

				foreach (Match m in matches)
				{
					string identifier = this.PubVariableHelper.GetIdentifierFromMatch(m);
					IPubVariable variable = null;
                    var collection = this.PubVariableHelper.AllVariables as PubVariableCollection;
                    // If AllVariables is not a PubVariableCollection, variable stays null and the
                    // Eval call ends in the catch block.
                    if (collection != null) variable = collection.GetWithIdentifier(identifier);
                    string newValue = variable.Eval(m,parms);

                    if( newValue == null )
					{
						message = "Unknown variable found - {0}.  Check variable setup and regex.";
						message = string.Format( message, m.Value );
						if (logger != null)
							logger.Write(message, Common.Data.Interface.Enums.MessageSeverity.Warn,string.Empty);
						else
							messageLogger.Debug(message);
						newValue = pub != null ? pub.PubOptions.NoValueStamp : string.Empty;
					}

					value = value.Replace( m.Value, newValue );
				}
			}
			catch (Exception ex)
			{
				message = "Exception occurred while evaluating a publication's variables. Exception: {0}";
				messageLogger.Warn(string.Format(message, ex.ToString()));
				return pub != null ? pub.PubOptions.NoValueStamp : string.Empty;
			}

			return value.Trim();
		}
		#endregion
	}
}
