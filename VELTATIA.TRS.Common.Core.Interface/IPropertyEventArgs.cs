namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Details of one property change: the key, and the values before and after it.
	/// </summary>
	public interface IPropertyEventArgs
	{
		IProperties Properties{get;}
		string Key { get; }
		object NewValue { get; }
		object OldValue { get; }
	} //end interdace IPropertyEvetnArgs
} //end namespace VELTATIA.TRS.Common.Core.Interface
