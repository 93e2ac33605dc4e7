using System;

namespace DataHolder.DataPersistence.DBAProvider.Properties
{
	/// <summary>
	/// An abstract class that represents table fields used
	/// in mapping propertys with persistence store.
	/// </summary>
	public abstract class APersistenceField
	{
		protected string l_PropertyName;

		protected APersistenceField(string p_PropertyName)
		{
			l_PropertyName =p_PropertyName;
			// The name is stored before this check runs, and a null name throws
			// NullReferenceException here rather than the ApplicationException.
			if(p_PropertyName.Length==0)
				throw new System.ApplicationException("Invalid Property name when defining table persistence field");
		}

		/// <summary>
		/// Returns property name
		/// </summary>
		public string PropertyName
		{
			get
			{
				return l_PropertyName;
			}
		}
		/// <summary>
		/// When used in search 
		/// </summary>
		public virtual string RecordSetName
		{
			get
			{
				// Base fields have no record set name; only overriding subclasses such as
				// TablePersistenceField provide one.
				throw new System.Exception("RecordSetName property not implemented in "+this.GetType().ToString());
			}
		}
		/// <summary>
		/// Property used to identify field alias
		/// </summary>
		public virtual string Alias
		{
			get
			{
				// Subclasses must override Alias; reading it on the base class always throws.
				throw new System.Exception("Alias property not implemented in "+this.GetType().ToString());
			}
		}
		/// <summary>
		/// Use concurrency in SAVE commands
		/// </summary>
		public virtual bool SaveConcurrencyCheck
		{
			get
			{
				return true;
			}
		}
	}
	/// <summary>
	/// A class that represents a field in a table used to serialize a property
	/// </summary>
	public class TablePersistenceField: APersistenceField
	{
		protected int l_TableIndex;
		protected string l_FieldName;
		protected string l_Alias;
		protected bool l_SaveConcurrencyCheck=true;

		public TablePersistenceField(string p_PropertyName,int p_TableIndex,string p_FieldName,string p_Alias):base(p_PropertyName)
		{
			l_TableIndex = p_TableIndex;
			l_FieldName = p_FieldName;
			// An alias that is all whitespace is stored as null, so RecordSetName falls back to
			// the field name instead of returning an empty string.
			if(p_Alias!=null)
			{
				l_Alias = p_Alias.Trim();
				if(l_Alias.Length==0)
					l_Alias = null;
			}
			// The check runs after the fields are assigned, but the object is never returned
			// because the constructor throws.
			if(p_TableIndex<0)
				throw new System.ApplicationException("Invalid table index for "+p_PropertyName+"; The index should be equal or grater 0");
		}
		public TablePersistenceField(string p_PropertyName,int p_TableIndex,string p_FieldName,string p_Alias,bool SaveConcurrencyCheck):
			this(p_PropertyName,p_TableIndex,p_FieldName,p_Alias)
		{
			l_SaveConcurrencyCheck = SaveConcurrencyCheck;
		}
		/// <summary>
		/// Table Index
		/// </summary>
		public int TableIndex
		{
			get
			{
				return l_TableIndex;
			}
		}
		/// <summary>
		///Filed Name in Table
		/// </summary>
		public string FiledName
		{
			get
			{
				return l_FieldName;
			}
		}
		/// <summary>
		/// Returns alias,if it exists, otherwise returns filed name
		/// </summary>
		public override string RecordSetName
		{
			get
			{
				// Example: field "CUST_ID" with alias "Id" gives "Id"; with alias " " or null it
				// gives "CUST_ID".
				if(l_Alias!=null)
					return l_Alias;
				else
					return l_FieldName;
			}
		}
		/// <summary>
		/// Returns alias
		/// </summary>
		public override string Alias
		{
			get
			{
				return l_Alias;
			}
		}
		/// <summary>
		/// Use concurrency in SAVE commands.
		/// </summary>
		public override bool SaveConcurrencyCheck
		{
			get
			{
				return l_SaveConcurrencyCheck;
			}
		}
	}
	/// <summary>
	/// Represents a table field with identity function.
	/// </summary>
	public class IdentityPersistenceField: TablePersistenceField
	{
		/*
		Database identity function can have on of the following two values:
			1. Field value is specified by the program which adds new record
			2. Field value is increamented automatically when new entry is added.
		*/
		protected IdentityType l_TypeofIdentity;
		public IdentityPersistenceField(string p_PropertyName,IdentityType p_TypeofIdentity,int p_TableIndex,string p_FieldName,string p_Alias):
			base(p_PropertyName,p_TableIndex,p_FieldName,p_Alias)
		{
			l_TypeofIdentity = p_TypeofIdentity;
		}
		/// <summary>
		/// Returns type of identity for this field
		/// </summary>
		public IdentityType TypeofIdentity
		{
			get
			{
				return l_TypeofIdentity;
			}
		}


	}
}
