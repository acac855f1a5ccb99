/*
 * Holds the prefixes and namespace URIs for WordML 2003, its auxiliary hint namespace and Open XML
 * 2007. It also owns the WordMLDocument wrapper built for the XML being processed.
 */
using System;
using System.Xml;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.Common.FirstDoc.Services;
using Unity;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
public class WordXmlProcessor
{
public WordMLDocument CurrentDocument { get; set; } = null;
[Dependency]
public Func<WordMLDocument> CreateWordMLDocument { get; set; }
/// <summary>
/// Needs CreateWordMLDocument injected by Unity; each call replaces CurrentDocument with a new
/// wrapper over the given XmlDocument.
/// </summary>
public void InitializeWordXmlProcessor(XmlDocument wordMlDocument)
{
CurrentDocument = CreateWordMLDocument();
CurrentDocument.InitializeWordMLDocument(wordMlDocument);
}

/// <summary>
/// This is the attribute name used to declare the w prefix, not a namespace URI.
/// </summary>
public string WordNamepspacePrefix { get; } = "xmlns:w";

public string WordMl2003Namespace { get; } = @"http://schemas.microsoft.com/office/word/2003/wordml";

public string OpenXml2007Namespace { get; } = @"http://schemas.openxmlformats.org/wordprocessingml/2006/main";

public string WordAuxNamespace { get; } = @"http://schemas.microsoft.com/office/word/2003/auxHint";

public string WnsPref { get; } = "w";

public string AuxNsPref { get; } = "wx";
}
}
