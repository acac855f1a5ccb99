namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// windows服务的状态
	/// </summary>
    public enum ServiceState
    {
		/// <summary>
		/// 未响应服务
		/// </summary>
        Unreponse = 0,
		/// <summary>
		/// 未发现服务
		/// </summary>
        NotFound = 1,
		/// <summary>
		/// 停止的服务
		/// </summary>
        Stopped = 2,
		/// <summary>
		/// 开始重启服务
		/// </summary>
        RestartOK = 3,
		/// <summary>
		/// 重启服务失败
		/// </summary>
        RestartFail = 4,
		/// <summary>
		/// 运行的服务
		/// </summary>
        Running = 5,
		/// <summary>
		/// 未明确的服务
		/// </summary>
        Unknown = 6
    }
}
