/*
 * Describes a relation from a master type to one of its properties: which fields map between them,
 * the insert, update and delete order, and whether the related data is loaded or saved together
 * with the master. Values are fixed at construction and exposed read-only.
 * PersistenceManager.GetAllProperties follows a relation only when LoadWithMaster or
 * SaveWithMaster is true.
 */
using System;

namespace DataHolder.DataPersistence.DBAProvider
{
	public class DataRelation
	{
		/// <summary>
		/// The getter returns this same array instance, not a copy.
		/// </summary>
		private RelationPropertyMapping[] l_RelationPropertyMapping;
		private String l_PropertyName;
		/// <summary>
		/// By default master rows are inserted and updated before details, and deletes run in the
		/// reverse order.
		/// </summary>
		private RelationDirection l_InsertOrder = RelationDirection.MasterDetail;
		private RelationDirection l_UpdateOrder = RelationDirection.MasterDetail;
		private RelationDirection l_DeleteOrder = RelationDirection.DetailMaster;
		/// <summary>
		/// Both flags default to true; only the seven-argument constructor can turn them off.
		/// </summary>
		private bool l_LoadWithMaster = true;
		private bool l_SaveWithMaster = true;

		public DataRelation ( string p_PropertyName, RelationPropertyMapping[] p_RelationPropertyMapping)
		{
			this.l_PropertyName = p_PropertyName;
			this.l_RelationPropertyMapping = p_RelationPropertyMapping;
		}

		public DataRelation ( string p_PropertyName, RelationPropertyMapping[] p_RelationPropertyMapping, 
			RelationDirection p_InsertOrder, RelationDirection p_UpdateOrder, RelationDirection p_DeleteOrder)
			: this(p_PropertyName,p_RelationPropertyMapping)
		{
			this.l_InsertOrder = p_InsertOrder;
			this.l_UpdateOrder = p_UpdateOrder;
			this.l_DeleteOrder = p_DeleteOrder;
		}

		public DataRelation ( string p_PropertyName, RelationPropertyMapping[] p_RelationPropertyMapping, 
			RelationDirection p_InsertOrder, RelationDirection p_UpdateOrder, RelationDirection p_DeleteOrder,
			bool p_LoadWithMaster, bool p_SaveWithMaster)
			: this(p_PropertyName,p_RelationPropertyMapping, p_InsertOrder,p_UpdateOrder,p_DeleteOrder)
		{
			this.l_LoadWithMaster = p_LoadWithMaster;
			this.l_SaveWithMaster = p_SaveWithMaster;
		}

		public string PropertyName
		{
			get { return this.l_PropertyName; }
		}

		public RelationPropertyMapping[] RelationPropertyMapping
		{
			get { return this.l_RelationPropertyMapping; }
		}

		public RelationDirection InsertOrder
		{
			get{ return this.l_InsertOrder; }
		}

		public RelationDirection UpdateOrder
		{
			get{ return this.l_UpdateOrder; }
		}

		public RelationDirection DeleteOrder
		{
			get{ return this.l_DeleteOrder; }
		}

		public bool LoadWithMaster
		{
			get{ return this.l_LoadWithMaster; }
		}

		public bool SaveWithMaster
		{
			get{ return this.l_SaveWithMaster; }
		}
	}
}
