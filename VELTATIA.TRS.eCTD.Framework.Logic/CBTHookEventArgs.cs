namespace VELTATIA.TRS.eCTD.Framework.Logic
{
    /// <summary>
    /// Define args for CBT hook eventhandler.
    /// </summary>
    public class CBTHookEventArgs: System.EventArgs
    {
        /// <summary>
        /// Window handle.
        /// </summary>
        public System.IntPtr Handle;

        /// <summary>
        /// Window class name.
        /// </summary>
        public string ClassName;

        /// <summary>
        /// Dialog window title.
        /// </summary>
        public string Title;

        /// <summary>
        /// True means that it is a dialog window.
        /// </summary>
        public System.Boolean IsDialogWindow;
    }
}
