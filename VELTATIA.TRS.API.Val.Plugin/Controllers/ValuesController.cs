using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace VELTATIA.TRS.API.Val.Plugin.Controllers
{
    /// <summary>
    /// Placeholder controller under api/val/values that returns fixed strings and ignores ids and
    /// bodies. It still inherits ValAuthorization from the base class.
    /// </summary>
    [Route("api/val/[controller]")]
    public class ValuesController : ValBaseController
    {
        public ValuesController(IHttpContextAccessor httpContextAccessor)
            : base(httpContextAccessor)
        {
        }

        // GET api/val/values
        [HttpGet]
        public IEnumerable<string> Get()
        {
            // This is a constant response that doesn't depend on any stored data.
            return new string[] { "Val info" };
        }

        // GET api/val/values/5
        [HttpGet("{id}")]
        public string Get(int id)
        {
            return "value";
        }

        // POST api/val/values
        [HttpPost]
        public void Post([FromBody] string value)
        {
        }

        // PUT api/val/values/5
        [HttpPut("{id}")]
        public void Put(int id, [FromBody] string value)
        {
        }

        // DELETE api/val/values/5
        [HttpDelete("{id}")]
        public void Delete(int id)
        {
        }
    }
}
