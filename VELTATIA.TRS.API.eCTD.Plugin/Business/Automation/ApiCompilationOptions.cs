/*
 * Copies job settings from request option objects onto an IAutoXPJobOptions target, where most
 * settings arrive as strings such as "Yes", "No" or free text. For compilation,
 * CompilationJobOptions hands each option group to AutoXPJobOptionsConverter.Convert, which
 * reflects over the group's own public properties, renames them through a fixed map and assigns
 * the target's properties, with special handling for the module bitmask, DMS version, attributes,
 * destination path and PDF display values. For publishing, PublishingJobOptions and CtdOptions
 * pass each group to PublishingJobOptionsConverter, which calls SetPublishingOption by name,
 * optionally qualified by a container name, while PublicationOptions calls SetPublicationOption
 * directly. Empty values, and boolean text other than Yes or No, leave the target untouched.
 * AutoBuildException carries an error as a message key plus parameters.
 */
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Main.Base;
using VELTATIA.TRS.Job.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Automation
{
    /// <summary>
    /// Exception that describes its error only through MessageKey and MessageParams; the base
    /// Exception is built without a message, so Message keeps its default text.
    /// </summary>
    public class AutoBuildException : Exception
    {
        public AutoBuildException(string MessageKey, params string[] MessageParams)
        {
            this.MessageKey = MessageKey;
            this.MessageParams = MessageParams;
        }
        public string MessageKey { get; private set; }
        public string[] MessageParams { get; private set; }
    }
    public class CompilationJobOptions
    {
        public CompileOptions CompileOptions { get; set; }
        public DmsOptions DmsOptions { get; set; }
        public PdfOptions PdfOptions { get; set; }
        public string CompilationCluster { get; set; }
        /// <summary>
        /// Fills the target from the three option groups in turn, then applies the config flag and
        /// the cluster name. CompileOptions, DmsOptions and PdfOptions must all be non-null, since
        /// each is dereferenced without a check.
        /// </summary>
        public void toAutoXPJobOptions(IAutoXPJobOptions autoXPJobOptions, CompileJobViewModel compileJobViewModel)
        {
            CompileOptions.toAutoXPJobOptions(autoXPJobOptions, compileJobViewModel);
            DmsOptions.toAutoXPJobOptions(autoXPJobOptions, compileJobViewModel);
            PdfOptions.toAutoXPJobOptions(autoXPJobOptions, compileJobViewModel);
            // The app setting is read through ConvertHelper, and its negation is what is stored,
            // so a setting that converts to true leaves IgnoreLeafPDFVersion false.
            bool ignoreLeafPdfVersionFlag = new ConvertHelper().ToBoolean(ConfigurationManager.AppSettings["Leaf.CompiledPDFVersion.Change"]);
            autoXPJobOptions.IgnoreLeafPDFVersion = !ignoreLeafPdfVersionFlag;
            // Assigned directly here rather than through the converter map.
            autoXPJobOptions.CompilationClusterName = CompilationCluster;
        }
    }

    #region CompilationJobOptionsConverter
    public class AutoXPJobOptionsConverter
    {
        /// <summary>
        /// Copies the public properties declared on fromObj's own runtime type onto toObj, so the
        /// same method serves CompileOptions, DmsOptions, PdfProperty, LinkBookmarkCreation and
        /// LinkBookmarkProperty. A source property with no entry in the map below is skipped
        /// silently, so a new option needs a map entry before it reaches the target.
        /// </summary>
        public static void Convert(object fromObj, IAutoXPJobOptions toObj, CompileJobViewModel compileJobViewModel)
        {
            var props = fromObj.GetType().GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);

            // Keys are source property names and values are target property names. The lookup at
            // 101 ignores case, and the switch below chooses its handling by the target name. The
            // dictionary is rebuilt on every call.
            var propertyMap = new Dictionary<string, string>
            {

                // compile options
                { "CompileLockedM1", "Compile" },
                { "UpdateMD5Checksums", "UpdateChecksum" },
                { "CreateNodeExtensions", "NodeExtension" },
                { "UpdateElnerenInvalidReferences", "ValidateElneren" },
                { "SkipCompilationForPreviouslyCompiledLeaf", "IncrementalCompilation" },
                { "SkipCompilationForDraftVersion", "SkipDraftVersion" },
                { "OnlyUpdateXMLAndLeafStatus", "SetCompiledForAllLocked" },
                { "DeleteFilesAndFoldersBeforeCompiling", "DeleteBeforeCompile" },
                { "DeleteExtraFilesAfterCompiling", "DeleteExtraFiles" },
                { "IncludeApplicantPart", "IncludeAPPart" },
                { "IncludeRestrictedPart", "IncludeRPPart" },
                { "DonotUpdateRegionalXmlFile", "SkipRegional" },
                { "ExcludePdfBinaries", "ExcludePdfBinaries" },

                // dms options
                { "CompileOutputLocation", "Destination" },
                { "ApplyDocumentType", "ApplyDocumentType" },
                { "TargetDocumentType", "TargetDocumentType" },
                { "TargetVersion", "TargetVersion" },
                { "ImportAttributes", "ImportAttributes" },
                { "CustomAttributes", "CustomAttributes" },

                // pdf options
                { "OptimizePdf", "OptimizePdf" },
                { "PdfInitialViewTab", "PDFInitialShow" },
                { "PdfPageLayout", "PDFInitialPageLayout" },
                { "PdfMagnification", "PDFInitialMagnification" },
                { "PdfVersion", "CompiledPDFVersion" },
                { "IncludeWebLinks", "IncludeWebLinks" },
                { "IncludeWebBookmarks", "IncludeWebBookmarks" },
                { "CreateVirtualLinks", "CreateLinks" },
                { "CreateVirtualBookmarks", "CreateBookmarks" },
                { "KeepPlaceholderLinks", "KeepPlaceholderLinks" },
                { "PdfResolveDuplicateLinks", "PDFResolveDuplicateLinks" },
                { "PdfDuplicateLinkResolutionType", "PDFDuplicateLinkResolutionType" },
                { "PdfDuplicationCheckMargin", "PDFDuplicationCheckMargin" },
                { "PdfLinkMagnification", "PDFLinkMagnification" },
                { "PdfLinkTextColor", "PDFLinkTextColor" },
                { "PdfBookmarkExpandLevel", "PDFBookmarkExpandLevel" },

                // higher level options
                { "CompilationCluster", "CompilationClusterName" },
            };
            foreach (var prop in props)
            {
                if (propertyMap.ContainsKey(prop.Name))
                {
                    var propName = propertyMap[prop.Name];
                    // May be null when the target type has no property of that name. The special
                    // cases above the default branch set their target members directly instead of
                    // through this property.
                    var destProp = toObj.GetType().GetProperty(propName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                    switch (propName)
                    {
                        // Triggered by the presence of CompileLockedM1 on the source, whatever its
                        // value. The mask is built from all ten locked and unlocked flags at once,
                        // so the other flags need no map entries.
                        case "Compile":
                            toObj.CompileDocuments = GetCompileDocuments(fromObj as CompileOptions);
                            break;

                        case "TargetVersion":
                            // An empty TargetVersion falls back to "Same". The name is parsed
                            // case-insensitively, and Enum.Parse throws for a name that is not a
                            // member of NextVersion.
                            toObj.TargetVersion = (VELTATIA.TRS.WCF.DMS.Domain.NextVersion)Enum.Parse(typeof(VELTATIA.TRS.WCF.DMS.Domain.NextVersion), string.IsNullOrEmpty((fromObj as DmsOptions).TargetVersion) ? "Same" : (fromObj as DmsOptions).TargetVersion, true);
                            break;

                        // A null CustomAttributes array still assigns an empty Hashtable, so
                        // earlier custom attributes on the target are replaced. Hashtable.Add
                        // throws on a duplicate or null DmsAttribute key.
                        case "CustomAttributes":
                            var dmsOptions = fromObj as DmsOptions;
                            var dicAttributes = new Hashtable();

                            if (dmsOptions.CustomAttributes != null)
                            {
                                foreach (var attribute in dmsOptions.CustomAttributes)
                                {
                                    dicAttributes.Add(attribute.DmsAttribute, attribute.Value);
                                }
                            }

                            toObj.CustomAttributes = dicAttributes;
                            break;
                        case "Destination":
                            var destination = (fromObj as DmsOptions).CompileOutputLocation;
                            // The continue moves on to the next source property, so an empty
                            // output location leaves the target's Destination as it was.
                            if (string.IsNullOrEmpty(destination)) continue;
                            else
                            {
                                // Any leading run of backslashes becomes exactly two, giving a
                                // UNC-style prefix: "\srv\share" and "\\\srv\share" both become
                                // "\\srv\share". The path is trimmed first, so leading spaces do
                                // not block the match.
                                toObj.Destination = Regex.Replace(destination.Trim(), @"^\\+", @"\\");
                                toObj.Destination = TranslateSharePointPath(toObj.Destination);
                            }
                            break;
                        case "PDFLinkTextColor":
                        case "PDFInitialShow":
                        case "PDFInitialPageLayout":
                        case "PDFLinkMagnification":
                        case "PDFInitialMagnification":
                        case "PDFDuplicateLinkResolutionType":
                        case "PDFBookmarkExpandLevel":
                            // These display options map null or empty text to the literal
                            // "Default"; any other value is copied unchanged.
                            destProp.SetValue(toObj, string.IsNullOrEmpty(prop.GetValue(fromObj) as string) ? "Default" : prop.GetValue(fromObj));
                            break;
                        default:
                            {
                                // For boolean targets, only "Yes" or "No" (in any case) set true
                                // or false. Any other text, including empty, leaves the target
                                // value unchanged.
                                if (destProp.PropertyType.Name == typeof(bool).Name)
                                {
                                    if (destProp != null)
                                    {
                                        if (string.Equals(prop.GetValue(fromObj) as string, "Yes", StringComparison.OrdinalIgnoreCase))
                                        {
                                            destProp.SetValue(toObj, true);
                                        }
                                        else if (string.Equals(prop.GetValue(fromObj) as string, "No", StringComparison.OrdinalIgnoreCase))
                                        {
                                            destProp.SetValue(toObj, false);
                                        }
                                    }
                                }
                                else
                                {
                                    // Non-boolean targets receive the source value as is, and only
                                    // when it is a non-empty string.
                                    if (destProp != null && !string.IsNullOrEmpty(prop.GetValue(fromObj) as string))
                                    {
                                        destProp.SetValue(toObj, prop.GetValue(fromObj));
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Rewrites paths that begin with "SharePoint\" (case-insensitive) so that they begin with
        /// "SharePoint2013\" instead. For example, "sharepoint\Site\Docs" becomes
        /// "SharePoint2013\Site\Docs". Replace rewrites every occurrence, not just the prefix. A
        /// path that starts with backslashes, as produced at 132, does not match and is returned
        /// unchanged.
        /// </summary>
        public static string TranslateSharePointPath(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                var oldPath = "SharePoint\\";
                if (path.StartsWith(oldPath, StringComparison.CurrentCultureIgnoreCase))
                {
                    return path.Replace(oldPath, "SharePoint2013\\", StringComparison.CurrentCultureIgnoreCase);
                }
            }

            return path;
        }
        /// <summary>
        /// Builds a bitmask from the ten Yes/No flags: locked M1 to M5 set bits 0 to 4 (0x0001 to
        /// 0x0010), and unlocked M1 to M5 set bits 8 to 12 (0x0100 to 0x1000). For example, locked
        /// M1 and M3 plus unlocked M2 give 0x0001 | 0x0004 | 0x0200 = 0x0205. Any value other than
        /// "Yes" leaves its bit clear, so all-empty input yields 0.
        /// </summary>
        public static uint GetCompileDocuments(CompileOptions compileOptions)
        {
            uint compileDocs = 0;
            if (string.Equals(compileOptions.CompileLockedM1, "Yes", StringComparison.OrdinalIgnoreCase))
            {
                compileDocs |= 0x0001;
            }
            if (string.Equals(compileOptions.CompileLockedM2, "Yes", StringComparison.OrdinalIgnoreCase))
            {
                compileDocs |= 0x0002;
            }
            if (string.Equals(compileOptions.CompileLockedM3, "Yes", StringComparison.OrdinalIgnoreCase))
            {
                compileDocs |= 0x0004;
            }
            if (string.Equals(compileOptions.CompileLockedM4, "Yes", StringComparison.OrdinalIgnoreCase))
            {
                compileDocs |= 0x0008;
            }
            if (string.Equals(compileOptions.CompileLockedM5, "Yes", StringComparison.OrdinalIgnoreCase))
            {
                compileDocs |= 0x0010;
            }
            if (string.Equals(compileOptions.CompileUnlockedM1, "Yes", StringComparison.OrdinalIgnoreCase))
            {
                compileDocs |= 0x0100;
            }
            if (string.Equals(compileOptions.CompileUnlockedM2, "Yes", StringComparison.OrdinalIgnoreCase))
            {
                compileDocs |= 0x0200;
            }
            if (string.Equals(compileOptions.CompileUnlockedM3, "Yes", StringComparison.OrdinalIgnoreCase))
            {
                compileDocs |= 0x0400;
            }
            if (string.Equals(compileOptions.CompileUnlockedM4, "Yes", StringComparison.OrdinalIgnoreCase))
            {
                compileDocs |= 0x0800;
            }
            if (string.Equals(compileOptions.CompileUnlockedM5, "Yes", StringComparison.OrdinalIgnoreCase))
            {
                compileDocs |= 0x1000;
            }

            return compileDocs;
        }
    }
    #endregion

    /// <summary>
    /// Compile Options
    /// </summary>
    public class CompileOptions
    {
        /// <summary>
        /// Each flag is a Yes/No string. The ten CompileLocked/CompileUnlocked flags are read
        /// together by GetCompileDocuments rather than copied one by one.
        /// </summary>
        public string CompileLockedM1 { get; set; }
        public string CompileLockedM2 { get; set; }
        public string CompileLockedM3 { get; set; }
        public string CompileLockedM4 { get; set; }
        public string CompileLockedM5 { get; set; }
        public string CompileUnlockedM1 { get; set; }
        public string CompileUnlockedM2 { get; set; }
        public string CompileUnlockedM3 { get; set; }
        public string CompileUnlockedM4 { get; set; }
        public string CompileUnlockedM5 { get; set; }
        public string CompileASMFDocuments { get; set; }
        public string IncludeApplicantPart { get; set; }
        public string IncludeRestrictedPart { get; set; }
        public string CreateNodeExtensions { get; set; }
        public string UpdateElnerenInvalidReferences { get; set; }
        public string SkipCompilationForPreviouslyCompiledLeaf { get; set; }
        public string SkipCompilationForDraftVersion { get; set; }
        public string OnlyUpdateXMLAndLeafStatus { get; set; }
        public string DonotUpdateRegionalXmlFile { get; set; }
        public string UpdateMD5Checksums { get; set; }
        public string DeleteFilesAndFoldersBeforeCompiling { get; set; }
        public string DeleteExtraFilesAfterCompiling { get; set; }
        public string ExcludePdfBinaries { get; set; }

        /// <summary>
        /// Delegates to the shared reflection converter with this instance as the source.
        /// </summary>
        public void toAutoXPJobOptions(IAutoXPJobOptions autoXPJobOptions, CompileJobViewModel compileJobViewModel)
        {
            AutoXPJobOptionsConverter.Convert(this, autoXPJobOptions, compileJobViewModel);
        }
    }

    /// <summary>
    /// Dms Options
    /// </summary>
    public class DmsOptions
    {
        /// <summary>
        /// Passed through the destination normalization and the SharePoint path translation before
        /// it is stored on the target as Destination.
        /// </summary>
        public string CompileOutputLocation { get; set; }
        public string ApplyDocumentType { get; set; }
        public string TargetDocumentType { get; set; }
        /// <summary>
        /// Parsed into NextVersion by name; empty means "Same".
        /// </summary>
        public string TargetVersion { get; set; }
        /// <summary>
        /// Converted to a Hashtable keyed by DmsAttribute with Value as the entry.
        /// </summary>
        public CustomAttribute[] CustomAttributes { get; set; }
        public string DmsDocumentType { get; set; }
        public string DmsVersion { get; set; }
        public string ImportAttributes { get; set; }

        public void toAutoXPJobOptions(IAutoXPJobOptions autoXPJobOptions, CompileJobViewModel compileJobViewModel)
        {
            AutoXPJobOptionsConverter.Convert(this, autoXPJobOptions, compileJobViewModel);
        }
    }

    /// <summary>
    /// Custom Attribute
    /// </summary>
    public class CustomAttribute
    {
        public string DmsAttribute { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Pdf Options
    /// </summary>
    public class PdfOptions
    {
        public PdfProperty PdfProperty { get; set; }
        public LinkBookmarkCreation LinkBookmarkCreation { get; set; }
        public LinkBookmarkProperty LinkBookmarkProperty { get; set; }

        /// <summary>
        /// PdfOptions has no string properties of its own; it forwards to its three sub-groups in
        /// order, each of which must be non-null.
        /// </summary>
        public void toAutoXPJobOptions(IAutoXPJobOptions autoXPJobOptions, CompileJobViewModel compileJobViewModel)
        {
            PdfProperty.toAutoXPJobOptions(autoXPJobOptions, compileJobViewModel);
            LinkBookmarkCreation.toAutoXPJobOptions(autoXPJobOptions, compileJobViewModel);
            LinkBookmarkProperty.toAutoXPJobOptions(autoXPJobOptions, compileJobViewModel);
        }
    }

    public class PdfProperty
    {
        public string OptimizePdf { get; set; }
        public string PdfInitialViewTab { get; set; }
        public string PdfPageLayout { get; set; }
        public string PdfMagnification { get; set; }
        public string PdfVersion { get; set; }

        public void toAutoXPJobOptions(IAutoXPJobOptions autoXPJobOptions, CompileJobViewModel compileJobViewModel)
        {
            AutoXPJobOptionsConverter.Convert(this, autoXPJobOptions, compileJobViewModel);
        }
    }

    public class LinkBookmarkCreation
    {
        public string IncludeWebBookmarks { get; set; }
        public string IncludeWebLinks { get; set; }
        public string CreateVirtualBookmarks { get; set; }
        public string CreateVirtualLinks { get; set; }
        public string KeepPlaceholderLinks { get; set; }
        public string PdfResolveDuplicateLinks { get; set; }
        public string PdfDuplicateLinkResolutionType { get; set; }
        public string PdfDuplicationCheckMargin { get; set; }

        public void toAutoXPJobOptions(IAutoXPJobOptions autoXPJobOptions, CompileJobViewModel compileJobViewModel)
        {
            AutoXPJobOptionsConverter.Convert(this, autoXPJobOptions, compileJobViewModel);
        }
    }

    public class LinkBookmarkProperty
    {
        public string PdfBookmarkExpandLevel { get; set; }
        public string PdfLinkMagnification { get; set; }
        public string PdfLinkTextColor { get; set; }

        public void toAutoXPJobOptions(IAutoXPJobOptions autoXPJobOptions, CompileJobViewModel compileJobViewModel)
        {
            AutoXPJobOptionsConverter.Convert(this, autoXPJobOptions, compileJobViewModel);
        }
    }

    public class PublicationOptions
    {
        public string PublicationCategory { get; set; }
        public string PublicationProduct { get; set; }
        public string PublicationType { get; set; }
        public string PublicationName { get; set; }
        public string PublicationTemplate { get; set; }
        public string PublicationOutputLocation { get; set; }
        public string OutputType { get; set; }
        public string LeaveEmptyOutline { get; set; }
        public string PdfRenditionOnly { get; set; }
        public string NotMigrateVirtualLinksBookmark { get; set; }
        public string DocumentType { get; set; }
        public string AutoCreatePdfRenditionWhenPublishing { get; set; }
        public string PublishingVersion { get; set; }
        public string Ich { get; set; }
        public string Regional { get; set; }

        /// <summary>
        /// Walks every public property of the runtime type and skips null or empty values. Each
        /// remaining value is passed to SetPublicationOption under the property's own name, with no
        /// rename map. The names in boolPropNames accept only Yes or No, sent as "True" or "False";
        /// other text is dropped. All other values are sent as invariant-culture strings.
        /// </summary>
        public void toAutoXPJobOptions(IAutoXPJobOptions autoXPJobOptions)
        {
            var boolPropNames = new List<string> { "LeaveEmptyOutline", "PdfRenditionOnly", "NotMigrateVirtualLinksBookmark", "AutoCreatePdfRenditionWhenPublishing", "Ich", "Regional" };
            foreach (var prop in GetType().GetProperties())
            {
                if (!string.IsNullOrEmpty(prop.GetValue(this) as string))
                {
                    if (boolPropNames.Contains(prop.Name))
                    {
                        if (string.Equals(prop.GetValue(this) as string, "Yes", StringComparison.OrdinalIgnoreCase))
                        {
                            autoXPJobOptions.SetPublicationOption(prop.Name, "True");
                        }
                        else if (string.Equals(prop.GetValue(this) as string, "No", StringComparison.OrdinalIgnoreCase))
                        {
                            autoXPJobOptions.SetPublicationOption(prop.Name, "False");
                        }
                    }
                    else
                    {
                        autoXPJobOptions.SetPublicationOption(prop.Name, Convert.ToString(prop.GetValue(this), System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }
        }
    }

    #region PublishingJobOptions

    public class PublishingJobOptions
    {
        public string PublishingCluster { get; set; }

        public HybridOptions HybridOptions { get; set; }
        public CtdOptions CtdOptions { get; set; }

        /// <summary>
        /// Converts its own PublishingCluster with no container, then HybridOptions qualified by
        /// "HybridOptions", then CtdOptions. The nested option objects are not strings, so the
        /// first call skips them. HybridOptions and CtdOptions must be non-null, because the
        /// converter calls GetType on its source and CtdOptions is dereferenced directly.
        /// </summary>
        public void toAutoXPJobOptions(IAutoXPJobOptions autoXPJobOptions)
        {
            PublishingJobOptionsConverter.ConvertToAutoXPJobOptions(this, autoXPJobOptions);
            PublishingJobOptionsConverter.ConvertToAutoXPJobOptions(HybridOptions, autoXPJobOptions, "HybridOptions");
            CtdOptions.toAutoXPJobOptions(autoXPJobOptions);
        }
    }

    public class HybridOptions
    {
        public string Priority { get; set; }
        public string PrefixNodeNumber { get; set; }
        public string UseShortNodeTitles { get; set; }
        public string UseOutputMapping { get; set; }
        public string ApplyAttributeMapping { get; set; }
    }

    public class CtdOptions
    {
        public string Priority { get; set; }
        public string Printer { get; set; }
        public string PrinterUnit { get; set; }
        public string ApplyAttributeMapping { get; set; }
        public string ExcludeSpecialSheets { get; set; }
        public string CreateTabDocument { get; set; }
        public string PublishTabsOnly { get; set; }
        public string PrintingMethod { get; set; }

        public PrinterOptions PrinterOptions { get; set; }


        /// <summary>
        /// The CtdOptions values are qualified by the "CtdOptions" container. PrinterOptions is
        /// converted without a container and must be non-null.
        /// </summary>
        public void toAutoXPJobOptions(IAutoXPJobOptions autoXPJobOptions)
        {
            PublishingJobOptionsConverter.ConvertToAutoXPJobOptions(this, autoXPJobOptions, "CtdOptions");
            PublishingJobOptionsConverter.ConvertToAutoXPJobOptions(PrinterOptions, autoXPJobOptions);
        }
    }

    public class PrinterOptions
    {
        public string UseAgentConfiguration { get; set; }
        public string XrxVersion { get; set; }
        public string XpifDTD { get; set; }
        public string JdfSchema { get; set; }
        public string PublicationWeight { get; set; }
        public string Drilled { get; set; }
        public string HoleType { get; set; }
        public string CoverWeight { get; set; }
        public string SlipWeight { get; set; }
        public string TabWeight { get; set; }
        public string TabWidth { get; set; }
        public string TabCut { get; set; }
        public string TabColor { get; set; }
    }


    public class PublishingJobOptionsConverter
    {
        /// <summary>
        /// Sends each non-empty string property declared on fromObj's own type to
        /// SetPublishingOption, under its mapped target name. Every such property must have a
        /// propertyMap entry, because the indexer throws KeyNotFoundException otherwise, unlike the
        /// compile converter, which skips unknown names.
        /// </summary>
        public static void ConvertToAutoXPJobOptions(object fromObj, IAutoXPJobOptions toObj, string selectedContainer = null)
        {
            var boolPropNames = new List<string> { "PrefixNodeNumber", "UseShortNodeTitles", "UseOutputMapping", "ApplyAttributeMapping", "OmitPrinterOutput", "ApplyAttributeMapping", "CreateTabDocument", "PublishTabsOnly", "UseAgentConfiguration", "Drilled" };
            var propsList = fromObj.GetType().GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);
            var propertyMapping = propsList.ToList();

            var propertyMap = new Dictionary<string, string>
            {
                { "PublishingCluster", "PublishingCluster" },
                { "Priority", "Priority" },
                { "PrefixNodeNumber", "PrefixNumber" },
                { "UseShortNodeTitles", "ShortNodeTitles" },
                { "UseOutputMapping", "OutputMapping" },
                { "ApplyAttributeMapping", "AttributeMapping" },
                { "Printer", "Printer" },
                { "PrinterUnit", "PrinterUnit" },
                { "ExcludeSpecialSheets", "ExcludeSpecialSheets" },
                { "CreateTabDocument", "PDFOnly" },
                { "PublishTabsOnly", "TabsOnly" },
                { "PrintingMethod", "Plex"},
                { "UseAgentConfiguration", "UseAgent" },
                { "XrxVersion", "XRXVersion" },
                { "XpifDTD", "XPIFDTD" },
                { "JdfSchema", "JDFSchema" },
                { "PublicationWeight", "PublicationWeight" },
                { "Drilled", "Drilled" },
                { "HoleType", "HoleType" },
                { "CoverWeight", "CoverWeight" },
                { "SlipWeight", "SlipWeight" },
                { "TabWeight", "TabWeight" },
                { "TabWidth", "TabWidth" },
                { "TabCut", "TabCut" },
                { "TabColor", "TabColor" },
            };

            foreach (var property in propertyMapping)
            {
                // Non-string properties, such as the nested option objects, and empty strings are
                // skipped entirely.
                if (string.Equals(property.PropertyType.Name, typeof(String).Name) && !string.IsNullOrEmpty(property.GetValue(fromObj) as string))
                {
                    var isDynamicValueOption = false;
                    // Only Priority and ApplyAttributeMapping carry the container name, and only
                    // when one was supplied. For example, CtdOptions.Priority "5" becomes
                    // SetPublishingOption("Priority", "5", "CtdOptions"), while Printer is sent
                    // with a null container.
                    if (string.Equals(property.Name, "Priority") || string.Equals(property.Name, "ApplyAttributeMapping"))
                    {
                        if (!string.IsNullOrEmpty(selectedContainer))
                        {
                            isDynamicValueOption = true;
                        }
                    }

                    // Boolean options send "True" for Yes and "False" for No, ignoring case. Any
                    // other text sends nothing, so the target keeps its previous setting.
                    if (boolPropNames.Contains(property.Name))
                    {
                        if (string.Equals(property.GetValue(fromObj) as string, "Yes", StringComparison.OrdinalIgnoreCase))
                        {
                            toObj.SetPublishingOption(propertyMap[property.Name], "True", isDynamicValueOption ? selectedContainer : null);
                        }
                        else if (string.Equals(property.GetValue(fromObj) as string, "No", StringComparison.OrdinalIgnoreCase))
                        {
                            toObj.SetPublishingOption(propertyMap[property.Name], "False", isDynamicValueOption ? selectedContainer : null);
                        }
                    }
                    else
                    {
                        // Non-boolean values are passed through as invariant-culture strings under
                        // the mapped name, for example PrintingMethod becomes the "Plex" option.
                        toObj.SetPublishingOption(propertyMap[property.Name], Convert.ToString(property.GetValue(fromObj), System.Globalization.CultureInfo.InvariantCulture), isDynamicValueOption ? selectedContainer : null);
                    }
                }
            }
        }
    }
    #endregion
}
