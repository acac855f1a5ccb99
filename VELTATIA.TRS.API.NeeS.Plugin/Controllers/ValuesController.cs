using VELTATIA.TRS.API.NeeS.Plugin;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;


namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    /// <summary>
    /// Routes resolve under "api/nees/Values". The actions below return fixed data and do not use
    /// the logic layer.
    /// </summary>
    [Route("api/nees/[controller]")]
    public class ValuesController : NeeSBaseController
    {
        #region Ctor
        public ValuesController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
        }
        #endregion Ctor

        #region Method

        /// <summary>
        /// Get values
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public IEnumerable<string> Get()
        {
            // The single fixed string shows the plugin's routes are reachable without touching any
            // logic or data.
            return new string[] { "NeeS info" };
        }

        /// <summary>
        /// Get value by Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet("{id}")]
        public string Get(int id)
        {
            // The id is ignored, so every id returns the same text.
            return "value";
        }

        /// <summary>
        /// Post value
        /// </summary>
        /// <param name="value"></param>
        [HttpPost]
        public void Post([FromBody] string value)
        {
        }

        /// <summary>
        /// Put by Id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        [HttpPut("{id}")]
        public void Put(int id, [FromBody] string value)
        {
        }

        /// <summary>
        /// Delete by Id
        /// </summary>
        /// <param name="id"></param>
        [HttpDelete("{id}")]
        public void Delete(int id)
        {
        }
        #endregion
    }
}
