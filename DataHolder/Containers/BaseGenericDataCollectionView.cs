using System;
using System.ComponentModel;
using System.Data;
using System.Collections;
using DataHolder.Containers.Property;
using PropertyCollection = DataHolder.Containers.Property.PropertyCollection;


namespace DataHolder.Containers
{
    /// <summary>
    /// Delegate used as parameter for eventhandler generated when the collection is modified
    /// </summary>
    public delegate void GenericDataCollectionModified(GenericData ge, GenericDataCollectionEventType evType, int index);
    /// <summary>
    /// Delegate for property change event
    /// </summary>
    public delegate void GenericDataPropertyModified(GenericData ge, GEChangeEventArgs args);
    /// <summary>
    /// Delegate used for parameters of Sort changed
    /// </summary>
    public delegate void SortChangedDelegate(GenericDataProperty prop, ListSortDirection dir);

    /// <summary>
    /// Base object representing a "collection view" for a GenericDataCollection (collectio of GenericData objects).
    /// It should be asumed that if version is specified as "Original", then <see cref="GEEntitiesState"/> is
    /// <see cref="GenericDataCollectionViewState.All"/>.
    /// </summary>
    public abstract class BaseGenericDataCollectionView : IDisposable, IBindingList, IList, ICollection, IEnumerable, ITypedList
    {
        /// <summary>
        /// Event handler wrapper
        /// </summary>
        public event GenericDataCollectionModified CollectionModified;
        /// <summary>
        /// Event handler wrapper
        /// </summary>
        public event GenericDataPropertyModified PropertyModified;
        /// <summary>
        /// Event handler wrapper
        /// </summary>
        public event SortChangedDelegate SortChanged;

        /// <summary>
        /// Positions[i] holds the index in innerCollection of the i-th visible row. Every view
        /// index must be translated through it.
        /// </summary>
        protected GenericDataCollection innerCollection;

        // boolean representation of flags data
        protected bool l_AllowNew = false;
        protected bool lIsSorted = false;
        protected bool lAllowRemove = false;
        protected bool lAllowEdit = false;
        protected ListSortDirection lSortDirection = ListSortDirection.Ascending;

        /// <summary>
        /// Integer array of positions in the collection
        /// </summary>
        protected int[] Positions;
        /// <summary>
        /// Variable holding rule of which entities could be visible
        /// </summary>
        protected GenericDataCollectionViewState lGEEntitiesState = GenericDataCollectionViewState.Current;

        /// <summary>
        /// Constructor which assignes inner collection and initialized it. 
        /// </summary>
        /// <param name="gecoll"></param>
        public BaseGenericDataCollectionView(GenericDataCollection gecoll)
        {
            innerCollection = gecoll;
            // Initialize uses innerCollection, so innerCollection must be assigned first; a null
            // collection throws NullReferenceException here.
            Initialize();
        }

        /// <summary>
        /// Property by which the view is sorted
        /// </summary>
        protected PropertyDescriptor lSortProperty = null;
        /// <summary>
        /// Builds the positions and subscribes to the inner collection events
        /// </summary>
        protected void Initialize()
        {
            SetPositions();
            innerCollection.CollectionModified +=new GenericDataCollectionModified(innerCollection_CollectionModified);
            innerCollection.PropertyModified +=new GenericDataPropertyModified(innerCollection_PropertyModified);
        }


        /// <summary>
        /// Flag which defnes wich Entities could be visible
        /// </summary>
        public GenericDataCollectionViewState GEEntitiesState
        {
            get { return lGEEntitiesState; }
            set { lGEEntitiesState = value; }
        }
        /// <summary>
        /// Method which transforms collection view to Typed data table
        /// </summary>
        /// <returns>DataTable if needed</returns>
        public DataTable ToDataTable()
        {
            DataTable dataTable = new DataTable();
            // Columns follow the cached property order, so newRow[index] and item[index] refer to
            // the same property.
            PropertyCollection propColl = GenericData.TCollection.GetProperties(this.innerCollection.GenericDataType);
            for (int i = 0; i < propColl.Count; i++)
            {
                dataTable.Columns.Add(propColl[i].PropertyName, propColl[i].PropertyType);
            }

            for (int count = 0; count < Count; count++)
            {
                DataRow newRow = dataTable.NewRow();
                for (int index = 0; index < propColl.Count; index++)
                {
                    // Rows are written in view order, which means they are filtered and sorted
                    // rather than in inner collection order.
                    GenericData item = innerCollection.GetObjectAt(Positions[count]);
                    newRow[index] = item[index];
                }
                dataTable.Rows.Add(newRow);
            }
            return dataTable;
        }

        protected void SetPositions()
        {
            // The array is sized for the worst case where every item is visible, then trimmed to
            // count below.
            int[] lpositions = new int[innerCollection.Count];
            int count = 0;
            int index = 0;
            //find all positions corespondig 
                for (index = 0; index < innerCollection.Count; index++)
                {
                    // In Current state, Deleted and Detached items are hidden. In any other state
                    // every item is listed.
                    if (lGEEntitiesState == GenericDataCollectionViewState.Current && (
                        innerCollection.GetObjectAt(index).State == GenericDataState.Deleted
                    ||  innerCollection.GetObjectAt(index).State == GenericDataState.Detached
                        ))
                    { }
                    else
                    {
                        lpositions[count] = index;
                        count++;
                    }
                }

                //setting the Array of positions
            Positions = new int[count];
            for (index = 0; index < count; index++)
                Positions[index] = lpositions[index];
            lpositions = null;

            // A rebuild resets Positions to source order, so an active sort has to be applied
            // again here.
            if (lSortProperty != null)
                DoSort(lSortProperty, lSortDirection);
                
        }

        /// <summary>
        /// Method sorts the positions array based on property passed to method
        /// </summary>
        /// <param name="property"></param>
        /// <param name="direction"></param>
        /// <returns>Returns GenericDataProperty if the property from passed to method as parameter exists in collection</returns>
        protected GenericDataProperty DoSort(PropertyDescriptor property,ListSortDirection direction)
        {
            //lets find the type and property
            PropertyCollection pc = GenericData.TCollection.GetProperties(innerCollection.GenericDataType);
            // The lookup uses DisplayName. If no property has that name, gdp is null and the order
            // is left unchanged.
            GenericDataProperty gdp = pc[property.DisplayName];
            if (gdp != null)
            {
                // The comparer sorts source indices by reading the property value of each
                // underlying item.
                CollectionComparer cc = new CollectionComparer(this, (IComparer)gdp, pc.IndexOf(property.DisplayName));
                Array.Sort(Positions, cc);
                cc = null;
            }
            pc = null;
            return gdp;
        }

        /// <summary>
        /// When GenericEntity is in the collection, this method is used to find
        /// out the index in the native collection if an entity havinging provided 
        /// index in the native collection as means of identity
        /// </summary>
        /// <param name="SourceCollectionIndex"></param>
        /// <returns>index of position in the native colection</returns>
        protected int GetPositionBySource(int SourceCollectionIndex)
        {
            // The lock uses the inner collection's SyncRoot, which is not this view's SyncRoot
            // (this view returns itself).
            lock (innerCollection.SyncRoot)
            {
                // perform linear search 
                for (int i = 0; i < Positions.Length; i++)
                {
                    if (SourceCollectionIndex == Positions[i])
                        return i;
                }
            }

            // Thrown when the source index is hidden by the current view state, or is out of date
            // after a rebuild.
            throw new Exception("index " + SourceCollectionIndex.ToString() + " not found");

        }

        #region IDisposable Members

        public void Dispose()
        {
            // The handlers registered on innerCollection in Initialize are removed, so a
            // collection still in use no longer reaches this view.
            if (innerCollection != null)
            {
                innerCollection.CollectionModified -= new GenericDataCollectionModified(innerCollection_CollectionModified);
                innerCollection.PropertyModified -= new GenericDataPropertyModified(innerCollection_PropertyModified);
            }
            innerCollection = null;
            Positions = null;
            CollectionModified = null;
            PropertyModified = null;
            SortChanged = null;
            lSortProperty = null;
        }
        #endregion

        #region IBindingList Members
        // implements only required properties/methods

        public void AddIndex(System.ComponentModel.PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        public bool AllowNew
        {
            get
            {
                return l_AllowNew;
            }
            set { l_AllowNew = value; }
        }

        public void ApplySort(System.ComponentModel.PropertyDescriptor property, System.ComponentModel.ListSortDirection direction)
        {

            // The sort property is saved before sorting so that SetPositions applies it again
            // after later rebuilds.
            lSortProperty = property;
            lSortDirection = direction;
            GenericDataProperty gdp = null;

            // lock the inner collection while sorting
            lock (innerCollection.SyncRoot)
            {
                gdp = DoSort(property, direction);
            }
            // A Reset is raised because any number of rows may have moved.
            ExecuteListChangedEvents(ListChangedType.Reset, property);

            lIsSorted = true;
            if (SortChanged != null)
                SortChanged(gdp, direction);

        }
        /// <summary>
        /// Applies the sort based on Column Name
        /// </summary>
        /// <param name="ColumnName"></param>
        /// <param name="direction"></param>
        public void Sort(string ColumnName, ListSortDirection direction)
        {
            PropertyCollection pc = GenericData.TCollection.GetProperties(this.innerCollection.GenericDataType);
            // The descriptor is built from a column name; DoSort later looks it up by DisplayName,
            // so an unknown name leaves the order unchanged.
            GenericDataPropertyDescriptor pd = new GenericDataPropertyDescriptor(pc, ColumnName, null);
            ApplySort(pd, direction);
        }

        public PropertyDescriptor SortProperty
        {

            get
            {
                return lSortProperty;
            }
        }

        public int Find(PropertyDescriptor property, object key)
        {
            GenericDataPropertyDescriptor gdpd = property as GenericDataPropertyDescriptor;
            if (gdpd != null)
                return this.Find(gdpd.PropertyCollection, gdpd.PropertyIndex, key);
            else
            {
                for (int i = 0; i < this.Count; i++)
                {
                    // Values are matched with Equals; a null property value matches only a null key.
                    if (object.Equals(property.GetValue(this.innerCollection.GetObjectAt(Positions[i])), key))
                        return i;
                }
                return -1;
            }
        }

        private int Find(PropertyCollection pcoll, int PropertyIndex, object key)
        {
            if (pcoll[PropertyIndex] is IComparer)
            {

                IComparer cmp = (IComparer)pcoll[PropertyIndex];
                
                // perform linear search 
                for (int i = 0; i < this.Count; i++)
                {
                    // The key is the first argument to Compare, and the item value is the second.
                    if (cmp.Compare(key, this.innerCollection.GetObjectAt(this.Positions[i])[PropertyIndex]) == 0)
                        return i;
                }
                return -1;
            }
            else
                return -1;
        }

        public int Find(string PropertyName, object key)
        {
            PropertyCollection pcoll = GenericData.TCollection.GetProperties(this.innerCollection.GenericDataType);
            // An unknown name gives the index IndexOf returns for a miss, which the indexer in
            // Find then receives as is.
            int PropertyIndex = pcoll.IndexOf(PropertyName);
            return Find(pcoll, PropertyIndex, key);

        }

        public bool SupportsSorting
        {
            get
            {
                return true;
            }
        }

        public bool IsSorted
        {
            get
            {
                return lIsSorted;
            }
        }

        public bool AllowRemove
        {
            get
            {
                return lAllowRemove;
            }
            set { lAllowRemove = value; }
        }


        public bool SupportsSearching
        {
            get
            {
                return true;
            }
        }

        public System.ComponentModel.ListSortDirection SortDirection
        {
            get
            {
                return lSortDirection;
            }
            set { lSortDirection = value; }
        }

        // ListChanged event implementation
        // note this is not the same as the collection events.
        private ArrayList ListChangedEvents = null;

        private void ExecuteListChangedEvents(ListChangedType lct, PropertyDescriptor pdesc)
        {
            if (ListChangedEvents != null)
            {
                foreach (ListChangedEventHandler lce in ListChangedEvents)
                {
                    // Every handler gets its own new args instance. A handler that throws stops
                    // the remaining handlers from running.
                    lce(this, new ListChangedEventArgs(lct, pdesc));
                }
            }
        }
        private void ExecuteListChangedEvents(ListChangedType lct, int index)
        {
            if (ListChangedEvents != null)
            {
                foreach (ListChangedEventHandler lce in ListChangedEvents)
                {
                    lce(this, new ListChangedEventArgs(lct, index));
                }
            }
        }

        // the list change notification is implemented here with its own list of handlers
        public event System.ComponentModel.ListChangedEventHandler ListChanged
        {
            add
            {
                if (ListChangedEvents == null)
                    ListChangedEvents = new ArrayList(1);

                // The same handler can be added more than once; each remove takes away only one
                // registration.
                ListChangedEvents.Add(value);
            }
            remove
            {
                if (ListChangedEvents == null)
                    return;

                // remove all matching registered event handlers from the internal List.
                ListChangedEvents.Remove(value);

                // if we've removed all our handlers, then release the memory.
                if (ListChangedEvents.Count == 0)
                    ListChangedEvents = null;
            }
        }

        public bool SupportsChangeNotification
        {
            get
            {
                return true;
            }
        }

        public void RemoveSort()
        {
            lock (innerCollection.SyncRoot)
            {
                // After this the order is the source order; a Reset tells bound controls so.
                lSortProperty = null;
                lIsSorted = false;
                SetPositions();
            }
            ExecuteListChangedEvents(ListChangedType.Reset, 0);
        }

        public object AddNew()
        {
            return innerCollection.AddNew();
        }

        public bool AllowEdit
        {
            get
            {
                return lAllowEdit;
            }
        }

        public void RemoveIndex(System.ComponentModel.PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region IList Members

        bool IList.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        object IList.this[int index]
        {
            get
            {
                // The view index is mapped through Positions; an index at or beyond Count throws
                // IndexOutOfRangeException.
                return innerCollection.GetObjectAt(Positions[index]);
            }
            set
            {
                innerCollection.SetObjectAt(Positions[index], (GenericData)value);
            }
        }

        public void RemoveAt(int index)
        {
            innerCollection.RemoveAt(Positions[index]);
        }

        void IList.Insert(int index, object value)
        {
            // The value is inserted at the source position of the current row, which is not
            // necessarily that view index once the view is sorted; index Count appends.
            innerCollection.Insert(index < Positions.Length ? Positions[index] : innerCollection.Count, (GenericData)value);
        }

        void IList.Remove(object value)
        {
            innerCollection.Remove((GenericData)value);
        }

        bool IList.Contains(object value)
        {
            return innerCollection.Contains((GenericData)value);
        }

        public void Clear()
        {
            innerCollection.Clear();
        }

        int IList.IndexOf(object value)
        {
            // perform linear search 
            for (int i = 0; i < this.Positions.Length; i++)
            {
                if (value == innerCollection.GetObjectAt(Positions[i]))
                    return i;
            }

            // not found
            return -1;
        }

        int IList.Add(object value)
        {
            innerCollection.Add((GenericData)value);
            // The view index where the item ended up, or -1 when the view hides it.
            return ((IList)this).IndexOf(value);
        }

        bool IList.IsFixedSize
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region ICollection Members

        public bool IsSynchronized
        {
            get
            {
                // i.e. simultaneous access and modifications are allowed
                return true;
            }
        }

        public int Count
        {
            get
            {
                // Count is the number of visible rows, not the size of the inner collection.
                return Positions.Length;
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            // Copies the visible rows in view order.
            for (int i = 0; i < Positions.Length; i++)
                array.SetValue(innerCollection.GetObjectAt(Positions[i]), index + i);
        }

        //ICollection Members
        public object SyncRoot
        {
            get
            {
                return this;
            }
        }
        #endregion

        #region IEnumerable Members


        public IEnumerator GetEnumerator()
        {
            return new GenericDataEnumerator(this);
        }

        #endregion


        #region ITypedList Members

        /// <summary>
        /// Method which removes internal properties from property descriptor and leaves only
        /// real GenericData properties
        /// </summary>
        /// <param name="pdc">Refernece to the ListProperty</param>
        private void ClearInternalPropertiesFromPropertyDescriptor(ArrayList pdc)
        {
            for (int i = pdc.Count - 1; i >= 0; i--)
            {
                PropertyDescriptor pd = (PropertyDescriptor)pdc[i];
                // These members of the GenericData type are not data columns, so they are kept out
                // of bound column lists.
                if (pd.Name.Equals("SuppressEvents")
                    || pd.Name.Equals("Properties")
                    || pd.Name.Equals("Parent")
                    || pd.Name.Equals("NewPropertyCollection"))
                    pdc.RemoveAt(i);
            }
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            PropertyDescriptorCollection tpdc = TypeDescriptor.GetProperties(innerCollection.GenericDataType);
            ArrayList list = new ArrayList(tpdc.Count);
            list.AddRange(tpdc);
            ClearInternalPropertiesFromPropertyDescriptor(list);

            PropertyCollection pcoll = GenericData.TCollection.GetProperties(innerCollection.GenericDataType);
            PropertyDescriptor[] genericList = new PropertyDescriptor[pcoll.Count];
            for (int i = 0; i < pcoll.Count; i++)
            {
                genericList[i] = new GenericDataPropertyDescriptor(pcoll, pcoll[i].PropertyName, null);
                // A class property whose name matches a cached property is removed, so each name
                // appears only once; the GenericData descriptor takes precedence.
                for (int index = 0; index < list.Count; index++)
                {
                    if (pcoll[i].PropertyName.Equals(((PropertyDescriptor)list[index]).Name))
                    {
                        list.RemoveAt(index);
                        break;
                    }
                }
            }
            // Cached properties come first in their cached order, and the remaining class
            // properties follow.
            PropertyDescriptor[] pin = new PropertyDescriptor[pcoll.Count + list.Count];
            genericList.CopyTo(pin, 0);
            list.CopyTo(pin, genericList.Length);
            return new PropertyDescriptorCollection(pin);

        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return String.Empty;
        }

        #endregion

        #region GenericDataCollection handlers

        /// <summary>
        /// This event handler is called when collection is modified and it in turn determines type of collction event
        /// and fires and calls appropriate method/event in respect to listChangedEvents.
        /// </summary>
        /// <param name="ge"></param>
        /// <param name="evType"></param>
        /// <param name="index"></param>
        private void innerCollection_CollectionModified(GenericData ge
            , GenericDataCollectionEventType evType, int index)
        {
            lock (SyncRoot)
            {
                // Clear rebuilds the view and sends a Reset at index 0, because the old positions
                // no longer mean anything.
                if (evType == GenericDataCollectionEventType.Clear)
                {
                    SetPositions();
                    ExecuteListChangedEvents(ListChangedType.Reset, 0);
                    if (CollectionModified != null)
                        CollectionModified(ge, evType, 0);
                    return;
                }

                int bindingListIndex = -1;

                // The view index of a deleted item is taken before the rebuild, because afterwards
                // its source index may be gone or point to another item.
                if (evType == GenericDataCollectionEventType.Deleted)
                    bindingListIndex = GetPositionBySource(index);

                SetPositions();

                if (evType == GenericDataCollectionEventType.Added)
                {
                    // A Detached item added in Current state is not visible, so no ItemAdded is
                    // raised for it.
                    if (lGEEntitiesState == GenericDataCollectionViewState.All || ge.State != GenericDataState.Detached)
                    {
                        bindingListIndex = GetPositionBySource(index);
    
                        ExecuteListChangedEvents(ListChangedType.ItemAdded, bindingListIndex);
                    }
                }
                else if (evType == GenericDataCollectionEventType.Modified)
                {
                    bindingListIndex = GetPositionBySource(index);
                    ExecuteListChangedEvents(ListChangedType.ItemChanged, bindingListIndex);
                }
                else if (evType == GenericDataCollectionEventType.Deleted)
                    ExecuteListChangedEvents(ListChangedType.ItemDeleted, bindingListIndex);

                // Reset events update Positions only; they are not passed on through
                // CollectionModified.
                if (evType != GenericDataCollectionEventType.Reset && CollectionModified != null)
                    CollectionModified(ge, evType, bindingListIndex);
            }
        }
        /// <summary>
        /// Event handler which is handling property is changed events
        /// </summary>
        /// <param name="ge"></param>
        /// <param name="args"></param>
        private void innerCollection_PropertyModified(GenericData ge, GEChangeEventArgs args)
        {
            lock (innerCollection.SyncRoot)
            {
                // The view is sorted again on every property change, so rows may move, and a
                // sorted view then raises a Reset. The index is looked up after the sort so that
                // it is correct.
                if (this.SortProperty != null)
                    DoSort(SortProperty, SortDirection);

                // If ge is hidden, IndexOf returns -1 and ItemChanged is raised with -1.
                ExecuteListChangedEvents(this.SortProperty != null ? ListChangedType.Reset : ListChangedType.ItemChanged, ((IList)this).IndexOf(ge));

                if (PropertyModified != null)
                    PropertyModified(ge, args);
            }

        }

        #endregion
        #region Sort comparer

        /// <summary>
        /// classes which sorts entities based on property in the collection
        /// </summary>
        internal class CollectionComparer : IComparer
        {

            private BaseGenericDataCollectionView colview;
            private IComparer _gep;
            private int _Position;

            public CollectionComparer(BaseGenericDataCollectionView cv,
                IComparer gep, int Position)
            {
                colview = cv;
                _gep = gep;
                _Position = Position;

            }
            public int Compare(object x, object y)
            {
                // x and y are source indices taken from Positions, not view indices.
                object o1 = colview.innerCollection.GetObjectAt((int)x)[_Position];
                object o2 = colview.innerCollection.GetObjectAt((int)y)[_Position];

                int result = _gep.Compare(o1, o2);

                if (colview.SortDirection == ListSortDirection.Ascending)
                    return result;
                else
                    return result * (-1);
            }
        }

        #endregion
    }

}
