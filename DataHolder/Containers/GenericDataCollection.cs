using System;

using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using DataHolder.Containers;
using DataHolder.Containers.Property;
using DataHolder.DataPersistence;
using DataHolder.Exceptions;
using DataHolder.Containers.ParentActions;

namespace DataHolder.Containers
{
	/// <summary>
	/// Class GenericDataCollection
	/// </summary>
	[Serializable]
	public abstract class GenericDataCollection : ICollection<GenericData>, IDeserializationCallback, IGenericDataParent,
		IListSource, IDisposable, ISerializable, IXmlSerializable
	{
		#region private members
		protected IGenericDataParent	l_Parent;

		private GenericDataCollectionModified l_CollectionModified;

		private GenericDataPropertyModified l_PropertyModified;
		
		#endregion

		#region public events
		public event GenericDataCollectionModified CollectionModified
		{
			add
			{
				l_CollectionModified = l_CollectionModified + value;
			}
			remove
			{
				l_CollectionModified = l_CollectionModified - value;
			}
		}

		public event GenericDataPropertyModified PropertyModified
		{
			add
			{
				l_PropertyModified = l_PropertyModified + value;
			}
			remove
			{
				l_PropertyModified = l_PropertyModified - value;
			}
		}
		#endregion

		#region Serialization Variables
		public const string		CurrentRecordsSerializationLabel = "CurrentRecords";
		public const string		ItemLabel = "Item";

		protected List<GenericData> l_CurrentRecords = new List<GenericData>();
		GenericData[] DeserializedCurrentRecords = null;
		#endregion


		internal bool				InSerialization = false;

		//
		// Constructors
		//

		/// <summary>
		/// Default constructor
		/// </summary>
		public GenericDataCollection() : base()
		{
		}


		#region functions

		#region General Function

		/// <summary>
		/// Returns a type of each collection items
		/// </summary>
		/// <returns>A System.Type object of each collection</returns>
		public virtual Type GenericDataType
		{
			// Subclasses must override this property; AddNew, ToDataTable and ReadXml create
			// records from it.
			get { throw new DataHolderException("GenericDataType property should be overrided"); }
		}

		/// <summary>
		/// Makes an exact copy of the collection
		/// </summary>
		/// <returns>The new cloned GenericDataCollection object</returns>
		public GenericDataCollection Clone()
		{
			Type t = this.GetType();

			// Needs a public parameterless constructor on the concrete type. Records are
			// deep-cloned, but event handlers and the parent are not copied.
			GenericDataCollection gec = (GenericDataCollection)Activator.CreateInstance(t);

			for (int i = 0; i < this.Count; i++)
				gec.Add(this.GetObjectAt(i).Clone());

			return gec;
		}


		/// <summary>
		/// Returns a GenericData instance where the specified index matches
		/// </summary>
		/// <param name="index">Index of the collection items</param>
		/// <returns>Specified GenericData instance</returns>
		public GenericData GetObjectAt(int index)
		{
			return l_CurrentRecords[index];
		}

		/// <summary>
		/// Replaces the item at the specified index with the specfied GenericData object
		/// </summary>
		/// <param name="index">Index of the collection items</param>
		/// <param name="value">New item to be set</param>
		public void SetObjectAt(int index, GenericData value)
		{
			// The event is raised before OnSet. As in Add and Insert, the new record's Parent is
			// set so that its changes reach this collection.
			GenericData oldValue = l_CurrentRecords[index];

			value.Parent = this;
			l_CurrentRecords[index] = value;

			if (l_CollectionModified != null)
				l_CollectionModified(value, GenericDataCollectionEventType.Modified, index);

			OnSet(index, oldValue, value);
		}


		/// <summary>
		/// Copies the collection items to the array from the specified index
		/// </summary>
		/// <param name="array">Copies the items to this array</param>
		/// <param name="index">Starting position index of array to copy items</param>
		public void CopyTo(GenericData[] array, int index)
		{
			l_CurrentRecords.CopyTo(array, index);
		}


		/// <summary>
		/// Returns the total number of items in the collection
		/// </summary>
		public int Count
		{
			get
			{ 
				return l_CurrentRecords.Count;
			}
		}


		/// <summary>
		/// Returns true always
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return true;
			}
		}


		/// <summary>
		/// Returns an object that can be used to synchronize the individual elements of the collection
		/// </summary>
		public object SyncRoot
		{ 
			get
			{
				return this;
			}
		}


		/// <summary>
		/// OnRemove is called when an item has been removed from the collection; overrides to provide additional processing.
		/// </summary>
		/// <param name="index">Index of the removed item</param>
		/// <param name="value">The removed item</param>
		protected virtual void OnRemove(int index, GenericData value)
		{
			if (l_CollectionModified != null)
				l_CollectionModified(value, GenericDataCollectionEventType.Deleted, index);

			if (l_Parent != null)
				l_Parent.GenericDataCollectionModified(this, new GECollectionChangeEventArgs(null, index));
		}

		
		/// <summary>
		/// OnInsert is called whan an item is added to the collection; overrides to provide additional processing.
		/// </summary>
		/// <param name="index">Index where the item has been inserted</param>
		/// <param name="value">The inserted item</param>
		protected virtual void OnInsert(int index, GenericData value)
		{
			if (l_CollectionModified != null)
				l_CollectionModified(value, GenericDataCollectionEventType.Added, index);

			if (l_Parent != null)
				l_Parent.GenericDataCollectionModified(this, new GECollectionChangeEventArgs(null, index));
		}
		
		
		/// <summary>
		/// OnSet is called when an item has been set in the collection; overrides to provide additional processing.
		/// </summary>
		/// <param name="index">Index of the item</param>
		/// <param name="oldValue">Old GenericData item</param>
		/// <param name="newValue">New GenericData item</param>
		protected virtual void OnSet(int index, GenericData oldValue, GenericData newValue)
		{
		}


		/// <summary>
		/// Allows to do any validation process before an item is added or set in the collection
		/// </summary>
		/// <param name="value">Tne item being accessed</param>
		protected virtual void OnValidate(GenericData value)
		{
		}


		/// <summary>
		/// Create new GenericData instance and adds to the collection
		/// </summary>
		/// <returns>The new GenericData instance</returns>
		public GenericData AddNew()
		{
			GenericData ge = (GenericData)Activator.CreateInstance(GenericDataType);
			Add(ge);
			return ge;
		}


		/// <summary>
		/// Calls EndEdit to all the items in the collection
		/// </summary>
		public void EndEdit()
		{
			foreach (GenericData ge in this)
				ge.EndEdit(false);

			if (l_CollectionModified != null)
				l_CollectionModified(null, GenericDataCollectionEventType.Clear, 0);
		}


		/// <summary>
		/// Calls CancelEdit to all the items in the collection
		/// </summary>
		public void CancelEdit()
		{
			foreach (GenericData ge in this)
				ge.CancelEdit(false);

			if (l_CollectionModified != null)
				l_CollectionModified(null, GenericDataCollectionEventType.Clear, 0);
		}

		/// <summary>
		/// Calls AcceptChanges to all the items in the collection
		/// </summary>
		public void AcceptChanges()
		{
			AcceptChanges(true);
		}


		/// <summary>
		/// Calls AcceptChanges to all the items in the collection
		/// </summary>
		/// <param name="CallEvents">True to raise events, otherwise false</param>
		public void AcceptChanges(bool CallEvents)
		{
			// Deleted records are removed for good, and i is stepped back so the element that
			// moves into slot i is not skipped.
			for (int i = 0; i < l_CurrentRecords.Count; i++)
			{
				GenericData ge = l_CurrentRecords[i];

				if (ge.State == GenericDataState.Deleted)
				{
					l_CurrentRecords.RemoveAt(i);
					i--;
					continue;
				}

				ge.AcceptChanges(CallEvents);
			}

			if (CallEvents && l_CollectionModified != null)
				l_CollectionModified(null, GenericDataCollectionEventType.Reset, 0);
		}

		/// <summary>
		/// Rejects all the items in the collection
		/// </summary>
		public void RejectChanges()
		{
			for (int i = 0; i < l_CurrentRecords.Count; i++)
			{
				GenericData ge = l_CurrentRecords[i];

				// Added and Detached records are dropped, since they have no original state to go
				// back to; every other record restores its values.
				if (ge.State == GenericDataState.Added || ge.State == GenericDataState.Detached)
				{
					l_CurrentRecords.RemoveAt(i);
					i--;
					continue;
				}

				ge.RejectChanges();
			}

			if (l_CollectionModified != null)
				l_CollectionModified(null, GenericDataCollectionEventType.Clear, 0);
		}


		/// <summary>
		/// Converts the collection to DataTable
		/// </summary>
		/// <returns>Converted DataTable</returns>
		public DataTable ToDataTable()
		{
			DataTable dt = new DataTable();
			// Columns come from the type's property list, so cell c in a row matches property c of
			// each record.
			DataHolder.Containers.Property.PropertyCollection pc = GenericData.TCollection.GetProperties(this.GenericDataType);

			for (int i = 0; i < pc.Count; i++)
				dt.Columns.Add(pc[i].PropertyName, pc[i].PropertyType);

			for (int r = 0; r < this.Count; r++)
			{
				DataRow dr = dt.NewRow();

				for (int c = 0; c < pc.Count; c++)
				{
					GenericData gd = this.GetObjectAt(r);

					dr[c] = gd[c];
				}

				dt.Rows.Add(dr);
			}

			return dt;
		}
		
		
		/// <summary>
		/// Adds an item to the collection
		/// </summary>
		/// <param name="ge">The GenericData item to be added</param>
		public void Add(GenericData ge)
		{
			// Parent is set before the record is stored, so change events from the record reach
			// this collection.
			ge.Parent = this;

			l_CurrentRecords.Add(ge);

			OnInsert(l_CurrentRecords.Count - 1, ge);
		}


		/// <summary>
		/// Inserts an item to the specified index position of the collection
		/// </summary>
		/// <param name="index">Index where the new item has to be inserted</param>
		/// <param name="ge">New item</param>
		public void Insert(int index, GenericData ge)
		{
			ge.Parent = this;

			l_CurrentRecords.Insert(index, ge);

			OnInsert(index, ge);
		}


		/// <summary>
		/// Removes an item from the collection
		/// </summary>
		/// <param name="ge">Item to be removed from the collection</param>
		/// <returns>True if removed, otherwise false</returns>
		public bool Remove(GenericData ge)
		{
			// Records in the Detached state are removed without raising any event, and a record
			// that is not in the collection raises none either.
			int index = l_CurrentRecords.IndexOf(ge);

			bool ret = l_CurrentRecords.Remove(ge);

			if (ret && ge.State != GenericDataState.Detached)
				OnRemove(index, ge);

			return ret;
		}


		/// <summary>
		/// Removes item from the collection at the specified index position
		/// </summary>
		/// <param name="index">Index where the item has to be removed</param>
		public void RemoveAt(int index)
		{
			GenericData ge = l_CurrentRecords[index];
			
			l_CurrentRecords.RemoveAt(index);

			OnRemove(index, ge);
		}


		/// <summary>
		/// Checks whether the item is residing in the collection
		/// </summary>
		/// <param name="value">GenericData object</param>
		/// <returns>True if item is in the collection, otherwise returns False</returns>
		public bool Contains(GenericData value)
		{
			return l_CurrentRecords.Contains(value);
		}


		/// <summary>
		/// Returns the position index of the specified GenericData value
		/// </summary>
		/// <param name="value">GenericData object</param>
		/// <returns>Returns the index of GenericData value or -1 if no data is found</returns>
		public int IndexOf(GenericData value)
		{
			return l_CurrentRecords.IndexOf(value);
		}


		/// <summary>
		/// Removes all items from the collection
		/// </summary>
		public void Clear()
		{
			lock (this.SyncRoot)
			{
				l_CurrentRecords.Clear();
			}

			if (l_CollectionModified != null)
				l_CollectionModified(null, GenericDataCollectionEventType.Clear, 0);

			if (l_Parent != null)
				l_Parent.GenericDataCollectionModified(this, new GECollectionChangeEventArgs(null, 0));
		}


		/// <summary>
		/// Returns whether the collection is read-only
		/// </summary>
		public bool IsReadOnly
		{
			get { return false; }
		}

		#endregion

		#region Serialization Functions
		/// <summary>
		/// This constructor is added for the Serialization implementation
		/// </summary>
		/// <param name="info">The SerializationInfo containing the serializable data</param>
		/// <param name="context">The context security level</param>
		public GenericDataCollection(SerializationInfo info, StreamingContext context)
		{
			// Records are only kept aside here; OnDeserialization adds them once the object graph
			// is complete. Parent links are not restored.
			DeserializedCurrentRecords = (GenericData[])info.GetValue(CurrentRecordsSerializationLabel, typeof(Array));
		}


		/// <summary>
		/// This method is added for the Serialization implementation
		/// </summary>
		/// <param name="info">The SerializationInfo containing the serializable data</param>
		/// <param name="context">The context security level</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only the outermost call numbers the graph, then clears the marks after writing, so
			// nested calls reuse the marks and do not reset them.
			SerializationHelper srinfo = null;

			if (this.InSerialization == false)
			{
				srinfo = new SerializationHelper();
				SerializationHelper.CollectionGenericDataPreSerializatonAction(this, srinfo);
			}

			info.AddValue(CurrentRecordsSerializationLabel, l_CurrentRecords.ToArray());

			if (srinfo != null)
			{
				srinfo.ClearSerialization = true;
				SerializationHelper.CollectionGenericDataPreSerializatonAction(this, srinfo);
			}
		} // GetObjectData

		#endregion built-in serialization


		#region XmlSerialization Functions

		/// <summary>
		/// Used for XML Serialization Support
		/// </summary>
		/// <param name="reader">XmlReader instance</param>
		public void ReadXml(XmlReader reader)
		{
			// Expects a wrapper element followed by Item elements; anything else ends the loop.
			// The wrapper's end element is read too, as the XML serializer expects of a member.
			// Records are appended through Add, so events fire.
			if (reader.NodeType == XmlNodeType.None)
				reader.Read();

			if (reader.NodeType == XmlNodeType.Element)
			{
				GenericData ge;
				bool l_IsEmpty = reader.IsEmptyElement;

				reader.Read();

				while (reader.IsStartElement(ItemLabel))
				{
					ge = (GenericData)Activator.CreateInstance(this.GenericDataType);

					// The record reads its Item element through a subtree reader, which stops
					// on the Item's end element.
					ge.ReadXml(reader.ReadSubtree());

					Add(ge);

					reader.Read();
				}

				if (!l_IsEmpty)
					reader.ReadEndElement();
			}
		}


		/// <summary>
		/// Used for XML Serialization Support
		/// </summary>
		/// <param name="writer">XmlWriter instance</param>
		public void WriteXml(XmlWriter writer)
		{
			SerializationHelper srinfo = null;

			if (this.InSerialization == false)
			{
				srinfo = new SerializationHelper();
				SerializationHelper.CollectionGenericDataPreSerializatonAction(this, srinfo);
			}

			foreach (GenericData g in l_CurrentRecords)
			{
				writer.WriteStartElement(ItemLabel);
				g.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (srinfo != null)
			{
				srinfo.ClearSerialization = true;
				SerializationHelper.CollectionGenericDataPreSerializatonAction(this, srinfo);
			}
		}


		/// <summary>
		/// Used for XML Serialization Support
		/// </summary>
		/// <returns>XmlSchema instance</returns>
		public XmlSchema GetSchema()
		{
			return null;
		}
		#endregion XmlSerialization Functions



		#region IDeserializationCallback Members

		/// <summary>
		/// Defines how each object should be deserialized
		/// </summary>
		/// <param name="sender">The object that initiated the callback</param>
		public void OnDeserialization(Object sender)
		{
			l_CurrentRecords.AddRange(DeserializedCurrentRecords);
			DeserializedCurrentRecords = null;
		}
		#endregion



		#endregion functions

		#region IEnumerable Members

		System.Collections.Generic.IEnumerator<GenericData> IEnumerable<GenericData>.GetEnumerator()
		{
			return l_CurrentRecords.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		public System.Collections.IEnumerator GetEnumerator()
		{
			return l_CurrentRecords.GetEnumerator();
		}

		#endregion

		#region IGenericDataParent Members

		public void GenericDataChildModified(GenericData ge, GEChangeEventArgs args)
		{
			// A record that is already marked Deleted stays in the list until AcceptChanges and
			// only raises the removal event; any other record is removed outright.
			if (args.EventType == GEChangeEventArgs.ChangeEventType.Delete)
			{
				if (ge.State == GenericDataState.Deleted)
					OnRemove(this.IndexOf(ge), ge);
				else
					this.Remove(ge);
			}
			else if(args.EventType == GEChangeEventArgs.ChangeEventType.DetachedFieldAdded)
			{
				// A detached record that gains a field value is announced as inserted at its
				// current position.
				OnInsert(this.IndexOf(ge), ge);
			}
			else
			{
				if (l_PropertyModified != null)
					l_PropertyModified(ge, args);

				if (l_Parent != null)
					l_Parent.GenericDataCollectionModified(this, new GECollectionChangeEventArgs(args.Property, this.IndexOf(ge)));
			}
		}

		public void GenericDataCollectionModified(GenericDataCollection gecoll, GECollectionChangeEventArgs args)
		{
		}

		/// <summary>
		/// Parent IGenericDataParent - The parent object of the current object
		/// </summary>
		public IGenericDataParent Parent
		{
			get { return l_Parent; }
			set { l_Parent = value; }
		}

		#endregion

		#region IListSource Members

		public IList GetList()
		{
			return GetDefaultView();
		}

		public bool ContainsListCollection
		{
			get { return false; }
		}

		protected virtual BaseGenericDataCollectionView GetDefaultView()
		{
			throw new DataHolderException("Please implement the GetDefaultView function!");
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Provides supplementary information when an object is about to be freed from memory
		/// </summary>
		public void Dispose()
		{
			// Clears the list, detaches the parent and drops all handlers; OnDispose is not
			// called.
			if (l_CurrentRecords != null)
				l_CurrentRecords.Clear();

			l_Parent = null;

			if (l_CollectionModified != null)
				l_CollectionModified = null;

			if (l_PropertyModified != null)
				l_PropertyModified = null;
		}

		/// <summary>
		/// Defines how the freed object's memory can be released
		/// </summary>
		protected virtual void OnDispose()
		{
		}
		#endregion
	}

}
