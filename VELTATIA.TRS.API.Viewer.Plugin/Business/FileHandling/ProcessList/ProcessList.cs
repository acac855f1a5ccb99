/*
 * Merges concurrent copy requests for the same source and destination into one job. CopyFile looks
 * for a pending entry with the same SourceFile and DestinationFile in a static list shared by all
 * callers, adding the request if none exists. Either way it subscribes the caller's callback to
 * that entry's Finished event. Only the caller that added the entry gets true and should perform
 * the copy. When the copy ends, CopyFinished must be called with the stored entry: it removes the
 * entry, notifies CachingManager of the dossier and raises Finished for all subscribers.
 */
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling;
using VELTATIA.TRS.Viewer.Cache;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling.ProcessList;

public class ProcessFile
{
    public string SourceFile { get; private set; }
    public string DestinationFile { get; private set; }
    public long DossierKey { get; private set; }
    public string VersionLabel { get; private set; }
    public string ContentType { get; private set; }
    public string ObjectId { get; private set; }
    public delegate void FinishDelegate(bool isSucceed);
    public event FinishDelegate Finished;

    public ProcessFile(string sourceFile, string destinationFile, long dossierKey, string versionLabel, string contentType, string ObjectId)
    {
        this.SourceFile = sourceFile;
        this.DestinationFile = destinationFile;
        this.DossierKey = dossierKey;
        this.VersionLabel = versionLabel;
        this.ContentType = contentType;
        this.ObjectId = ObjectId;
    }

    /// <summary>
    /// Nothing happens when no callback has subscribed.
    /// </summary>
    public void InvokeFinished(bool isSucceed)
    {
        if (Finished != null)
        {
            Finished(isSucceed);
        }
    }
}

public class ProcessList
{
    /// <summary>
    /// _processFiles
    /// </summary>
    private static IList<ProcessFile> _processFiles = new List<ProcessFile>();

    /// <summary>
    /// CopyFile
    /// </summary>
    /// <param name="processFile"></param>
    /// <param name="finishFunc"></param>
    /// <returns></returns>
    public static bool CopyFile(ProcessFile processFile, ProcessFile.FinishDelegate finishFunc)
    {
        bool needProcess = false;
        // The lock on the shared list serializes lookup, add and subscribe against CopyFinished's
        // removal.
        lock (_processFiles)
        {
            var file = _processFiles.Where(f =>
                                           f.SourceFile == processFile.SourceFile &&
                                           f.DestinationFile == processFile.DestinationFile).FirstOrDefault();
            if (file == null)
            {
                file = processFile;
                _processFiles.Add(file);
                needProcess = true;
            }
            // Subscribing inside the lock means a request either joins before removal and is
            // notified, or finds no entry and starts a new copy.
            file.Finished += finishFunc;
        }
        return needProcess;
    }

    /// <summary>
    /// CopyFinished
    /// </summary>
    /// <param name="copyFile"></param>
    public static void CopyFinished(ProcessFile copyFile, bool isSucceed)
    {
        lock (_processFiles)
        {
            // Remove compares references, because ProcessFile does not override Equals, so the
            // instance passed must be the one stored by CopyFile.
            _processFiles.Remove(copyFile);
            CachingManager.Instance.AddFile(copyFile.DossierKey);
        }
        // The callbacks run outside the lock. Since the entry is already removed, a request
        // arriving now starts a fresh copy.
        copyFile.InvokeFinished(isSucceed);
    }
}
