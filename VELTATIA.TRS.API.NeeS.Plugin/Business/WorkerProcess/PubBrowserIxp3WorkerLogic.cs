/*
 * Builds a PubBrowserIxp3Worker for one node of a publication. Node details come from a new
 * PublicationBrowserLogic, created on every call, which is given the security key, publication,
 * selected node, file information and add-as-child flag. The DmsFile, PubNode and IsNodeChild it
 * returns feed the worker factory.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Pub.Framework.Logic;
using VELTATIA.TRS.Pub.Main.Base;
using VELTATIA.TRS.Pub.Main.Logic.WorkerProcess;
using System;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using System.IO;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.WorkerProcess
{
    public class PubBrowserIxp3WorkerLogic : WorkerProcessBaseLogic
    {
        /// <summary>
        /// Create Publication Browser Logic
        /// </summary>
        [Dependency]
        public Func<PublicationBrowserLogic> CreatePublicationBrowserLogic { set; get; }

        [Dependency]
        public Func<DmsFile, IPubNode, bool, PubBrowserIxp3Worker> CreatePubBrowserIxp3Worker { set; get; }
        
        public override async Task<IWorkerProcess> CreateWorkerProcess(WorkerProcessModel model, CancellationToken cancelToken)
        {
            // Other model types return null.
            if (model is PubBrowserIxp3WorkerModel objectModel)
            {
                try
                {
                    //Get Basic Information Of Pub Node
                    PubNodeInforModel pubNodeInforModel = await CreatePublicationBrowserLogic.Invoke().GetPubNodeInformation(objectModel.SecurityKey, objectModel.PubId, objectModel.SelectedNodeId, objectModel.FileInfor, objectModel.AddAsChild, cancelToken);
                    // IsNodeChild comes from the lookup result, not straight from the model's
                    // AddAsChild.
                    return CreatePubBrowserIxp3Worker(pubNodeInforModel.DmsFile, pubNodeInforModel.PubNode, pubNodeInforModel.IsNodeChild);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return null;
        }
                
        /// <summary>
        /// Only the base completion handling runs; no message is pushed here, unlike the other
        /// worker logics.
        /// </summary>
        protected override void CommonWorkFinishedProcess(IWorkerProcessData workerProcessData)
        {
            base.CommonWorkFinishedProcess(workerProcessData);
        }
    }

}
