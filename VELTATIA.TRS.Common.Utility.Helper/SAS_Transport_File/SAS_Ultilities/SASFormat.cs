using System;





namespace  VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File.SAS_Ultilities

{

	/// <summary>

	/// Provide methods that can generate a format string from 

	/// SAS inner naming rules.

	/// </summary>

	public class SASFormat

	{

		#region constants and fields

		/// <summary>

		/// Declare a private variable for type of this format.

		/// </summary>

		private SASColumn.SASType _type;



		/// <summary>

		/// Declare a private variable for the name of this format.

		/// </summary>

		private string _name;



		/// <summary>

		/// Declare a private variable for the width of this format.

		/// </summary>

		private int _w;



		/// <summary>

		/// Declare a private variable for the decimals of this format.

		/// </summary>

		private int _d;

		#endregion

		

		#region properties

		/// <summary>

		/// Get/Set the format name.

		/// </summary>

		public string Name

		{

			get { return _name; }

			set { _name = value; }

		}



		/// <summary>

		/// Get/Set the width of the format.

		/// </summary>

		public int Width

		{

			get { return _w; }

			set { _w = value; }

		}

		#endregion



		#region constructors

		/// <summary>

		/// Default constructor. Initialize field this.type, this.name,

		/// this.w and this.d with the argument.

		/// </summary>

		/// <param name="ns">

		/// where the parameter of a format string comes from.

		/// </param>

		public SASFormat(SASNamestr ns)

		{

			this._type = ns.SASType;

			this._name = ns.Format;

			this._w = ns.FormatWidth;

			this._d = ns.FormatDecimals;

		}

		#endregion



		#region methods

		/// <summary>

		/// produce a Format or Informat String (initial label format "w.d")

		///							(subsequent formats "name[w][.][d]")

		///							example $3.1

		/// step #1 apply $ prefix if character, strip leading $ and w suffix if not character

		/// step #2 append w.d to name if w or d present

		/// step #3 append "." if w or d present but the get or	Equals "." present

		///							(exception: skip appending "." if the name ends in a number

		///							example: $BEST6.2   $CB17.3   $HEX6.2  BEST6.2   BINARY3.-  YEN16.    DOLLAR19.3)

		/// </summary>

		/// <param name="type">the type of this SAS format.</param>

		/// <param name="name">the name of this SAS format.</param>

		/// <param name="w">the width.</param>

		/// <param name="d">the decimals.</param>

		/// <returns>The compound format name.</returns>

		public static string Munge(SASColumn.SASType type, string name, 

			int? w, int? d)

		{

			// Widths and decimals of null or 0 and below count as absent.
			bool hasName = !(name == null || name.Length == 0);

			bool hasW = !(!w.HasValue || w <= 0);

			bool hasD = !(!d.HasValue|| d <= 0);

			// With neither a name nor a width there is nothing to format, so null is returned.
			if (!hasName && !hasW)

				return null;

			string sname = name == null ? "" : name;

			switch (type)

			{

				// Character formats always carry a "$" prefix. Example: name "CHAR", w 8 gives
				// "$CHAR8.".
				case SASColumn.SASType.Character:

					if (!sname.Contains("$"))

						sname = "$" + sname;

					if (hasW)

						sname += w;

					string cformat = sname + ".";

					// Decimals are appended only when there is also a width. Example: "BEST", w 6,
					// d 2 gives "BEST6.2".
					if (hasW && hasD)

						cformat += d;

					return cformat;

				case SASColumn.SASType.Numeric:

					if (hasW)

						sname += w;

					string nformat = sname + ".";

					if (hasW && hasD)

						nformat += d;

					return nformat;

				// Any other type gives null, the same as having no name or width.
				default:

					return null;

			}

		}

		#endregion

	}

}
