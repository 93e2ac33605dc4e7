/*
 * Exposes one field of GenericData records to data binding as a PropertyDescriptor. The field's
 * position is looked up by name in the PropertyCollection once, at construction. GetValue and
 * SetValue then index the record by that position, and PropertyType reads the collection's entry
 * at the same position.
 */
using System;
using System.ComponentModel;

namespace DataHolder.Containers.Property
{
	public class GenericDataPropertyDescriptor : PropertyDescriptor
	{
		PropertyCollection			l_propertyCollection;
		int						l_propertyIndex;

		internal GenericDataPropertyDescriptor(PropertyCollection l_propertyCollection, string name, Attribute[] attrs) : base(name, attrs)
		{
			this.l_propertyCollection = l_propertyCollection;
			// Resolved once, so every later get, set and PropertyType call relies on this position
			// still matching the name in the collection.
			this.l_propertyIndex      = l_propertyCollection.IndexOf(name);
		}
		public override void AddValueChanged(object component, EventHandler handler)
		{
			base.AddValueChanged (component, handler); 
		}
		public override bool CanResetValue(object component)
		{
			// Always false, which matches ResetValue throwing NotSupportedException.
			return false;
		}
		public override bool Equals(object obj)
		{
			return base.Equals (obj); 
		}
		public override PropertyDescriptorCollection GetChildProperties(object instance, Attribute[] filter)
		{
			return base.GetChildProperties (instance, filter); 
		}
		public override object GetEditor(Type editorBaseType)
		{
			return base.GetEditor (editorBaseType); 
		}
		public override int GetHashCode()
		{
			return base.GetHashCode (); 
		}
		public override object GetValue(object component)
		{
			// The component must be a GenericData; any other object makes the cast throw
			// InvalidCastException.
			return ((GenericData)component)[l_propertyIndex];
		}
		public override void ResetValue(object component)
		{	
			throw new NotSupportedException();	
		}
		public override void SetValue(object component, object value)
		{
			((GenericData)component)[l_propertyIndex] = value;
		}
		protected override void OnValueChanged(object component, EventArgs e)
		{
			base.OnValueChanged (component, e); 
		}
		public override void RemoveValueChanged(object component, EventHandler handler)
		{
			base.RemoveValueChanged (component, handler); 
		}
		public override bool ShouldSerializeValue(object component)
		{
			// Always true, so a serializer writes every field whether or not it equals a default.
			return true;
		}
		public override Type ComponentType
		{
			// The descriptor reads GenericData records; PropertyType gives the field's value type.
			get{return typeof(GenericData);}
		}
		public int PropertyIndex
		{
			get{return l_propertyIndex;}
		}
		public PropertyCollection PropertyCollection
		{
			get{return l_propertyCollection;}
		}
		public override bool IsLocalizable 
		{
			get{return false;}
		}
		public override bool IsReadOnly
		{
			get{return false;}
		}
		public override Type PropertyType
		{
			get{return l_propertyCollection[this.l_propertyIndex].PropertyType;}
		}
	}
}
