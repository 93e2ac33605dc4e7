namespace DataHolder.DataPersistence.DBAProvider
{
	/// <summary>
	/// Class DBDataSource
	/// </summary>
	public class DBDataSource
	{
		// DBDataSource Variables
		private DBTable[] l_DataTables;


		// DBDataSource Constructors
		public DBDataSource()
		{
		}


		/// <summary>
		/// Shortcut for a source with a single table that has no alias and no joins.
		/// </summary>
		public DBDataSource(string p_DataTable)
		{
			l_DataTables = new DBTable[] { new DBTable(p_DataTable) };
		}

		public DBDataSource(DBTable[] p_DataTables)
		{
			l_DataTables = p_DataTables;
		}


		// DBDataSource Access Methods
		public DBTable[] DataTables
		{
			get
			{
				return l_DataTables;
			}
			set
			{
				l_DataTables = value;
			}
		}


	} // class DBDataSource

} // namespace DataHolder.DataPersistence.DBAProvider
