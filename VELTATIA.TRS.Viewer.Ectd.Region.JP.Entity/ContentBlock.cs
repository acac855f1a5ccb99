/*
 * Holds three string properties (title, parameter and version) and has no logic.
 */
using System;


namespace VELTATIA.TRS.Viewer.Ectd.Region.JP.Entity
{
    public class ContentBlock
    {
        public string Title { get; set; }
        public string Param { get; set; }
        public string Version { get; set; }
    }
}
