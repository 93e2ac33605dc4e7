/*
 * ArrayList-backed list of APersistenceField entries. Lookups by recordset column name or by
 * property name scan linearly with case-sensitive ordinal string comparison and return the first
 * match.
 */
using System;
using System.Collections;

using DataHolder.DataPersistence.DBAProvider.Properties;

namespace DataHolder.DataPersistence.DBAProvider.Properties
{
	public class PersistenceFieldCollection : System.Collections.IList, ICollection,IEnumerable, IDisposable
	{

		#region Implementation of IList (extended with Explicite  implementation)
		public bool IsReadOnly      { get  {return true;} }

		/// <summary>
		/// The setter accepts any object, but the typed getter casts, so a stored non-field object
		/// throws on read.
		/// </summary>
		object System.Collections.IList.this[int index] 
		{
			get { return (APersistenceField)innerList[index];}
			set
			{
				innerList[index] =value;
			}
		}
		public APersistenceField this[int index]
		{
			get { return (APersistenceField)innerList[index];}
			set
			{
				innerList[index] =value;
			}
		}

		public void RemoveAt(int index)
		{
			innerList.RemoveAt(index);
		}

		public void Insert(int index, Object value)
		{
			innerList.Insert(index,value);
		}

		public void Remove(Object value)
		{
			innerList.Remove(value);
		}

		public bool Contains(Object value)
		{
			return innerList.Contains(value);
		}

		public void Clear()
		{
			innerList.Clear();
		}

		public int IndexOf(Object value)
		{
			return innerList.IndexOf(value);
		}

		public int Add(Object value)
		{
			return innerList.Add(value);
		}

		#endregion Implementation of IList

		#region Implementation of ICollection
		public bool IsFixedSize { get {return false;} }

		public bool IsSynchronized { get {return false;} }

		public int Count { get {return innerList.Count;} }

		public void CopyTo(Array array, int index)
		{
			innerList.CopyTo(array,index);
		}

		public object SyncRoot { get {return innerList.SyncRoot;} }

		#endregion Implementation of ICollection

		#region Implementation of IEnumerable

		public IEnumerator GetEnumerator()
		{
			return innerList.GetEnumerator();
		}

		#endregion Implementation of IEnumerable

		#region Implementating Collection Specific Methodssss


		/// <summary>
		/// Returns the index of the first field whose RecordSetName matches, or -1.
		/// </summary>
		public int IndexOfRecordSetColumn(string p_RecordSetName)
		{

			APersistenceField lpf = null;
			for (int i = 0;i<Count;i++)
			{
				lpf = this[i];
				if(lpf.RecordSetName.Equals(p_RecordSetName))
					return i;
			}
			return -1;
		}

		public int IndexOfPropertyColumn(string p_PropertyName)
		{

			APersistenceField lpf = null;
			for (int i = 0;i<Count;i++)
			{
				lpf = this[i];
				if(lpf.PropertyName.Equals(p_PropertyName))
					return i;
			}
			return -1;
		}

        /// <summary>
        /// Same match as IndexOfPropertyColumn, but returns the field itself, or null when none
        /// matches.
        /// </summary>
        public APersistenceField GetByPropertyName(string p_PropertyName)
        {

            APersistenceField lpf = null;
            for (int i = 0; i < Count; i++)
            {
                lpf = this[i];
                if (lpf.PropertyName.Equals(p_PropertyName))
                    return lpf;
            }
            return null;
        }

		/// <summary>
		/// Clears and drops the inner list; any member that touches the list afterwards fails.
		/// </summary>
		public void Dispose()
		{
			if (innerList != null)
				innerList.Clear();
			innerList = null;
        }
        #endregion Implementating Collection Specific Methods




        #region Member Variables
        protected   ArrayList   innerList = new ArrayList(1);
		#endregion Member Variables
	}
}
