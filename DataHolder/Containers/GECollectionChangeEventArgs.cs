/*
 * Wraps the property that GenericDataCollection passes to its parent on a change; it is null for
 * add, remove and clear.
 */
using DataHolder.Containers.Property;


namespace DataHolder.Containers
{
	public class GECollectionChangeEventArgs
	{
		private GenericDataProperty	lgeProp;

		public GECollectionChangeEventArgs(GenericDataProperty ge, int Position)
		{
			lgeProp = ge;
		}


		private GenericDataProperty Property
		{
			get {
				return lgeProp;
			}
		}


	}
}
