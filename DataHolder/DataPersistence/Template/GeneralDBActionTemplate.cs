/*
 * Runs loads and saves of GenericData objects over one connection held in fields. It combines
 * holders from PersistenceManager, SQL from a CommandProvider and execution by a
 * DatabasePersistor. Loads open the connection only if it is closed and restore that state
 * afterwards. Saves open through OpenConnection, run inside a transaction with overridable hooks
 * before and after BeginTransaction and before Commit, accept changes only after commit, and then
 * close. The connection, provider and persistor are never assigned in this class, so a subclass
 * must set them before any call.
 */
using System;
using System.Data;
using DataHolder.Containers;
using DataHolder.Containers.Property;
using DataHolder.DataPersistence.DBAProvider;

namespace DataHolder.DataPersistence.Template
{
	public class GeneralDBActionTemplate : IDisposable
	{
		protected CommandProvider l_CommandProvider;
		protected DatabasePersistor l_DBPersistor;

		protected IDbConnection Connection; 
		/// <summary>
		/// Non-null only between BeginTransaction and the end of a save, or when a save left it
		/// open; Dispose rolls back whatever remains.
		/// </summary>
		protected IDbTransaction Transaction; 
		
		protected virtual void OpenConnection()
		{
			Connection.Open();
		}
 
		/// <summary>
		/// Passed to every persistor and save call; subclasses override it to supply
		/// provider-specific context.
		/// </summary>
		protected virtual object GetPersistenceInfo()
		{
			return null;
		}

		public virtual GenericDataCollection LoadData(Type CollectionType, SelectCommandOption SelCmdOption, string PropertiesIdentifier)
		{
			// Remembers whether the caller had already opened the connection, so it is left open
			// for them afterwards.
			bool preservedConnectionState=(this.Connection.State==ConnectionState.Open);
			if (!preservedConnectionState)
				this.Connection.Open();

			try
			{
				GenericDataCollection gecoll = (GenericDataCollection)Activator.CreateInstance(CollectionType);
				// A null identifier reaches GetProperty, which substitutes "Default".
				GenericDataPropertiesHolder[] gdphs = PersistenceManager.GetAllProperties(gecoll.GenericDataType, PropertiesIdentifier);
				this.l_DBPersistor.LoadDates(this.Connection,this.Transaction,this.l_CommandProvider, gdphs,gecoll,SelCmdOption,this.GetPersistenceInfo());
				gecoll.AcceptChanges();
				if (!preservedConnectionState)
					this.Connection.Close();
				return gecoll;
			}
			catch(Exception ex)
			{
				if (!preservedConnectionState && this.Connection.State==ConnectionState.Open)
					this.Connection.Close();
				// Errors are wrapped in an ApplicationException here, while the paged load
				// rethrows the original exception.
				throw new ApplicationException("error Loading data from database", ex);
			}
		}

		public GenericDataCollection LoadData(Type CollectionType, SelectCommandOption SelCmdOption)
		{
			return LoadData(CollectionType,SelCmdOption,null);
		}

		public virtual GenericDataCollection LoadDataPagedData(out int RowsCount, Type CollectionType, FilterSentence sentence, OrderByInfoCollection ordInfo, string PropertiesIdentifier, int PageSize, int CurrentPageIndex, int EmptySpacesInPage)
		{
			RowsCount=0;
			bool preservedConnectionState=(this.Connection.State==ConnectionState.Open);
			if (!preservedConnectionState)
				this.Connection.Open();

			try
			{
				GenericDataCollection gecoll = (GenericDataCollection)Activator.CreateInstance(CollectionType);
				GenericDataPropertiesHolder gdphs = null;
				// Paged loads use only the collection type's own holder and do not follow
				// relations to other types.
				if (PropertiesIdentifier!=null)
					gdphs = PersistenceManager.GetProperty(gecoll.GenericDataType,PropertiesIdentifier);
				else
					gdphs = PersistenceManager.GetProperty(gecoll.GenericDataType);
				
				IDbCommand cmd = l_CommandProvider.GetSelectCommand(gdphs,sentence,ordInfo,CommandLockType.Nolock,null);
				cmd.Connection=this.Connection;
			
				// The persistor returns the total row count, which is handed back through
				// RowsCount alongside the page.
				RowsCount = this.l_DBPersistor.LoadPagedDates(cmd,ref gdphs,ref gecoll,PageSize,CurrentPageIndex,EmptySpacesInPage);
				gecoll.AcceptChanges();
				if (!preservedConnectionState)
					this.Connection.Close();
				return gecoll;
			}
			catch(Exception ex)
			{
				if (!preservedConnectionState && this.Connection.State==ConnectionState.Open)
					this.Connection.Close();
				throw ex;
			}
		}

		public GenericDataCollection LoadDataPagedData(out int RowsCount, Type CollectionType, FilterSentence sentence, OrderByInfoCollection ordercols, int PageSize, int CurrentPageIndex, int EmptySpacesInPage)
		{
			RowsCount=0;
			return LoadDataPagedData(out RowsCount, CollectionType, sentence, ordercols, null, PageSize, CurrentPageIndex, EmptySpacesInPage);
		}

		protected virtual void BeforeBeginTransactionAction()
		{
		}
		
		protected virtual void AfterBeginTransactionAction()
		{
		}
		
		protected virtual void BeforeCommitTransactionAction()
		{
		}
		
		protected virtual void ExecuteSaveCommands(GenericDataCollection gecoll, GenericDataPropertiesHolder[] gdphs)
		{
			this.l_DBPersistor.SaveDates(this.Connection,this.Transaction,this.l_CommandProvider, gdphs, true, gecoll,this.GetPersistenceInfo());
		}
		
		protected virtual void ExecuteSaveCommands(GenericData ge, GenericDataPropertiesHolder[] gdphs)
		{
			this.l_DBPersistor.SaveData(this.Connection,this.Transaction,this.l_CommandProvider,gdphs, true, ge,this.GetPersistenceInfo());
		}

		/// <summary>
		/// Holders are resolved before the transaction begins, so a missing registration fails with
		/// no transaction to roll back. AcceptChanges runs only after Commit, so a failed save
		/// keeps the object's change state.
		/// </summary>
		public void SaveData(GenericData ge, string PropertiesIdentifier)
		{
			try
			{
				// Unlike the loads, this always opens through the overridable OpenConnection and
				// always closes at the end, regardless of the caller's state.
				this.OpenConnection ();
				GenericDataPropertiesHolder[] gdphs = PersistenceManager.GetAllProperties(ge.GetType(), PropertiesIdentifier);
				this.BeforeBeginTransactionAction();
				this.Transaction = this.Connection.BeginTransaction();
				this.AfterBeginTransactionAction ();
				this.ExecuteSaveCommands(ge,gdphs);
				this.BeforeCommitTransactionAction();
				this.Transaction.Commit();
				ge.AcceptChanges();
				// Clearing the committed transaction keeps Dispose from rolling it back later.
				this.Transaction=null;
				this.Connection.Close();
			}
			catch(Exception ex)
			{
				// Rollback happens only when a transaction was started; a failure before
				// BeginTransaction just closes the connection.
				if (this.Connection.State!=ConnectionState.Closed)
				{
					if (this.Transaction!=null)
						Transaction.Rollback();
					this.Transaction=null;
					this.Connection.Close();
				}
				throw ex;
			}
		}
		
		/// <summary>
		/// Same sequence as the single-object save, with holders resolved from the collection's
		/// element type.
		/// </summary>
		public void SaveData ( GenericDataCollection gecoll, string PropertiesIdentifier )
		{
			try
			{
				this.OpenConnection ();
				GenericDataPropertiesHolder[] gdphs = PersistenceManager.GetAllProperties(gecoll.GenericDataType, PropertiesIdentifier);
				this.BeforeBeginTransactionAction();
				this.Transaction = this.Connection.BeginTransaction();
				this.AfterBeginTransactionAction ();
				this.ExecuteSaveCommands(gecoll,gdphs);
				this.BeforeCommitTransactionAction();
				this.Transaction.Commit();
				gecoll.AcceptChanges();
				this.Transaction=null;
				this.Connection.Close();
			}
			catch(Exception ex)
			{
				if (this.Connection.State!=ConnectionState.Closed)
				{
					if (this.Transaction!=null)
						Transaction.Rollback();
					this.Transaction=null;
					this.Connection.Close();
				}
				throw ex;
			}
		}
		
		public void SaveData (GenericDataCollection gecoll)
		{
			// A null identifier selects the "Default" holders.
			this.SaveData(gecoll,null);
		}


		public void Dispose()
		{
			// Any transaction still pending is rolled back before the connection is closed.
			if (this.Transaction!=null)
			{
				this.Transaction.Rollback();
				this.Transaction=null;
			}

			if (this.Connection!=null)
			{
				if (this.Connection.State == ConnectionState.Open)
					this.Connection.Close();
				// The connection is disposed whether or not it was open.
				this.Connection.Dispose();
			}
		}
	}
}
