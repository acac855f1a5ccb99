/*
 * Contract for exporting a publication to a file under a given DmsFolder, with settable path,
 * options, a partial flag and an untyped node list.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Main.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace VELTATIA.TRS.Pub.Main.Interface
{
    public interface IExportPublication
    {
        string Path { get; set; }

        OptionsType Options { get; set; }

        bool Partial { get; set; }

        ArrayList Nodes { get; set; }

        void ExportPublicationToFile(IPublication publication, DmsFolder dmsFolder);
    }
}
