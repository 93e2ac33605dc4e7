/*
 * Checks the life cycle of a single Person record: the states Detached, Added, Unchanged, Modified
 * and Deleted, the Original, Current and Intermediar versions of a value, edit sessions, cloning
 * with nested collections, copying by property name, and the null and value helpers.
 */
using System;
using DataHolder.Containers;
using Xunit;

namespace BackEnd.Tests
{
	public class RecordTests
	{
		static Person Ann()
		{
			Person p = new Person();
			p["Id"] = 1;
			p["Name"] = "Ann";
			// Accepting makes Ann the Original value, so a later edit shows up as Modified.
			p.AcceptChanges();
			return p;
		}

		[Fact]
		public void EditTracksStatesAndVersions()
		{
			Person p = new Person();
			Assert.Equal(GenericDataState.Detached, p.State);
			p["Id"] = 1;
			p["Name"] = "Ann";
			p.EndEdit();
			Assert.Equal(GenericDataState.Added, p.State);
			p.AcceptChanges();
			Assert.Equal(GenericDataState.Unchanged, p.State);

			p["Name"] = "Bob";
			Assert.Equal(GenericDataState.Modified, p.State);
			Assert.Equal("Ann", p["Name", GenericDataVersion.Original]);
			Assert.Equal("Bob", p["Name", GenericDataVersion.Current]);
			Assert.True(p.IsChanged("Name"));
			Assert.False(p.IsChanged("Id"));

			p.RejectChanges();
			Assert.Equal("Ann", p["Name"]);
			Assert.Equal(GenericDataState.Unchanged, p.State);

			p.Delete();
			Assert.Equal(GenericDataState.Deleted, p.State);
			// A second Delete on a record already marked Deleted is expected to throw.
			Assert.ThrowsAny<Exception>(() => p.Delete());
		}

		[Fact]
		public void CancelEditRestoresTheIntermediarSnapshot()
		{
			Person p = Ann();
			p.BeginEdit();
			p["Name"] = "Bob";
			p["Name"] = "Cid";
			// Intermediar keeps the value from BeginEdit, even after two sets, and CancelEdit
			// returns to it and ends the edit.
			Assert.Equal("Ann", p["Name", GenericDataVersion.Intermediar]);
			p.CancelEdit();
			Assert.Equal("Ann", p["Name"]);
			Assert.False(p.InEdit);
		}

		[Fact]
		public void WritingTheSameValueOrANestedCollectionLeavesTheStateUnchanged()
		{
			Person p = Ann();
			p["Name"] = "Ann";
			// Neither an equal value nor a nested collection is expected to count as a change.
			p["Children"] = new ChildCollection();
			Assert.Equal(GenericDataState.Unchanged, p.State);
		}

		[Fact]
		public void CloneCopiesValuesStateAndNestedRecords()
		{
			Person p = SerializationTests.NewPerson(3, "Ann", "x");
			p["Name"] = "Bob";
			Person c = (Person)p.Clone();
			Assert.Equal(GenericDataState.Modified, c.State);
			Assert.Equal("Bob", c["Name"]);
			Assert.NotSame(p["Children"], c["Children"]);
			Assert.Equal("x", ((ChildCollection)c["Children"])[0]["Label"]);

			p["Children"] = null;
			// A null nested collection is cloned as null.
			Assert.Null(p.Clone()["Children"]);
		}

		[Fact]
		public void CopyValuesByPropNameMarksTheTargetModified()
		{
			Person source = new Person();
			source["Id"] = 9;
			source["Name"] = "Zed";
			Person target = Ann();
			target.CopyValuesByPropName(source);
			Assert.Equal(9, target["Id"]);
			Assert.Equal("Zed", target["Name"]);
			Assert.Equal(GenericDataState.Modified, target.State);
			// The copy marks the target Modified, and Original keeps its old Id of 1.
			Assert.Equal(1, target["Id", GenericDataVersion.Original]);
		}

		[Fact]
		public void ReNewDataNullsAndValueHelpers()
		{
			Person p = Ann();
			Assert.Equal(1, p.GetValue<int>(0, -1));
			// Index 0 is Id, as the call above shows, and writing 0 here is expected to leave Id
			// null, so GetValue then falls back to -1.
			p.SetValue<int>(0, 0, 0);
			Assert.True(p.IsNull("Id"));
			Assert.Equal(-1, p.GetValue<int>(0, -1));
			Assert.False(p.IsNotNull("Id", "Name"));

			// ReNewData is expected to reset the record to Detached with empty values.
			p.ReNewData();
			Assert.Equal(GenericDataState.Detached, p.State);
			Assert.True(p.IsNull("Name"));
		}
	}
}
