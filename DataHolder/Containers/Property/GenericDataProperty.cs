/*
 * Abstract description of one property of a data type: subclasses supply the name, the type, a
 * pre-serialization step and XML reading and writing. This base class holds an optional array of
 * property attributes, which can be looked up by name or by position.
 */
using System;
using System.Xml;

namespace DataHolder.Containers.Property
{
	public abstract class GenericDataProperty
	{
		public abstract String PropertyName { get ; set ; }
		public abstract Type PropertyType { get ; set ; }
		protected IPropAttribute[] locAttributes = null;

		public abstract void PreSerializatonAction ( object data , SerializationHelper srinfo);
		public abstract void ReadXml(XmlReader reader, GenericData ge, bool SerializeOriginalValues, bool SerializeIntermediarValues);
		public abstract void WriteXml (XmlWriter writer, GenericData ge, int PropertyIndex, bool SerializeOriginalValues, bool SerializeIntermediarValues);

		/// <summary>
		/// Scans the attributes in order and returns the first whose name matches exactly; returns
		/// null when there are no attributes or no match.
		/// </summary>
		public IPropAttribute this[string name]	
		{
			get	
			{	
				if (locAttributes == null) 
					return null;
				
				foreach ( IPropAttribute al in locAttributes)
					if (al.Name.Equals(name))
						return al;
				return null;
			}
		}		

		public IPropAttribute this[int index]
		{
			get
			{
				if (locAttributes == null) 
					return null;
				// The index is not range-checked here, so an index outside the array throws from
				// the array access.
				return locAttributes[index];
			}

		}

		public int Count
		{
			get	{ 	if (locAttributes == null) 
							return 0; 
						return locAttributes.Length; 
					}
		}

		protected GenericDataProperty () 
		{}
	}
}
