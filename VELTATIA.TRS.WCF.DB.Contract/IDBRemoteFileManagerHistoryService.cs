/*
 * Write-only history service: its one member, AddNew, inserts a VelvovoRemoteFileManagerHistory
 * record and returns a nullable long.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Contract
{
    public interface IDBRemoteFileManagerHistoryService : IDBService
    {
        long? AddNew(VelvovoRemoteFileManagerHistory param);
    }
}
