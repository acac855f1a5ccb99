using System;
using System.Threading;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using Newtonsoft.Json;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    [ApiController]
    [Route("api/nees/[controller]")]
    public class NeeSTableManagementController : NeeSBaseController
    {
        /// <summary>
        /// One logger per controller type, resolved once when the class is first used.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        Func<NeeSTableManagerLogic> _neesTableManagerlogicFunc;

        public NeeSTableManagementController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // The logic is resolved from the plugin container on each call rather than injected,
            // so every request gets whatever lifetime the container registers for
            // NeeSTableManagerLogic; the controller holds no logic instance of its own between
            // requests.
            _neesTableManagerlogicFunc = () => { return PluginPackage.PluginContainer.Resolve<NeeSTableManagerLogic>(); };
        }

        /// <summary>
        /// Find table by tablename which will be filtered for favourites only or nonfavourite only
        /// </summary>
        /// <param name="publicationId">Publiction Id</param>
        /// <param name="pubNodeId">Publication node Id</param>
        /// <param name="valueFilter">number to filter the results</param>
        /// <returns>Returns a list of TableViewModel</returns>
        [Route("getFilterDataTableView/{publicationId}/{pubNodeId}/{valueFilter}")]
        public async Task<IActionResult> GetFilterDataTableView(long publicationId, long pubNodeId, int valueFilter)
        {
            // Resolved before the try block, so a failure to resolve the logic is not caught here
            // and is not logged by this method.
            NeeSTableManagerLogic logicBusiness = _neesTableManagerlogicFunc();
            try
            {
                var result = await logicBusiness.GetFilterDataTableView(publicationId, pubNodeId, valueFilter);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"GetFilterDataTableView throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Find all global tables ids which are to be omitted
        /// </summary>
        /// <param name="publicationId">Publiction Id</param>
        /// <returns>Returns a list of PublicationNodeModel</returns>
        [Route("getDataOmitGlobal/{publicationId}/{useCache=true}")]
        public async Task<IActionResult> GetDataOmitGlobal(long publicationId, bool useCache = true)
        {
            NeeSTableManagerLogic logicBusiness = _neesTableManagerlogicFunc();
            try
            {
                var result = await logicBusiness.LoadOmitGlobalTab(publicationId, useCache);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"GetDataOmitGlobal throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Find the omitted nodes of one table
        /// </summary>
        /// <param name="publicationId">Publiction Id</param>
        /// <param name="idTable">Table node Id</param>
        /// <returns>Returns a list of PublicationNodeModel</returns>
        [Route("getDataOmitTab/{publicationId}/{idTable}/{useCache=true}")]
        public async Task<IActionResult> GetDataOmitTab(long publicationId, long idTable, bool useCache = true)
        {
            NeeSTableManagerLogic logicBusiness = _neesTableManagerlogicFunc();
            try
            {
                var result = await logicBusiness.LoadOmitTab(publicationId, idTable, useCache);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"GetDataOmitTab throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Find table names list with specific ids in an publication
        /// </summary>
        /// <param name="publicationId">Publiction Id</param>
        /// <returns>Returns a list of TableNameModel</returns>
        [Route("getTableName/{publicationId}")]
        public async Task<IActionResult> GetTableName(long publicationId)
        {
            NeeSTableManagerLogic logicBusiness = _neesTableManagerlogicFunc();
            try
            {
                var result = await logicBusiness.LoadTablesInComboBox(publicationId);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"GetTableName throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// find all matching tables in a publication according given
        /// </summary>
        /// <param name="publicationId">Publiction Id</param>
        /// <param name="valueFilter">number to filter the results</param>
        /// <returns>Returns a list of TableViewModel</returns>
        [Route("getAllDataTableView/{publicationId}/{valueFilter}/{useCache=true}")]
        public async Task<IActionResult> GetAllDataTableView(long publicationId, int valueFilter, bool useCache, CancellationToken cancallationToken)
        {
            NeeSTableManagerLogic logicBusiness = _neesTableManagerlogicFunc();
            try
            {
                // A request already cancelled before the load starts returns 200 with a null body,
                // not an error, so callers must treat a null result as "nothing loaded" rather
                // than "no tables".
                if (cancallationToken.IsCancellationRequested)
                {
                    return Ok(null);
                }
                // The token is passed on so a long table scan can stop early; if the logic throws
                // on cancellation it lands in the catch below and is logged and returned as a 500.
                var result = await logicBusiness.LoadAllTableNodesInTableView(publicationId, valueFilter, useCache, cancallationToken);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"GetAllDataTableView throws exception", ex);
                // A bare 500 is answered; the exception is only logged.
                return StatusCode(500);
            }
        }

        /// <summary>
        /// save ommision of one table key
        /// </summary>
        /// <param name="value">selected nodes</param>
        /// <param name="publicationId">Publiction Id</param>
        /// <param name="idTable">Table Id</param>
        [HttpPost]
        [Route("saveNodeTableOmit/{publicationId}/{idTable}")]
        public async Task<IActionResult> SaveNodeTableOmit([FromBody] SelectionNodeModel[] value, long publicationId, long idTable)
        {
            NeeSTableManagerLogic logicBusiness = _neesTableManagerlogicFunc();
            try
            {
                var result = await logicBusiness.SaveTableSpecificNodes(value, publicationId, idTable);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"SaveNodeTableOmit throws exception", ex);
                return StatusCode(500);
            }
        }


        /// <summary>
        /// save ommision of one global key
        /// </summary>
        /// <param name="value">selected nodes</param>
        /// <param name="publicationId">Publiction Id</param>
        [HttpPost]
        [Route("saveNodeGlobalOmit/{publicationId}")]
        public async Task<IActionResult> SaveNodeGlobalOmit([FromBody] SelectionNodeModel[] value, long publicationId)
        {
            NeeSTableManagerLogic logicBusiness = _neesTableManagerlogicFunc();
            try
            {
                var result = await logicBusiness.SaveGlobalTableNodes(value, publicationId);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"SaveNodeGlobalOmit throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// execute resetTableEntryDataGlobal for selected table entries
        /// </summary>
        /// <param name="selectedNodes">selected table entries</param>
        /// <param name="publicationId">Publiction Id</param>
        /// <param name="tableId">Table Id</param>
        [HttpPatch("reset_table_entry_data_global/{publicationId}/{tableId}")]
        public async Task<IActionResult> ResetTableEntryDataGlobal([FromBody] SelectionNodeModel[] selectedNodes, long publicationId, long tableId)
        {
            NeeSTableManagerLogic logicBusiness = _neesTableManagerlogicFunc();
            try
            {
                bool result = await logicBusiness.ResetTableEntryDataGlobal(selectedNodes, publicationId, tableId);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"ResetTableEntryDataGlobal throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// execute resetEntryData for selected table entries
        /// </summary>
        /// <param name="selectedNodes">selected table entries</param>
        /// <param name="publicationId">Publiction Id</param>
        /// <param name="tableId">Table Id</param>
        [HttpPatch("reset_table_entry_data/{publicationId}/{tableId}")]
        public async Task<IActionResult> ResetTableEntryData([FromBody] SelectionNodeModel[] selectedNodes, long publicationId, long tableId)
        {
            NeeSTableManagerLogic logicBusiness = _neesTableManagerlogicFunc();
            try
            {
                bool result = await logicBusiness.ResetTableEntryData(selectedNodes, publicationId, tableId);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"ResetTableEntryData throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// execute resetTableEntryText for selected table entries
        /// </summary>
        /// <param name="selectedNodes">selected table entries</param>
        /// <param name="publicationId">Publiction Id</param>
        /// <param name="tableId">Table Id</param>
        [HttpPatch("reset_table_entry_text/{publicationId}/{tableId}")]
        public async Task<IActionResult> ResetTableEntryText([FromBody] SelectionNodeModel[] selectedNodes, long publicationId, long tableId)
        {
            NeeSTableManagerLogic logicBusiness = _neesTableManagerlogicFunc();
            try
            {
                bool result = await logicBusiness.ResetTableEntryText(selectedNodes, publicationId, tableId);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"ResetTableEntryText throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Execute the re-create of the table cover page
        /// </summary>
        /// <param name="publicationId">Publiction Id</param>
        /// <param name="option">re-create option</param>
        [HttpPost]
        [Route("ExecutesRecreateTablesCoverPages/{publicationId}/{option}")]
        public async Task<IActionResult> ExecutesRecreateTablesCoverPages(long publicationId, int option)
        {
            NeeSTableManagerLogic logicBusiness = _neesTableManagerlogicFunc();
            try
            {
                bool result = await logicBusiness.ExecutesRecreateTablesCoverPages(publicationId, option);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"ExecutesRecreateTablesCoverPages throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get availablility to execute the re-create of the table cover page
        /// </summary>
        /// <param name="publicationId">Publiction Id</param>
        [HttpPost]
        [Route("IsEnabledExecutesRecreateTablesCoverPages/{publicationId}/{option}")]
        public async Task<IActionResult> IsEnabledExecutesRecreateTablesCoverPages(long publicationId)
        {
            NeeSTableManagerLogic logicBusiness = _neesTableManagerlogicFunc();
            try
            {
                bool result = await logicBusiness.IsEnabledExecutesRecreateTablesCoverPages(publicationId);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"IsEnabledExecutesRecreateTablesCoverPages throws exception", ex);
                return StatusCode(500);
            }
        }
    }
}
