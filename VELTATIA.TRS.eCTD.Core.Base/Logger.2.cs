using System;

namespace VELTATIA.TRS.eCTD.Core.Base
{
	public class SummaryNode : Interface.ISummaryNode
	{
		/// <summary>
		/// Every node starts with an empty child list that is bound to it as owner.
		/// </summary>
		public SummaryNode()
		{
			this.Nodes = new SummaryNodeList(this);
		}

		public string Text
		{
			get;
			set;
		}

		public Interface.ISummaryNodeList Nodes
		{
			get;
			set;
		}

		public Interface.ISummaryNode Parent
		{
			get;
			set;
		}

		public Common.Core.Interface.IMetaData Tag
		{
			get;
			set;
		}
	}
	/// <summary>
	/// Forwards entries as errors. Built without a logger, it discards everything.
	/// </summary>
	public class SystemLogger : Interface.IValidatorLogger
	{
		private readonly Interface.ILogger _logger;

		public SystemLogger(Interface.ILogger logger)
		{
			this._logger = logger;
		}

		public SystemLogger() { }

		public void Log(Common.Logging.Interface.ILogEntry entry, Exception exception)
		{
			if (null != this._logger)
			{
				this._logger.Error(entry, exception);
			}
		}
	}
}
