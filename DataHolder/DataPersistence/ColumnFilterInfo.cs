/*
 * Holds one filter condition: a column name, an operator and a value. The string constructor sets
 * the operator to FilterOperator.Custom and keeps the given text in CustomOperator. The enum
 * constructor leaves CustomOperator null. ColumnFilterInfoCollection.Add(GenericData) builds these
 * conditions from a record's values.
 */
using DataHolder.Exceptions;


namespace DataHolder.DataPersistence
{
	/// <summary>
	/// <para>Class ColumnFilterInfo Represents information about a DBA Column, e.g. name, filter condition and value</para>
	/// </summary>
	public class ColumnFilterInfo
	{
		private string _ColumnName;
		private string _CustomOperator;
		private object _ColumnValue;
		private FilterOperator _Operator;

		public ColumnFilterInfo(string p_ColumnName, string p_Operator, object p_ColumnValue)
		{
			_ColumnName = p_ColumnName;
			_CustomOperator = p_Operator;
			_ColumnValue = p_ColumnValue;
			// Custom tells readers to take the operator text from CustomOperator.
			_Operator = FilterOperator.Custom;
		}

		public ColumnFilterInfo(string p_ColumnName, FilterOperator p_Operator, object p_ColumnValue)
		{
			_ColumnName = p_ColumnName;
			_ColumnValue = p_ColumnValue;
			_Operator = p_Operator;
		}


		public string ColumnName
		{
			get { return _ColumnName; }
			set { _ColumnName = value; }
		}


		public FilterOperator Operator
		{
			get { return _Operator; }
			set { _Operator = value; }
		}

		public string CustomOperator
		{
			get { return _CustomOperator; }
			set { _CustomOperator = value; }
		}


		public object ColumnValue
		{
			get { return _ColumnValue; }
			set { _ColumnValue = value; }
		}

	}  // class ColumnFilterInfo

}  // namespace DataHolder.DataPersistence
