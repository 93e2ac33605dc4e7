using System;
using System.Collections;

using DataHolder.Containers.Property;
using DataHolder.DataPersistence;
using DataHolder.Exceptions;

using DataHolder.Containers;

namespace DataHolder.Containers
{
	/// <summary>
	/// <para>Class GenericDataCollectionView</para>
	/// </summary>
	public class GenericDataCollectionView : BaseGenericDataCollectionView
	{
		/// <summary>
		/// Represents a view of GenericDataCollection
		/// </summary>
		/// <param name="gecoll">GenericDataCollection object</param>
		public GenericDataCollectionView(GenericDataCollection gecoll) : base(gecoll)
		{
		}


		/// <summary>
		/// Represents a view of GenericDataCollection with view functionality control
		/// </summary>
		/// <param name="gecoll">GenericDataCollection object</param>
		/// <param name="allow_new">true to allow new items, otherwise false</param>
		/// <param name="allow_remove">true to allow remove items, otherwise false</param>
		/// <param name="allow_edit">true to allow edit items, otherwise false</param>
		public GenericDataCollectionView(GenericDataCollection gecoll, bool allow_new, bool allow_remove, bool allow_edit) : this(gecoll)
		{
			l_AllowNew = allow_new;
			lAllowRemove = allow_remove;
			lAllowEdit = allow_edit;
		}


		//
		// Functions
		//

		/// <summary>
		/// Source GenericDataCollection object
		/// </summary>
		public GenericDataCollection SourceCollection
		{
			get
			{
				return innerCollection;
			}
		}

		/// <summary>
		/// Get or sets the specified item at the current view
		/// </summary>
		/// <param name="index">The index of the collection</param>
		/// <returns>Specified data from current view</returns>
		public GenericData this[int index]
		{
			get
			{
				// The view index is mapped through Positions to the index in the source
				// collection, so view order may differ from source order.
				return innerCollection.GetObjectAt(Positions[index]);
			}
			set
			{
				innerCollection.SetObjectAt(Positions[index], value);
			}
		}


		/// <summary>
		/// Insert an item to the specified index position of the view
		/// </summary>
		/// <param name="index">Index where the item has to be inserted</param>
		/// <param name="value">The item to be inserted</param>
		public void Insert(int index, GenericData value)
		{
			// Inserts at the source position that the view index maps to, not at the view index
			// itself; index Count appends.
			((IList)this).Insert(index, value);
		}


		/// <summary>
		/// Removes an item from the view
		/// </summary>
		/// <param name="value">The item to be removed</param>
		public void Remove(GenericData value)
		{
			innerCollection.Remove(value);
		}


		/// <summary>
		/// Checks whether the item is residing in the collection
		/// </summary>
		/// <param name="value">GenericData object</param>
		/// <returns>True if item is in the collection, otherwise returns False</returns>
		public bool Contains(GenericData value)
		{
			return innerCollection.Contains(value);
		}


		/// <summary>
		/// Returns the position index of the specified GenericData value
		/// </summary>
		/// <param name="value">GenericData object</param>
		/// <returns>Returns the index of GenericData value or -1 if no data is found</returns>
		public int IndexOf(GenericData value)
		{
			for (int i = 0; i < Positions.Length; i++)
			{
				if (value == innerCollection.GetObjectAt(Positions[i]))
					return i;
			}

			return -1;
		}


		/// <summary>
		/// Adds an item to the view
		/// </summary>
		/// <param name="value">The item to be added</param>
		public void Add(GenericData value)
		{
			innerCollection.Add(value);
		}


		/// <summary>
		/// Copies the collection items to the array from the specified index
		/// </summary>
		/// <param name="array">Copies the items to this array</param>
		/// <param name="index">Starting position index of array to copy items</param>
		public void CopyTo(GenericData[] array, int index)
		{
			// Copies the visible rows in view order.
			((ICollection)this).CopyTo(array, index);
		}


	}	// class GenericDataCollectionView

}	// namespace
