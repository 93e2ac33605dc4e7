/*
 * Keeps an ordered list of ColumnFilterInfo conditions in an ArrayList, and can derive conditions
 * from a record whose set values act as an example to match. Entries are stored by reference, so
 * Clone and Add(collection) share the same ColumnFilterInfo objects with the source. Every
 * constructor creates the list, so the null checks in Count, CopyTo and SyncRoot do not trigger
 * after construction.
 */
using System;
using System.Collections;

using DataHolder.Exceptions;
using DataHolder.Containers;



namespace DataHolder.DataPersistence
{
	/// <summary>
	/// <para>Class ColumnFilterInfoCollection, Represents a collection of columnfilter information</para>
	/// </summary>
	public class ColumnFilterInfoCollection : ICollection, IEnumerable, ICloneable
	{
		#region constructors
		public ColumnFilterInfoCollection()
		{
			l_Filters = new ArrayList(2);
		}

		public ColumnFilterInfoCollection(int InitialCapacity)
		{
			l_Filters = new ArrayList(InitialCapacity);
		}

		/// <summary>
		/// A null array throws DataHolderPropertyException; entries are added in array order as
		/// they are.
		/// </summary>
		public ColumnFilterInfoCollection(ColumnFilterInfo[] initProp)
		{
			if (initProp == null)
				throw new DataHolderPropertyException(
					"ColumnFilterInfoCollection Constructor parameter Error, Properties are not set");

			l_Filters = new ArrayList(initProp.Length);

			for (int i = 0; i < initProp.Length; i++)
				l_Filters.Add(initProp[i]);
		}
		#endregion

		#region Inner Members
		private ArrayList	l_Filters;
		#endregion

		#region Methods

		public void Add(ColumnFilterInfo cfi)
		{
			l_Filters.Add( cfi );
		}

		/// <summary>
		/// Appends the same ColumnFilterInfo instances, not copies, in the source's order.
		/// </summary>
		public void Add(ColumnFilterInfoCollection cficoll)
		{
			foreach ( ColumnFilterInfo cfi in cficoll)
				l_Filters.Add( cfi );
		}

		/// <summary>
		/// Builds one condition for each property whose value is not DBNull. A string is trimmed: a
		/// non-blank one becomes a case-insensitive prefix match, so "  ab " gives "ab%", and a
		/// blank one is skipped. Any other type gives an equality test on the raw value.
		/// </summary>
		public void Add(GenericData ge)
		{
			for (int i = 0; i < ge.Properties.Count; i++)
			{
				ColumnFilterInfo cfi = null;

				if (ge[i] != DBNull.Value)
				{
					if (ge.Properties[i].PropertyType == typeof(string))
					{
						if (((string)ge[i]).Trim().Length > 0)
							cfi = new ColumnFilterInfo(ge.Properties[i].PropertyName, FilterOperator.CaseInsensitiveLike, ((string)ge[i]).Trim() + "%");
					}
					else
					{
						cfi = new ColumnFilterInfo(ge.Properties[i].PropertyName, FilterOperator.Equal, ge[i]);
					}
				}

				if (cfi != null)
					Add(cfi);
			}
		}


		public void Remove(ColumnFilterInfo cfi)
		{
			l_Filters.Remove(cfi);
		}

		public void RemoveAt(int i)
		{
			l_Filters.RemoveAt(i);
		}

		public void Clear()
		{
			l_Filters.Clear();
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
				if (l_Filters == null)
					return 0;
				else
					return l_Filters.Count;
			}
		}

		public void CopyTo(Array array, int index)
		{
			if (l_Filters == null)
				return;
			l_Filters.CopyTo(array, index);
		}

		public object SyncRoot
		{
			get
			{
				if (l_Filters == null)
					return null;
				else
					return l_Filters.SyncRoot;
			}
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return l_Filters.GetEnumerator();
		}

		#endregion

		#region public members

		public ColumnFilterInfo this[int index]
		{
			set { l_Filters[index] = value; }
			get { return (ColumnFilterInfo)l_Filters[index]; }
		}

		#endregion

		// ICloneable members

		#region ICloneable Members

		public object Clone()
		{
			// Shallow copy: the new list holds the same ColumnFilterInfo references, so a change
			// to an entry's ColumnValue shows in both collections.
			ColumnFilterInfoCollection cfi = new ColumnFilterInfoCollection();

			for (int i = 0; i < this.l_Filters.Count; i++)
				cfi.l_Filters.Add( this.l_Filters[i] );

			return cfi;
		}

		#endregion
	}

}
