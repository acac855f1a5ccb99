/*
 * Generates Word and/or PDF tables for a set of nodes as a worker job with a progress bar. The
 * caller supplies a Hashtable mapping each node to a two-element Boolean array, with the Word flag
 * first and the PDF flag second. The caller also gives either a table node or a root node, from
 * which the publication is taken. DoWorkInternal writes an audit entry, then, inside one PDF
 * library helper scope, sets the TableCommand flags per node and records each GenerateTable
 * result. A summary lists every attempted node, and the job returns Failed only when attempts were
 * made and none succeeded.
 */
namespace VELTATIA.TRS.Pub.Main.Logic.WorkerProcess
{
	using System;
	using System.Collections;
	using System.Text;
	using global::Unity;
	using VELTATIA.TRS.Common.AuditTrail.Base;
	using VELTATIA.TRS.Common.AuditTrail.Interface;
	using VELTATIA.TRS.Common.Core.Interface;
	using VELTATIA.TRS.Pub.Main.Logic.Commands;
	using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
	using VELTATIA.TRS.Pub.Region.Core.Base.Logic;
	using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers;
	using VELTATIA.TRS.Pub.Region.Core.Base.Logic.WorkerProcess;
	using VELTATIA.TRS.Common.Data.Interface.Enums;

	public class TableWorker : WorkerProcess
	{

		[Dependency] public Func<PdfLibraryHelper> PdfLibraryHelper { get; set; }

		[Dependency] public Func<IServiceHelper> GetServiceHelper { get; set; }

		[Dependency] public Func<TableGenerator> GetTableGenerator { get; set; }

		[Dependency] public Func<IPublicationController> GetPublicationController { get; set; }

		#region Member Variables
		private TableCommand _TableCommand;

		private ITableNode _tableNode = null;

		private IPubNode _rootNode = null;
		private Hashtable _nodesToGen;

		#endregion

		#region Constructors

		/// <summary>
		/// Both constructors attach TableCommand as a helper of this worker before any work runs.
		/// </summary>
		public TableWorker(TableCommand TableCommand, Hashtable nodesToGen, ITableNode tableNode)
		{
			_nodesToGen = nodesToGen;
			_TableCommand = TableCommand;
			_tableNode = tableNode;
			AttachToHelperObjects(new IWorkerProcessHelper[] { _TableCommand }, true);
		}

		public TableWorker(TableCommand TableCommand, Hashtable nodesToGen, IPubNode rootNode)
		{
			_nodesToGen = nodesToGen;
			_TableCommand = TableCommand;
			_rootNode = rootNode;
			AttachToHelperObjects(new IWorkerProcessHelper[] { _TableCommand }, true);
		}


		#endregion

		#region Properties
		/// <summary>
		/// The table node takes precedence over the root node; with neither set, this yields null.
		/// </summary>
		private IPublication Publication { get { return (_tableNode ?? _rootNode)?.Publication; } }

		public override bool SupportsProgressBar { get { return true; } }

		public override string WorkerName { get { return "Generate/Convert Table"; } }

		#endregion

		#region Abstract Overrides
		protected override WorkerProcessStatus DoWorkInternal()
		{
			// TableGenerator.WorkerProcess is static, so it is pointed at this worker for the run
			// and reset to null after the generation scope.
			TableGenerator.WorkerProcess = this;

			GetServiceHelper().AuditTrailService.Audit(new TrsHistory(Publication.ID,
				8,
				"AuditTrail.Publication.TableOfContentsGeneration.2",
				new string[] { Publication.Name, GetServiceHelper().LoginService.User.Name }));

			Boolean generationFailed = false;

			using (PdfLibraryHelper())
			{
				// Hashtable of nodes and the tables we have attempted to generate
				Hashtable generatedNodes = new Hashtable();

				// Set the ProgressBar's max value
				this.SetProgressMaxForNodes(_nodesToGen);

				foreach (object key in _nodesToGen.Keys)
				{
					Boolean[] nodesToGen = (Boolean[])_nodesToGen[key];

					// Nodes with both flags false are skipped and left out of both the summary and
					// the success check.
					if (nodesToGen[0] || nodesToGen[1])
					{
						// Set the Generation Flags to match the values in the hashtable
						_TableCommand.GenerateWordTable = nodesToGen[0];
						_TableCommand.GeneratePDFTable = nodesToGen[1];

						// The same key is cast to IPubNode for the result table and to ITableNode
						// for generation. Add cannot meet a duplicate here, because the keys come
						// from another Hashtable.
						generatedNodes.Add(key as IPubNode, _TableCommand.GenerateTable(key as ITableNode));
					}

					this.CheckCancellationFlag();
				}

				if (generatedNodes.Count == 0)
				{
					SetStatusMessage("No tables need to be generated. Job completed.", MessageSeverity.Information);
				}
				else
				{
					StringBuilder messageText = new StringBuilder();
					messageText.Append("SUMMARY");
					messageText.Append(Environment.NewLine);
					messageText.Append("Table generation process completed ");

					// With node A true and node B false, the heading reads "with errors", yet
					// Completed is returned because at least one true exists; with only false
					// results the job returns Failed.
					if (generatedNodes.ContainsValue(false))
					{
						messageText.AppendFormat("with errors:{0}", Environment.NewLine);
					}
					else
					{
						messageText.AppendFormat("successfully:{0}", Environment.NewLine);
					}

					foreach (DictionaryEntry nodeGenResult in generatedNodes)
					{
						IPubNode node = nodeGenResult.Key as IPubNode;
						String result = (bool)nodeGenResult.Value ? "generated successfully" : "generation failed";

						messageText.AppendFormat("Node {0} {1}.{2}",
							node.Name,
							result,
							Environment.NewLine);
					}

					SetStatusMessage(messageText.ToString(), MessageSeverity.Success);
				}

				// The job fails only when no table was generated successfully. Mixed results count
				// as Completed, and so does an empty set, since nothing needed generating.
				if (generatedNodes.Count == 0 || generatedNodes.ContainsValue(true))
				{
					generationFailed = false;
				}
				else
				{
					generationFailed = true;
				}
			}

			TableGenerator.WorkerProcess = null;

			return generationFailed ? WorkerProcessStatus.Failed : WorkerProcessStatus.Completed;
		}

		private void SetProgressMaxForNodes(Hashtable _nodesToGen)
		{
			int itemCount = 0;

			// Counts one item per set flag, then scales by 20. One node with both flags plus one
			// with only PDF gives 3 items and a maximum of 60.
			foreach (Object key in _nodesToGen.Keys)
			{
				var nodesToGen = (Boolean[])_nodesToGen[key];

				if (nodesToGen[0])
				{
					// Generate Word Table
					itemCount++;
				}
				if (nodesToGen[1])
				{
					// Generate PDF
					itemCount++;
				}
			}

			SetProgressBarMax(itemCount * 10 * 2);
		}

		/// <summary>
		/// Adds no status message or log entry for the exception.
		/// </summary>
		protected override void HandleError(Exception ex)
		{

		}
		#endregion

		public override void Dispose()
		{
			base.Dispose();
			PdfLibraryHelper = null;
			GetServiceHelper = null;
			GetTableGenerator = null;
		}
	}
}
