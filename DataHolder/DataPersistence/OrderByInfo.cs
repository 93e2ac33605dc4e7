using System.ComponentModel;

using DataHolder.Exceptions;

namespace DataHolder.DataPersistence
{
	/// <summary>
	/// <para>Class OrderByInfo, Represents a object related to one order by criteria</para>
	/// </summary>
	public class OrderByInfo
	{
		private string l_PropertyName;
		private System.ComponentModel.ListSortDirection l_SortDirection;

		/// <summary>
		/// Sort direction applies to the named property.
		/// </summary>
		public OrderByInfo(string p_PropertyName, System.ComponentModel.ListSortDirection p_SortDirection)
		{
			l_PropertyName = p_PropertyName;
			l_SortDirection = p_SortDirection;
		}

		public string PropertyName
		{
			get { return l_PropertyName; }
		}

		public System.ComponentModel.ListSortDirection SortDirection
		{
			get { return l_SortDirection; }
		}
	}  // class OrderByInfo

}  // namespace DataHolder.DataPersistence
