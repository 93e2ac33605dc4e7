/*
 * Declares the record types the tests use. Child and Person each list their properties through
 * NewPropertyCollection, and their collections derive from GenericDataCollection<T>. Each type is
 * Serializable and has a (SerializationInfo, StreamingContext) constructor for BinaryFormatter. A
 * module initializer installs the shared property cache before any test code runs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using DataHolder.Containers;
using DataHolder.Containers.Property;
using PropertyCollection = DataHolder.Containers.Property.PropertyCollection;

namespace BackEnd.Tests
{
	/// <summary>
	/// The one place that sets up the process-wide property cache, before any test runs.
	/// </summary>
	internal static class TestSetup
	{
		/// <summary>
		/// A module initializer runs once when the assembly loads, before any other code in it.
		/// </summary>
		[ModuleInitializer]
		internal static void InitCache()
		{
			GenericData.InitCache(new PropertyCollectionCache());
		}
	}

	[Serializable]
	public class Child : GenericData
	{
		public Child() { }
		/// <summary>
		/// Used by BinaryFormatter to rebuild a Child, handing the stored data to GenericData.
		/// </summary>
		public Child(SerializationInfo info, StreamingContext context) : base(info, context) { }

		protected override PropertyCollection NewPropertyCollection
		{
			get
			{
				return new PropertyCollection(new GenericDataProperty[] {
					new Property("ChildId", typeof(int)),
					new Property("ParentId", typeof(int)),
					new Property("Label", typeof(string)) });
			}
		}
	}

	[Serializable]
	public class ChildCollection : GenericDataCollection<Child>
	{
		public ChildCollection() { }
		public ChildCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class Person : GenericData
	{
		public Person() { }
		public Person(SerializationInfo info, StreamingContext context) : base(info, context) { }

		protected override PropertyCollection NewPropertyCollection
		{
			get
			{
				// This order is the order GetItemProperties reports, which ViewTests checks.
				// Children is a TypedProperty, so its value is a ChildCollection the tests read
				// and cast.
				return new PropertyCollection(new GenericDataProperty[] {
					new Property("Id", typeof(int)),
					new Property("Name", typeof(string)),
					new Property("Born", typeof(DateTime)),
					new Property("Score", typeof(decimal)),
					new TypedProperty("Children", typeof(ChildCollection)) });
			}
		}
	}

	[Serializable]
	public class PersonCollection : GenericDataCollection<Person>
	{
		public PersonCollection() { }
		public PersonCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
