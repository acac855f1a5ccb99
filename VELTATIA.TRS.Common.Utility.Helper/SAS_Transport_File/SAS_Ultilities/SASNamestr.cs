using System;






namespace VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File.SAS_Ultilities

{
	/// <summary>

	/// Namestr structure is a 140-byte structure (actually, it uses 136 bytes; 

	/// the remaining 4 bytes are fields)

	/// that describes the content and attributes of a variable in a SAS data set.  

	/// The Variables  section of a SAS transport file contains one namestr per variable;  

	/// the list of namestrs can continue across record boundaries.  

	/// </summary>

	public class SASNamestr

	{

		#region enum types



		/// <summary>

		/// Enumeration constants for alignments type.

		/// </summary>

		public enum Alignments

		{

			/// <summary>

			/// Left value for alignments type.

			/// </summary>

			Left = 0,



			/// <summary>

			/// Right value for alignments type.

			/// </summary>

			Right = 1

		}



		/// <summary>

		/// Enumeration constants for display types.

		/// </summary>

		public enum DisplayTypes

		{

			/// <summary>

			/// Default value for display types.

			/// </summary>

			Default = 0,



			/// <summary>

			/// Date value for display types.

			/// </summary>

			Date = 1,



			/// <summary>

			/// Time value for display types.

			/// </summary>

			Time = 2,



			/// <summary>

			/// DateTime value for display types.

			/// </summary>

			DateTime = 3,



			/// <summary>

			/// DateTimeFrac value for display types.

			/// </summary>

			DateTimeFrac = 4

		}

		#endregion



		#region fields



		/// <summary>

		/// Declare a private variable for the type of the namestr.

		/// </summary>

		private int _ntype;



		/// <summary>

		/// Declare a private variable for the length of the namestr.

		/// </summary>

		private int _nlen;



		/// <summary>

		/// Declare a private variable for the varnum of the namestr.

		/// </summary>

		private int _nvarnum;



		/// <summary>

		/// Declare a private variable for the name of the namestr.

		/// </summary>

		private string _nname;



		/// <summary>

		/// Declare a private variable for the label of the namestr.

		/// </summary>

		private string _nlabel;



		/// <summary>

		/// Declare a private variable for the format of the namestr.

		/// </summary>

		private string _nform;



		/// <summary>

		/// Declare a private variable for the format width 

		/// of the namestr.

		/// </summary>

		private int _fmtW;



		/// <summary>

		/// Declare a private variable for the format decimals 

		/// of the namestr.

		/// </summary>

		private int _fmtD;



		/// <summary>

		/// Declare a private variable for the alignments 

		/// of the namestr.

		/// </summary>

		private int _njust;



		/// <summary>

		/// Declare a private variable for the informat

		/// of the namestr.

		/// </summary>

		private string _niform;



		/// <summary>

		/// Declare a private variable for the informat width 

		/// of the namestr.

		/// </summary>

		private int _ifmtW;



		/// <summary>

		/// Declare a private variable for the informat decimals 

		/// of the namestr.

		/// </summary>

		private int _ifmtD;



		/// <summary>

		/// Declare a private variable for the position 

		/// of the namestr.

		/// </summary>

		private int _npos;



		/// <summary>

		/// Declare a private variable for the label length 

		/// of the namestr.

		/// </summary>

		private int _lablen;

		#endregion



		#region properties

		/// <summary>

		/// Get/Set the type of this namestr.

		/// </summary>

		public int Type

		{

			get { return _ntype; }

			set { _ntype = value; }

		}



		/// <summary>

		/// Get/Set the varnum of this namestr.

		/// </summary>

		public int Varnum

		{

			get { return _nvarnum; }

			set { _nvarnum = value; }

		}



		/// <summary>

		/// Get/Set the alignment of this namestr.

		/// </summary>

		public Alignments Alignment

		{

			// The value is cast without a range check, so codes other than 0 and 1 pass through as
			// unnamed enum values.
			get { return (Alignments)_njust; }

			set { _njust = (int)value; }

		}



		/// <summary>

		/// Get/Set the name of this namestr.

		/// </summary>

		public string Name

		{

			get { return _nname; }

			set { _nname = value; }

		}



		/// <summary>

		/// Get/Set the label of this namestr.

		/// </summary>

		public string Label

		{

			get { return _nlabel; }

			set { _nlabel = value; }

		}



		/// <summary>

		/// Get the SAS type enum of this namestr.

		/// </summary>

		public SASColumn.SASType SASType

		{

			get

			{

				// Only type code 1 counts as numeric. Any other code, including 0 on a new
				// instance, reads as character.
				return (_ntype == 1) ?

				   SASColumn.SASType.Numeric : SASColumn.SASType.Character;

			}

		}



		/// <summary>

		/// Get/Set the length of this namestr.

		/// </summary>

		public int Length

		{

			get { return _nlen; }

			set { _nlen = value; }

		}



		/// <summary>

		/// Get/Set the format of this namestr.

		/// </summary>

		public string Format

		{

			get { return _nform; }

			set { _nform = value; }

		}



		/// <summary>

		/// Get/Set the format width of this namestr.

		/// </summary>

		public int FormatWidth

		{

			get { return _fmtW; }

			set { _fmtW = value; }

		}



		/// <summary>

		/// Get/Set the format decimals of this namestr.

		/// </summary>

		public int FormatDecimals

		{

			get { return _fmtD; }

			set { _fmtD = value; }

		}



		/// <summary>

		/// Get/Set the informat decimals of this namestr.

		/// </summary>

		public int InformatDecimals

		{

			get { return _ifmtD; }

			set { _ifmtD = value; }

		}



		/// <summary>

		/// Get/Set the informat length of this namestr.

		/// </summary>

		public int InformatLength

		{

			get { return _ifmtW; }

			set { _ifmtW = value; }

		}



		/// <summary>

		/// Get/Set the informat of this namestr.

		/// </summary>

		public string Informat

		{

			get { return _niform; }

			set { _niform = value; }

		}



		/// <summary>

		/// Get/Set the position of this namestr.

		/// </summary>

		public int Position

		{

			get { return _npos; }

			set { _npos = value; }

		}



		/// <summary>

		/// Get/Set the label length of this namestr.

		/// </summary>

		public int LabelLength

		{

			get { return _lablen; }

			set { _lablen = value; }

		}

		#endregion



		#region constructors

		/// <summary>

		/// Default constructor for a namestr.

		/// </summary>

		public SASNamestr()

		{ }



		/// <summary>

		/// A constructor with the given type, 

		/// length, format, format width, and format decimal

		/// for the new created namestr.

		/// </summary>

		/// <param name="name">the name of the namestr.</param>

		/// <param name="type">the type of the namestr.</param>

		/// <param name="length">the length of the namestr.</param>

		/// <param name="format">the format of the namestr.</param>

		/// <param name="width">the width of the namestr.</param>

		/// <param name="decimals">the decimals of the namestr.</param>

		public SASNamestr(string name, SASColumn.SASType type, int length, string format, 

			int width, int decimals)

		{

			// The alignment, informat, position and label fields keep their default values with
			// this constructor.
			_nname = name;

			_ntype = (int)type;

			_nlen = length;

			_nform = format;

			_fmtD = decimals;

			_fmtW = width;

		}

		#endregion



		#region methods



		/// <summary>

		/// Check if this is a character namestr.

		/// </summary>

		/// <returns>true for being character namestr, 

		/// false for being numerical namestr.</returns>

		public bool IsCharacter()

		{

			// Depends on SASType, so every type code other than 1 is treated as character.
			return this.SASType == SASColumn.SASType.Character;

		}

		#endregion

	}

}
