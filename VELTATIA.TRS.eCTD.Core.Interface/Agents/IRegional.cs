/*
 * Ties a regional name to a template node and the submission it belongs to; ILeaf.Validate takes
 * one of these.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;

namespace VELTATIA.TRS.eCTD.Core.Interface.Agents
{
    public interface IRegional
    {
        ISubmissionBase Submission { get; }
        INode Node { get; }
        string RegionalName { get; }
    }
}
