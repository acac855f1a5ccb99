/*
 * Pairs the index schema with the regional one and their checksums. GetSchemas resolves the pair
 * from index version, region and regional version, and Create derives it from a loaded index XML
 * document.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface ISchemas
    {
        Interface.ISchemas GetSchemas(string indexVersion, string region, string regionalVersion);
        Interface.ISchemas Create(Interface.Xml.IIndexXmlDocument index);
        Interface.ISchema Index { get; }
        Interface.ISchema Regional { get; }
        Common.Configuration.Interface.IUtilChecksum[] UtilChecksums { get; }
    }
}
