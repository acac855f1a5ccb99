/*
 * Pairs a named destination's name with its page number, which is serialized through
 * JsonConverterPageNumber, and optionally the parsed ActionInfo describing it.
 */
using System.ComponentModel.DataAnnotations;
using VELTATIA.TRS.Common.PDF.Logic;
using Newtonsoft.Json;

namespace VELTATIA.TRS.Common.PDF.Vlm.Models
{
    public class NamedDest
    {
        public NamedDest()
        {
        }

        public NamedDest(string name, int numpage)
        {
            Name = name;
            Page = numpage;
        }

        public string Name { get; set; }

        [JsonConverter(typeof(JsonConverterPageNumber))]
        public int Page { get; set; }

        public ActionInfo ActionInfo { get; set; }
    }
}
