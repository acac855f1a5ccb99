/*
 * Declares two sequential-layout structs: a message record with handle, parameters, time and
 * point, and a file size paired with its path.
 */
using System;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Core.Logic
{
	#region structs

	[StructLayout(LayoutKind.Sequential)]
	public struct MSG
	{
		public IntPtr handle;
		public uint msg;
		public IntPtr wParam;
		public IntPtr lParam;
		public uint time;
		public Point p;
	}

	/// <summary>
	/// Pack = 0 keeps the platform's default field alignment.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 0)]
	public struct FileSizeAndPath
	{
		public Int64 Size;
		public string Path;
	}

	#endregion structs
}
