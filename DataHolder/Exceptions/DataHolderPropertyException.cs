/*
 * Signals bad property setup; the collections here throw it when given a null initial array.
 */
using System;

namespace DataHolder.Exceptions
{
	/// <summary>
	/// <para>Class DataHolderPropertyException</para>
	/// </summary>
	[Serializable]
	public sealed class DataHolderPropertyException : Exception
	{
		public DataHolderPropertyException(string ExValue) : base(ExValue)
		{
		}

	}
}
