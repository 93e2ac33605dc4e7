using System;
using System.Collections;
using System.Data;
using DataHolder.Containers;
using DataHolder.Containers.Property;

namespace DataHolder.DataPersistence.DBAProvider
{
	/// <summary>
	/// Loads and saves generic data objects through database commands.
	/// </summary>
	public class DatabasePersistor
	{
		protected Hashtable PersistenceActions = new Hashtable(3);
		

		/// <summary>
		/// internall method to do the load of data
		/// </summary>
		/// <param name="dr">the connected data reader with data</param>
		/// <param name="gdph">the holder for data properties! can be loaded with CommandProvider SelectStatment</param>
		/// <param name="ge">the object to be filled with db data</param>
		private static void LoadDataFromDataReaderInternall(IDataReader dr, GenericDataPropertiesHolder gdph, ref GenericData ge, ref int[] CacheColumnIndex) {
			//check for onetimeset
			if (CacheColumnIndex == null)
				CacheColumnIndex = gdph.SelectProperty.GetSelectColumnMapping(ge, dr);
			// Events are turned off while the columns are copied so that filling from the database
			// does not fire change handlers for each property. They are turned back on only if no
			// GetValue call throws.
			ge.SuppressEvents = true;
			for (int i=0;i<CacheColumnIndex.Length;i++) 
				if (CacheColumnIndex[i] >= 0)
					ge[i] = dr.GetValue(CacheColumnIndex[i]);
			ge.SuppressEvents = false;
		}

		/// <summary>
		/// will load objects from the data reader into the GenericDataCollection
		/// </summary>
		/// <param name="dr">the connected data reader with data</param>
		/// <param name="gdph"></param>
		/// <param name="geColl">collection of generic data where the loaded data will be stored</param>
		public void LoadDatesFromDataReader(IDataReader dr, GenericDataPropertiesHolder gdph, ref GenericDataCollection geColl) {
			GenericData ge;
			int[] CacheColumnIndex = null;
			while (dr.Read()) {
				// The collection's GenericDataType needs a public parameterless constructor for
				// Activator.CreateInstance to work.
				ge = (GenericData) Activator.CreateInstance(geColl.GenericDataType);
				LoadDataFromDataReaderInternall(dr, gdph, ref ge, ref CacheColumnIndex);
				geColl.Add(ge);
				// AcceptChanges runs after the object is added to the collection, so the freshly
				// loaded object does not count as added or modified when the collection is saved.
				ge.AcceptChanges();
			}
		}

		/// <summary>
		/// will load objects from the IDbCommand
		/// </summary>
		/// <param name="cmd">the IDbCommand object that contain the sql statment, which WILL return a data reader </param>
		/// <param name="gdph"></param>
		/// <param name="geColl">collection of generic data where the loaded data will be stored</param>
		public void LoadDates(IDbCommand cmd,CommandProvider cmdProvider, GenericDataPropertiesHolder gdph, GenericDataCollection geColl, object PersistenceInfo) {
			using (IDataReader dr = cmd.ExecuteReader()) {
				LoadDatesFromDataReader(dr, gdph, ref geColl);
				dr.Close();
				// The after-load action runs only after the reader is closed. Many providers allow
				// only one open reader per connection, and the action gets the same connection and
				// transaction.
				BaseOnPersistAction bopa = GetPersistorAction(geColl.GenericDataType);
				if (bopa!=null) 
					foreach (GenericData gd in geColl) 
						bopa.OnAfterLoad(cmd.Connection, cmd.Transaction, this, cmdProvider, gd, gdph, PersistenceInfo);
			}
		}

		/// <summary>
		/// will load objects with the select command built for the collection type
		/// </summary>
		/// <param name="connection">the connection to execute the command</param>
		/// <param name="gdphs"></param>
		/// <param name="geColl">collection of generic data where the loaded data will be stored</param>
		public void LoadDates(IDbConnection connection, IDbTransaction tran, CommandProvider cmdProvider,GenericDataPropertiesHolder[] gdphs, GenericDataCollection geColl, SelectCommandOption selcmdOption, object PersistenceInfo) {
			int gdphindex = GetGDPHIndex(geColl.GenericDataType, gdphs);
			GenericDataPropertiesHolder gdph = gdphs[gdphindex];
			if (gdph == null)
				throw new Exception("No GenericDataPropertiesHolder found for type: " + geColl.GenericDataType.FullName);
			IDbCommand cmd = cmdProvider.GetSelectCommand(gdph, selcmdOption.Sentence, selcmdOption.OrderByInfo, selcmdOption.LockType,selcmdOption.SelectOptions);
			cmd.Connection  = connection;
			cmd.Transaction = tran;
			LoadDates(cmd, cmdProvider, gdph, geColl, PersistenceInfo);
			// Detail records are loaded only after every master row is in the collection, because
			// their filter values are read from the loaded master properties.
			if (selcmdOption.LoadTypedProperties)
				LoadTypedPropertiesData(connection, tran, cmdProvider, gdphs, geColl, selcmdOption.DetailsLockType, PersistenceInfo);
		}// end LoadDates

		/// <summary>
		/// will create a collection of the given type and load its objects
		/// </summary>
		/// <param name="connection">the connection to execute the command</param>
		/// <param name="CollectionType">the type of the collection to be created</param>
		/// <returns>the loaded collection</returns>
		public GenericDataCollection LoadDates(IDbConnection connection, IDbTransaction tran, CommandProvider cmdProvider,Type CollectionType, SelectCommandOption selcmdOption, string PropertiesIdentifier, object PersistenceInfo) {
			GenericDataCollection geColl = (GenericDataCollection) Activator.CreateInstance(CollectionType);
			// Every properties holder for the element type is fetched so that linked detail types
			// can be found in the same array later.
			GenericDataPropertiesHolder[] gdphs = PersistenceManager.GetAllProperties( geColl.GenericDataType, PropertiesIdentifier);
			LoadDates(connection,tran, cmdProvider, gdphs, geColl, selcmdOption, PersistenceInfo);
			return geColl;
		}// end LoadDates

		/// <summary>
		/// load a signle data object from the command
		/// </summary>
		/// <param name="cmd">the command that returns the data reader</param>
		/// <param name="gdph">the data properties holder</param>
		/// <param name="geData">the generic data object</param>
		/// <returns>true if data is found</returns>
		public bool LoadData(IDbCommand cmd, GenericDataPropertiesHolder gdph, ref GenericData geData) {
			int[] CacheColumnIndex = null;
			bool DataFound = false;
			using (IDataReader dr = cmd.ExecuteReader()) {
				if (dr.Read())  { 
					DataFound = true;
					// Only the first row is read. Any further rows the command returns are
					// ignored. As in LoadDatesFromDataReader, the loaded object counts as unchanged.
					LoadDataFromDataReaderInternall(dr,gdph,ref geData,ref CacheColumnIndex);
					geData.AcceptChanges();
				}
				dr.Close();
			}
			return DataFound;
		}

		
		/// <summary>
		/// Matching is by exact type, so a subclass needs its own properties holder entry or this
		/// throws.
		/// </summary>
		private static int GetGDPHIndex(Type gdtype, GenericDataPropertiesHolder[] gdphs) {
			for (int i = 0; i<gdphs.Length;i++) 
				if (gdphs[i].DataType == gdtype)
					return i;
			throw new Exception("There is no GenericDataPropertiesHolder for type: " + gdtype.FullName);
		}

		private void internallTypedDataLoading(
			IDbConnection connection, 
			IDbTransaction tran, 
			CommandProvider p_CommandProvider,
			int gdphindex,
			GenericDataPropertiesHolder[] gdphs,
			FilterSentence cfi,
			int[] ParentPropValueIndex,
			int MasterPropIndex,
			TypedProperty tp,
			ref GenericData geMain, CommandLockType DetailsLockType, 
			object PersistenceInfo) {
				
			bool ValueSeted = true;
			// If any master key value is DBNull, nothing is loaded for the relation, because a
			// detail filter cannot match a null key.
			for (int i=0; i<ParentPropValueIndex.Length;i++)
				if ( geMain[ParentPropValueIndex[i]] == DBNull.Value) {
					ValueSeted = false; break;
				}
			if (!ValueSeted) return;
			for (int i=0; i<ParentPropValueIndex.Length;i++)
				cfi.Filters[i].ColumnValue = geMain[ParentPropValueIndex[i]];
			IDbCommand cmd = p_CommandProvider.GetSelectCommand(gdphs[gdphindex], cfi,null, DetailsLockType, new SelectPhraseOptions());
			cmd.Connection = connection;
			cmd.Transaction = tran;

			if (tp.PropertyType.IsSubclassOf(typeof(GenericData))) {
				GenericData geDetail = (GenericData) geMain[MasterPropIndex];
				if (geDetail == null) 
					geDetail = (GenericData) Activator.CreateInstance(tp.PropertyType);
				// The loaded detail is attached only if a row was found and the master did not
				// already hold a detail object. An existing detail object is filled in place and
				// keeps its place.
				if (LoadData(cmd,gdphs[gdphindex], ref geDetail) && geMain[MasterPropIndex] == null ) {
					geMain[MasterPropIndex] = geDetail;
					geDetail.Parent = geMain;
				}
				// Nested details are loaded recursively even when nothing was found. This call
				// fails if the detail type has no properties holder in gdphs.
				LoadTypedPropertiesData(connection, tran,p_CommandProvider,gdphs,geDetail, DetailsLockType, PersistenceInfo);
			}
			else if (tp.PropertyType.IsSubclassOf(typeof(GenericDataCollection))) {
				GenericDataCollection gecollDetail = (GenericDataCollection) geMain[MasterPropIndex];
				if (gecollDetail == null) 
					gecollDetail = (GenericDataCollection) Activator.CreateInstance(tp.PropertyType);
				LoadDates(cmd, p_CommandProvider, gdphs[gdphindex], gecollDetail, PersistenceInfo);
				// An empty collection is never attached to a master that had none, so the property
				// stays null when there are no detail rows.
				if (gecollDetail.Count > 0 && geMain[MasterPropIndex] == null)  {
					geMain[MasterPropIndex] = gecollDetail;
					gecollDetail.Parent = geMain;
				}
				LoadTypedPropertiesData(connection, tran,p_CommandProvider,gdphs,gecollDetail, DetailsLockType, PersistenceInfo);
			}
		}

		/// <summary>
		/// will load the typed data
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="p_CommandProvider">the command provider</param>
		/// <param name="gdphs">all generic data properties holders</param>
		/// <param name="geMain">the generic data to wont that have typed data</param>
		public void LoadTypedPropertiesData(IDbConnection connection, IDbTransaction tran, CommandProvider p_CommandProvider,GenericDataPropertiesHolder[] gdphs, GenericData geMain, 
			CommandLockType DetailsLockType, object PersistenceInfo) {

			// get the generic data properties holder
			int gdphindex  = GetGDPHIndex(geMain.GetType(), gdphs);
			// get the current generic data properties holder
			if (gdphs[gdphindex].TypeDataRelations == null)
				return;
			// for each TypeDataRelation
			FilterSentence cfi;
			int[] ParentPropValueIndex;
			int MasterPropIndex;
			// for each typed properties load the typed data
			foreach (DataRelation dr in gdphs[gdphindex].TypeDataRelations) {
				// Relations that are not marked to load with the master are skipped here and must
				// be loaded by the caller.
				if (!dr.LoadWithMaster) 
					continue;
				cfi = new FilterSentence();
				ParentPropValueIndex = new int[dr.RelationPropertyMapping.Length];
				for (int i=0; i<ParentPropValueIndex.Length;i++) {
					ParentPropValueIndex[i] = geMain.Properties.IndexOf(dr.RelationPropertyMapping[i].MasterProperty);
					cfi.Filters.Add(new ColumnFilterInfo(dr.RelationPropertyMapping[i].DetailProperty, FilterOperator.Equal,null));
				}
				MasterPropIndex = geMain.Properties.IndexOf(dr.PropertyName);
				TypedProperty tp = (TypedProperty) geMain.Properties[MasterPropIndex];
				int detailgdphindex = -1;
				if (tp.PropertyType.IsSubclassOf(typeof(GenericData)))
					detailgdphindex = GetGDPHIndex(tp.PropertyType, gdphs);
				else if (tp.PropertyType.IsSubclassOf(typeof(GenericDataCollection))) {
					// A temporary collection is created only to learn its element type, because
					// that type is needed to find the detail properties holder.
					GenericDataCollection temp = (GenericDataCollection) Activator.CreateInstance(tp.PropertyType);
					detailgdphindex = GetGDPHIndex(temp.GenericDataType, gdphs);
				}
				internallTypedDataLoading( connection,  tran,  p_CommandProvider, detailgdphindex, gdphs, cfi, ParentPropValueIndex, MasterPropIndex, tp, ref geMain, DetailsLockType, PersistenceInfo);
			}// end for each TypeDataRelations - master load
		}// end LoadTypedPropertiesData

		private void LoadTypedPropertiesData(IDbConnection connection, IDbTransaction tran, CommandProvider p_CommandProvider,GenericDataPropertiesHolder[] gdphs, GenericDataCollection gecoll, 
			CommandLockType DetailsLockType, object PersistenceInfo) {

			// get the generic data properties holder
			int gdphindex  = GetGDPHIndex(gecoll.GenericDataType, gdphs);
			// get the current generic data properties holder
			if (gecoll.Count == 0 || gdphs[gdphindex].TypeDataRelations == null) return;
			// The property layout is taken from the first element, which assumes every element of
			// the collection shares the same property collection.
			DataHolder.Containers.Property.PropertyCollection pColl = gecoll.GetObjectAt(0).Properties;
			// for each TypeDataRelation
			FilterSentence cfi;
			int[] ParentPropValueIndex;
			int MasterPropIndex;
			// for each typed properties load the typed data
			foreach (DataRelation dr in gdphs[gdphindex].TypeDataRelations) {
				if (!dr.LoadWithMaster) 
					continue;
				// One filter is set up per relation and reused for every master in the loop below.
				// internallTypedDataLoading overwrites its values for each master.
				cfi = new FilterSentence(dr.RelationPropertyMapping.Length,0);
				ParentPropValueIndex = new int[dr.RelationPropertyMapping.Length];
				for (int i=0; i<ParentPropValueIndex.Length;i++) {
					ParentPropValueIndex[i] = pColl.IndexOf(dr.RelationPropertyMapping[i].MasterProperty);
					cfi.Filters.Add(new ColumnFilterInfo(dr.RelationPropertyMapping[i].DetailProperty, FilterOperator.Equal,null));
				}
				MasterPropIndex = pColl.IndexOf(dr.PropertyName);
				TypedProperty tp = (TypedProperty) pColl[MasterPropIndex];
				int detailgdphindex = -1;
				if (tp.PropertyType.IsSubclassOf(typeof(GenericData)))
					detailgdphindex = GetGDPHIndex(tp.PropertyType, gdphs);
				else if (tp.PropertyType.IsSubclassOf(typeof(GenericDataCollection))) {
					GenericDataCollection temp = (GenericDataCollection) Activator.CreateInstance(tp.PropertyType);
					detailgdphindex = GetGDPHIndex(temp.GenericDataType, gdphs);
				}
				GenericData geMain;
				for (int i=0;i<gecoll.Count;i++) {
					geMain = gecoll.GetObjectAt(i);
					internallTypedDataLoading(connection, tran,p_CommandProvider, detailgdphindex, gdphs, cfi, ParentPropValueIndex, MasterPropIndex, tp, ref geMain, DetailsLockType, PersistenceInfo);
				}
			}// end for each TypeDataRelations - master load
		}// end LoadTypedPropertiesData

		/// <summary>
		/// this method load a page from the data reader.
		/// notes: the method should not be called more then once on the same datareader.
		/// notes: second every time page is loaded the method must start from the begginning of the datareader
		/// notes: third I know that is better to skip the records and start to get them from right place
		/// </summary>
		/// <param name="dr">the connected datareader </param>
		/// <param name="gdph">the data properties holder</param>
		/// <param name="geColl">the collection to which the rows will be added</param>
		/// <param name="PageSize">the page size</param>
		/// <param name="CurrentPageIndex">the page to be loaded NOTE: the method is zero based</param>
		/// <param name="EmptySpacesInPage">as you know some page does not have the specified number of records, this is the place for it</param>
		/// <returns>the total number of records from the datareader including those that are not loaded</returns>
		public int LoadPagedDates(IDataReader dr, ref GenericDataPropertiesHolder gdph, ref GenericDataCollection geColl, int PageSize, int CurrentPageIndex, int EmptySpacesInPage) {
			GenericData ge;
			int[] CacheColumnIndex = null;
			int PageStartPointer = CurrentPageIndex * PageSize;
			int rec=0;
			while (dr.Read()) {
				rec++;
				// Rows are numbered from 1, so with PageSize 10, CurrentPageIndex 2 and
				// EmptySpacesInPage 0 only rows 21 to 30 are kept. EmptySpacesInPage drops that
				// many rows from the end of the page. Reading still runs to the end of the reader
				// so that rec holds the full row count.
				if (rec <= PageStartPointer || rec > PageStartPointer + PageSize - EmptySpacesInPage) continue;
				ge = (GenericData) Activator.CreateInstance(geColl.GenericDataType);
				LoadDataFromDataReaderInternall(dr, gdph, ref ge, ref CacheColumnIndex);
				geColl.Add(ge);
			}
			// AcceptChanges is called once on the whole collection here, not per object as in
			// LoadDatesFromDataReader, so the loaded rows start out unchanged.
			geColl.AcceptChanges();
			// This is the count of every row the reader returned, including rows before and after
			// the page. Callers can use it to work out the number of pages.
			return rec;
		}

		/// <summary>
		/// this method load a page from the datareader of the command.
		/// notes: the method should not be called more then once on the same datareader.
		/// notes: second every time page is loaded the method must start from the begginning of the datareader
		/// notes: third I know that is better to skip the records and start to get them from right place
		/// </summary>
		/// <param name="cmd">the command that returns the datareader </param>
		/// <param name="gdph">the data properties holder</param>
		/// <param name="geColl">the collection to which the rows will be added</param>
		/// <param name="PageSize">the page size</param>
		/// <param name="CurrentPageIndex">the page to be loaded NOTE: the method is zero based</param>
		/// <param name="EmptySpacesInPage">as you know some page does not have the specified number of records, this is the place for it</param>
		/// <returns>the total number of records from the datareader including those that are not loaded</returns>
		public int LoadPagedDates(IDbCommand cmd, ref GenericDataPropertiesHolder gdph, ref GenericDataCollection geColl, int PageSize, int CurrentPageIndex, int EmptySpacesInPage) {
			using (IDataReader dr = cmd.ExecuteReader()) {
				int i =  LoadPagedDates(dr, ref gdph, ref geColl, PageSize, CurrentPageIndex, EmptySpacesInPage);
				dr.Close();
				return i;
			}
		}

		private class CommandsKeeper : IDisposable {
			public IDbCommand InsertCmd = null;
			public IDbCommand UpdateCmd = null;
			public IDbCommand DeleteCmd = null;
			public int[] InsertCacheColumnIndex = null;
			public int[] UpdateCacheColumnIndex = null;
			public int[] DeleteCacheColumnIndex = null;
			public int[] SelectCacheColumnIndex = null;

			public void Dispose() {
				if (InsertCmd != null)
					InsertCmd.Dispose();
				InsertCmd = null;
				if (UpdateCmd != null)
					UpdateCmd.Dispose();
				UpdateCmd = null;
				if (DeleteCmd != null) 
					DeleteCmd.Dispose();
				DeleteCmd = null;
				InsertCacheColumnIndex = null;
				UpdateCacheColumnIndex = null;
				DeleteCacheColumnIndex = null;
				SelectCacheColumnIndex = null;
			}
		}

		/// <summary>
		/// Each parameter is filled by position from the mapping. The row version is chosen from
		/// the parameter's SourceVersion, so an update can send original key values next to the
		/// current ones.
		/// </summary>
		private void SaveData(CommandProvider cmdProvider, IDbCommand cmd,int[] CacheColumnIndex, int[] SelectCacheColumnIndex, 
			GenericData ge, GenericDataPropertiesHolder gdph, object PersistenceInfo) {

			cmdProvider.BeforeSaveEntity(cmd.Connection, cmd.Transaction, ge, gdph,PersistenceInfo);
			IDataParameter prm;
			for (int i=0; i<CacheColumnIndex.Length;i++) {
				prm = (IDataParameter) cmd.Parameters[i];
				prm.Value = ge[CacheColumnIndex[i],UtilVersion.GetGenericDataVersion(prm.SourceVersion)];
			}
			using(IDataReader dr = cmd.ExecuteReader()) {
				// basic checking
				if (dr.RecordsAffected <=0) {
					throw new Exception("No Records Affected by command");
				}
				// When the command returns a record, such as generated keys, that record is loaded
				// back into the object. The select mapping is a local ref copy, so it is computed
				// again on every save.
				if (( cmd.UpdatedRowSource == UpdateRowSource.FirstReturnedRecord ||
					cmd.UpdatedRowSource == UpdateRowSource.Both) &&
					dr.Read()) {
					LoadDataFromDataReaderInternall(dr,gdph, ref ge, ref SelectCacheColumnIndex);
				}
				dr.Close();
			}
			cmdProvider.AfterSaveEntity(cmd.Connection, cmd.Transaction, ge, gdph,PersistenceInfo);
		}

		/// <summary>
		/// do the actual saving of the GenericData
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="tran"></param>
		/// <param name="cmdProvider">the command provider</param>
		/// <param name="gdphs">the GenericDataPropertiesHolder</param>
		/// <param name="SaveTypedProperties">if should save the typed properties - usually is true only if the data will come from IGDPStep</param>
		/// <param name="ge">the object that will be saved</param>
		private void SaveDataInternall(IDbConnection connection, IDbTransaction tran,CommandProvider cmdProvider, GenericDataPropertiesHolder[] gdphs, bool SaveTypedProperties, GenericData ge, ref CommandsKeeper cmds, int currentgdph, object PersistenceInfo) {

			// Persist actions are looked up by the object's exact runtime type.
			BaseOnPersistAction bopa = GetPersistorAction(ge.GetType());
			if (bopa != null) bopa.OnBeforeSaveEntity(connection, tran,this,cmdProvider,ge,gdphs[currentgdph],PersistenceInfo);
			if (ge.State == GenericDataState.Added) {
				// insert it 
				if (SaveTypedProperties && gdphs[currentgdph].TypeDataRelations != null) {
					foreach (DataRelation dr in gdphs[currentgdph].TypeDataRelations) {
						SaveTypedDatesBeforeMaster(connection, tran, cmdProvider,gdphs, ge, dr, PersistenceInfo);
					}
				}// end typed properties
				// Each command is built once per CommandsKeeper and reused for every object of the
				// same type, with its parameter mapping cached next to it.
				if (cmds.InsertCmd == null) {
					cmds.InsertCmd = cmdProvider.GetInsertCommand(ge, gdphs[currentgdph]);
					cmds.InsertCmd.Connection = connection;
					cmds.InsertCmd.Transaction = tran;
					cmds.InsertCacheColumnIndex = gdphs[currentgdph].InsertProperty.GetSaveColumnMapping(ge,cmds.InsertCmd.Parameters);
				}
				if (bopa != null) bopa.OnBeforeInsert(connection, tran, this,cmdProvider,ge,gdphs[currentgdph],PersistenceInfo);
				this.SaveData(cmdProvider,cmds.InsertCmd, cmds.InsertCacheColumnIndex,cmds.SelectCacheColumnIndex, ge,gdphs[currentgdph], PersistenceInfo);
				if (bopa != null) bopa.OnAfterInsert(connection, tran,this,cmdProvider,ge,gdphs[currentgdph],PersistenceInfo);
				// Details that reference the master are saved after it, so they can take its key
				// values, including keys produced by the insert.
				if (SaveTypedProperties && gdphs[currentgdph].TypeDataRelations != null) {
					foreach (DataRelation dr in gdphs[currentgdph].TypeDataRelations) {
						SaveTypedDatesAfterMasterSave(connection, tran, cmdProvider,gdphs, ge, dr, PersistenceInfo);
					}
				}// end typed properties

			}// end added
			else if (ge.State == GenericDataState.Modified) {
				// update it
				if (SaveTypedProperties && gdphs[currentgdph].TypeDataRelations != null) {
					foreach (DataRelation dr in gdphs[currentgdph].TypeDataRelations) {
						SaveTypedDatesBeforeMaster(connection, tran, cmdProvider,gdphs, ge, dr, PersistenceInfo);
					}
				}// end typed properties
				if (cmds.UpdateCmd == null)  {
					cmds.UpdateCmd = cmdProvider.GetUpdateCommand(ge, gdphs[currentgdph]);
					cmds.UpdateCmd.Connection = connection;
					cmds.UpdateCmd.Transaction = tran;
					cmds.UpdateCacheColumnIndex = gdphs[currentgdph].UpdateProperty.GetSaveColumnMapping(ge,cmds.UpdateCmd.Parameters);
				}
				if (bopa != null) bopa.OnBeforeUpdate(connection, tran, this,cmdProvider,ge,gdphs[currentgdph],PersistenceInfo);
				this.SaveData(cmdProvider,cmds.UpdateCmd,cmds.UpdateCacheColumnIndex, cmds.SelectCacheColumnIndex, ge,gdphs[currentgdph],PersistenceInfo);
				if (bopa != null) bopa.OnAfterUpdate(connection, tran, this,cmdProvider,ge,gdphs[currentgdph],PersistenceInfo);
				if (SaveTypedProperties && gdphs[currentgdph].TypeDataRelations != null) {
					foreach (DataRelation dr in gdphs[currentgdph].TypeDataRelations) {
						SaveTypedDatesAfterMasterSave(connection, tran, cmdProvider,gdphs, ge, dr, PersistenceInfo);
					}
				}// end typed properties
			}// end modified
			else if (ge.State == GenericDataState.Deleted) {
				// delete it
				if (SaveTypedProperties && gdphs[currentgdph].TypeDataRelations != null) {
					foreach (DataRelation dr in gdphs[currentgdph].TypeDataRelations) {
						SaveTypedDatesBeforeMaster(connection, tran, cmdProvider,gdphs, ge, dr, PersistenceInfo);
					}
				}// end typed properties
				if (cmds.DeleteCmd == null)	{
					cmds.DeleteCmd = cmdProvider.GetDeleteCommand(ge, gdphs[currentgdph]);
					cmds.DeleteCmd.Connection = connection;
					cmds.DeleteCmd.Transaction = tran;
					cmds.DeleteCacheColumnIndex = gdphs[currentgdph].DeleteProperty.GetSaveColumnMapping(ge,cmds.DeleteCmd.Parameters);
				}
				if (bopa != null) bopa.OnBeforeDelete(connection, tran,this,cmdProvider,ge,gdphs[currentgdph],PersistenceInfo);
				this.SaveData(cmdProvider,cmds.DeleteCmd, cmds.DeleteCacheColumnIndex,cmds.SelectCacheColumnIndex, ge,gdphs[currentgdph], PersistenceInfo);
				if (bopa != null) bopa.OnAfterDelete(connection, tran,this,cmdProvider,ge,gdphs[currentgdph],PersistenceInfo);
				if (SaveTypedProperties && gdphs[currentgdph].TypeDataRelations != null) {
					foreach (DataRelation dr in gdphs[currentgdph].TypeDataRelations) {
						SaveTypedDatesAfterMasterSave(connection, tran, cmdProvider,gdphs, ge, dr, PersistenceInfo);
					}
				}// end typed properties
			}// end deleted
			else { // unchanged!!
				// An unchanged master is still walked so its details get saved. Copying keys from
				// detail records saved first can change it to Modified, and then it is updated in
				// between.
				if (SaveTypedProperties && gdphs[currentgdph].TypeDataRelations != null) {
					foreach (DataRelation dr in gdphs[currentgdph].TypeDataRelations) {
						SaveTypedDatesBeforeMaster(connection, tran, cmdProvider,gdphs, ge, dr, PersistenceInfo);
					}
					// The state is checked again because SaveTypedDatesBeforeMaster may have
					// written new key values into this object.
					if (ge.State == GenericDataState.Modified) {
						if (cmds.UpdateCmd == null) {
							cmds.UpdateCmd = cmdProvider.GetUpdateCommand(ge, gdphs[currentgdph]);
							cmds.UpdateCmd.Connection = connection;
							cmds.UpdateCmd.Transaction = tran;
							cmds.UpdateCacheColumnIndex = gdphs[currentgdph].UpdateProperty.GetSaveColumnMapping(ge,cmds.UpdateCmd.Parameters);
						}
						if (bopa != null) bopa.OnBeforeUpdate(connection, tran, this,cmdProvider,ge,gdphs[currentgdph],PersistenceInfo);
						this.SaveData(cmdProvider,cmds.UpdateCmd,cmds.UpdateCacheColumnIndex, cmds.SelectCacheColumnIndex,ge,gdphs[currentgdph],PersistenceInfo);
						if (bopa != null) bopa.OnAfterUpdate(connection, tran, this,cmdProvider,ge,gdphs[currentgdph],PersistenceInfo);
					}// end modified
					foreach (DataRelation dr in gdphs[currentgdph].TypeDataRelations) {
						SaveTypedDatesAfterMasterSave(connection, tran, cmdProvider,gdphs, ge, dr, PersistenceInfo);
					}
				}// end typed properties
			}// end unchanged!!
		}

		/// <summary>
		/// do the actual saving of the GenericData
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="tran"></param>
		/// <param name="cmdProvider">the command provider</param>
		/// <param name="gdphs">the GenericDataPropertiesHolder</param>
		/// <param name="SaveTypedProperties">if should save the typed properties - usually is true only if the data will come from IGDPStep</param>
		/// <param name="ge">the object that will be saved</param>
		public void SaveData(IDbConnection connection, IDbTransaction tran,CommandProvider cmdProvider, GenericDataPropertiesHolder[] gdphs, bool SaveTypedProperties, GenericData ge, object PersistenceInfo) {
			// The keeper holds commands only for this call, and is disposed even if saving throws.
			CommandsKeeper cmds = new CommandsKeeper();
			try {
				int i = GetGDPHIndex(ge.GetType(), gdphs);
				SaveDataInternall(connection, tran, cmdProvider, gdphs, SaveTypedProperties, ge, ref cmds,i, PersistenceInfo);
			}
			finally {
				cmds.Dispose();
			}
		}

		/// <summary>
		/// save an collection of GenericData
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="tran"></param>
		/// <param name="cmdProvider">the command provider</param>
		/// <param name="gdphs">the GenericDataPropertiesHolder</param>
		/// <param name="SaveTypedProperties">if should save the typed properties - usually is true only if the data will come from IGDPStep</param>
		/// <param name="geColl">GenericDataCollection tha will be saved</param>
		public void SaveDates(IDbConnection connection, IDbTransaction tran, CommandProvider cmdProvider, GenericDataPropertiesHolder[] gdphs, bool SaveTypedProperties,GenericDataCollection geColl, object PersistenceInfo) {
			CommandsKeeper cmds = new CommandsKeeper();
			try {
				int i = GetGDPHIndex(geColl.GenericDataType, gdphs);
				// One keeper is shared by every element, so the insert, update and delete commands
				// are prepared once for the whole collection.
				for (int r=0; r<geColl.Count; r++) {
					GenericData ge = geColl.GetObjectAt(r);
					SaveDataInternall(connection, tran, cmdProvider, gdphs, SaveTypedProperties, ge, ref cmds, i, PersistenceInfo);
				}// end foreach ge
			}
			finally {
				cmds.Dispose();
			}
		}

		//Comment: I have to do it with DataRelation and old fashion since I have three directions

		private void SaveTypedDatesBeforeMaster(IDbConnection connection, IDbTransaction tran, CommandProvider cmdProvider, GenericDataPropertiesHolder[] gdphs, GenericData ge,DataRelation dr, object PersistenceInfo) {
			if (!dr.SaveWithMaster)	
				return;
			// The relation property must exist on the object, and a null value means there is
			// nothing linked to save.
			int PropertyIndex = ge.Properties.IndexOf(dr.PropertyName);
			if (ge[PropertyIndex] == null) 
				return;
			// A separate keeper is used for each relation because the detail type needs its own
			// commands.
			CommandsKeeper cmds = new CommandsKeeper();
			if (ge.Properties[PropertyIndex].PropertyType.IsSubclassOf(typeof(GenericData))) {
				GenericData gedetail = (GenericData) ge[PropertyIndex];
				int dgdphindex = GetGDPHIndex(ge.Properties[PropertyIndex].PropertyType, gdphs);
				if ((gedetail.State == GenericDataState.Added && dr.InsertOrder == RelationDirection.DetailMaster) ||
					(gedetail.State == GenericDataState.Modified && dr.UpdateOrder == RelationDirection.DetailMaster)) {
						SaveDataInternall(connection, tran, cmdProvider, gdphs,true, gedetail,ref cmds, dgdphindex, PersistenceInfo);
						// Key values are copied back into the master only if the master is not
						// being deleted. This can move an unchanged master to Modified.
						if (ge.State != GenericDataState.Deleted) {
							foreach (RelationPropertyMapping rpm in dr.RelationPropertyMapping)
								ge[rpm.MasterProperty] = gedetail[rpm.DetailProperty];
						}
				}// end added
				else if (gedetail.State == GenericDataState.Deleted && 
					dr.DeleteOrder == RelationDirection.MasterDetail &&
					ge.State != GenericDataState.Deleted) {
						// When the master-to-detail delete order applies to a referenced detail,
						// the master's link columns are set to DBNull so the master no longer
						// points at the detail row.
						foreach (RelationPropertyMapping rpm in dr.RelationPropertyMapping) {
							ge[rpm.MasterProperty] = DBNull.Value;
						}
				}
			} // end GenericData
			else if (ge.Properties[PropertyIndex].PropertyType.IsSubclassOf(typeof(GenericDataCollection))) {
				GenericDataCollection gecoll = (GenericDataCollection) ge[PropertyIndex];
				int[] Masterindex = new int[dr.RelationPropertyMapping.Length];
				int[] detailindex = new int[dr.RelationPropertyMapping.Length];
				DataHolder.Containers.Property.PropertyCollection pcol = GenericData.TCollection.GetProperties(gecoll.GenericDataType);
				for(int i = 0; i<dr.RelationPropertyMapping.Length;i++) {
					Masterindex[i] = ge.Properties.IndexOf(dr.RelationPropertyMapping[i].MasterProperty);
					detailindex[i] =  pcol.IndexOf(dr.RelationPropertyMapping[i].DetailProperty);
				}
				int dgdphindex = GetGDPHIndex(gecoll.GenericDataType, gdphs);
				for (int i=0;i<gecoll.Count;i++) {
					GenericData gedetail = gecoll.GetObjectAt(i);
					if ((gedetail.State == GenericDataState.Added && dr.InsertOrder == RelationDirection.DetailMaster) ||
						(gedetail.State == GenericDataState.Modified && dr.UpdateOrder == RelationDirection.DetailMaster)) {
						SaveDataInternall(connection, tran, cmdProvider, gdphs,true, gedetail,ref cmds, dgdphindex, PersistenceInfo);
					}
				}
			}// end GenericDataCollection
			cmds.Dispose();
		}

		private void SaveTypedDatesAfterMasterSave(IDbConnection connection, IDbTransaction tran, CommandProvider cmdProvider, GenericDataPropertiesHolder[] gdphs, GenericData ge,DataRelation dr, object PersistenceInfo) {
			if (!dr.SaveWithMaster)	
				return;
			int PropertyIndex = ge.Properties.IndexOf(dr.PropertyName);
			if (ge[PropertyIndex] == null) 
				return;
			CommandsKeeper cmds = new CommandsKeeper();
			if (ge.Properties[PropertyIndex].PropertyType.IsSubclassOf(typeof(GenericData))) {
				GenericData gedetail = (GenericData) ge[PropertyIndex];
				int dgdphindex = GetGDPHIndex(ge.Properties[PropertyIndex].PropertyType, gdphs);
				if ((gedetail.State == GenericDataState.Added && dr.InsertOrder == RelationDirection.MasterDetail) ||
					(gedetail.State == GenericDataState.Modified && dr.UpdateOrder == RelationDirection.MasterDetail)) {
						// Before the detail is saved, the master's key values are copied into the
						// detail's link columns, including keys the master's insert just read
						// back.
						foreach (RelationPropertyMapping rpm in dr.RelationPropertyMapping)
							gedetail[rpm.DetailProperty] = ge[rpm.MasterProperty];
						
						SaveDataInternall(connection, tran, cmdProvider, gdphs,true, gedetail,ref cmds, dgdphindex, PersistenceInfo);		
				}// end added
				else if (gedetail.State == GenericDataState.Deleted ||
					gedetail.State == GenericDataState.Unchanged) {
						SaveDataInternall(connection, tran, cmdProvider, gdphs,true, gedetail,ref cmds, dgdphindex, PersistenceInfo);		
				}

			} // end GenericData
			else if (ge.Properties[PropertyIndex].PropertyType.IsSubclassOf(typeof(GenericDataCollection))) {
				GenericDataCollection gecoll = (GenericDataCollection) ge[PropertyIndex];
				int[] Masterindex = new int[dr.RelationPropertyMapping.Length];
				int[] detailindex = new int[dr.RelationPropertyMapping.Length];
				DataHolder.Containers.Property.PropertyCollection pcol = GenericData.TCollection.GetProperties(gecoll.GenericDataType);
				for(int i = 0; i<dr.RelationPropertyMapping.Length;i++) {
					Masterindex[i] = ge.Properties.IndexOf(dr.RelationPropertyMapping[i].MasterProperty);
					detailindex[i] =  pcol.IndexOf(dr.RelationPropertyMapping[i].DetailProperty);
				}
				int dgdphindex = GetGDPHIndex(gecoll.GenericDataType, gdphs);
				for (int i=0;i<gecoll.Count;i++) {
					GenericData gedetail = gecoll.GetObjectAt(i);
					if ((gedetail.State == GenericDataState.Added && dr.InsertOrder == RelationDirection.MasterDetail) ||
						(gedetail.State == GenericDataState.Modified && dr.UpdateOrder == RelationDirection.MasterDetail)) {
						for(int j = 0; j<dr.RelationPropertyMapping.Length;j++)
							gedetail[detailindex[j]] = ge[Masterindex[j]];
						SaveDataInternall(connection, tran, cmdProvider, gdphs,true, gedetail,ref cmds, dgdphindex, PersistenceInfo);				
					}
					else if (gedetail.State == GenericDataState.Deleted ||
						gedetail.State == GenericDataState.Unchanged) {
							SaveDataInternall(connection, tran, cmdProvider, gdphs,true, gedetail,ref cmds, dgdphindex, PersistenceInfo);				
					}
				}
			}// end GenericDataCollection
			cmds.Dispose();
		}

		/// <summary>
		/// will get the persistor action registered for the given type, or null if there is none
		/// </summary>
		/// <param name="type">the token of the type</param>
		/// <returns></returns>
		public BaseOnPersistAction GetPersistorAction(Type type) {
			return (BaseOnPersistAction) PersistenceActions[type];
		}

		/// <summary>
		/// add persistor action to the internal collection. The method uses action.CoveredType as a key
		/// </summary>
		/// <param name="action">persistor action on type CoverdType</param>
		public void AddPersistorAction(BaseOnPersistAction action) {
			// Registering a second action for the same CoveredType replaces the first one.
			PersistenceActions[action.CoveredType] = action;
		}

	}// end class

}// end namespace
