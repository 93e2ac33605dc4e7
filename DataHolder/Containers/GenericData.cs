/*
 * Holds one record's values as an object array aligned with a property collection that comes from
 * a static cache, and tracks the record's row state (Detached, Added, Unchanged, Modified,
 * Deleted). The first tracked write keeps two snapshots: original values, held until AcceptChanges
 * or RejectChanges, and intermediar values, held until EndEdit or CancelEdit. Those calls and
 * AcceptChanges recurse into child records and collections stored in typed properties. Changes
 * climb to the parent through GenericDataChildModified. Binary and XML serialization write the
 * state flags, then each property's value by name. InitCache must run before any record is
 * constructed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using DataHolder.Containers;
using System.Xml.Serialization;
using DataHolder.Containers.Property;
using System.Xml;
using System.Xml.Schema;
using System.ComponentModel;
using DataHolder.Containers.ParentActions;

namespace DataHolder.Containers
{
    [Serializable]
    public abstract class GenericData : IEditableObject, IDisposable, IGenericDataParent, ITypedList, ISerializable, IXmlSerializable
    {
        /// <summary>
        /// Key and attribute names shared by binary and XML serialization; renaming any of them
        /// stops data written with the old names from being read back.
        /// </summary>
        public const string GeneralStateRegion = "GSR";
        public const string StateLabel = "State_";
        public const string InEditLabel = "In_Edit_";
        public const string SerializationNoLabel = "Seri_No_";

        /// <summary>
        /// Prefixes put before a property name to key snapshot entries, so property "Name" has its
        /// original value stored under "Orig_ValName".
        /// </summary>
        public const string OriginalValuesSerializationIdentifier = "Orig_Val";
        public const string IntermediarValuesSerializationIdentifier = "Interm_Val";
        public const string HasOriginalValuesLabel = "HasOrig_Vals_";
        public const string HasIntermediarValuesLabel = "HasInterm_Vals_";
        /// <summary>
        /// Gives a fresh property collection for the concrete type; inside this class it is reached
        /// only through GetNewPropertyCollection.
        /// </summary>
        protected abstract PropertyCollection NewPropertyCollection { get; }
        public event GenericDataPropertyModified PropertyModified;

        /// <summary>
        /// One cache for all records in the process, set once by InitCache; TCollection throws
        /// until then.
        /// </summary>
        private static PropertyCollectionCache tcollection = null;

        /// <summary>
        /// Current values, one slot per property at the same index as lProperties.
        /// </summary>
        protected object[] lValues = null;
        /// <summary>
        /// Snapshot of all values taken at the first tracked change since the last accept or
        /// reject; null means no change has been recorded.
        /// </summary>
        protected object[] lOriginalValues;
        /// <summary>
        /// Snapshot taken at the first tracked change of the current edit; CancelEdit copies it
        /// back into lValues.
        /// </summary>
        protected object[] lIntermediarValues;
        protected PropertyCollection lProperties;

        private bool lInEdit = false;
        /// <summary>
        /// While true, the integer indexer stores values raw and versioned reads return the current
        /// value.
        /// </summary>
        private bool lSuppressEvents = false;

        protected GenericDataState lState;
        protected IGenericDataParent lParent;

        /// <summary>
        /// When InSerialization is false, GetObjectData and WriteXml treat this record as the root
        /// and run SerializationHelper's pre-action before and after writing; SerializationNo is
        /// written out with the state.
        /// </summary>
        internal bool InSerialization = false;
        internal ulong SerializationNo = 0;

        /// <summary>
        /// Needs InitCache to have run. The new record is Detached, with default values and
        /// auto-created children.
        /// </summary>
        public GenericData()
        {
            lProperties = TCollection.GetProperties(this);
            InitDataValues();
        }

        /// <summary>
        /// Shares the source's property collection and takes its state, but every value slot starts
        /// as null: no defaults, no values and no snapshots are copied.
        /// </summary>
        public GenericData(GenericData lge)
        {
            lProperties = lge.lProperties;
            lValues = new object[lProperties.Count];
            lState = lge.State;
            
        }

        /// <summary>
        /// The name is resolved to an index on each access, so a write by name goes through the
        /// same change tracking as a write by index.
        /// </summary>
        public object this[string ColumnName]
        {
            get
            {
                return lValues[lProperties.IndexOf(ColumnName)];
            }
            set
            {
                this[lProperties.IndexOf(ColumnName)] = value;
            }
        }

        public object this[string ColumnName, GenericDataVersion vers]
        {
            get
            {
                return this[lProperties.IndexOf(ColumnName), vers];
            }
        }

        /// <summary>
        /// Versioned read. Values are only versioned for scalar (non-TypedProperty) entries and
        /// while events are not suppressed; otherwise the current value is returned. A missing
        /// snapshot falls back to the current value.
        /// </summary>
        public object this[int PropertyIndex, GenericDataVersion vers]
        {
            get
            {
                if(lSuppressEvents || lProperties[PropertyIndex] is TypedProperty)
                    return lValues[PropertyIndex];

                if (vers == GenericDataVersion.Current)
                    return this[PropertyIndex];
                else if (vers == GenericDataVersion.Intermediar)
                {
                    if (lIntermediarValues != null)
                        return lIntermediarValues[PropertyIndex];
                    else
                        return this[PropertyIndex];
                }
                else if (vers == GenericDataVersion.Original)
                {
                    if (lOriginalValues != null)
                        return lOriginalValues[PropertyIndex];
                    else
                        return this[PropertyIndex];
                }
                else
                    throw new Exception("Invalid GenericDataVersion");
            }
            // Only Current goes through the tracked setter. Intermediar and Original write
            // straight into the snapshot, with no state change and no events, and any other
            // version is ignored.
            set
            {
                if (vers == GenericDataVersion.Current)
                    this[PropertyIndex] = value;
                else if (vers == GenericDataVersion.Intermediar)
                {
                    // A snapshot created here holds null in every other slot, so a later versioned
                    // read of those slots returns null, not the current value.
                    if (lIntermediarValues == null)
                        lIntermediarValues = new object[lProperties.Count];

                    lIntermediarValues[PropertyIndex] = value;
                } 
                else if(vers == GenericDataVersion.Original)
                {
                    if (lOriginalValues == null)
                        lOriginalValues = new object[lProperties.Count];

                    lOriginalValues[PropertyIndex] = value;
                }
                   
            }           
        }

        public object this[int PropertyIndex]
        {
            get
            {
                return lValues[PropertyIndex];
            }
            set
            {
                // Suppressed events or a typed property (nested record or collection) means a raw
                // store: no snapshots, no state change and no notifications. Clone and ReadXml rely
                // on this.
                if(lSuppressEvents || lProperties[PropertyIndex] is TypedProperty)
                {
                    lValues[PropertyIndex] = value;
                }
                else
                {
                    // Example: a comparer property holding 5 that is assigned 5 reports no change,
                    // so state, snapshots and events are left as they are.
                    bool lChanged = false;
                    // Properties that implement IComparer can skip no-op writes; any other
                    // property counts every assignment as a change.
                    if (lProperties[PropertyIndex] is System.Collections.IComparer)
                    {
                        if (((System.Collections.IComparer)lProperties[PropertyIndex]).Compare(value, lValues[PropertyIndex]) != 0)
                            lChanged = true;
                    }
                    else
                        lChanged = true;

                    if (lChanged)
                    {                    
                        // The Deleted check comes before any snapshot or write, so a deleted
                        // record is left untouched when it throws.
                        switch (lState)
                        {
                            // Added and Detached records keep their state; only Unchanged turns
                            // into Modified.
                            case GenericDataState.Added:
                                break;
                            case GenericDataState.Detached:
                                break;
                            case GenericDataState.Modified:
                                break;
                            case GenericDataState.Unchanged:
                                lState = GenericDataState.Modified;
                                break;
                            case GenericDataState.Deleted:
                                throw new Exception("An Deleted Data can't be modified");
                        }

                        // Taken once, before the first write, and kept until accept or reject.
                        // Setting 5→7→9 leaves the original at 5.
                        if (lOriginalValues == null)
                        {
                            lOriginalValues = new object[lProperties.Count];
                            lValues.CopyTo(lOriginalValues, 0);         
                        }          

                        // A write outside BeginEdit opens an edit here. Setting 5→7 inside an edit
                        // and then cancelling restores 5, while the original snapshot remains.
                        if (!lInEdit || lIntermediarValues == null)
                        {
                            lInEdit = true;
                            lIntermediarValues = new object[lProperties.Count];
                            lValues.CopyTo(lIntermediarValues, 0);                           
                        }

                        lValues[PropertyIndex] = value;

                        // The parent is notified before PropertyModified subscribers, and both are
                        // notified only after the value has been stored.
                        GEChangeEventArgs lChangeArgs = new GEChangeEventArgs(lProperties[PropertyIndex], GEChangeEventArgs.ChangeEventType.FieldChange);
                        if (lParent != null)
                            lParent.GenericDataChildModified(this, lChangeArgs);
                            
                        if (PropertyModified != null)
                            PropertyModified(this, lChangeArgs);
                    }
                }
                
            }
        }

        public GenericDataState State
        {
            get { return lState; }
        }

        public bool SuppressEvents
        {
            get { return lSuppressEvents; }
            set { lSuppressEvents = value; }
        }

        public bool InEdit
        {
            get { return lInEdit; }
        }

        /// <summary>
        /// Plain properties get their default value, or DBNull when they have none. Typed
        /// properties with AutoCreate get a new child from a parameterless constructor, parented to
        /// this record; other typed slots stay null. Snapshots are not touched here.
        /// </summary>
        protected void InitDataValues()
        {
            lValues = new object[lProperties.Count];
            lState = GenericDataState.Detached;

            for (int i = 0; i < lProperties.Count; i++)
            {
                if (lProperties[i] is Property.Property)
                {
                    object ldef = ((Property.Property)lProperties[i]).PropertyDefaultValue;
                    if (ldef != null)
                        lValues[i] = ldef;
                    else
                        lValues[i] = System.DBNull.Value;
                }
                else if (lProperties[i] is TypedProperty)
                {
                    TypedProperty lprop = (TypedProperty)lProperties[i];
                    if (lprop.AutoCreate)
                    {
                        IGenericDataParent lge = (IGenericDataParent)Activator.CreateInstance(lprop.PropertyType);
                        lge.Parent = this;
                        lValues[i] = lge;
                    }
                }


            }
        }


        /// <summary>
        /// Only sets the flag; the intermediar snapshot is taken at the first tracked write.
        /// </summary>
        public void BeginEdit()
        {
            lInEdit = true;
        }

        /// <summary>
        /// Drops the intermediar snapshot but keeps the original one. A Detached record becomes
        /// Added, and the parent hears of it only when CallEvents is true. Child records get the
        /// same flag, while child collections get their own EndEdit.
        /// </summary>
        internal void EndEdit(bool CallEvents)
        {
            lInEdit = false;
            lIntermediarValues = null;

            if (State == GenericDataState.Detached)
            {
                lState = GenericDataState.Added;

                if (Parent != null && CallEvents)
                    Parent.GenericDataChildModified(this, new GEChangeEventArgs(GEChangeEventArgs.ChangeEventType.DetachedFieldAdded));
            }

            for (int i = 0; i < Properties.Count; i++)
                if (Properties[i] is TypedProperty && this[i] is GenericData)
                    ((GenericData)this[i]).EndEdit(CallEvents);
                else if (Properties[i] is TypedProperty && this[i] is GenericDataCollection)
                    ((GenericDataCollection)this[i]).EndEdit();

        }

        public void EndEdit()
        {
            EndEdit(true);
        }

        /// <summary>
        /// A Detached record is passed to Delete, which keeps its state but notifies the parent
        /// whatever CallEvents is. Otherwise the values from the start of the edit are restored,
        /// and the state and original snapshot stay as they were.
        /// </summary>
        internal void CancelEdit(bool CallEvents)
        {
            if (lState == GenericDataState.Detached)
            {
                Delete();
            }
            else
            {
                if (lInEdit && lIntermediarValues != null)
                {
                    lIntermediarValues.CopyTo(lValues, 0);
                    lIntermediarValues = null;

                    if (Parent != null && CallEvents)
                        Parent.GenericDataChildModified(this, new GEChangeEventArgs(GEChangeEventArgs.ChangeEventType.CancelEdit));
                }
            }

            lInEdit = false;
            for (int i = 0; i < Properties.Count; i++)
                if (Properties[i] is TypedProperty && this[i] is GenericData)
                    ((GenericData)this[i]).CancelEdit(CallEvents);
                else if (Properties[i] is TypedProperty && this[i] is GenericDataCollection)
                    ((GenericDataCollection)this[i]).CancelEdit();
        }

        public void CancelEdit()
        {
            CancelEdit(true);
        }

        public void AcceptChanges()
        {            
            AcceptChanges(true);
        }

        /// <summary>
        /// EndEdit runs first, so a Detached record still signals DetachedFieldAdded before it is
        /// marked Unchanged. Both snapshots are then dropped, and the same is done recursively for
        /// every child.
        /// </summary>
        public void AcceptChanges(bool CallEvents)
        {
            EndEdit(CallEvents);
            lState = GenericDataState.Unchanged;            
            lInEdit = false;
            lOriginalValues = null;
            lIntermediarValues = null;
            
            for (int i = 0; i < Properties.Count; i++)
                if (Properties[i] is TypedProperty && this[i] is GenericData)
                    ((GenericData)this[i]).AcceptChanges(CallEvents);
                else if (Properties[i] is TypedProperty && this[i] is GenericDataCollection)
                    ((GenericDataCollection)this[i]).AcceptChanges(CallEvents);

        }

        /// <summary>
        /// CancelEdit runs first and cancels children too; children are not rejected. The values
        /// are then restored from the original snapshot, and even a Detached record ends up
        /// Unchanged.
        /// </summary>
        public void RejectChanges()
        {
            CancelEdit(true);

            lState = GenericDataState.Unchanged;            
            lInEdit = false;
            
            if(lOriginalValues != null)
                lOriginalValues.CopyTo(lValues, 0);

            lOriginalValues = null;
            lIntermediarValues = null;
            
            if (Parent != null)
                Parent.GenericDataChildModified(this, new GEChangeEventArgs(GEChangeEventArgs.ChangeEventType.RejectChanges));
        }

        /// <summary>
        /// Resets values to their defaults and recreates auto-created children. The record ends
        /// Detached, because InitDataValues sets that state after the assignments above.
        /// </summary>
        public void ReNewData()
        {
            lState = GenericDataState.Unchanged;            
            lInEdit = false;
            lOriginalValues = null;
            lIntermediarValues = null;

            InitDataValues();

            if (Parent != null)
                Parent.GenericDataChildModified(this, new GEChangeEventArgs(GEChangeEventArgs.ChangeEventType.RenewData));
        }

        /// <summary>
        /// Added and Detached records keep their state; others become Deleted. On every call that
        /// does not throw, the parent is notified.
        /// </summary>
        public void Delete()
        {
            if (lState == GenericDataState.Deleted)
                throw new Exception("An deleted Data can't be deleted once more");

            if (!(lState == GenericDataState.Added || lState == GenericDataState.Detached))
                lState = GenericDataState.Deleted;

            if (Parent != null)
                Parent.GenericDataChildModified(this, new GEChangeEventArgs(GEChangeEventArgs.ChangeEventType.Delete));

        }

        /// <summary>
        /// Copies only properties whose name exists in the source with exactly the same
        /// PropertyType. The copy goes through the tracked setter, so an Unchanged target can
        /// become Modified.
        /// </summary>
        public void CopyValuesByPropName(GenericData source)
        {
            for (int i = 0; i < Properties.Count; i++)
            {
                int ind = source.Properties.IndexOf(Properties[i].PropertyName);
                if (ind >= 0 && Properties[i].PropertyType == source.Properties[ind].PropertyType)
                    this[i] = source[ind];                
            }

        }

        public PropertyCollection Properties
        {
            get { return lProperties; }
        }

        internal PropertyCollection GetNewPropertyCollection()
        {
            return NewPropertyCollection;
        }

        #region Serialization / DeSerialization
        
        /// <summary>
        /// Needs InitCache. Values go straight into the arrays, with no tracking or events.
        /// Snapshot entries are read only for non-ByRef property types, matching GetObjectData.
        /// SerializationNo is not read, and Parent starts as null.
        /// </summary>
        public GenericData(SerializationInfo info, StreamingContext context)
        {
            lState = (GenericDataState)info.GetInt32(StateLabel);
            lInEdit = info.GetBoolean(InEditLabel);
            bool hasorig = info.GetBoolean(HasOriginalValuesLabel);
        
            lProperties = TCollection.GetProperties(this);            
            lValues = new object[lProperties.Count];

            int i;
            for (i = 0; i < lProperties.Count; i++)
                lValues[i] = info.GetValue(lProperties[i].PropertyName, typeof(object));
         
            

            if (hasorig)
            {
                lOriginalValues = new object[lProperties.Count];

                for (i = 0; i < lProperties.Count; i++)
                    if (!lProperties[i].PropertyType.IsByRef)    
                        lOriginalValues[i] = info.GetValue(OriginalValuesSerializationIdentifier + lProperties[i].PropertyName, typeof(object));                       

            }

            // An edit opened by BeginEdit has no intermediar snapshot until the first write.
            if (info.GetBoolean(HasIntermediarValuesLabel))
            {
                lIntermediarValues = new object[lProperties.Count];

                for (i = 0; i < lProperties.Count; i++)
                    if (!lProperties[i].PropertyType.IsByRef)                    
                        lIntermediarValues[i] = info.GetValue(IntermediarValuesSerializationIdentifier + lProperties[i].PropertyName, typeof(object));                       
            }
        }



        /// <summary>
        /// Entries are keyed by property name, so records are read back by name, not by position.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper lSHHilfe = null;
            if (!InSerialization)
            {
                lSHHilfe = new SerializationHelper();
                SerializationHelper.GenericDataPreSerializatonAction(this, lSHHilfe);
            }

            info.AddValue(SerializationNoLabel, SerializationNo);

            info.AddValue(StateLabel, (int)State);
            info.AddValue(InEditLabel, lInEdit);
            info.AddValue(HasOriginalValuesLabel, lOriginalValues != null);
            info.AddValue(HasIntermediarValuesLabel, lIntermediarValues != null);

            int i;
            for (i = 0; i < lProperties.Count; i++)
                info.AddValue(lProperties[i].PropertyName, lValues[i]);               
            
          

            // ByRef-typed properties are left out of both snapshots, just as the constructor skips
            // them when reading.
            if (lOriginalValues != null)
            {               
                for (i = 0; i < lProperties.Count; i++)                            
                    if(!lProperties[i].PropertyType.IsByRef)
                        info.AddValue(OriginalValuesSerializationIdentifier + lProperties[i].PropertyName, lOriginalValues[i]);                       
            }

            if (lIntermediarValues != null)
            {             
                for (i = 0; i < lProperties.Count; i++)              
                    if(!lProperties[i].PropertyType.IsByRef)
                        info.AddValue(IntermediarValuesSerializationIdentifier + lProperties[i].PropertyName, lIntermediarValues[i]);                  
            }

            if(lSHHilfe != null)
            {
                lSHHilfe.ClearSerialization = true;
                SerializationHelper.GenericDataPreSerializatonAction(this, lSHHilfe);
            }

        }


        /// <summary>
        /// Expects a GSR element carrying the state attributes, followed by one element per
        /// property, and reads up to and including the wrapper's end element. Events are
        /// suppressed so restored values neither create snapshots nor notify. Unknown elements are
        /// skipped.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            SuppressEvents = true;

            lState = GenericDataState.Unchanged;           

            // A fresh reader sits before its first node; this moves it onto the wrapper element so
            // that the next Read reaches GSR.
            if (reader.NodeType == XmlNodeType.None)
                reader.Read();

            reader.Read();           

            // Each of these attributes must be present; a missing one makes Parse or Equals throw.
            // The SerializationNo attribute is not read back.
            lState = (GenericDataState)Int32.Parse(reader.GetAttribute(StateLabel));
            lInEdit = reader.GetAttribute(InEditLabel).Equals("1");
            bool hasorig = reader.GetAttribute(HasOriginalValuesLabel).Equals("1");
            reader.Read();

            // Each known property parses its own element, given whether originals were written and
            // whether an edit was open. The reader is then advanced past that element.
            while (reader.IsStartElement())
            {
                if (lProperties.Contains(reader.Name))
                {
                    int ind = lProperties.IndexOf(reader.Name);
                    lProperties[ind].ReadXml(reader, this, hasorig, InEdit);
                }
                else
                    reader.ReadString();
               
                reader.Read();
            }

            // The record's own end element is read too, as the XML serializer expects of a member.
            reader.ReadEndElement();
            SuppressEvents = false;

           
            
        }

        /// <summary>
        /// The intermediar snapshot is not written; only the InEdit flag and the original-values
        /// flag are passed to each property's writer.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {

            SerializationHelper lSHHilfe = null;
            if (!InSerialization)
            {
                lSHHilfe = new SerializationHelper();
                SerializationHelper.GenericDataPreSerializatonAction(this, lSHHilfe);
            }


            writer.WriteStartElement(GeneralStateRegion);
            writer.WriteAttributeString(SerializationNoLabel, SerializationNo.ToString());
            writer.WriteAttributeString(StateLabel, ((int)State).ToString());
            writer.WriteAttributeString(InEditLabel, lInEdit ? "1" : "0");
            writer.WriteAttributeString(HasOriginalValuesLabel, lOriginalValues != null ? "1" : "0");
            writer.WriteEndElement();         

            for (int i = 0; i < lProperties.Count; i++)
                lProperties[i].WriteXml(writer, this, i, lOriginalValues != null, InEdit);

            if (lSHHilfe != null)
            {
                lSHHilfe.ClearSerialization = true;
                SerializationHelper.GenericDataPreSerializatonAction(this, lSHHilfe);
            }


        }

        /// <summary>
        /// Returning null is the IXmlSerializable convention for no schema.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }



        #endregion Serialization / DeSerialization

        #region IDisposable Members

        /// <summary>
        /// Only references are dropped; children are not disposed. Any indexer access afterwards
        /// fails on the null arrays.
        /// </summary>
        public void Dispose()
        {
            lValues = null;
            lOriginalValues = null;
            lIntermediarValues = null;
            lProperties = null;
            lParent = null;
            PropertyModified = null;
        }

        #endregion

        #region IGenericDataParent Members

        /// <summary>
        /// Finds the typed slot holding this child by reference and re-raises the change as a
        /// FieldChange of that property to this record's own parent. The child's own arguments are
        /// not passed on, and this record's state does not change.
        /// </summary>
        public void GenericDataChildModified(GenericData ge, GEChangeEventArgs args)
        {
            for (int i = 0; i < lProperties.Count; i++)
            {
                if (lProperties[i] is TypedProperty && this[i] == ge)
                {
                    if (lParent != null)
                        lParent.GenericDataChildModified(this, new GEChangeEventArgs(lProperties[i], GEChangeEventArgs.ChangeEventType.FieldChange));

                    return;
                }
            }
        }


        /// <summary>
        /// Collection changes are not forwarded upward from here.
        /// </summary>
        public void GenericDataCollectionModified(GenericDataCollection gecoll, GECollectionChangeEventArgs args)
        {
        }


        public IGenericDataParent Parent
        {
            get { return lParent; }
            set { lParent = value; }
        }

        #endregion

        public static PropertyCollectionCache TCollection
        {
            get 
            {
                if (tcollection == null)
                    throw new Exception("Generic Data Cache not intialized. Please call InitCache");
                return tcollection; 
            }
            
        }

        /// <summary>
        /// The cache is static, so it can be set only once per process; a second call throws.
        /// </summary>
        public static void InitCache(PropertyCollectionCache pcache)
        {
            if (tcollection != null)
                throw new Exception("Generic Data Cache allready initlizaized");

            tcollection = pcache;
        }

        #region ITypedList Implementation

        /// <summary>
        /// listAccessors is ignored. One descriptor is built per property of this record's type in
        /// the cache.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            PropertyCollection lCol = TCollection.GetProperties(this);
            PropertyDescriptor[] lPropDesr = new PropertyDescriptor[lCol.Count];

            for (int i = 0; i < lCol.Count; i++)
                lPropDesr[i] = new Property.GenericDataPropertyDescriptor(lCol, lCol[i].PropertyName, null);

            return new PropertyDescriptorCollection(lPropDesr);
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return typeof(GenericDataCollectionView).Name;
        }
        #endregion

        /// <summary>
        /// A plain property compares its current value with Original. With no snapshot, or with
        /// events suppressed, the Original read returns the current value, so the result is false.
        /// Typed properties always report true.
        /// </summary>
        public bool IsChanged(string PropertyName)
        {
            return IsChanged(Properties.IndexOf(PropertyName));
        }


        public bool IsChanged(int PropertyIndex)
        {
            if (Properties[PropertyIndex] as Property.Property != null)
                return ((Property.Property)Properties[PropertyIndex]).Compare(this[PropertyIndex], this[PropertyIndex,GenericDataVersion.Original]) != 0;

            return true;
        }

        /// <summary>
        /// Only DBNull counts: a typed slot holding C# null returns false.
        /// </summary>
        public bool IsNull(int Index)
        {
            return this[Index] == System.DBNull.Value;
        }

        public bool IsNull(string PropName)
        {
            return this[PropName] == System.DBNull.Value;
        }

        /// <summary>
        /// A null or empty list returns true; otherwise the first null named property returns
        /// false.
        /// </summary>
        public bool IsNotNull(params string[] args)
        {
            if (args == null)
                return true;

            for (int i = 0; i < args.Length; i++)
                if (IsNull(args[i]))
                    return false;

            return true;
        }

        /// <summary>
        /// GetValue&lt;int&gt;(0, -1) returns -1 for DBNull; otherwise the value is cast directly,
        /// so a different boxed type throws.
        /// </summary>
        public data GetValue<data>(int index, data NullValue)
        {
            if (IsNull(index))
            {
                return NullValue;
            }
            else
                return (data)this[index];
        }

        /// <summary>
        /// SetValue(0, -1, -1) stores DBNull, while SetValue(0, 5, -1) stores 5 through the tracked
        /// setter.
        /// </summary>
        public void SetValue<data>(int index, data newvalue, data NullValue)
        {
            if (newvalue == null || newvalue.Equals(NullValue))
                this[index] = System.DBNull.Value;
            else
                this[index] = newvalue;
        }

        /// <summary>
        /// Needs a public parameterless constructor. Scalar values are shared, not deep-copied;
        /// child records and collections are cloned, and a null child stays null. Events stay
        /// suppressed, so the clone has no snapshots, and it takes the source's state.
        /// </summary>
        public GenericData Clone()
        {
            GenericData lRet = (GenericData)Activator.CreateInstance(this.GetType());
            lRet.SuppressEvents = true;

            for (int i = 0; i < this.Properties.Count; i++)
            {
                if (Properties[i] is DataHolder.Containers.Property.Property)
                    lRet[i] = this[i];
                else if (Properties[i] is DataHolder.Containers.Property.TypedProperty)
                {
                    // If a non-null child's type derives from neither base class, the slot keeps
                    // whatever the new instance's constructor put there.
                    if (this[i] == null)
                        lRet[i] = null;
                    else if (Properties[i].PropertyType.IsSubclassOf(typeof(DataHolder.Containers.GenericData)))
                        lRet[i] = ((DataHolder.Containers.GenericData)this[i]).Clone();
                    else if (Properties[i].PropertyType.IsSubclassOf(typeof(DataHolder.Containers.GenericDataCollection)))
                        lRet[i] = ((DataHolder.Containers.GenericDataCollection)this[i]).Clone();
                    // Cloned children report their changes to the clone.
                    if (lRet[i] != null)
                        ((IGenericDataParent)lRet[i]).Parent = lRet;
                }
                // This runs on every pass, so the clone ends with the source's state; a type with
                // no properties keeps the Detached state set by its constructor.
                lRet.lState = this.State;

            }

            lRet.SuppressEvents = false;
            return lRet;
        }
    }
}
