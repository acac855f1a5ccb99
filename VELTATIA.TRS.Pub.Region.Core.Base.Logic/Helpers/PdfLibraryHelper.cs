/*
 * Holds one PDF library instance for the lifetime of this object. After construction Unity calls
 * UnityInitialize, which creates the library from the injected factory and initializes it, and
 * Dispose terminates it. The constructor records the creating thread's hash code.
 */
using System;
using System.Threading;

using VELTATIA.TRS.Common.PDF.Interface;

using log4net;
using VELTATIA.TRS.Common.Logging.Timer;
using Unity;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers
{
    public class PdfLibraryHelper : IDisposable
    {
        private readonly int _thread = Int32.MaxValue;
        private ILibrary _library = null;

        public PdfLibraryHelper()
        {
            _thread = Thread.CurrentThread.GetHashCode();
        }

        [Dependency]
        public Func<ILibrary> CreatePdfLibrary { get; set; }

        [InjectionMethod]
        public void UnityInitialize()
        {
            _library = CreatePdfLibrary();
            _library.Initialize();
        }

        /// <summary>
        /// This relies on UnityInitialize having run, because _library is null until then.
        /// </summary>
        public void SetFullFontEmbedding(bool forceFullFontEmbedding = false)
        {
            _library.SetFullFontEmbedding(forceFullFontEmbedding);
        }

        public void Dispose()
        {
            // When initialization never ran, Dispose does nothing.
            if (_library != null)
            {
                _library.Terminate();
            }
        }
    }
}
