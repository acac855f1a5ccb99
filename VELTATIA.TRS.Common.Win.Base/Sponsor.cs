/*
 * Keeps a list of remoting lease sponsors that a background timer walks on each interval, so the
 * calling thread is not used for it. Register wraps a MarshalByRefObject that has an ILease in a
 * Sponsor and adds a weak reference to that sponsor to the shared static list. The sponsor itself
 * holds the remote object only weakly. On each tick the timer handler copies the list, calls Renew
 * on every sponsor whose object is still alive, and drops entries whose sponsor or object has been
 * collected. Timeout, interval and critical point come from appSettings, which the static
 * constructor reads once.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using System.Timers;
using log4net;

namespace VELTATIA.TRS.Common.Win.Base
{
  /// <summary>
  /// Sponsor for the remoting infrastructure.
  /// Registered MarshalByRefObject instances are checked in a timer interval so that the calling thread is not blocked.
  /// </summary>
  public class Sponsor : IDisposable
  {
    /// <summary>
    /// Weak, so the sponsor never keeps the remote object alive; once that object is collected,
    /// Elapsed marks the entry for removal.
    /// </summary>
    private readonly WeakReference _mbr = null;
    private readonly ILease _lease = null;
    private DateTime _currentLeaseTimeout = DateTime.Now;
    private bool _disposed = false;

    protected Sponsor(MarshalByRefObject mbr, ILease lease)
    {
      _mbr = new WeakReference(mbr);
      _lease = lease;
      // Timeout is subtracted from the lease's remaining time: a 5 minute lease with the 30 second
      // default gives now plus 4:30.
      _currentLeaseTimeout = DateTime.Now.Add(_lease.CurrentLeaseTime.Subtract(_timeout));
      
      if (_isDebugEnabled)
        _log.DebugFormat("Sponsor.CurrentLeaseTimeOut: {0}, AppDomain.GetCurrentThreadId: {1}", _currentLeaseTimeout, Thread.CurrentThread.ManagedThreadId);

      // Only a weak reference is listed, so the caller must hold the returned Sponsor; once the
      // sponsor is collected, the next tick removes the entry.
      _sponsors.Add(new WeakReference(this));

      if (_isDebugEnabled)
        _log.DebugFormat("Sponsors.Count: {0}, AppDomain.GetCurrentThreadId: {1}", _sponsors.Count, Thread.CurrentThread.ManagedThreadId);
    }

    /// <summary>
    /// These are defaults; the static constructor may overwrite them, which static readonly fields
    /// allow.
    /// </summary>
    private static readonly TimeSpan _timeout = TimeSpan.FromSeconds (30);
    private static readonly TimeSpan _interval = TimeSpan.FromSeconds (5);
    private static readonly TimeSpan _criticalPoint = TimeSpan.FromSeconds (15);
    private static readonly System.Timers.Timer _timer = null;
    /// <summary>
    /// Synchronized because Register can add entries from any thread while the timer thread reads
    /// and removes them.
    /// </summary>
    private static readonly ArrayList _sponsors = ArrayList.Synchronized (new ArrayList());
    private static readonly System.Timers.ElapsedEventHandler _handler = new ElapsedEventHandler (Elapsed);

    /// <summary>
    /// _log4net
    /// </summary>
    private static readonly ILog _log = LogManager.GetLogger (typeof (Sponsor));
    /// <summary>
    /// Field initializers run before the static constructor body, so this false is replaced there
    /// with the logger's actual setting.
    /// </summary>
    private static readonly bool _isDebugEnabled = false;

    static Sponsor ()
    {
      _isDebugEnabled = _log.IsDebugEnabled;     

      string str;
      // Keys are the type's full name plus a suffix, e.g.
      // VELTATIA.TRS.Common.Win.Base.Sponsor.Timeout. Values go through TimeSpan.Parse, so
      // "00:00:30" means 30 seconds, and a value it cannot parse throws inside the static
      // constructor, which leaves the type unusable.
      str = ConfigurationManager.AppSettings[string.Format ("{0}.Timeout", typeof (Sponsor).FullName)];
      if (!VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty (str, true))
        _timeout = TimeSpan.Parse (str);

      str = ConfigurationManager.AppSettings[string.Format ("{0}.Interval", typeof (Sponsor).FullName)];
      if (!VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty (str, true))
        _interval = TimeSpan.Parse (str);

      str = ConfigurationManager.AppSettings[string.Format ("{0}.CriticalPoint", typeof (Sponsor).FullName)];
      if (!VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty (str, true))
        _criticalPoint = TimeSpan.Parse (str);

      _timer = new System.Timers.Timer (_interval.TotalMilliseconds);
      _timer.Elapsed += _handler;
      // One-shot timer: Elapsed restarts it in its finally block, so passes never overlap, and the
      // next pass starts one interval after the previous one ends.
      _timer.AutoReset = false;
      _timer.Start ();
    }

    /// <summary>
    /// Factory method.
    /// </summary>
    /// <param name="obj">obj</param>
    /// <returns>obj</returns>
    public static Sponsor Register (object obj)
    {
      if (_isDebugEnabled)
        _log.DebugFormat ("Sponsor.Register, AppDomain.GetCurrentThreadId: {0}", Thread.CurrentThread.ManagedThreadId);

      MarshalByRefObject mbr = obj as MarshalByRefObject;
      // Objects that are not MarshalByRefObject, or that have no ILease, yield null, so callers
      // must check the result.
      ILease lease = mbr == null ? null : RemotingServices.GetLifetimeService (mbr) as ILease;
      return lease == null ? null : new Sponsor (mbr, lease);
    }

    /// <summary>
    /// Dispose.
    /// </summary>
    public void Dispose ()
    {
      if (_isDebugEnabled)
        _log.DebugFormat ("Sponsor.Dispose, AppDomain.GetCurrentThreadId: {0}", Thread.CurrentThread.ManagedThreadId);

      Dispose (true);
      GC.SuppressFinalize (this);
    }

    /// <summary>
    /// Dispose(bool disposing) executes in two distinct scenarios.
    /// If disposing equals true, the method has been called directly or indirectly by a user's code. Managed and unmanaged resources can be disposed.
    /// If disposing equals false, the method has been called by the runtime from inside the finalizer and you should not reference other objects. Only unmanaged resources can be disposed.
    /// </summary>
    /// <param name="disposing">bool</param>
    protected virtual void Dispose (bool disposing)
    {
      // This only sets the flag; the entry stays in the list until the sponsor is collected, and
      // Renew returns early for it meanwhile.
      if (_isDebugEnabled) 
        _log.DebugFormat ("Sponsor.Dispose({0}), AppDomain.GetCurrentThreadId: {1}", disposing, Thread.CurrentThread.ManagedThreadId);

      // Check to see if Dispose has already been called.
      if (!this._disposed)
      {
        // Note disposing has been done.
        _disposed = true;
      }
    }

    private static void Elapsed (object sender, ElapsedEventArgs e)
    {
      // With AutoReset off, the timer is disabled when this fires, so an enabled timer means a
      // start has already happened and this pass is skipped.
      if (_timer.Enabled)
        return;

      DateTime startTime = DateTime.Now;
      try
      {
        if (_isDebugEnabled) 
          _log.DebugFormat ("Sponsor.Elapsed, AppDomain.GetCurrentThreadId: {0}", Thread.CurrentThread.ManagedThreadId);
        // Works on a copy so that concurrent Register calls do not disturb the loop; the early
        // return for an empty list still runs the finally block, which restarts the timer.
        object[] sponsors = _sponsors.ToArray ();
        if (sponsors.Length == 0)
          return;

        if (_isDebugEnabled)
          _log.DebugFormat ("Sponsors.Length: {0}, AppDomain.GetCurrentThreadId: {1}", sponsors.Length, Thread.CurrentThread.ManagedThreadId);

        // An entry counts as dead when its sponsor or its remote object was collected; an
        // exception for one entry is logged and the loop continues.
        ArrayList corpses = new ArrayList ();
        foreach (WeakReference wref in sponsors)
        {
          try
          {
            Sponsor sponsor = wref.Target as Sponsor;
            MarshalByRefObject instance = sponsor == null ? null : sponsor._mbr.Target as MarshalByRefObject;

            if (instance != null)
              sponsor.Renew ();
            else
              corpses.Add (wref);
          }
          catch (Exception ex)
          {
            if (_isDebugEnabled) 
              _log.Debug (string.Format ("Sponsor.Elapsed, AppDomain.GetCurrentThreadId: {0}", Thread.CurrentThread.ManagedThreadId), ex);
          }
        }

        // Remove corpses
        if (corpses.Count > 0)
        {
          if (_isDebugEnabled)
            _log.DebugFormat ("Sponsors.Count: {0}, AppDomain.GetCurrentThreadId: {1}", _sponsors.Count, Thread.CurrentThread.ManagedThreadId);

          foreach (WeakReference wref in corpses)
            _sponsors.Remove (wref);

          if (_isDebugEnabled)
            _log.DebugFormat ("Sponsors.Count: {0}, AppDomain.GetCurrentThreadId: {1}", _sponsors.Count, Thread.CurrentThread.ManagedThreadId);
        }
      }
      catch (Exception ex)
      {
        if (_isDebugEnabled) 
          _log.Debug (string.Format ("Sponsor.Elapsed, AppDomain.GetCurrentThreadId: {0}", Thread.CurrentThread.ManagedThreadId), ex);
      }
      finally
      {
        TimeSpan duration = DateTime.Now.Subtract (startTime);
        // A pass longer than the critical point (15 seconds by default) is logged at fatal level
        // even when debug logging is off.
        if (duration > _criticalPoint)
        {
          _log.FatalFormat ("CRITIAL Duration: {0}, Timeout: {1}, Interval: {2}, Sponsors.Count: {3}", duration, _timeout, _interval, _sponsors.Count);
        }

        if (!_timer.Enabled)
          _timer.Start ();
      }
    }

    private void Renew ()
    {
      try
      {
        // A disposed sponsor returns here and does no further work.
        if (this._disposed)
        {
          if (_isDebugEnabled)
             _log.DebugFormat ("Sponsor.Renew - Disposed, AppDomain.GetCurrentThreadId: {0}", Thread.CurrentThread.ManagedThreadId);

          //carbage collection will collect it and Finalize will be called.
          return;
        }
      }
      catch (Exception ex)
      {
       if (_isDebugEnabled) 
          _log.Debug (string.Format ("Sponsor.Renw, AppDomain.GetCurrentThreadId: {0}", Thread.CurrentThread.ManagedThreadId), ex);
      }
    }
  }
}
