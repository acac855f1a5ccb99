/*
 * Plain data shapes for sending dossier links: a request with dossier keys, host name, export
 * rows, subject, body, an attach flag and recipient key lists; a per-dossier summary; a response;
 * and submission update parameters.
 */
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.JobView.Entity;
using System;
using System.Collections;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    public class SendDossierUrlRequest
    {
        public Int64[] DossierKeys { get; set; }
        public string HostName { get; set; }
        public List<DossierListExportModel> dossierListItems { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsAttachFile { get; set; }
        /// <summary>
        /// Recipients are given as numeric keys rather than address strings, and the same holds for
        /// CcEmails.
        /// </summary>
        public List<long> ToEmails { get; set; }
        public List<long> CcEmails { get; set; }
    }

    public class SendDossierModel
    {
        public string Name { get; set; }
        public string DossierType { get; set; }
        public string Region { get; set; }
        public int SequenceCount { get; set; }
        public string RepositoryPath { get; set; }
        public string Status { get; set; }
        public string DossierUrl { get; set; }
    }    

    public class SendDossierResponse
    {
        public List<DossierListExportModel> DossiersURL { get; set; }
        /// <summary>
        /// ArrayList is untyped, so whoever reads it must cast each element.
        /// </summary>
        public ArrayList AllGroupsUsers { get; set; }
    }      
    
    public class UpdateSubmissionParams
    {
        public int SubmissionKey { get; set; }
        public DateTime LastModifiedDate { get; set; }
    }

}
