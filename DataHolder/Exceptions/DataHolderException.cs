using System;

namespace DataHolder.Exceptions
{
	/// <summary>
	/// Exception that is thrown if we have a exception from the DataHolder namespace.
	/// </summary>
	[Serializable()]
	public sealed class DataHolderException : Exception
	{		
		/// <summary>
		/// Constructor for the DataHolderExceptionClass. 
		/// </summary>
		/// <param name="ExValue">A string representing the eeception.</param>
		public DataHolderException(string ExValue):base(ExValue)
		{
		}
	}
}
