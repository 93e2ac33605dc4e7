/*
 * Database-specific command factory. Subclasses open connections and build select, insert, update
 * and delete commands from a GenericDataPropertiesHolder. Statements are assembled from field
 * fragments appended to a shared StringBuilder, and parameters are added to and read back from
 * commands. Two save hooks default to doing nothing, so a provider overrides only the ones it
 * needs.
 */
using System.Data;
using System.Text;
using DataHolder.Containers;
using DataHolder.Containers.Property;
using DataHolder.DataPersistence.DBAProvider.Properties;

namespace DataHolder.DataPersistence.DBAProvider
{
	public abstract class CommandProvider
	{
		public abstract IDbCommand GetEmptyCommand();
		/// <summary>
		/// GeneralDBActionTemplate calls this with CommandLockType.Nolock and null options for
		/// paged loads.
		/// </summary>
		public abstract IDbCommand GetSelectCommand(GenericDataPropertiesHolder DBAHolder, FilterSentence sentence, OrderByInfoCollection ordInfo, CommandLockType l_LockType, SelectPhraseOptions SelOptions);
		public abstract IDbCommand GetInsertCommand(GenericData ge, GenericDataPropertiesHolder DBAHolder);
		public abstract IDbCommand GetUpdateCommand(GenericData ge, GenericDataPropertiesHolder DBAHolder);
		public abstract IDbCommand GetDeleteCommand(GenericData ge, GenericDataPropertiesHolder DBAHolder);
		public abstract IDbConnection GetConnection(string ConnectionString);
		public abstract string GetFromClause(PersistenceProperty persprop, CommandLockType lockType);
		
		#region Build Select-Insert-Update-Delete Statement Blocks
		/// <summary>
		/// Each of these appends the fragment for one field to the builder passed in, using the
		/// table list to qualify it.
		/// </summary>
		public abstract void AddSelectField	( ref StringBuilder sb , DBTable[] Tables, APersistenceField field);
		public abstract void AddSaveField	( ref StringBuilder sb , DBTable[] Tables, APersistenceField field);
		public abstract void AddParameterField	( ref StringBuilder sb , DBTable[] Tables, APersistenceField field);
		#endregion Select-Insert-Update-Delete
		
		#region Add/Retrive Parameters
		public abstract IDbDataParameter AddCommandParameter	( IDbCommand cmd, string ParamName, object ParamValue);
		public abstract IDbDataParameter GetCommandParameter	( IDbCommand cmd, string ParamName);
		#endregion
		
		#region Commands creation events
		/// <summary>
		/// Both hooks receive the open connection and transaction and the opaque persistence info
		/// object; the base versions are empty.
		/// </summary>
		public virtual void BeforeSaveEntity ( IDbConnection conn, IDbTransaction tran, GenericData ge, GenericDataPropertiesHolder DBAHolder, object PersistenceInfo)
		{
		}
		public virtual void AfterSaveEntity ( IDbConnection conn, IDbTransaction tran, GenericData ge, GenericDataPropertiesHolder DBAHolder, object PersistenceInfo)
		{
		}
		#endregion
	}
}
