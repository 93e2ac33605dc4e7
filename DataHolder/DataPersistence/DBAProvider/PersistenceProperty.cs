/*
 * Binds a record type to a database data source, a list of persistence fields that pair property
 * names with recordset columns, and an UpdateRowSource. For loading, it maps each record property
 * to a reader column ordinal. For saving, it maps each command parameter to a record property
 * index, found through the parameter's SourceColumn.
 */
using System;

using System.Data;

using DataHolder;
using DataHolder.DataPersistence;
using DataHolder.Containers;
using DataHolder.Containers.Property;
using DataHolder.DataPersistence.DBAProvider;
using DataHolder.DataPersistence.DBAProvider.Properties;
using DataHolder.Interfaces;
using PropertyCollection = DataHolder.Containers.Property.PropertyCollection;

namespace DataHolder.DataPersistence.DBAProvider
{
    public class PersistenceProperty
    {
        protected DBDataSource l_DBDataSource;
        protected PersistenceFieldCollection l_PersistenceFieldCollection;
        protected UpdateRowSource l_UpdatedRowSource;

        public PersistenceProperty(DBDataSource lDBDataSource, PersistenceFieldCollection lPersistenceFieldCollection, UpdateRowSource _UpdatedRowSource)
        {
            l_DBDataSource = lDBDataSource;
            l_PersistenceFieldCollection = lPersistenceFieldCollection;
            l_UpdatedRowSource = _UpdatedRowSource;
        }

        /// <summary>
        /// Builds the field list from the cached properties of DataType, which needs
        /// GenericData.InitCache. Each plain Property becomes a TablePersistenceField whose column
        /// name equals the property name; typed properties are skipped.
        /// </summary>
        public PersistenceProperty(DBDataSource lDBDataSource, Type DataType, UpdateRowSource _UpdatedRowSource)
        {
            PropertyCollection lPropColl = GenericData.TCollection.GetProperties(DataType);

            l_PersistenceFieldCollection = new PersistenceFieldCollection();

            foreach(GenericDataProperty lgdp in lPropColl)
            {
                if( lgdp is DataHolder.Containers.Property.Property)
                    l_PersistenceFieldCollection.Add(new DataHolder.DataPersistence.DBAProvider.Properties.TablePersistenceField(lgdp.PropertyName, 0, lgdp.PropertyName, null));
            }

            l_DBDataSource = lDBDataSource;
            l_UpdatedRowSource = _UpdatedRowSource;
        }

        /// <summary>
        /// Uses FirstReturnedRecord as the row source.
        /// </summary>
        public PersistenceProperty(DBDataSource lDBDataSource, PersistenceFieldCollection lPersistenceFieldCollection)
            : this(lDBDataSource, lPersistenceFieldCollection, UpdateRowSource.FirstReturnedRecord)
        {
            l_DBDataSource = lDBDataSource;
            l_PersistenceFieldCollection = lPersistenceFieldCollection;            
        }

        public DBDataSource DBDataSource
        {
            get { return l_DBDataSource; }
        }

        public PersistenceFieldCollection PersistenceFieldCollection
        {
            get { return l_PersistenceFieldCollection; }
        }

        public UpdateRowSource UpdatedRowSource
        {
            get { return l_UpdatedRowSource; }
        }


        /// <summary>
        /// The result is indexed by property position. Each entry holds a reader ordinal, or -1 for
        /// a property that is not a DB property or has no persistence field. Example: a field
        /// mapping Name to column NAME, found at ordinal 3, puts 3 in Name's slot.
        /// </summary>
        public int[] GetSelectColumnMapping(GenericData ge, IDataReader dr)
        {
            int[] MappingIndex = new int[ge.Properties.Count];

            for (int i = 0; i < ge.Properties.Count; i++)
            {
                MappingIndex[i] = -1;
                if (ge.Properties[i] is IDBGenericProperty)
                {
                    int PersistenceFieldColIndx = PersistenceFieldCollection.IndexOfPropertyColumn(ge.Properties[i].PropertyName);
                    if (PersistenceFieldColIndx >= 0)
                        MappingIndex[i] = dr.GetOrdinal(PersistenceFieldCollection[PersistenceFieldColIndx].RecordSetName);
                }
            }

            return MappingIndex;

        }


        /// <summary>
        /// The result is indexed by parameter position and holds property indexes. An Input or
        /// InputOutput parameter whose SourceColumn is not a DB property throws; Output and
        /// ReturnValue parameters without one are passed over.
        /// </summary>
        public int[] GetSaveColumnMapping(GenericData ge, IDataParameterCollection paramcoll)
        {
            int[] MappingIndex = new int[paramcoll.Count];

            for (int i = 0; i < paramcoll.Count; i++)
            {
                IDataParameter ldp = (IDataParameter)paramcoll[i];
                int PersistenceFieldColIndex = ge.Properties.Contains(ldp.SourceColumn) ? ge.Properties.IndexOf(ldp.SourceColumn) : -1;
                if (PersistenceFieldColIndex >= 0 && ge.Properties[PersistenceFieldColIndex] is IDBGenericProperty)                
                    MappingIndex[i] = PersistenceFieldColIndex;                
                else
                {
                    if (ldp.Direction == ParameterDirection.Input || ldp.Direction == ParameterDirection.InputOutput)
                        throw new Exception(ldp.SourceColumn + " source column not found for parameter" + ldp.ParameterName + " in type " + ge.GetType().FullName);
                }

            }

            return MappingIndex;

        }


    }
}
