using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Implementation;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Renames leaf titles, writing Name and Description together and auditing each change.
    /// </summary>
    public class ChangeTitle : BaseLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Lazy<IObjectGenerator> ObjectGeneratorService { get; set; }

        [Dependency]
        public Func<LeafObject> GetLeafObjectFunc { get; set; }

        [Dependency]
        public Func<DBLeafNodeRepository> LeafNodeFunc { get; set; }

        public Task<ILeafObject> UpdateLeafName(ILeafObject leaf, string newName)
        {
            try
            {
                // Kept for the audit entry before the name is overwritten.
                string name = leaf.Name;
                leaf.Name = newName;
                leaf.Description = newName;

                leaf.UpdateDb();

                string fileName = "N/A";
                if (leaf.FileObject != null)
                {
                    fileName = leaf.FileObject.Name;
                }
                // AuditAsync is started but not awaited, so the returned task does not wait for
                // the audit.
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(
                     subjectId: leaf.ID,
                     subjectType: LeafEnums.Modify,
                     resourceId: "AuditTrail.Leaf.Modified.6",
                         resourceArgs: new string[] {
                                 "Leaf Title",
                                 "Title: " + name,
                                 "Title: " + leaf.Name,
                                 leaf.Name,
                                 leaf.LeafID,
                                 fileName
                         }));

                return Task.FromResult(leaf);
            }
            catch (Exception ex)
            {
                Log.Error($"UpdateLeafName throw error: ", ex);
                // Rethrows with the original stack after logging.
                throw;
            }
        }

        /// <summary>
        /// Persists all titles in one ReplaceLeafNodes call, then updates the leaf objects and
        /// audits them in parallel. Returns one model per distinct FolderNodeKey.
        /// </summary>
        public async Task<IList<LeafObjectModel>> UpdateLeafNames(IList<ILeafObject> leaves, List<ChangeTitleModel> request)
        {
            try
            {
                IList<LeafObjectModel> model = new List<LeafObjectModel>();
                List<Task> tasks = new List<Task>();
                LeafObject leafObject = this.GetLeafObjectFunc();
                IDictionary<long, string> leafNodes = new Dictionary<long, string>();
                foreach (var leaf in leaves)
                {
                    // A leaf ID seen twice is written once.
                    if (!leafNodes.ContainsKey(leaf.ID))
                    {
                        // Every leaf needs a request entry with its ID, else NewName throws
                        // NullReferenceException. With duplicate request IDs, the first match
                        // wins.
                        leafNodes.Add(leaf.ID, request.FirstOrDefault(x => x.Id == leaf.ID).NewName);
                    }
                }

                // With no leaves the database is not touched and an empty list is returned.
                if (leaves.Count > 0)
                {
                    this.LeafNodeFunc().ReplaceLeafNodes(leafNodes, "Title");
                }

                foreach (var leaf in leaves)
                {
                    tasks.Add(Task.Run(() =>
                    {
                        var oldTitle = leaf.Name;
                        leaf.Name = request.FirstOrDefault(x => x.Id == leaf.ID).NewName;
                        leaf.Description = request.FirstOrDefault(x => x.Id == leaf.ID).NewName;

                        // List<T> is not safe for concurrent Add.
                        lock (model)
                        {
                            model.Add(new LeafObjectModel
                            {
                                FolderNodeKey = leaf.FolderNodeKey,
                            });
                        }
                        string fileName = "N/A";
                        if (leaf.FileObject != null)
                        {
                            fileName = leaf.FileObject.Name;
                        }
                        ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(
                             subjectId: leaf.ID,
                             subjectType: LeafEnums.Modify,
                             resourceId: "AuditTrail.Leaf.Modified.6",
                                 resourceArgs: new string[] {
                                 "Leaf Title",
                                 "Title: " + oldTitle,
                                 "Title: " + leaf.Name,
                                 leaf.Name,
                                 leaf.LeafID,
                                 fileName
                                 }));
                    }));
                }

                // Task failures surface as an AggregateException, which is logged and rethrown.
                Task.WaitAll(tasks.ToArray());

                // Keeps the first model per folder. Order follows task completion, so it can vary
                // between calls.
                return await Task.FromResult(model.DistinctBy(item => item.FolderNodeKey).ToList());
            }
            catch (Exception ex)
            {
                Log.Error($"UpdateLeafNames throw error: ", ex);
                throw;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            ObjectGeneratorService = null;
        }
    }
}
