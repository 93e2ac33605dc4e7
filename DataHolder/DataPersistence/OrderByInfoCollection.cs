/*
 * Keeps an ordered list of OrderByInfo sort criteria in an ArrayList, holding them first to last
 * in the order they were added. Entries are stored by reference, Add(collection) appends in the
 * source's order, and Clone copies the references into a new list. Every constructor creates the
 * list, so the null checks in Count, CopyTo and SyncRoot do not trigger after construction.
 */
using System;
using System.Collections;

using DataHolder.Exceptions;

namespace DataHolder.DataPersistence
{
	/// <summary>
	/// <para>Class OrderByInfoCollection, Represents a collection of orderby informations</para>
	/// </summary>
	public class OrderByInfoCollection : ICollection, IEnumerable, ICloneable
	{
		#region constructors
		public OrderByInfoCollection()
		{
			l_OrderByData = new ArrayList(2);
		}

		public OrderByInfoCollection(int InitialCapacity)
		{
			l_OrderByData = new ArrayList(InitialCapacity);
		}

		/// <summary>
		/// A null array throws DataHolderPropertyException; an empty array gives an empty
		/// collection.
		/// </summary>
		public OrderByInfoCollection(OrderByInfo[] initProp)
		{
			if (initProp == null)
				throw new DataHolderPropertyException(
					"OrderByInfoCollection Constructor parameter Error, Properties are not set");

			l_OrderByData = new ArrayList(initProp.Length);

			for (int i = 0; i < initProp.Length; i++)
				l_OrderByData.Add(initProp[i]);
		}
		#endregion

		#region Inner Members
		private ArrayList	l_OrderByData;
		#endregion


		#region Methods

		public void Add(OrderByInfo ofi)
		{
			l_OrderByData.Add(ofi);
		}

		public void Add(OrderByInfoCollection oficoll)
		{
			foreach ( OrderByInfo ofi in oficoll)
				l_OrderByData.Add( ofi );
		}

		public void Remove(OrderByInfo ofi)
		{
			l_OrderByData.Remove(ofi);
		}

		public void RemoveAt(int i)
		{
			l_OrderByData.RemoveAt(i);
		}

		public void Clear()
		{
			l_OrderByData.Clear();
		}

		#endregion

		#region ICollection Members

		public bool IsSynchronized
		{
			get { return false; }
		}

		public int Count
		{
			get
			{
				if (l_OrderByData == null)
					return 0;
				else
					return l_OrderByData.Count;
			}
		}

		public void CopyTo(Array array, int index)
		{
			if (l_OrderByData == null)
				return;
			l_OrderByData.CopyTo(array, index);
		}

		public object SyncRoot
		{
			get
			{
				if (l_OrderByData == null)
					return null;
				else
					return l_OrderByData.SyncRoot;
			}
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return l_OrderByData.GetEnumerator();
		}

		#endregion

		#region public members

		public OrderByInfo this[int index]
		{
			// The setter replaces an entry in place; an index outside 0 to Count-1 throws
			// ArgumentOutOfRangeException from ArrayList.
			set { l_OrderByData[index] = value; }
			get { return (OrderByInfo)l_OrderByData[index]; }
		}

		#endregion

		// ICloneable members

		#region ICloneable Members

		public object Clone()
		{
			// OrderByInfo exposes only getters, so sharing its references with the source still
			// gives a list that can be reordered on its own.
			OrderByInfoCollection oic = new OrderByInfoCollection();

			for (int i = 0; i < this.l_OrderByData.Count; i++)
				oic.l_OrderByData.Add( this.l_OrderByData[i] );

			return oic;
		}

		#endregion
	}

}
