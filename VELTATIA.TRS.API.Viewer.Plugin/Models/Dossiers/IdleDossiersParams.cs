/*
 * Has the same repository and type filters as DossierParams, plus lastIdleDate. That is a
 * non-nullable DateTime, so it holds DateTime.MinValue when unset.
 */
using System;
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    public class IdleDossiersParams
    {
        public string repositoryTypes { get; set; }
        public string repositoriesOrder { get; set; }
        public System.Collections.ObjectModel.Collection<string> dossierTypes { get; set; }
        public string machineName { get; set; }
        public DateTime lastIdleDate { get; set; }
    }
}
