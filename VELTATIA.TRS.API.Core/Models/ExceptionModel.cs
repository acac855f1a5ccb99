/*
 * Carries an exception's name, message and stack text.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class ExceptionModel
    {
        public string Name { get; set; }

        public string Message { get; set; }

        public string Stack { get; set; }
    }
}
