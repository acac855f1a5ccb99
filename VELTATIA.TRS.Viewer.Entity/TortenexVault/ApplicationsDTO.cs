/*
 * Response shapes for a Vault applications query. ApplicationRes inherits the status fields and
 * CheckResponse from VaultBase and lists applications, each nesting its related documents under a
 * Data list.
 */
using System.Collections.Generic;
using System;

namespace VELTATIA.TRS.Viewer.Entity.TortenexVault
{
    public class ApplicationRes : VaultBase
    {
        public List<Application> Data { get; set; }
    }

    public class Application
    {
        public string Id { get; set; }
        public DocumentApplicationRelationship Document_applications__vr { get; set; }
    }

    public class DocumentApplicationRelationship
    {
        public List<VaultDocument> Data { get; set; }
    }

    public class VaultDocument
    {
        public string Id { get; set; }
        public string Name__v { get; set; }
        public string Type__v { get; set; }
        public string SubType__v { get; set; }
        public string Classification__v { get; set; }
        /// <summary>
        /// Not nullable, so a document without this value holds DateTime.MinValue.
        /// </summary>
        public System.DateTime Version_modified_date__v { get; set; }
    }
}
