using System.Data;



namespace VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File.SAS_Ultilities

{
	/// <summary>

	/// This abstract class declares a series of abstract methods and properties

	/// that a dataset should have.

	/// </summary>

	public abstract class SASDataset

	{

		#region canstructors



		/// <summary>

		/// Default constructor.

		/// </summary>

		protected SASDataset()

		{ }

		#endregion



		#region properties



		/// <summary>

		/// Get the name of the dataset object.

		/// </summary>

		public abstract string Name { get; set; }



		/// <summary>

		/// Get the generated datatable that contains the table

		/// and each column levels infomations.

		/// </summary>

		public abstract DataTable Contents { get; }



		/// <summary>

		/// Get the generated datatable containing only

		/// the table data itself. Actually, it is the same as the CurrentView property.

		/// </summary>

		public abstract DataTable Data { get; }



		/// <summary>

		/// Get/Set the datatable containing current view of a page data.

		/// </summary>

		public abstract DataTable CurrentViewTable { get; set; }



		/// <summary>

		/// Get the datatable containing what the SAS file have.

		/// </summary>

		public abstract DataTable DefaultViewTable { get; }



		/// <summary>

		/// Get the total number of row of the table.

		/// </summary>

		public abstract long RowCount { get; }



		/// <summary>

		/// Get the total number of columns of the table.

		/// </summary>

		public abstract long ColumnCount { get; }



		/// <summary>

		/// Get/Set the label property.

		/// </summary>

		public abstract string Label { get; set; }



		/// <summary>

		/// Set/Get isPaged property.

		/// </summary>

		public abstract bool IsPaged { get; set; }



		/// <summary>

		/// Set/Get current position of cursor.

		/// </summary>

		public abstract long CursorPosition { get; set; }



		/// <summary>

		/// Set/Get how many row for a page.

		/// </summary>

		public abstract int PageSize { get; set; }

		#endregion



		#region methods



		/// <summary>

		/// Enable the paging function.

		/// </summary>

		public abstract void SetPaging();



		/// <summary>

		/// Reload current page if exists.

		/// </summary>

		public abstract void Reload();



		/// <summary>

		/// Fetch a piece of data-set with the given start row and count.

		/// </summary>

		/// <param name="start">starting row.</param>

		/// <param name="count">number of rows.</param>

		/// <returns>the data-set.</returns>

		public abstract DataTable Fetch(long start, int count);



		#endregion

	}

}
