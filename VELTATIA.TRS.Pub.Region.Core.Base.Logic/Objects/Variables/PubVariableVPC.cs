/*
 * Computes the VPC variable: the page count of the volume that holds the counter's node, passed
 * through NumberFormatVariableDefinition. Counts kept by the shared page counter singleton, keyed
 * by volume ID, win over the volume's own PageCount. Hybrid output, or any exception, returns the
 * publication's NoValueStamp.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
  public class PubVariableVPC : PubVariable
  {
    #region Constructor

    public PubVariableVPC() : base()
    {
    }

    #endregion

    #region Overrides

    public override System.Collections.CollectionBase Definitions
    {
      get
      {
        // Builds the collection once, holding one NumberFormatVariableDefinition. Eval reads the
        // _definitions field, so this getter must have run before evaluation.
        if (this._definitions == null)
        {
          _definitions = new VariableDefinitionCollection(this);
          _definitions.Add(new NumberFormatVariableDefinition());
        }

        return this._definitions;
      }
    }

    public override string Identifier
    {
      get { return "VPC"; }
    }

    public override string LongTitle
    {
      get { return "Volume Page Count"; }
    }

    public override bool IsPageVariable
    {
      get { return true; }
    }

    public override bool IsDmsVariable
    {
      get { return false; }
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
        if (HasNoValue(counter))
          return pub.PubOptions.NoValueStamp;

        long volumeId = counter.PubNode.Volume.ID;
        string result = string.Empty;

        // A count stored in the singleton for this volume is used first. For example, if
        // VolumePageCounts maps ID 7 to 120, the result is "120" whatever Volume.PageCount holds.
        // A null map or a missing key falls back to the volume's own count.
        IPageCounterSingleton singleton = GetPageCounterSingleton();
        if (singleton.VolumePageCounts != null && singleton.VolumePageCounts.ContainsKey(volumeId))
        {
          result = System.Convert.ToString(singleton.VolumePageCounts[volumeId]);
        }
        else
        {
          result = System.Convert.ToString(counter.PubNode.Volume.PageCount);
        }

        VariableDefinitionCollection definitions = _definitions as VariableDefinitionCollection;
        // Takes the first definition of the number-format type. If the collection was not built,
        // this throws and the catch returns the stamp.
        NumberFormatVariableDefinition nfvd = definitions.GetWithType(typeof(NumberFormatVariableDefinition))[0] as NumberFormatVariableDefinition;
        result = nfvd.FormatNumber(matchValues, result, counter.PubNode, logger);

        return result;
      }
      catch (Exception e)
      {
        // The message names the counter's node so the failing page can be found in the log.
        string message = "There was an error retrieving Publisher variable volume ";
        message += "page count for node {0}";
        message = string.Format(message, counter.PubNode.Name);
        logger.Write(message, e, MessageSeverity.Warning, string.Empty);

        return pub.PubOptions.NoValueStamp;
      }
    }

    /// <summary>
    /// Only the output type is tested here. Page counts are still given for separators, covers and
    /// similar nodes.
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
