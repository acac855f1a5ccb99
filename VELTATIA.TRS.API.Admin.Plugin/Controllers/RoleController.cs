/*
 * Answers role requests with fixed values. GET returns either a one-item list or a constant
 * string, while POST, PUT and DELETE bind their input without using it. Because those three
 * actions return void, they reply 200 with an empty body.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/[controller]")]
    public class RoleController : AdminBaseController
    {
        public RoleController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
        }

        [HttpGet()]
        public IEnumerable<string> Get()
        {
            return new string[] { "Admin info" };
        }


        /// <summary>
        /// Returns the same string for every id.
        /// </summary>
        [HttpGet("{id}")]
        public string Get(int id)
        {
            return "value";
        }


        /// <summary>
        /// The body is bound to a string and then ignored.
        /// </summary>
        [HttpPost()]
        public void Post([FromBody] string value)
        {
        }

        [HttpPut("{id}")]
        public void Put(int id, [FromBody] string value)
        {
        }

        [HttpDelete("{id}")]
        public void Delete(int id)
        {
        }
    }
}
