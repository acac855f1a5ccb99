namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Defines a file operation.
    /// </summary>
    public delegate void FileOperationDelegate();
}
