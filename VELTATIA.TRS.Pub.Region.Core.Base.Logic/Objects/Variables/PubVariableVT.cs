/*
 * Computes the VT variable, the name of the volume that holds a node. It needs no variable
 * definitions, so Definitions builds an empty collection. One evaluation method takes a page
 * counter and logs through ILogWriter; the other takes the node itself and logs through log4net.
 * Hybrid output, or any exception such as a node with no volume, returns the publication's
 * NoValueStamp.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
  public class PubVariableVT : PubVariable
  {
    #region Constructor

    public PubVariableVT() : base() { }

    #endregion

    #region Overrides

    public override System.Collections.CollectionBase Definitions
    {
      get
      {
        // Built empty and only once, so that callers listing definitions get an empty collection
        // rather than null.
        if (_definitions == null)
        {
          _definitions = new VariableDefinitionCollection(this);
        }

        return this._definitions;
      }
    }

    public override string Identifier
    {
      get { return "VT"; }
    }

    public override string LongTitle
    {
      get { return "Volume Title"; }
    }

    public override bool IsHybridVariable
    {
      get { return false; }
    }

    public override bool IsTabVariable
    {
      get { return true; }
    }

    public override bool IsAutoNumberingVariable
    {
      get { return true; }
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
        if (HasNoValue(counter))
          return pub.PubOptions.NoValueStamp;

        // A node without a volume throws here. The catch logs that node's name and returns the
        // stamp.
        return counter.PubNode.Volume.Name;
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
        //add hybrid changes: no value stamp when hybrid publisher
        if (HasNoValue(node))
          return pub.PubOptions.NoValueStamp;

        // Has the same result rules as the page-counter overload, but starts from the node
        // directly.
        return node.Volume.Name;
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
    /// Only the output type decides whether the stamp is used. Volume name lookups are allowed on
    /// any node type.
    /// </summary>
    private bool HasNoValue(IPageCounter counter)
    {
      IPubNode PubNode = counter.PubNode;

      if (PubNode.Publication.OutputType == OutputType.HybridOutput)
        return true;
      else
        return false;
    }

    private bool HasNoValue(IPublication pub)
    {
      if (pub.OutputType == OutputType.HybridOutput)
        return true;
      else
        return false;
    }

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
