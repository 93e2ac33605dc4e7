using System;
using System.Collections;
using DataHolder.Exceptions;

namespace DataHolder.DataPersistence
{
	/// <summary>
	/// Represents filter sentence.
	/// You can have filters and sentences. Sentences 
	///has its own list of filters.
	/// All filters and sentences are AND'ed or OR'ed together.
	/// </summary>
	public class FilterSentence: IDisposable
	{
		/// <summary>
		/// Contains filter for sentence
		/// </summary>
		private ColumnFilterInfoCollection l_filters;

		/// <summary>
		///Contains collection of sentences for current sentence
		/// </summary>
		private FilterSentenceCollection l_Sentences;

		/// <summary>
		/// Filter Sentence operator
		/// </summary>
		private FilterSentenceOperator l_Operator;
		
		public FilterSentence()
		{
			// The default capacities of 3 filters and 2 sentences are only initial sizes; both
			// collections grow as items are added.
			l_filters = new ColumnFilterInfoCollection(3);
			l_Sentences = new FilterSentenceCollection();
			l_Operator = FilterSentenceOperator.And;
		}
		/// <summary>
		/// Initializes filter and sentence collections
		/// </summary>
		/// <param name="InitialFiltersCapacity">Initial size of filters collection</param>
		/// <param name="InitialSentenceCapacity">Initial size of sentences collction</param>
		public FilterSentence(int InitialFiltersCapacity,int InitialSentenceCapacity)
		{
			l_filters = new ColumnFilterInfoCollection(InitialFiltersCapacity);
			l_Sentences = new FilterSentenceCollection(InitialSentenceCapacity);
			l_Operator = FilterSentenceOperator.And;
		}
		/// <summary>
		/// Initializes filter and sentence collections; sets filter operator
		/// </summary>
		/// <param name="p_Operator"></param>
		public FilterSentence(FilterSentenceOperator p_Operator)
		{
			l_filters = new ColumnFilterInfoCollection(3);
			l_Sentences = new FilterSentenceCollection();
			l_Operator = p_Operator;
		}

		/// <summary>
		/// Readonly property which returns list of filter for the current sentence
		/// </summary>
		public ColumnFilterInfoCollection Filters
		{
			get{return l_filters;}
		}
		/// <summary>
		/// Readonly property which returns colection of sentences for the current sentence
		/// </summary>
		public FilterSentenceCollection Sentences
		{
			get{return l_Sentences;}
		}
		/// <summary>
		/// Setter and getter for the current sentence filter operator
		/// </summary>
		public FilterSentenceOperator SentenceOperator
		{
			get{return l_Operator;}
			set{l_Operator = value;}
		}
		/// <summary>
		/// Empties both, filtersand sentences collections.
		/// </summary>
		public void Clear()
		{
			l_filters.Clear();			
			l_Sentences.Clear();
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Nested sentences are disposed recursively, but the filters are only cleared. After
			// this call Filters and Sentences return null, and a second call does nothing.
			if (l_filters == null)
				return;
			l_filters.Clear();
			l_filters = null;
			l_Sentences.Dispose();
			l_Sentences = null;
		}

		#endregion

	}
	/// <summary>
	/// Represents a tyoed collection of  filter sentences
	/// </summary>
	public class FilterSentenceCollection : ICollection, IEnumerable, ICloneable, IDisposable
	{

		private ArrayList l_Sentences;
		/// <summary>
		/// Constructs an empty collection
		/// </summary>
		public FilterSentenceCollection()
		{
			// ArrayList accepts null and duplicate items, and Add does not check for either.
			l_Sentences = new ArrayList( 2 );
		}
		/// <summary>
		/// Constructs an empty collection with specified initial capacity.
		/// </summary>
		/// <param name="InitialCapacity">Initial capacity of sentence collection</param>
		public FilterSentenceCollection(int InitialCapacity)
		{
			l_Sentences = new ArrayList( InitialCapacity );
		}
		/// <summary>
		/// Constructs an collection from an array of FilterSentences.
		/// The number of elements in the array should be known to the caller.
		/// </summary>
		/// <param name="initProp">An array of FilterSentences filled with properties provided by the caller.</param>
		public FilterSentenceCollection(FilterSentence[] initProp)
		{
			if (initProp== null)
				throw new DataHolderPropertyException("FilterSentenceCollection Constructor parameter Error, Properties are not set");

			l_Sentences = new ArrayList( initProp.Length );
			
			for(int i= 0; i<initProp.Length; ++i)
				l_Sentences.Add(initProp[i]);
			
		}

		/// <summary>
		/// Add method adds a FilterSentence to the end of the current list.
		/// </summary>
		/// <param name="cfi">FilterSentence to be added to the end of the collection.</param>
		public void Add(FilterSentence cfi)
		{
			l_Sentences.Add(cfi);
		}
		/// <summary>
		/// Add method adds a list of FilterSentences to the end of the current list.
		/// </summary>
		/// <param name="cficoll">FilterSentenceCollection to be added to the end of the collection.</param>
		public void Add(FilterSentenceCollection cficoll)
		{
			// The sentences are added by reference and are not copied, so the same instance can
			// sit in two collections.
			foreach(FilterSentence cfi in cficoll)
				l_Sentences.Add(cfi);
		}

		/// <summary>
		/// Remove method removes a FilterSentence from the current list.
		/// </summary>
		/// <param name="cfi">FilterSentence to be removed from the collection.</param>
		public void Remove(FilterSentence cfi)
		{
			l_Sentences.Remove(cfi);
		}
		/// <summary>
		/// Remove method removes a FilterSentence from the current list at the specified position.
		/// </summary>
		/// <param name="i">Zero-relative position of the FilterSentence to be removed.</param>
		public void RemoveAt(int i)
		{
			l_Sentences.RemoveAt(i);
		}
		/// <summary>
		/// Empties current colection
		/// </summary>
		public void Clear()
		{
			l_Sentences.Clear();
		}

		public bool IsSynchronized
		{
			get{return false;}
		}
		/// <summary>
		/// Number of elements in the array
		/// </summary>
		public int Count
		{
			get
			{
				// The null check does not protect other members; Add and the indexer still
				// dereference the list directly.
				if( l_Sentences == null )
					return 0;

				return l_Sentences.Count;
			}
		}
		/// <summary>
		/// CopyTo method copies the elements in the current collection to an array.
		/// </summary>
		/// <param name="array">Array to change</param>
		/// <param name="index">Index in array to begin copying from</param>
		public void CopyTo( Array array, int index )
		{
			if( l_Sentences == null )
				return;

			l_Sentences.CopyTo( array, index );
		}

		public object SyncRoot
		{
			get
			{
				if( l_Sentences == null )
					return null;

				return l_Sentences.SyncRoot;
			}
		}
		/// <summary>
		/// Interface to access the elements of a collection
		/// </summary>
		/// <returns>IEnumerator</returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return l_Sentences.GetEnumerator();
		}
		/// <summary>
		/// Returns collection item at specified index
		/// </summary>
		public FilterSentence this[int index]
		{
			get { return (FilterSentence) l_Sentences[index]; }
			set { l_Sentences[index] = value; }
		}
		/// <summary>
		/// IClonable implementation
		/// </summary>
		/// <returns>Clone of the current collection</returns>
		public object Clone()
		{
			// A shallow clone: both collections share the same FilterSentence instances, so
			// disposing one collection disposes the other's sentences too.
			FilterSentenceCollection newObj= new FilterSentenceCollection();
			
			for(int i= 0; i<l_Sentences.Count; ++i)
				newObj.l_Sentences.Add(l_Sentences[i]);
			
			return newObj;
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Each sentence is disposed before Clear so that nested sentences are also released. A
			// null item would throw here.
			for(int i = 0;i<this.Count ;i++)
				this[i].Dispose();
			this.Clear();
		}

		#endregion
	}

}
