/*
 * Describes one table of a data source: its name, an optional alias and optional joins. Each
 * constructor sets the name first through the one-argument constructor, then sets the alias or the
 * joins. Any field that is not given stays null.
 */
using DataHolder.Exceptions;


namespace DataHolder.DataPersistence.DBAProvider
{
	/// <summary>
	/// Class DBTable
	/// </summary>
	public class DBTable
	{
		// Table Variables
		protected string			l_TableName;
		protected string			l_Alias;
		/// <summary>
		/// Null when no joins are given; each TableJoin names its master table by index.
		/// </summary>
		protected TableJoin[]		l_TableJoins;

		// Table Constructors
		public DBTable(string p_TableName)
		{
			l_TableName = p_TableName;
		}

		public DBTable(string p_TableName, string p_Alias) : this(p_TableName)
		{
			l_Alias = p_Alias;
		}

		public DBTable(string p_TableName, TableJoin[] p_TableJoins) : this(p_TableName)
		{
			l_TableJoins = p_TableJoins;
		}

		public DBTable(string p_TableName, TableJoin[] p_TableJoins, string p_Alias) : this(p_TableName, p_TableJoins)
		{
			l_Alias = p_Alias;
		}


		// Table Access Methods

		public string TableName
		{
			get
			{
				return l_TableName;
			}
			set
			{
				l_TableName = value;
			}
		}

		public string Alias
		{
			get
			{
				return l_Alias;
			}
			set
			{
				l_Alias = value;
			}
		}

		public TableJoin[] TableJoins
		{
			get
			{
				return l_TableJoins;
			}
			set
			{
				l_TableJoins = value;
			}
		}

	}  // class DBTable

}  // namespace DataHolder.DataPersistence.DBAProvider
