/*
 * Chooses which concrete worker-process model to create while JSON is being deserialized, based on
 * the integer "processType" property of the incoming object. The Create override of
 * JsonCreationConverter returns an empty instance of the matching subclass and fills in none of
 * its fields. Any input it cannot map, whether the value is missing, non-numeric or an unlisted
 * number, yields a plain WorkerProcessModel instead of an error.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Attributes;
using VELTATIA.TRS.API.NeeS.Plugin.Models.WorkerProcess;
using Newtonsoft.Json.Linq;
using System;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.Json
{
  public  class WorkerProcessJsonConverter : JsonCreationConverter<WorkerProcessModel>
    {
        /// <summary>
        /// Only a null jObject throws; every other failure is absorbed by the catch below.
        /// </summary>
        protected override WorkerProcessModel Create(Type objectType, JObject jObject)
        {
            if (jObject == null)
            {
                throw new ArgumentNullException(nameof(jObject));
            }

            try
            {
                // A missing "processType" key makes the indexer return null, so ToString throws;
                // text such as "abc" makes int.Parse throw FormatException. The enum cast itself
                // never fails, so an integer that names no listed member reaches the default
                // branch.
                var processType = (WorkerProcessType)int.Parse(jObject["processType"].ToString());

                switch (processType)
                {
                    case WorkerProcessType.PubFromEctdWorker:
                        {
                            return new PubFromEctdWorkerModel();
                        }
                    case WorkerProcessType.CheckForPdfWorker:
                        {
                            return new CheckForPdfWorkerModel();
                        }
                    case WorkerProcessType.DragDropWorker:
                        {
                            return new DragDropWorkerModel();
                        }

                    case WorkerProcessType.CloneWorker:
                        {
                            return new CloneWorkerModel();
                        }

                    case WorkerProcessType.ExportOutlineWorker:
                        {
                            return new ExportOutlineWorkerModel();
                        }
                    case WorkerProcessType.ImportWorker:
                        {
                            return new ImportWorkerModel();
                        }
                    case WorkerProcessType.Ixp3Worker:
                        {
                            return new Ixp3WorkerModel();
                        }
                    case WorkerProcessType.PubBrowserIxp3Worker:
                        {
                            return new PubBrowserIxp3WorkerModel();
                        }
                    case WorkerProcessType.TableWorker:
                        {
                            return new TableWorkerModel();
                        }
                    case WorkerProcessType.UpdateDocumentWorker:
                        {
                            return new UpdateDocumentWorkerModel();
                        }
                    case WorkerProcessType.VolumizeWorker:
                        {
                            return new VolumizeWorkerModel();
                        }
                    default:
                        {
                            return new WorkerProcessModel();
                        }
                }
            }
            catch (Exception)
            {
                // Reached for the parse failures above, and gives the same base model as the
                // default case.
                return new WorkerProcessModel();
            }
        }
    }
}
