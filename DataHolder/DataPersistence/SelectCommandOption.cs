/*
 * Bundles the settings for a select query: lock types for the main and detail records, a filter
 * sentence, an order-by list, a typed-property loading flag, and select-phrase options for top
 * count, percent and distinct. The nested objects are created with the option, and their getters
 * have no setters, so callers change them in place.
 */
using System;

namespace DataHolder.DataPersistence
{
	public class SelectCommandOption: IDisposable
	{
		private CommandLockType l_LockType = CommandLockType.Normal;
		private CommandLockType l_DetailsLockType = CommandLockType.Normal;
		private FilterSentence l_Sentence = new FilterSentence();
		private OrderByInfoCollection l_OrderByDates = new OrderByInfoCollection(1);
		private bool l_LoadTypedProperties = true;
		private SelectPhraseOptions l_SelectPhraseOptions = new SelectPhraseOptions();

		public SelectCommandOption()
		{
		}

		public SelectCommandOption(CommandLockType p_LockType)
		{
			l_LockType = p_LockType;
		}
		

		public SelectPhraseOptions SelectOptions
		{
			get{ return l_SelectPhraseOptions;}
		}
		
		
		public CommandLockType LockType
		{
			set { l_LockType = value; }
			get { return l_LockType; }
		}
		
		public CommandLockType DetailsLockType
		{
			set { l_DetailsLockType = value; }
			get { return l_DetailsLockType; }
		}
		
		public FilterSentence Sentence
		{
			get { return l_Sentence; }
		}

		public OrderByInfoCollection OrderByInfo
		{
			get { return l_OrderByDates; }
		}

		public bool LoadTypedProperties
		{
			set { l_LoadTypedProperties = value; }
			get { return l_LoadTypedProperties; }
		}

		#region IDisposable Members

		/// <summary>
		/// Disposes the sentence and its nested sentences, and clears the order-by list; afterwards
		/// Sentence, OrderByInfo and SelectOptions return null.
		/// </summary>
		public void Dispose()
		{
			l_Sentence.Dispose();
			l_Sentence = null;
			l_OrderByDates.Clear();
			l_OrderByDates = null;
			l_SelectPhraseOptions = null;
		}

		#endregion
	}

	public class SelectPhraseOptions
	{
		/// <summary>
		/// Top starts at -1, and its setter stores any value without checking it.
		/// </summary>
		private int l_Top = -1;
		private bool l_UsePercentForTop = false;
		private bool l_UseDistinct = false;
		
		public SelectPhraseOptions()
		{}

		public int Top
		{
			set
			{
				l_Top = value;
			}
			get
			{
				return l_Top;
			}
		}

		public bool UsePercentForTop
		{
			set
			{
				l_UsePercentForTop = value;
			}
			get
			{
				return l_UsePercentForTop;
			}
		}

		public bool UseDistinct
		{
			set
			{
				l_UseDistinct = value;
			}
			get
			{
				return l_UseDistinct;
			}
		}
	}


}
