using System;
using DataHolder.Containers;
using System.Data;

namespace DataHolder.DataPersistence.DBAProvider
{
	/// <summary>
	/// Summary description for BaseOnPersistAction.
	/// </summary>
	public abstract class BaseOnPersistAction
	{
		/// <summary>
		/// Subclasses describe persistence hooks for one record type, given by CoveredType; every
		/// hook defaults to doing nothing.
		/// </summary>
		protected BaseOnPersistAction()
		{
		}
		
		/// <summary>
		/// The record type whose saves and loads these hooks apply to.
		/// </summary>
		public abstract Type CoveredType{get;}
		
		/// <summary>
		/// Function called before the save of the collection. If you run this code
		/// you can take the guaranty that you all the data is in the database and nobody make any more changes without notice you.
		/// If other user put an exclusive lock on the table you will be locked to insert data in that table 
		/// </summary>
		public virtual void OnBeforeSaveEntity(IDbConnection conn, IDbTransaction tran, DatabasePersistor persistor, CommandProvider cmdProvider, GenericData ge,GenericDataPropertiesHolder gdph ,object PersistenceInfo){}

		/// <summary>
		/// This function is called before the insert of the entities.
		/// A good use is to validate the data or get the value fron foreign tables 
		/// </summary>
		public virtual void OnBeforeInsert(IDbConnection conn,IDbTransaction tran,DatabasePersistor persistor,CommandProvider cmdProvider,GenericData ge,GenericDataPropertiesHolder gdph ,object PersistenceInfo){}
		
		/// <summary>
		/// This function is called before the update of the entities.
		/// A good use is to validate the data or get the value fron foreign tables 
		/// </summary>
		public virtual void OnBeforeUpdate(IDbConnection conn,IDbTransaction tran,DatabasePersistor persistor,CommandProvider cmdProvider,GenericData ge,GenericDataPropertiesHolder gdph ,object PersistenceInfo){}
		
		/// <summary>
		/// This function is called before the delete of the entities.
		/// A good use is to validate the data or get the value fron foreign tables 
		/// </summary>
		public virtual void OnBeforeDelete(IDbConnection conn,IDbTransaction tran,DatabasePersistor persistor,CommandProvider cmdProvider,GenericData ge,GenericDataPropertiesHolder gdph ,object PersistenceInfo){}
		
		/// <summary>
		/// This method is called after the insert of the record. 
		/// If you store incremetned values or calculated values this is a good place for this.
		/// </summary>
		public virtual void OnAfterInsert(IDbConnection conn,IDbTransaction tran,DatabasePersistor persistor,CommandProvider cmdProvider,GenericData ge,GenericDataPropertiesHolder gdph ,object PersistenceInfo){}

		/// <summary>
		/// This method is called after the update of the record. 
		/// If you store incremetned values or calculated values this is a good place for this.
		/// </summary>
		public virtual void OnAfterUpdate(IDbConnection conn,IDbTransaction tran,DatabasePersistor persistor,CommandProvider cmdProvider,GenericData ge,GenericDataPropertiesHolder gdph ,object PersistenceInfo){}

		/// <summary>
		/// This method is called after the delete of the record. 
		/// </summary>
		public virtual void OnAfterDelete(IDbConnection conn,IDbTransaction tran,DatabasePersistor persistor,CommandProvider cmdProvider,GenericData ge,GenericDataPropertiesHolder gdph ,object PersistenceInfo){}

		/// <summary>
		/// This method is called after the load of the record. 
		/// </summary>
		public virtual void OnAfterLoad(IDbConnection conn,IDbTransaction tran,DatabasePersistor persistor,CommandProvider cmdProvider,GenericData ge,GenericDataPropertiesHolder gdph ,object PersistenceInfo){}
	}
}
