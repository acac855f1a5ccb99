/*
 * Serializable pairing of a class name, given at construction, with a string dictionary of
 * configuration parameters that starts empty.
 */
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [Serializable]
    public class GeneralConfig
    {
        public GeneralConfig(string className)
        {
            this.ClassName = className;
        }
        public string ClassName { get; set; }
        public Dictionary<string, string> ConfigParameters { get; set; } = new Dictionary<string, string>();
    }
}
