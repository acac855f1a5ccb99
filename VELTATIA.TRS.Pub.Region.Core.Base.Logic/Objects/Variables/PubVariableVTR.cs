/*
 * Computes the VTR variable: the name of a node's volume joined with the name of its last child's
 * volume, as in "Vol 1 - Vol 3". Definitions builds, on first read, one JoinVariableDefinition,
 * which can swap the default " - " separator for a value from matchValues. A node without children
 * gives its own volume name alone. Hybrid output, or any exception, returns the publication's
 * NoValueStamp. The node-based overload also returns the stamp for a null node or volume.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.VariableDefinitions;
using log4net;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
  public class PubVariableVTR : PubVariable
  {
    #region Overrides

    public override System.Collections.CollectionBase Definitions
    {
      get
      {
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
      get { return "VTR"; }
    }

    public override string LongTitle
    {
      get { return "Volume Title Range"; }
    }

    public override bool IsHybridVariable
    {
      get { return false; }
    }

    /// <summary>
    /// Evaluation method.
    /// </summary>
    /// <param name="matchValues">MatchValues</param>
    /// <param name="counter">IPageCounter</param>
    /// <param name="pub">Publication</param>
    /// <param name="logger">logger</param>
    /// <returns></returns>
    [PubVariableEvaluationMethod]
    private string Eval(Hashtable matchValues, IPageCounter counter, IPublication pub, ILogWriter logger)
    {
      try
      {
        //add hybrid changes: no value stamp when hybrid publisher
        if (HasNoValue(counter.PubNode))
          return pub.PubOptions.NoValueStamp;

        string firstNode = counter.PubNode.Volume.Name;
        string lastNode = null;

        // Only the last child is looked at, not deeper descendants. A child in the same volume
        // still produces a range such as "Vol 1 - Vol 1".
        if (counter.PubNode.ChildNodes != null && counter.PubNode.ChildNodes.Count > 0)
        {
          lastNode = counter.PubNode.LastChildNode.Volume.Name;
        }

        // lastNode stays null only when there are no children, so one name comes back without
        // going through Join.
        if (lastNode == null)
        {
          return firstNode.ToString();
        }
        else
        {
          VariableDefinitionCollection definitions = _definitions as VariableDefinitionCollection;
          // Needs _definitions to have been built through Definitions. A null there throws and
          // ends in the catch, which returns the stamp.
          JoinVariableDefinition jvd = definitions.GetWithType(typeof(JoinVariableDefinition))[0] as JoinVariableDefinition;
          return jvd.Join(matchValues, " - ", new string[] { firstNode, lastNode });
        }
      }
      catch (Exception e)
      {
        string message = "There was an error retrieving Publisher variable volume ";
        message += "title for node {0}";
        message = string.Format(message, counter.PubNode.Name);
        logger.Write(message, e, MessageSeverity.Warning, string.Empty);

        return pub.PubOptions.NoValueStamp;
      }
    }

    [PubVariableEvaluationMethod]
    private string Eval(Hashtable matchValues, IPubNode node, IPublication pub, ILog logger)
    {
      try
      {
        // Unlike the page-counter overload, a missing node or volume is caught here and gives the
        // stamp before any name is read.
        if (node == null || node.Volume == null || HasNoValue(node))
          return pub.PubOptions.NoValueStamp;

        string firstNode = node.Volume.Name;
        string lastNode = null;

        if (node.ChildNodes != null && node.ChildNodes.Count > 0)
        {
          lastNode = node.LastChildNode.Volume.Name;
        }

        if (lastNode == null)
        {
          return firstNode.ToString();
        }
        else
        {
          VariableDefinitionCollection definitions = _definitions as VariableDefinitionCollection;
          JoinVariableDefinition jvd = definitions.GetWithType(typeof(JoinVariableDefinition))[0] as JoinVariableDefinition;
          return jvd.Join(matchValues, " - ", new string[] { firstNode, lastNode });
        }
      }
      catch (Exception e)
      {
        string message = "There was an error retrieving Publisher variable volume ";
        message += "title for node {0}";
        message = string.Format(message, node.Name);
        logger.Warn(message, e);

        return pub.PubOptions.NoValueStamp;
      }
    }

    /// <summary>
    /// Returns true only for hybrid output.
    /// </summary>
    private bool HasNoValue(IPubNode node)
    {
      if (node.Publication.OutputType == OutputType.HybridOutput)
        return true;
      else
        return false;
    }

    #endregion
  }
}
