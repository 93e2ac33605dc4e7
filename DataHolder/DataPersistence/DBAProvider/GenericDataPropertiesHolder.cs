/*
 * Holds the persistence settings for one data type: a separate PersistenceProperty for select,
 * insert, update and delete, plus optional DataRelation entries. The constructors chain from the
 * widest form down to the one that only stores the type. Shorter forms reuse one property for
 * several operations, and command builders read each slot to choose the table source and field
 * mapping for their statement.
 */
using System;
using System.Data;

namespace DataHolder.DataPersistence.DBAProvider
{
	/// <summary>
	/// Summary description for GenericDataPropertiesHolder.
	/// </summary>
	public class GenericDataPropertiesHolder
	{
	
		//Column DataType
		protected System.Type l_DataType;
		//Required information to properly get Select SQL statement
		protected PersistenceProperty   l_SelectProperty;
		protected PersistenceProperty	l_InsertProperty;
		protected PersistenceProperty	l_UpdateProperty;
		protected PersistenceProperty	l_DeleteProperty;
		/// <summary>
		/// Stays null unless the six-argument constructor or the setter supplies relations.
		/// </summary>
		protected DataRelation[] l_TypeDataRelations=null;
		public GenericDataPropertiesHolder(System.Type pl_DataType)
		{
			l_DataType=pl_DataType;
		}

		/// <summary>
		/// Stores the four operation properties through the five-argument constructor, then keeps
		/// the relations.
		/// </summary>
		public GenericDataPropertiesHolder(System.Type pl_DataType, PersistenceProperty pl_SelectProperty,
											PersistenceProperty pl_InsertProperty,
											PersistenceProperty p_UpdateProperty,
											PersistenceProperty p_DeleteProperty,
											DataRelation[] p_TypeDataRelations
											):this(pl_DataType, pl_SelectProperty,pl_InsertProperty,p_UpdateProperty,p_DeleteProperty )
		{		
			l_TypeDataRelations=p_TypeDataRelations;
		}

		public GenericDataPropertiesHolder(System.Type pl_DataType, PersistenceProperty pl_SelectProperty,
											PersistenceProperty pl_InsertProperty,
											PersistenceProperty p_UpdateProperty,
											PersistenceProperty p_DeleteProperty)
										:this(pl_DataType)
		{
			l_SelectProperty=pl_SelectProperty;
			l_InsertProperty=pl_InsertProperty;
			l_UpdateProperty=p_UpdateProperty;
			l_DeleteProperty=p_DeleteProperty;
		}

		/// <summary>
		/// Passes the same PersistenceProperty instance to all four slots, so a change made through
		/// one slot shows in the others until a setter replaces it.
		/// </summary>
		public GenericDataPropertiesHolder(System.Type pl_DataType, PersistenceProperty p_Property)
			:this(pl_DataType, p_Property, p_Property, p_Property, p_Property)
		{
		}

		/// <summary>
		/// Keeps reads apart from writes: insert, update and delete share the save property and
		/// select gets its own.
		/// </summary>
		public GenericDataPropertiesHolder(System.Type pl_DataType, PersistenceProperty pl_SelectProperty, PersistenceProperty p_SaveProperty)
			:this(pl_DataType, pl_SelectProperty, p_SaveProperty, p_SaveProperty, p_SaveProperty)
		{
		}

		/// <summary>
		/// Does not chain. It builds one PersistenceProperty over a single-table DBDataSource with
		/// UpdateRowSource.FirstReturnedRecord and shares that instance among all four operations.
		/// </summary>
		public GenericDataPropertiesHolder(System.Type pl_DataType, string tablename)
		{
			l_DataType=pl_DataType;
			l_SelectProperty=new PersistenceProperty(new DBDataSource(tablename),pl_DataType  ,UpdateRowSource.FirstReturnedRecord);
			l_InsertProperty=l_SelectProperty;
			l_UpdateProperty=l_SelectProperty;
			l_DeleteProperty=l_SelectProperty;
		}
		public System.Type DataType
		{
			get{return l_DataType;}
		}

		public PersistenceProperty SelectProperty
		{
			set{l_SelectProperty=value;}
			get{return l_SelectProperty;}
		}

		public PersistenceProperty InsertProperty
		{
			set{l_InsertProperty=value;}
			get{return l_InsertProperty;}
		}

		public PersistenceProperty UpdateProperty
		{
			set{l_UpdateProperty=value;}
			get{return l_UpdateProperty;}
		}

		public PersistenceProperty DeleteProperty
		{
			set{l_DeleteProperty=value;}
			get{return l_DeleteProperty;}
		}

		public  DataRelation[] TypeDataRelations
		{
			set{l_TypeDataRelations=value;}
			get{return l_TypeDataRelations;}
		}
	}
}
