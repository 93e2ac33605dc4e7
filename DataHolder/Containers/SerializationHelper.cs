using System.Xml.Serialization;


using DataHolder.Containers;


namespace DataHolder.Containers
{
	/// <summary>
	/// Numbers each record once per serialization pass; a second pass with ClearSerialization set
	/// resets the marks so the next pass starts over.
	/// </summary>
	public sealed class SerializationHelper
	{
		private ulong CurrentNo = 0;
		public bool ClearSerialization = false;


		/// <summary>
		/// Visits a record once per pass: InSerialization marks it as visited, and the clearing pass
		/// unmarks it, so records reachable twice through properties are walked once and cycles end.
		/// </summary>
		internal static void GenericDataPreSerializatonAction(object data, SerializationHelper srinfo)
		{
			GenericData ge = (GenericData)data;
			int i;
			if (srinfo.ClearSerialization == true)
			{
				// A record already cleared in this pass is not walked again.
				if (ge.InSerialization == false)
					return;
				ge.SerializationNo = 0;
				ge.InSerialization = false;

				for (i = 0; i < ge.Properties.Count; i++)
					ge.Properties[i].PreSerializatonAction(ge[i], srinfo);

			}
			else if (ge.InSerialization == false)
			{
				ge.InSerialization = true;
				// Numbers are given in visit order from zero, so the first record reached gets 0,
				// the next 1, and so on.
				ge.SerializationNo = srinfo.CurrentNo;
				srinfo.CurrentNo++;

				for (i = 0; i < ge.Properties.Count; i++)
					ge.Properties[i].PreSerializatonAction(ge[i], srinfo);

			}

		} // PreSerializatonAction


		/// <summary>
		/// Marks the collection and walks every record, with the same visit-once rule as for a
		/// single record.
		/// </summary>
		internal static void CollectionGenericDataPreSerializatonAction(object data, SerializationHelper srinfo)
		{
			GenericDataCollection ge = (GenericDataCollection)data;
			int i;
			if (srinfo.ClearSerialization == true)
			{
				if (ge.InSerialization == false)
					return;
				ge.InSerialization = false;

				for (i = 0; i < ge.Count; i++)
					GenericDataPreSerializatonAction(ge.GetObjectAt(i), srinfo);

			}
			else if (ge.InSerialization == false)
			{
				ge.InSerialization = true;

				for (i = 0; i < ge.Count; i++)
					GenericDataPreSerializatonAction(ge.GetObjectAt(i), srinfo);
			}
		} // CollectionGenericDataPreSerializatonAction

	}  // class SerializationHelper

}  // namespace
