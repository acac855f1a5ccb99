/*
 * Computes the VNTR variable: the names of a volume's start and end nodes joined into one range
 * string, such as "Intro to Appendix". Definitions builds, on first read, a collection holding one
 * JoinVariableDefinition, and Join can swap the default " to " separator for a value from
 * matchValues. The two methods marked PubVariableEvaluationMethod do the same work from different
 * inputs. One takes the volume from a page counter's node and logs through ILogWriter; the other
 * is given the volume directly and logs through log4net. Both return the publication's
 * NoValueStamp for hybrid output, when both names are empty, or when an exception is thrown.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.VariableDefinitions;
using log4net;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
  public class PubVariableVNTR : PubVariable
  {
    #region Overrides

    public override System.Collections.CollectionBase Definitions
    {
      get
      {
        // The collection is built once and then reused. Both Eval methods read the _definitions
        // field rather than this property, so this getter has to run before evaluation. If it has
        // not, the null field throws and the catch returns NoValueStamp.
        if (this._definitions == null)
        {
          this._definitions = new VariableDefinitionCollection(this);
          this._definitions.Add(new JoinVariableDefinition());
        }

        return this._definitions;
      }
    }

    public override string Identifier
    {
      get { return "VNTR"; }
    }

    public override string LongTitle
    {
      get { return "Volume Node Title Range"; }
    }

    public override bool IsVolumeNamingVariable
    {
      get { return true; }
    }

    public override bool IsHybridVariable
    {
      get { return false; }
    }

    [PubVariableEvaluationMethod]
    private string Eval(Hashtable matchValues, IPageCounter counter, IPublication pub, ILogWriter logger)
    {
      try
      {
        IPubOptions pubOptions = pub.PubOptions;

        // Hybrid publications have no volumes, so a warning is logged and the stamp returned
        // without touching the nodes.
        if (pubOptions.OutputType == OutputType.HybridOutput)
        {
          string message = "Variable VNTR for volume {0} could not be calculated.  There are no volumes in a hybrid publication.";
          message = string.Format(message, counter.PubNode.Volume.Name);
          logger.Write(message, MessageSeverity.Warning, string.Empty);
          return pubOptions.NoValueStamp;
        }

        IVolume volume = counter.PubNode.Volume;

        if (volume == null)
        {
          logger.Write("There was an error retrieving Publisher variable volume node title range. Volume cannot be null.", MessageSeverity.Warning, string.Empty);
          return pub.PubOptions.NoValueStamp;
        }

        string firstReadyNodeName = volume.StartNode.Name;
        string lastReadyNodeName = volume.EndNode.Name;

        // A name that is null or empty on both ends gives the stamp alone. If only one end is
        // missing, the stamp stands in for that end, so start "A" with an empty end gives "A to "
        // followed by the stamp. The else-if never leaves both sides replaced, because that case
        // has already returned.
        if (StringHelper.IsNullOrEmpty(firstReadyNodeName, false) && StringHelper.IsNullOrEmpty(lastReadyNodeName, false))
          return pub.PubOptions.NoValueStamp;
        else
        {
          if (StringHelper.IsNullOrEmpty(firstReadyNodeName, false))
          {
            firstReadyNodeName = pub.PubOptions.NoValueStamp;
          }
          else if (StringHelper.IsNullOrEmpty(lastReadyNodeName, false))
          {
            lastReadyNodeName = pub.PubOptions.NoValueStamp;
          }
        }

		    // Looks up the join definition by type and takes the first match. If the entry is not
		    // a JoinVariableDefinition, join is null and the result stays empty.
		    JoinVariableDefinition join = _definitions.GetWithType(typeof(JoinVariableDefinition))[0] as JoinVariableDefinition;
        string result = string.Empty;
		    if (join != null)
		    {
			    // The two names are passed in start-then-end order, so the range always reads from
			    // first to last.
			    result = join.Join(matchValues, " to ", new string[] { firstReadyNodeName, lastReadyNodeName });
		    }

		    return result;			
      }
      catch (Exception ex)
      {
        logger.Write("There was an error retrieving Publisher variable volume node title range.", ex, MessageSeverity.Warning, string.Empty);
        return pub.PubOptions.NoValueStamp;
      }
    }

    /// <summary>
    /// Does the same as the page-counter overload, but the caller supplies the volume. There is no
    /// null check on vol here, so a null volume throws and ends in the catch, which returns the
    /// stamp.
    /// </summary>
    [PubVariableEvaluationMethod]
    private string Eval(Hashtable matchValues, IVolume vol, IPublication pub, ILog logger)
    {
      try
      {
        IPubOptions pubOptions = pub.PubOptions;

        if (pubOptions.OutputType == OutputType.HybridOutput)
        {
          string message = "Variable VNTR for volume {0} could not be calculated.  There are no volumes in a hybrid publication.";
          message = string.Format(message, vol.Name);
          logger.Warn(message);
          return pubOptions.NoValueStamp;
        }

        string firstReadyNodeName = vol.StartNode.Name;
        string lastReadyNodeName = vol.EndNode.Name;

        if (StringHelper.IsNullOrEmpty( firstReadyNodeName, false) && StringHelper.IsNullOrEmpty(lastReadyNodeName, false))
          return pub.PubOptions.NoValueStamp;
        else
        {
          if (StringHelper.IsNullOrEmpty(firstReadyNodeName, false))
          {
            firstReadyNodeName = pub.PubOptions.NoValueStamp;
          }
          else if (StringHelper.IsNullOrEmpty(lastReadyNodeName, false))
          {
            lastReadyNodeName = pub.PubOptions.NoValueStamp;
          }
        }

        JoinVariableDefinition join = _definitions.GetWithType(typeof(JoinVariableDefinition))[0] as JoinVariableDefinition;
        string result = string.Empty;
        if (join != null)
        {
          result = join.Join(matchValues, " to ", new string[] { firstReadyNodeName, lastReadyNodeName });
        }

        return result;
      }
      catch (Exception ex)
      {
        logger.Warn("There was an error retrieving Publisher variable volume node title range.", ex);
        return pub.PubOptions.NoValueStamp;
      }
    }

    #endregion
  }
}
