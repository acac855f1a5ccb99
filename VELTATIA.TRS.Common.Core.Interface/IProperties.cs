/*
 * Defines a keyed property store convertible to XML. It has typed GetProperty overloads that take
 * a default value, a SetProperty call, a PropertyChanged event and Clone.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface IProperties : IXmlConvertable
	{
		ArrayList GetKeys();
		object GetProperty( string key , object defaultvalue );
		object GetProperty( string key );
		/// <summary>
		/// Overloads are chosen by the default value's static type, so passing an int literal binds
		/// this overload rather than the object one.
		/// </summary>
		int	GetProperty( string key , int defaultvalue );
		bool GetProperty( string key , bool defaultvalue );
		short GetProperty( string key , short defaultvalue );
		byte GetProperty( string key , byte defaultvalue );
		string GetProperty( string key , string defaultvalue );
		Enum GetProperty(string key , Enum defaultvalue );
		void SetProperty( string key , object val );

		event PropertyEventHandler PropertyChanged;

		IProperties Clone();
	} //end IProperties
} //end namespace VELTATIA.TRS.Common.Core.Interface
