/*
 * Wraps System.Diagnostics.Process for internal use and adds a lookup of running processes by full
 * executable path. GetProcessesByFullName narrows the name-based lookup to live processes whose
 * main module file matches that path. Two wrappers count as equal when their main module files
 * have the same path.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Win.IO;

namespace VELTATIA.TRS.Common.Configuration.Base.Diagnostics
{
  class Process
  {
    readonly System.Diagnostics.Process _process = null;
    private Process(System.Diagnostics.Process process)
    {
      _process = process;
    }
    internal void Kill()
    {
      _process.Kill();
    }
    internal bool WaitForExit(int milliseconds)
    {
      return _process.WaitForExit(milliseconds);
    }
    internal bool HasExited
    {
      get
      {
        return _process.HasExited;
      }
    }

    internal static Process[] GetProcessesByName(string processName)
    {
      ArrayList list = new ArrayList();
      foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcessesByName(processName)) list.Add(new Process(process));
      return (Process[])list.ToArray(typeof(Process));
    }
    internal static Process[] GetProcessesByFullName(string fullName)
    {
      // Looks up candidates by the bare file name, then confirms each one by its full path.
      string processName = Path.GetFileNameWithoutExtension(fullName);
      ArrayList list = new ArrayList();
      foreach (Process process in GetProcessesByName(processName))
      {
        try
        {
          if (process.HasExited)
          {
            continue;
          }
          // The path comparison ignores case. Reading MainModule can throw, for instance when
          // access is denied; such processes are skipped silently, as are ones that have already
          // exited.
          if (String.Compare(process._process.MainModule.FileName, fullName, true) == 0) list.Add(process);
        }
        catch (Exception)
        {
        }
      }
      return (Process[])list.ToArray(typeof(Process));
    }

    internal static Process Start(string fileName)
    {
      return new Process(System.Diagnostics.Process.Start(fileName));
    }

    internal int Id
    {
      get
      {
        return _process.Id;
      }
    }

    internal void Close()
    {
      _process.Close();
    }

    internal bool Start()
    {
      return _process.Start();
    }

    public override bool Equals(object obj)
    {
      if (base.Equals(obj))
        return true;

      if (!(obj is Process))
        return false;

      Process process = (Process)obj;
      // Unlike the lookup in GetProcessesByFullName, this comparison is case-sensitive.
      return _process.MainModule.FileName == process._process.MainModule.FileName;
    }

    public override int GetHashCode()
    {
      return _process.MainModule.FileName.GetHashCode();
    }
  }
}
