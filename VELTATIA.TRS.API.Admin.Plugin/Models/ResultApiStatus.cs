namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// enum status for result api
    /// </summary>
    public enum ResultApiStatus
    {
        ///<summary>The operation is success</summary>
        ///<value>1</value>
        Success = 1,

        ///<summary>The operation was error</summary>
        ///<value>2</value>
        Error = 2,

        ///<summary>The operation was warning</summary>
        ///<value>3</value>
        Warning = 3,

        ///<summary>The operation has message</summary>
        ///<value>4</value>
        Information = 4
    }
}
