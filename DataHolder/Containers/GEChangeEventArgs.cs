/*
 * Describes a change to a record: which property changed, if any, and what kind of change.
 * GenericDataCollection.GenericDataChildModified handles Delete and DetachedFieldAdded on their
 * own and passes every other kind on as a property change.
 */
using DataHolder.Containers.Property;




namespace DataHolder.Containers
{
	public class GEChangeEventArgs
	{
		private GenericDataProperty	lgeProp;
		private GEChangeEventArgs.ChangeEventType lEventType;

		public GEChangeEventArgs(GenericDataProperty ge, GEChangeEventArgs.ChangeEventType evType)
		{
			lgeProp = ge;
			lEventType = evType;
		}

		/// <summary>
		/// Property stays null with this constructor.
		/// </summary>
		public GEChangeEventArgs(GEChangeEventArgs.ChangeEventType evType)
		{
			lEventType = evType;
		}


		public GenericDataProperty Property
		{
			get {
				return lgeProp;
			}
		}


		public GEChangeEventArgs.ChangeEventType EventType
		{
			get
			{
				return lEventType;
			}

		}

		public enum ChangeEventType
		{
			None				= 0,
			FieldChange			= 1,
			CancelEdit			= 2,
			RejectChanges		= 3,
			RenewData			= 4,
			Delete				= 5,
			DetachedFieldAdded	= 6,
			
		}




	}  // class GEChangeEventArgs

}  // namespace
