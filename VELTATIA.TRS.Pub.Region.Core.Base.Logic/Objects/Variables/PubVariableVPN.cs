/*
 * Computes the VPN variable: a page's number within its volume, worked out as the counter's
 * VolumePageNum plus pageNumber minus DocPageOffset and then number-formatted.
 * HasNoValue(IPageCounter) picks out pages that get the publication's NoValueStamp instead. These
 * are hybrid output, separators, cover, node-cover and TOC pages not counted as pages, document
 * nodes without a document, and counters with no document pages. An OutlineNode can escape the
 * stamp when SectionNodesAdoptNextDocPagination is set, by borrowing the counter of its
 * NextNodeForNodeCover from the PageCounterMap. Any exception is logged and gives the stamp.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables
{
  public class PubVariableVPN : PubVariable
  {
    public PubVariableVPN() : base() { }

    public override System.Collections.CollectionBase Definitions
    {
      get
      {
        if (_definitions == null)
        {
          _definitions = new VariableDefinitionCollection(this);
          _definitions.Add(new NumberFormatVariableDefinition());
        }

        return _definitions;
      }
    }

    public override string Identifier
    {
      get { return "VPN"; }
    }

    public override string LongTitle
    {
      get { return "Volume Page Number"; }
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
    /// <param name="pageNumber">Page Number</param>
    /// <param name="logger">logger</param>
    /// <returns></returns>
    [PubVariableEvaluationMethod]
    private string Eval(Hashtable matchValues, IPageCounter counter, IPublication pub, int pageNumber, ILogWriter logger)
    {
      try
      {
        //add hybrid changes: no value stamp when hybrid publisher
        if (HasNoValue(counter))
        {
          // Borrowing pagination needs all of these: the node must be an OutlineNode, the option
          // must be on, a next node must exist, and the map must be a PageCounterMap. If any one
          // fails, the stamp is returned.
          if ((counter.PubNode as OutlineNode != null) && (pub.PubOptions.SectionNodesAdoptNextDocPagination)
            && ((counter.PubNode as OutlineNode).NextNodeForNodeCover != null)
            && (counter.PageCounterMap as PageCounterMap != null))
          {
            IPageCounter nextCounter = (counter.PageCounterMap as PageCounterMap)[(counter.PubNode as OutlineNode).NextNodeForNodeCover.ID];
            if (nextCounter != null)
            {
              counter = nextCounter;
              // When the borrowed node is a document, numbering starts from that document's
              // StartPage, raised to at least 1. So a StartPage of 0 gives pageNumber 1.
              if ((counter.PubNode as DocumentNode != null) && (pub.PubOptions.SectionNodesAdoptNextDocPagination))
              {
                pageNumber = Math.Max(counter.PubNode.Document.StartPage, 1);
              }
            }
            else
              return pub.PubOptions.NoValueStamp;
          }
          else
          {
            return pub.PubOptions.NoValueStamp;
          }
        }

        // For example, with VolumePageNum 10, pageNumber 3 and DocPageOffset 1, the result is
        // "12". When a counter was borrowed, all three values come from that borrowed counter.
        string result = System.Convert.ToString(counter.VolumePageNum + pageNumber - counter.DocPageOffset);
        VariableDefinitionCollection definitions = _definitions as VariableDefinitionCollection;
        NumberFormatVariableDefinition nfvd = definitions.GetWithType(typeof(NumberFormatVariableDefinition))[0] as NumberFormatVariableDefinition;

        // If no number-format definition is found, the raw number is returned unformatted.
        if (nfvd != null)
          result = nfvd.FormatNumber(matchValues, result, counter.PubNode, logger);

        return result;
      }
      catch (Exception e)
      {
        string message = "There was an error retrieving Publisher variable volume ";
        message += "page number for node {0}";
        message = string.Format(message, counter.PubNode.Name);
        logger.Write(message, e, MessageSeverity.Warning, string.Empty);

        return pub.PubOptions.NoValueStamp;
      }
    }

    /// <summary>
    /// Returns true if there needs to be a no value stamp.
    /// </summary>
    /// <param name="counter">IPageCounter</param>
    /// <returns></returns>
    private bool HasNoValue(IPageCounter counter)
    {
      // The checks run in order and the first match wins. The last check makes a counter with zero
      // or negative DocPageCount return the stamp, even for an ordinary document.
      IPubNode PubNode = counter.PubNode;

      if (PubNode.Publication.OutputType == OutputType.HybridOutput)
        return true;
      else if (PubNode.NodeType == NodeType.SeparatorNode)
        return true;
      else if (PubNode.NodeType == NodeType.CoverPageNode && !PubNode.Publication.CoverPage.CountAsPage)
        return true;
      else if (PubNode as NodeCoverPageNode != null && PubNode.NodeType == NodeType.NodeCoverPageNode && !(PubNode as NodeCoverPageNode).CountAsPage)
        return true;
      else if (PubNode.NodeType == NodeType.TOCNode && !PubNode.Publication.PubOptions.CountTablePage)
        return true;
      else if (PubNode.NodeType == NodeType.DocumentNode && PubNode.GetDocument() == null)
        return true;
      else if (!(counter.DocPageCount > 0))
        return true;

      return false;
    }

    /// <summary>
    /// Returns true if there needs to be a no value stamp.
    /// </summary>
    /// <param name="pub">IPublication</param>
    /// <returns></returns>
    private bool HasNoValue(IPublication pub)
    {
      if (pub.OutputType == OutputType.HybridOutput)
        return true;
      else
        return false;
    }

    /// <summary>
    /// Returns true if there needs to be a no value stamp.
    /// </summary>
    /// <param name="node">IPubNode</param>
    /// <returns></returns>
    private bool HasNoValue(IPubNode node)
    {
      // Runs the same checks as the counter overload except the DocPageCount test, because a bare
      // node has no counter. It also drops the type guard, so it relies on NodeType matching the
      // class.
      if (node.Publication.OutputType == OutputType.HybridOutput)
        return true;
      else if (node.NodeType == NodeType.SeparatorNode)
        return true;
      else if (node.NodeType == NodeType.CoverPageNode && !node.Publication.CoverPage.CountAsPage)
        return true;
      else if (node.NodeType == NodeType.NodeCoverPageNode && !(node as NodeCoverPageNode).CountAsPage)
        return true;
      else if (node.NodeType == NodeType.TOCNode && !node.Publication.PubOptions.CountTablePage)
        return true;
      else if (node.NodeType == NodeType.DocumentNode && node.GetDocument() == null)
        return true;

      return false;
    }
  }
}
