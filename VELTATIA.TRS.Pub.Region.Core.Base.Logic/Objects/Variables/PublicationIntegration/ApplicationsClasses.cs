using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.PublicationIntegration
{
  /// <summary>
  /// Application
  /// </summary>
  public class Application
  {
    public bool Visible { get; set; } = true;
    /// <summary>
    /// Application name
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// Application id
    /// </summary>
    public string Id { get; set; }
    /// <summary>
    /// Application description
    /// </summary>
    public string Description { get; set; }
    public bool IsApplication { get; set; } = true;
    /// <summary>
    /// The list is created up front so that callers can add children without checking for null.
    /// </summary>
    public List<Submission> Children { get; set; } = new List<Submission>();

  }

  /// <summary>
  /// Metadata name of a submission.
  /// </summary>
  public class MetaDataName
  {
    /// <summary>
    /// MetaDataName name
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// MetaDataName id
    /// </summary>
    public string Id { get; set; }
    public string ApplicationId { get; set; }
    public string ApplicationName { get; set; }

    public string SubmissionId { get; set; }
    public string SubmissionName { get; set; }
    public bool IsRegional { get; set; }
    public bool Visible { get; set; } = true;
    public bool IsMetaDataName { get; set; } = true;

  }

  /// <summary>
  /// Pairs a publication with an integer result code. This class gives the code no meaning of its
  /// own.
  /// </summary>
  public class PublicationResultType
  {
    public IPublication DataFromServer { get; set; }

    public int ResultType { get; set; }
  }

  /// <summary>
  /// Submission.
  /// </summary>
  public class Submission
  {
    /// <summary>
    /// Submission name
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// Submission id
    /// </summary>
    public string Id { get; set; }
    public string ApplicationId { get; set; }
    public bool Visible { get; set; } = true;
    public bool IsSubmission { get; set; } = true;
    public List<MetaDataName> Children { get; set; } = new List<MetaDataName>();

  }

  /// <summary>
  /// A node in a tree whose children are of the same type. The Children list starts empty.
  /// </summary>
  public class SubSummary
  {
    public string Name { get; set; }
    public string Id { get; set; }

    public SubSummary()
    {
    }

    public bool Visible { get; set; } = true;

    public List<SubSummary> Children { get; set; } = new List<SubSummary>();


  }
  /// <summary>
  /// Name of Applications.
  /// </summary>
  public class Applications
  {
    /// <summary>
    /// List of Application.
    /// </summary>
    public List<Application> ListApplication { get; set; } = new List<Application>();

  }
  /// <summary>
  /// Name of TreeApplication.
  /// </summary>
  public class TreeApplication
  {
    /// <summary>
    /// Lowercase property name, kept as it is.
    /// </summary>
    public string type { get; set; }

    public Applications ListApplication { get; set; } = new Applications();
  }
}
