/*
 * Describes a join: the index of the master table, the property mappings that relate the tables,
 * and the join type. All three are stored as given and stay writable.
 */
using DataHolder.Exceptions;

namespace DataHolder.DataPersistence.DBAProvider
{
	/// <summary>
	/// Class TableJoin
	/// </summary>
	public class TableJoin
	{
		/// <summary>
		/// A position, not a name; no range check is made here.
		/// </summary>
		protected int							l_MasterTableIndex;
		protected RelationPropertyMapping[]	l_RelationMapping;
		protected TableJoinType					l_JoinType;

		public TableJoin(int p_MasterTableIndex, RelationPropertyMapping[] p_RelationMapping, TableJoinType p_JoinType)
		{
			l_MasterTableIndex = p_MasterTableIndex;
			l_RelationMapping = p_RelationMapping;
			l_JoinType = p_JoinType;
		}

		public int MasterTableIndex
		{
			get { return l_MasterTableIndex; }
			set { l_MasterTableIndex = value; }
		}

		public RelationPropertyMapping[] RelationMapping
		{
			get { return l_RelationMapping; }
			set { l_RelationMapping = value; }
		}

		public TableJoinType JoinType
		{
			get { return l_JoinType; }
			set { l_JoinType = value; }
		}
	}
}
