/*
 * Turns a callback into an IDisposable that runs it once. The callback gets true from an explicit
 * Dispose call and false from the finalizer.
 */
using System;

namespace VELTATIA.TRS.Common.Utility.Misc
{
  public class Disposable : IDisposable
  {
    public delegate void Action(bool obj);

    private readonly Action dispose;
    private bool disposed = false;

    public Disposable(Action dispose)
    {
      this.dispose = dispose;
    }

    ~Disposable()
    {
      this.Dispose(false);
    }

    public void Dispose()
    {
      this.Dispose(true);
      // This stops the finalizer from later running the callback with false.
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (!this.disposed)
      {
        if (disposing)
        {
        }

        // The callback may be null. The flag is set either way, so repeated calls do nothing.
        if (dispose != null) this.dispose(disposing);
        disposed = true;
      }
    }
  }
}
