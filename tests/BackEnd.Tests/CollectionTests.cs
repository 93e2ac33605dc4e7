/*
 * Exercises PersonCollection as a change-tracking list: adding, inserting and removing records,
 * passing a member record's property changes up to the collection's PropertyModified event,
 * accepting and rejecting changes across all records, and cloning or exporting to a DataTable.
 * Each test starts from Loaded, which builds records whose Ids follow the order of the names given
 * and accepts them once for the whole set.
 */
using System.Collections.Generic;
using System.Data;
using DataHolder.Containers;
using Xunit;

namespace BackEnd.Tests
{
	public class CollectionTests
	{
		internal static PersonCollection Loaded(params string[] names)
		{
			PersonCollection coll = new PersonCollection();
			for (int i = 0; i < names.Length; i++)
			{
				Person p = (Person)coll.AddNew();
				p["Id"] = i + 1;
				p["Name"] = names[i];
			}
			coll.AcceptChanges();
			return coll;
		}

		[Fact]
		public void AddNewInsertAndRemove()
		{
			PersonCollection coll = Loaded("a", "b");
			// AddNew sets the collection as the record's Parent but leaves it Detached, yet the
			// count below shows it is already in the list.
			Person added = (Person)coll.AddNew();
			Assert.Same(coll, added.Parent);
			Assert.Equal(GenericDataState.Detached, added.State);
			Person first = new Person();
			coll.Insert(0, first);
			Assert.Equal(4, coll.Count);
			Assert.Same(first, coll[0]);
			coll.Remove(first);
			// The order here is first, a, b, added, so removing first and then index 0 leaves b
			// followed by the record from AddNew.
			coll.RemoveAt(0);
			Assert.Equal(2, coll.Count);
			Assert.Equal("b", coll[0]["Name"]);
			coll.Clear();
			Assert.Empty(coll);
		}

		[Fact]
		public void ChildChangeReachesTheCollection()
		{
			PersonCollection coll = Loaded("a", "b");
			List<string> seen = new List<string>();
			coll.PropertyModified += (ge, args) => seen.Add((string)ge["Name"] + ":" + args.Property.PropertyName);
			coll[1]["Name"] = "c";
			Person replacement = new Person();
			// Events from the replacement are expected too, so assigning through the indexer hooks
			// up the new record.
			coll[0] = replacement;
			replacement["Name"] = "r";
			Assert.Equal(new[] { "c:Name", "r:Name" }, seen);
		}

		[Fact]
		public void AcceptAndRejectChangesOverTheSet()
		{
			PersonCollection coll = Loaded("a", "b", "c");
			// Delete only marks the record, so it stays counted until AcceptChanges takes it out
			// of the list: 3, then 2.
			coll[0].Delete();
			Assert.Equal(3, coll.Count);
			coll.AcceptChanges();
			Assert.Equal(2, coll.Count);
			Assert.Equal("b", coll[0]["Name"]);

			coll[0]["Name"] = "B";
			Person added = (Person)coll.AddNew();
			added.EndEdit();
			// RejectChanges is expected to drop the record added with EndEdit and to restore the
			// edited name, leaving 2 records.
			coll.RejectChanges();
			Assert.Equal(2, coll.Count);
			Assert.Equal("b", coll[0]["Name"]);
			Assert.Equal(GenericDataState.Unchanged, coll[0].State);

			Person fresh = (Person)coll.AddNew();
			fresh.EndEdit();
			// After AddNew and EndEdit the count is 3, and deleting this record that was never
			// accepted is expected to bring it straight back to 2.
			fresh.Delete();
			Assert.Equal(2, coll.Count);
		}

		[Fact]
		public void CloneAndToDataTable()
		{
			PersonCollection coll = Loaded("a", "b");
			PersonCollection clone = (PersonCollection)coll.Clone();
			Assert.Equal(2, clone.Count);
			Assert.NotSame(coll[0], clone[0]);
			Assert.Equal("b", clone[1]["Name"]);

			DataTable dt = coll.ToDataTable();
			Assert.Equal(2, dt.Rows.Count);
			Assert.Equal("Name", dt.Columns[1].ColumnName);
			Assert.Equal(2, dt.Rows[1]["Id"]);
		}
	}
}
