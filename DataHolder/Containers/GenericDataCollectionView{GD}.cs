/*
 * Presents a GenericDataCollection as a view whose rows are picked by the inherited Positions
 * array, where each entry holds a source index. Reads and writes by index go through Positions
 * into the source. Add, Remove and Contains act on the source collection itself.
 */
using System;
using System.Collections;
using DataHolder.Exceptions;


namespace DataHolder.Containers
{
	public class GenericDataCollectionView<GD>:BaseGenericDataCollectionView where GD:GenericData 
	{
		private GenericDataCollection<GD> typedInnerCollection=null;
				 
		public GenericDataCollectionView(GenericDataCollection<GD> gecoll):base(gecoll)
		{
			typedInnerCollection = gecoll;
		}

		/// <summary>
		/// Chains to the one-argument constructor first, then overwrites the inherited permission
		/// fields with the given flags.
		/// </summary>
		public GenericDataCollectionView(GenericDataCollection<GD> gecoll,bool allow_new,bool allow_remove,bool allow_edit):this(gecoll)
		{
			l_AllowNew    = allow_new;
			lAllowRemove = allow_remove;
			lAllowEdit   = allow_edit;	
		}

		public GenericDataCollection<GD> SourceCollection { get { return typedInnerCollection; } }
	

		#region IList Members

		public GD this[int index]
		{
			// Example: with Positions {4,0,2}, view row 1 returns source item 0, and assigning to
			// row 0 replaces source item 4.
			get{return typedInnerCollection[Positions[index]];}
			set{typedInnerCollection[Positions[index]] = value;}
		}

		public void Insert(int index, GD value)
		{
			// The new item goes in at the source position of the view row at index; index Count
			// appends.
			((IList)this).Insert(index, value);
		}

		public void Remove(GD value)
		{
			typedInnerCollection.Remove(value);
		}

		public bool Contains(GD value)
		{
			return typedInnerCollection.Contains(value);
		}

		/// <summary>
		/// Linear scan of the visible rows, comparing each source item with ==. It returns the view
		/// row, not the source index, or -1 when the item is absent from the view.
		/// </summary>
		public int IndexOf(GD value)
		{
			for(int i=0;i<Positions.Length;i++)
				if(value==typedInnerCollection.GetObjectAt(Positions[i]))
					return i;
		   return -1;
		}

		public void Add(GD value)
		{
			typedInnerCollection.Add(value);
		}

		public void CopyTo(GD[] array, int index)
		{
			// Copies the visible rows in view order.
			((ICollection)this).CopyTo(array, index);
		}

		#endregion
	}

}
