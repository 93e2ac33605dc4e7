/*
 * Property whose value is a nested GenericData or GenericDataCollection. The constructor picks a
 * pre-serialization helper from the declared type. WriteXml wraps the value in an element named
 * after the property. ReadXml creates a new instance of the declared type, fills it from that
 * element's subtree, links it to the owner through Parent and stores it on the owner by name.
 */
using System;
using System.Xml;

namespace DataHolder.Containers.Property
{
	public class TypedProperty : GenericDataProperty
	{
		Type _PropertyType;
		String _PropertyName;
		PreSerializatonActionDelegate l_PreSerializatonAction = null;
		bool _AutoCreate = true;
		
		public TypedProperty ( string Name, Type type)
		{
			this._PropertyType=type;
			this._PropertyName=Name;
			// IsSubclassOf is strict, so a declared type equal to GenericData or
			// GenericDataCollection itself gets no pre-serialization action.
			if (_PropertyType.IsSubclassOf(typeof(GenericData)))
				l_PreSerializatonAction = new PreSerializatonActionDelegate(SerializationHelper.GenericDataPreSerializatonAction);
			else if (_PropertyType.IsSubclassOf(typeof(GenericDataCollection)))
				l_PreSerializatonAction = new PreSerializatonActionDelegate(SerializationHelper.CollectionGenericDataPreSerializatonAction);
			else
				l_PreSerializatonAction = null;
		}
		
		public TypedProperty ( string Name, Type type, bool autoCreate) : this (Name, type)
		{
			this._AutoCreate=autoCreate;
		}

		public TypedProperty ( string Name, Type type, bool autoCreate, IPropAttribute[] pAttributes ) : this (Name, type,autoCreate)
		{
			this.locAttributes=pAttributes;
		}

		#region PropertyName & PropertyType
		public override string PropertyName 
		{
			get  
			{
				return _PropertyName;
			}
			set  
			{
				_PropertyName = value ;
			}
		}

		public override Type PropertyType 
		{
			get { return _PropertyType; }
			set { _PropertyType = value ; }
		}
		#endregion
		public override void PreSerializatonAction ( object data , SerializationHelper srinfo)
		{
			// Nothing runs when the type has no helper or the value is null.
			if (  l_PreSerializatonAction != null && data!=null )
				this.l_PreSerializatonAction.Invoke(data,srinfo);
		}
		

		public bool AutoCreate
		{
			get {return this._AutoCreate;}
		}
		
		public override void WriteXml (XmlWriter writer, GenericData ge, int PropertyIndex, bool SerializeOriginalValues, bool SerializeIntermediarValues)
		{
			writer.WriteStartElement(this.PropertyName);
			// Any other value, including null, is written as an empty element carrying the
			// property name.
			if (ge[PropertyIndex] is GenericData)
				((GenericData)ge[PropertyIndex]).WriteXml(writer);
			else if (ge[PropertyIndex] is GenericDataCollection)
				((GenericDataCollection)ge[PropertyIndex]).WriteXml(writer);
			writer.WriteEndElement();
		}
		
		public override void ReadXml(XmlReader reader, GenericData ge, bool DeSerializeOriginalValues, bool DeSerializeIntermediarValues)
		{
			// A current element with any other name throws, so the caller must position the reader
			// on this property's element first.
			if (reader.IsStartElement(PropertyName))
			{
				// An empty element leaves the owner's property unchanged, and this method does not
				// move the reader.
				if(reader.IsEmptyElement)
				{
				}
				else
				{
					// The nested object reads this element through a subtree reader, which leaves
					// the reader on the element's end for the caller to step past.
					if (PropertyType.IsSubclassOf(typeof(GenericData)))
					{
						// The declared type must have a public parameterless constructor for
						// Activator.CreateInstance to succeed.
						GenericData g = (GenericData)Activator.CreateInstance(PropertyType);
						g.ReadXml(reader.ReadSubtree());
						g.Parent = ge;
						// The finished object replaces whatever value the owner held under this
						// property name.
						ge[PropertyName]=g;
					}
					else if (PropertyType.IsSubclassOf(typeof(GenericDataCollection)))
					{
						GenericDataCollection gc = (GenericDataCollection)Activator.CreateInstance(PropertyType);
						gc.ReadXml(reader.ReadSubtree());
						gc.Parent = ge;
						ge[PropertyName]=gc;
					}
					else
						throw new Exception("Don't know how to handle " + PropertyType.ToString() );
				}
			}
			else
				throw new Exception("XML Transformation Error, the type from the xml differs from the system type");
		}
	}
}
