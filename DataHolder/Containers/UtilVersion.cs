using System.Data;

namespace DataHolder.Containers
{
	/// <summary>
	/// Utility class that converts <see cref="GenericDataVersion"/> to <see cref="DataRowVersion"/>
	/// and vice versa.
	/// </summary>
	public class UtilVersion
	{
		public UtilVersion()
		{
		}
		/// <summary>
		///  Converts <see cref="GenericDataVersion"/> value to <see cref="DataRowVersion"/>.
		/// </summary>
		/// <param name="vers"><see cref="GenericDataVersion"/> value</param>
		/// <returns><see cref="DataRowVersion"/> value</returns>
		public static DataRowVersion GetDataRowVersion(GenericDataVersion vers)
		{
			// Every value other than Original, including any value added to the enum later, maps
			// to Current.
			if(vers == GenericDataVersion.Original)
				return DataRowVersion.Original;
			else
				return DataRowVersion.Current;
		}

		/// <summary>
		///  Converts <see cref="DataRowVersion"/> value to <see cref="GenericDataVersion"/>.
		/// </summary>
		/// <param name="vers"><see cref="DataRowVersion"/> value</param>
		/// <returns><see cref="GenericDataVersion"/> value</returns>
		public static GenericDataVersion GetGenericDataVersion(DataRowVersion vers)
		{
			// DataRowVersion.Proposed and Default have no counterpart here, so they map to Current
			// and cannot be converted back.
			if(vers == DataRowVersion.Original)
				return GenericDataVersion.Original;
			else
				return GenericDataVersion.Current;
		}

	}
}
