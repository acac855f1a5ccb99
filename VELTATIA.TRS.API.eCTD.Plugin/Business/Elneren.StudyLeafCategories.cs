/*
 * Handles study tagging leaves and ELNEREN categories for an eCTD application: it reads and edits
 * a study leaf's ID and title, checks whether a study ID is already used, lists categories and
 * their allowed values, and moves a leaf to a new href. Most public methods follow the same steps:
 * load the application through GetApplicationFunc, pick the submission by key, and resolve the
 * ELNEREN version (the submission's own, or else the first version not marked outdated). They then
 * find that version's MEF package and ask its DTD logic for the study's ELNEREN object. The
 * category and value lists are not taken from the study. They are read from the default supported
 * valid values XML file in the package directory, and each category is checked against the
 * folder's template node ID or leaf path.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using System;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Logic;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Logic;
using System.IO;
using System.Security.AccessControl;
using VELTATIA.TRS.Common.ELNEREN.Base.Logic.Helper;
using System.Xml;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using ClientElnerenDtd = VELTATIA.TRS.eCTD.ELNEREN.Base.Logic.ClientElnerenDtd;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public partial class Elneren : IDisposable
    {
        /// <summary>
        /// Points the reference leaf at newHref, moves its source and compiled files from the old
        /// href, and saves the leaf. For a DMS-located file it also saves the file object and its
        /// rendition metadata. It then updates leaves that refer to this one, copies the xlink href
        /// and InitialID back onto docContentLeaf.ReferenceLeaf, and audits ELNEREN leaves. All the
        /// work is synchronous. Success gives a completed true, and any exception is logged and
        /// gives false instead of being thrown.
        /// </summary>
        private Task<bool> SetNewHref(IElneren currentElneren, ILeafObject docContentLeaf, string newHref)
        {

            try
            {
                var leaf = docContentLeaf.ReferenceLeaf;
                // Read before any update, so the rendition call further down receives the key as
                // it stood on entry.
                long renditionKey = leaf.DmsRenditionKey;
                // The old href is kept because both move calls need the previous location once the
                // new href is already on the leaf.
                string oldHref = leaf.HRef;
                leaf.HRef = newHref;

                // The href must be assigned before these moves, since they move the file from
                // oldHref to the leaf's current href.
                EctdDragDrop.Value.MoveFileToHref(leaf, oldHref);
                EctdDragDrop.Value.MoveCompiledFileToHref(leaf, oldHref);

                //Update documentMetadata tag in datatypes for leaf
                leaf.UpdateDb();

                //update this leaf's doc metadata in velvovo_dmsdocument
                if (leaf.FileObject != null && leaf.FileLocator == Common.Data.Interface.Enums.FileLocator.DMS)
                {
                    leaf.FileObject.UpdateDb();

                    // Only runs when the leaf has a file object and that file is located in the
                    // DMS; other locators skip both database updates.
                    LeafPropertiesLogic.Value.UpdateVlmForRenditionChange(leaf, renditionKey);

                }

                //update other leaf which point to this leaf
                leaf.UpdateHrefOfReferenceLeafs();


                // Copies onto the object returned by ReferenceLeaf again, and the InitialID is
                // copied only when both sides have a file object.
                docContentLeaf.ReferenceLeaf.xlinkHref = leaf.xlinkHref;
                if (docContentLeaf.ReferenceLeaf.FileObject != null && leaf.FileObject != null)
                {
                    docContentLeaf.ReferenceLeaf.FileObject.InitialID = leaf.FileObject.InitialID;
                }

                // Only ELNEREN-type leaves are audited. The audit task is not awaited, so the true
                // result does not wait for it.
                if (leaf.LeafType == VELTATIA.TRS.Common.Data.Interface.Enums.LeafType.ELNEREN)
                {
                    // Add AuditTrail
                    AuditTrailService.Value.AuditAsync(new VELTATIA.TRS.Common.AuditTrail.Base.TrsHistory(LoginService.Value.User.Name, currentElneren.StudyLeaf.ID, 4,
                        "AuditTrail.Leaf.ElnerenModified.1", new string[] { currentElneren.StudyID }));
                }


                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as false, so callers must check the result
                // rather than catch.
                Log.Error(ex);
                return Task.FromResult(false);
            }

        }




        #region ELNEREN Business
        /// <summary>
        /// For Obtaining ELNEREN Framework Definition
        /// </summary>
        /// <param name="selectedSubmission"></param>
        /// <returns>IElnerenLogic</returns>
        public ApplicationExplorerLogic GetLogicElneren(ISubmission selectedSubmission)
        {
            // Stays null when no ELNEREN package matches the version.
            ApplicationExplorerLogic applExplorer = null;
            string elnerenVersion = selectedSubmission.ElnerenVersion;
            // A submission without its own ELNEREN version uses the first version not marked outdated.
            if (string.IsNullOrEmpty(elnerenVersion))
            {
                // Gives a null version when ElnerenDtdInfos is null or every entry is outdated.
                elnerenVersion = TrsApplication.Value.ElnerenDtdInfos?.FirstOrDefault(t => (t.IsOutDateDtd == false))?.ElnerenDTDVersion;

            }
            // The pattern match fails both when no package is found and when the package is not an
            // IClientMefPackage, and both cases log the error.
            if (TrsApplication.Value.FindElnerenMefPackage(elnerenVersion) is IClientMefPackage mefPackage)
            {
                // The as-cast gives null when the DTD is not a ClientElnerenDtd, so null is
                // returned without any log entry.
                applExplorer = (mefPackage.EctdElnerenDtd as ClientElnerenDtd)?.ELNERENApplicationExplorerLogic();
            }
            else
            {
                Log.Error("Target ELNEREN MEF Package not found!");
            }
            return applExplorer;
        }
        #endregion

        #region Regional
        /// <summary>
        /// Finds the regional MEF package by the submission's region and version and returns its
        /// explorer logic. The result is null when the package is missing (logged) or its DTD is
        /// not a ClientRegionDtd.
        /// </summary>
        private VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ApplicationExplorerLogic GetLogicRegional(ISubmission selectedSubmission)
        {
            if (TrsApplication.Value.FindRegionMefPackage(selectedSubmission.Region, selectedSubmission.Version) is VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage mefPackage)
            {
                return (mefPackage.EctdRegionDtd as VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ClientRegionDtd)?.RegionalApplicationExplorerLogic();
            }
            else
            {
                Log.Error("Target Regional MEF Package not found!");

            }

            return null;
        }
        /// <summary>
        /// Uses the same regional package lookup as GetLogicRegional, but returns the package's
        /// folder object. Null means the package was not found, and that case is logged.
        /// </summary>
        private IFolderObject GetFolderObjectInstance(ISubmission selectedSubmission)
        {
            if (TrsApplication.Value.FindRegionMefPackage(selectedSubmission.Region, selectedSubmission.Version) is VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage mefPackage)
            {
                var regionalDtd = mefPackage.EctdRegionDtd;
                return mefPackage.FolderObject;
            }
            else
            {
                Log.Error("Target Regional MEF Package not found!");
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Builds the view model for the study whose leaf is leafNodeKey. The model is null when
        /// the application has no such leaf or no ELNEREN object is produced for it. Exceptions are
        /// logged and rethrown.
        /// </summary>
        public async Task<ElnerenViewModel> GetStudyLeaf(long applicationKey, long submissionKey, long leafNodeKey)
        {
            ElnerenViewModel elnerenLeafModel = null;
            try
            {
                var trsApplicationLogic = TrsApplication.Value;

                var serviceHelper = GetServiceHelperFunc.Invoke();

                var application = await GetApplicationFunc.Value.GetApplication(applicationKey, true);

                // submissionKey must name a submission of this application. Otherwise this gives
                // null, the next line throws, and the catch logs and rethrows.
                var selectedSubmission = application.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();


                bool outdated = false;

                var cElnerenVersion = selectedSubmission.ElnerenVersion;

                // Uses IsNullOrWhiteSpace, so a version of spaces also falls back to the default,
                // which is stricter than the IsNullOrEmpty checks elsewhere.
                if (String.IsNullOrWhiteSpace(cElnerenVersion))
                {
                    cElnerenVersion = trsApplicationLogic.ElnerenDtdInfos?.FirstOrDefault(t => (t.IsOutDateDtd == false))?.ElnerenDTDVersion; // get default
                }



                var elnerenPackageInfo = trsApplicationLogic.ElnerenDtdInfos.FirstOrDefault(x => x.ElnerenDTDVersion == cElnerenVersion);

                // The outdated flag comes from the matching DTD info. An unknown version, or a
                // null one when no default exists, counts as outdated: a version "X" with no entry
                // gives true.
                if (elnerenPackageInfo != null)
                {
                    outdated = elnerenPackageInfo.IsOutDateDtd;
                }
                else
                {
                    outdated = true;
                }


                var leafO = application.GetLeaf(leafNodeKey);


                if (leafO != null)
                {
                    // Resolves the ELNEREN logic for the submission's version through
                    // CreateElneren, then builds the study object from the leaf.
                    var elneren = CreateElneren(selectedSubmission).GetElneren(leafO);

                    if (elneren != null)
                    {
                        // Id is the study leaf's ID, and FolderObjectID is the folder node that
                        // holds the requested leaf.
                        elnerenLeafModel = new ElnerenViewModel()
                        {
                            Id = elneren.StudyLeaf.ID,
                            StudyTitle = elneren.Title,
                            StudyID = elneren.StudyID,
                            FolderObjectID = leafO.FolderNodeKey,
                            IsOutdated = outdated
                        };
                    }
                }




            }
            catch (Exception ex)
            {
                Log.Error($"GetStudyLeaf throw exception", ex);
                throw;
            }


            // The model is already computed, so this completes at once.
            return await Task.FromResult(elnerenLeafModel);
        }

        /// <summary>
        /// Resolves the ELNEREN logic for the submission's version, or for the first non-outdated
        /// version when it has none. Gives null when the package or its DTD is missing.
        /// </summary>
        private IElneren CreateElneren(ISubmission submission)
        {
            var elnerenVersion = submission.ElnerenVersion;
            if (string.IsNullOrEmpty(elnerenVersion))
            {
                elnerenVersion = TrsApplication.Value.ElnerenDtdInfos?.FirstOrDefault(t => (t.IsOutDateDtd == false))?.ElnerenDTDVersion;

            }

            // A null package passes the explicit cast as null and the ?. chain gives null. A
            // package of another type makes the cast throw.
            return ((IClientMefPackage)TrsApplication.Value.FindElnerenMefPackage(elnerenVersion))?.EctdElnerenDtd?.ElnerenLogic();
        }

        /// <summary>
        /// Writes the edited study ID, title and naming-convention bypass flag onto the study's
        /// ELNEREN object, can rename the study leaf, and saves the leaf. Any exception is logged
        /// and rethrown, so a returned value is always true.
        /// </summary>
        public async Task<bool> ModifyStudyLeaf(ElnerenViewModel model)
        {
            bool status = false;
            try
            {
                IFileObject fileObject = GetFileObject.Invoke();

                var trsApplicationLogic = TrsApplication.Value;

                var serviceHelper = GetServiceHelperFunc.Invoke();

                // Read application.studyleaf.webconfig appsetting value for keeping the same studyTitle as studyLeaf name
                bool keepStudyTitle = Convert.ToBoolean(ConfigurationManager.AppSettings.Get("KeepStudyLeafTitleSame"));

                var application = await GetApplicationFunc.Value.GetApplication(model.ApplicationID, true);

                var selectedSubmission = application.Submissions.Cast<ISubmission>().Where(x => x.ID == model.SubmissionID)
                                              .FirstOrDefault();

                // The folder is looked up by model.FolderObjectID within the chosen submission and
                // is attached to the leaf below.
                var folderObject = application.GetFolderObject(selectedSubmission, model.FolderObjectID);


                var treeView = GetApplicationExplorer.Value.GetEctdNode(
                            model.ApplicationID,
                            model.SubmissionID,
                            model.FolderObjectID,
                            false);

                ILeafObject selectedLeaf = null;


                // Uses IsNullOrEmpty, so a whitespace-only version is kept as it is and passed to
                // the package lookup.
                var cElnerenVersion = selectedSubmission.ElnerenVersion;

                if (String.IsNullOrEmpty(cElnerenVersion))
                {
                    cElnerenVersion = trsApplicationLogic.ElnerenDtdInfos?.FirstOrDefault(t => (t.IsOutDateDtd == false))?.ElnerenDTDVersion; // get default
                }

                // With no package for the version, the next line throws, and the catch logs and
                // rethrows.
                var elnerenMefPackage = (IClientMefPackage)trsApplicationLogic.FindElnerenMefPackage(cElnerenVersion);
                var elnerenDtd = elnerenMefPackage.EctdElnerenDtd;
                selectedLeaf = application.GetLeaf(model.Id);
                // The parent folder is set before GetElneren so the study tagging file is built with
                // its folder context.
                selectedLeaf.ParentFolder = folderObject;

                var elneren = elnerenDtd.ElnerenLogic().GetElneren(selectedLeaf);
                // Study ID and title both pass through RemoveInvalidXMLCharacters before they are
                // set, each with its own second argument.
                string studyId = fileObject.RemoveInvalidXMLCharacters(model.StudyID, 56);
             
                // The flag is set on the ELNEREN object before the new StudyID is assigned.
                elneren.IsByPassNamingConvention = model.IsByPassNamingConvention;
                elneren.StudyID = studyId;

                string title = fileObject.RemoveInvalidXMLCharacters(model.StudyTitle, 512);
                elneren.Title = title;

                // Keep studyTitle same as studyLeaf name
                if (keepStudyTitle)
                {
                    // keepStudyTitle is false when the setting is absent, because
                    // Convert.ToBoolean returns false for a null string. The leaf name takes
                    // model.StudyTitle as sent, not the cleaned title.
                    elneren.StudyLeaf.Name = model.StudyTitle;
                }
                // Only the study leaf is saved here.
                elneren.StudyLeaf.UpdateDb();

                trsApplicationLogic = null;

                status = true;

            }
            catch (Exception ex)
            {
                Log.Error($"ModifyStudyLeaf throw exception", ex);
                throw;
            }

            return await Task.FromResult(status);

        }

        /// <summary>
        /// Tells whether studyId is already used. A null studyId is checked as an empty string. The
        /// method has no try/catch, so lookup errors reach the caller without being logged.
        /// </summary>
        public async Task<bool> CheckStudyIdExists(long applicationKey, long submissionKey, long folderObjectId, string studyId)
        {
            studyId = studyId ?? string.Empty;
            var status = false;

            var trsApplicationLogic = TrsApplication.Value;

            var serviceHelper = GetServiceHelperFunc.Invoke();

            var application = await GetApplicationFunc.Value.GetApplication(applicationKey, true);

            var selectedSubmission = application.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();

            // When duplicate study tagging files are allowed, the check is limited to the given
            // folder. Otherwise it covers the whole submission. For example, with duplicates
            // allowed, an ID used only in another folder gives false.
            if (ELNERENFrameworkCommonLogic(selectedSubmission?.ElnerenVersion).IsDuplicateSTFsAllowed())
            {
                var folderObject = application.GetFolderObject(selectedSubmission, folderObjectId);
                status = CreateElneren(selectedSubmission).StudyIDExists(folderObject, studyId);
            }
            else
            {
                status = CreateElneren(selectedSubmission).StudyIDExists(selectedSubmission, studyId);
            }

            return await Task.FromResult(status);
        }

        /// <summary>
        /// Lists every category named in the default supported valid values XML and marks whether
        /// each one is valid for the folder. If reading the XML fails, it returns the categories
        /// gathered so far. Errors before that point are logged and rethrown.
        /// </summary>
        public async Task<ElnerenCategoryViewModel[]> GetCategory(long applicationKey, long submissionKey, long folderNodeKey)
        {


            var results = new List<ElnerenCategoryViewModel>();


            try
            {
                var trsApplicationLogic = TrsApplication.Value;


                var serviceHelper = GetServiceHelperFunc.Invoke();

                var application = await GetApplicationFunc.Value.GetApplication(applicationKey, true);

                var selectedSubmission = application.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();

                var folderObject = application.GetFolderObject(selectedSubmission, folderNodeKey);

                // Always uses the first non-outdated ELNEREN version, not the submission's own
                // version.
                var elnerenVersion = trsApplicationLogic.ElnerenDtdInfos?.FirstOrDefault(t => (t.IsOutDateDtd == false))?.ElnerenDTDVersion;

                // The XML file name comes from the package's common function DTD and is joined to
                // the package directory to form the path.
                var defaultSupportedValidValuesXml = GetClientELNERENMefPackage(elnerenVersion).CommonElnerenFuncDtd.DefaultSupportedValidValuesXml;

                var defaultSupportedValidValuesXmlPath = Path.Combine((GetClientELNERENMefPackage(elnerenVersion) as VELTATIA.TRS.Common.Package.Interface.IMefPackage).DirectoryPath, defaultSupportedValidValuesXml);


                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.Load(defaultSupportedValidValuesXmlPath);

                    // GetElementsByTagName returns every "category" element at any depth, in
                    // document order, so results keep the file's order.
                    foreach (XmlNode node in doc.GetElementsByTagName("category"))
                    {
                        var category = node.Attributes["name"].Value;
                        // The template node ID is preferred, and the leaf path is used only when
                        // the template node ID is null or empty.
                        var leafPath = string.IsNullOrEmpty(folderObject.TemplateNodeID) ? folderObject?.LeafPath : folderObject.TemplateNodeID;
                        // Validity is decided by the ELNEREN utility from the category name and
                        // that path, separately for each category.
                        var isValidCategory = GetElnerenUtility.Invoke().IsValidCategory(node.Attributes["name"].Value, leafPath);

                        var elnerenCategory = new ElnerenCategoryViewModel()
                        {
                            Name = category,
                            IsValidCategory = isValidCategory
                        };

                        results.Add(elnerenCategory);


                    }
                }
                catch
                {
                    // A missing file, malformed XML or a category without a name attribute ends
                    // the loop here. Categories added so far are returned without logging.
                    return await Task.FromResult(results.ToArray());

                }
            }
            catch (Exception ex)
            {
                Log.Error($"GetCategory throw exception", ex);
                throw;
            }

            return await Task.FromResult(results.ToArray());
        }

        /// <summary>
        /// Returns the name/value pairs already stored on the study's ELNEREN object for the given
        /// leaf. A study with no categories gives an empty array, and exceptions are logged and
        /// rethrown.
        /// </summary>
        public async Task<ElnerenCategoryViewModel[]> GetCategoryForElneren(long applicationKey, long submissionKey, long leafNodeKey)
        {


            var results = new List<ElnerenCategoryViewModel>();



            try
            {
                var fileObject = GetFileObject.Invoke();

                var trsApplicationLogic = TrsApplication.Value;

                var serviceHelper = GetServiceHelperFunc.Invoke();


                //// Read application.studyleaf.webconfig appsetting value for keeping the same studyTitle as studyLeaf name
                bool keepStudyTitle = Convert.ToBoolean(ConfigurationManager.AppSettings.Get("KeepStudyLeafTitleSame"));

                var application = await GetApplicationFunc.Value.GetApplication(applicationKey, true);

                var selectedSubmission = application.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();

                string cElnerenVersion = selectedSubmission.ElnerenVersion;


                // The leaf is loaded first so its data model's submission key can be read before
                // deciding where the node lives.
                ILeafObject leafObject = CreateObjectGenerator.Invoke().GetLeafInfo(leafNodeKey);

                // In a non-primary submission the node lives on an underlying submission, so both
                // the ELNEREN version and the leaf are reloaded from there.
                if (selectedSubmission.IsNonPrimarySubmission())
                {
                    //Get the original guid from the reference leaf that the client selected
                    //In non primary submission, nodes are created on underlying submissions
                    ISubmission uSubmission = selectedSubmission.GetSubmission(leafObject.DataModel.SubmissionKey.Value);
                    // The underlying submission's version replaces the selected one's, and it can
                    // still be empty and fall back below.
                    cElnerenVersion = uSubmission.ElnerenVersion;
                    // The leaf is fetched again through the underlying submission's application
                    // key. In this branch no parent folder is assigned.
                    leafObject = await LeafObjectBusiness.Invoke().GetLeafObject(uSubmission.ApplicationKey, leafNodeKey);
                }
                else
                {
                    // In a primary submission the leaf gets its folder as parent before
                    // GetElneren, as in ModifyStudyLeaf.
                    var folderObject = application.GetFolderObject(selectedSubmission, leafObject.FolderNodeKey);
                    leafObject.ParentFolder = folderObject;
                }



                // This fallback runs after the non-primary override, so it also covers an empty
                // version on the underlying submission.
                if (string.IsNullOrEmpty(cElnerenVersion))
                    cElnerenVersion = trsApplicationLogic.ElnerenDtdInfos?.FirstOrDefault(t => (t.IsOutDateDtd == false))?.ElnerenDTDVersion;


                // A missing package or DTD makes this chain throw, and the catch logs and
                // rethrows.
                var elneren = ((IClientMefPackage)trsApplicationLogic.FindElnerenMefPackage(cElnerenVersion)).EctdElnerenDtd.ElnerenLogic().GetElneren(leafObject);

                // Each stored category is copied as it is, name and value, in the order the
                // ELNEREN object gives them.
                foreach (IElnerenCategory item in elneren.ElnerenCategories)
                {
                    var elnerenCategory = new ElnerenCategoryViewModel()
                    {
                        Name = item.Name,
                        Value = item.Value
                    };
                    results.Add(elnerenCategory);
                }


            }
            catch (Exception ex)
            {
                Log.Error($"GetCategoryForElneren throw exception", ex);
                throw;
            }

            return await Task.FromResult(results.ToArray());

        }

        /// <summary>
        /// Returns the allowed values, each with its info type, for one category, read from the
        /// default XML of the first non-outdated version. It returns an empty array when the
        /// category is not valid for the folder or not one of the four handled names. It returns
        /// partial results when reading the XML fails.
        /// </summary>
        public  async Task<ElnerenValueViewModel[]> GetValueForCategory(long applicationKey, long submissionKey, string category, long folderNodeKey)
        {


            var results = new List<ElnerenValueViewModel>();


            try
            {
                var trsApplicationLogic = TrsApplication.Value;


                var serviceHelper = GetServiceHelperFunc.Invoke();

                var application = await GetApplicationFunc.Value.GetApplication(applicationKey, true);

                var selectedSubmission = application.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();



                var folderObject = application.GetFolderObject(selectedSubmission, folderNodeKey);
                var elnerenVersion = trsApplicationLogic.ElnerenDtdInfos?.FirstOrDefault(t => (t.IsOutDateDtd == false))?.ElnerenDTDVersion;



                var defaultSupportedValidValuesXml = GetClientELNERENMefPackage(elnerenVersion).CommonElnerenFuncDtd.DefaultSupportedValidValuesXml;

                var defaultSupportedValidValuesXmlPath = Path.Combine((GetClientELNERENMefPackage(elnerenVersion) as VELTATIA.TRS.Common.Package.Interface.IMefPackage).DirectoryPath, defaultSupportedValidValuesXml);


                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.Load(defaultSupportedValidValuesXmlPath);

                    // i counts the category elements passed during a search, so nodes.Item(i) is
                    // the element that matched.
                    var nodes = doc.GetElementsByTagName("category");
                    var i = 0;
                    var leafPath = string.IsNullOrEmpty(folderObject.TemplateNodeID) ? folderObject?.LeafPath : folderObject.TemplateNodeID;
                    // The name of the info-type attribute comes from the package, and "info-type"
                    // is used when the package gives none.
                    var infoType = GetClientELNERENMefPackage(elnerenVersion).CommonElnerenFuncDtd.DefaultInfoTypeAttributeName;
                    infoType = String.IsNullOrEmpty(infoType) ? "info-type" : infoType;
                    // This check runs before any search, so an invalid category returns an empty
                    // array even when the XML lists values for it.
                    if (!GetElnerenUtility.Invoke().IsValidCategory(category, leafPath))
                    {
                        return await Task.FromResult(results.ToArray());

                    }

                    // Only these four names are searched. Any other category that passes the
                    // validity check gives an empty array.
                    switch (category)
                    {
                        case "species":
                            //Assumption : 0th index value will be always species attribute. Example : < category name = "species" info - type = "external" >                          
                            foreach (var node in nodes)
                            {
                                // For example, if species is the third category element, i is 2
                                // here and Item(2) returns that element.
                                if (((XmlNode)node).Attributes[0].Value == "species")
                                {
                                    // nodes becomes the matched element's children. Each child
                                    // must carry a value attribute and the info-type attribute, or
                                    // the read throws and the outer catch returns what was
                                    // gathered.
                                    nodes = ((XmlElement)nodes.Item(i)).ChildNodes;
                                    foreach (XmlNode node2 in nodes)
                                    {
                                        var elnerenCategoryValue = new ElnerenValueViewModel()
                                        {
                                            Value = node2.Attributes["value"].Value,
                                            InfoType = node2.Attributes[infoType].Value
                                        };

                                        results.Add(elnerenCategoryValue);


                                    }
                                    i = 0;
                                    // Leaves the search after the first match, so only the first
                                    // species element contributes values.
                                    break;
                                }

                                i++;

                            }
                            break;
                        case "route-of-admin":
                            foreach (var node in nodes)
                            {
                                // Same search as for species. The first route-of-admin element
                                // found by position is the one whose children are read.
                                if (((XmlNode)node).Attributes[0].Value == "route-of-admin")
                                {
                                    nodes = ((XmlElement)nodes.Item(i)).ChildNodes;
                                    foreach (XmlNode node2 in nodes)
                                    {
                                        var elnerenCategoryValue = new ElnerenValueViewModel()
                                        {
                                            Value = node2.Attributes["value"].Value,
                                            InfoType = node2.Attributes[infoType].Value
                                        };

                                        results.Add(elnerenCategoryValue);
                                    }
                                    break;
                                }
                                i++;

                            }
                            i = 0;
                            break;
                        case "type-of-control":
                            foreach (var node in nodes)
                            {
                                // Same positional search, reading the children of the first
                                // type-of-control element.
                                if (((XmlNode)node).Attributes[0].Value == "type-of-control")
                                {
                                    nodes = ((XmlElement)nodes.Item(i)).ChildNodes;
                                    foreach (XmlNode node2 in nodes)
                                    {
                                        var elnerenCategoryValue = new ElnerenValueViewModel()
                                        {
                                            Value = node2.Attributes["value"].Value,
                                            InfoType = node2.Attributes[infoType].Value
                                        };
                                        results.Add(elnerenCategoryValue);
                                    }
                                    break;
                                }
                                i++;

                            }
                            i = 0;
                            break;
                        case "duration":
                            foreach (var node in nodes)
                            {
                                // Same positional search, reading the children of the first
                                // duration element.
                                if (((XmlNode)node).Attributes[0].Value == "duration")
                                {
                                    nodes = ((XmlElement)nodes.Item(i)).ChildNodes;
                                    foreach (XmlNode node2 in nodes)
                                    {
                                        var elnerenCategoryValue = new ElnerenValueViewModel()
                                        {
                                            Value = node2.Attributes["value"].Value,
                                            InfoType = node2.Attributes[infoType].Value
                                        };

                                        results.Add(elnerenCategoryValue);

                                    }
                                    break;
                                }
                                i++;

                            }
                            i = 0;
                            break;
                    }
                }
                catch
                {
                    // Returns the values collected so far without logging, for example when the
                    // file is missing or a value lacks an attribute.
                    return await Task.FromResult(results.ToArray());
                }
            }
            catch (Exception ex)
            {
                Log.Error($"GetValueForCategory throw exception", ex);
                throw;
            }

            return await Task.FromResult(results.ToArray());
        }
    }
}
