/*
 * Tests GenericDataCollectionView over collections built by CollectionTests.Loaded. The tests
 * cover which records the view shows, sorting that follows edits, and Find results by name or
 * descriptor. They also cover the ListChanged events raised and the property descriptors the view
 * lists.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using DataHolder.Containers;
using Xunit;

namespace BackEnd.Tests
{
	public class ViewTests
	{
		[Fact]
		public void ViewHidesDetachedAndDeletedRecords()
		{
			PersonCollection coll = CollectionTests.Loaded("a", "b");
			GenericDataCollectionView<Person> view = coll.DefaultView;
			// The record from AddNew is not counted until EndEdit. Deleting the first loaded
			// record then drops it, leaving "b" first.
			Person p = (Person)view.AddNew();
			Assert.Equal(2, view.Count);
			p.EndEdit();
			Assert.Equal(3, view.Count);
			coll[0].Delete();
			Assert.Equal(2, view.Count);
			Assert.Equal("b", view[0]["Name"]);
		}

		[Fact]
		public void SortFollowsChangesAndFindAnswersMinusOneForNoMatch()
		{
			PersonCollection coll = CollectionTests.Loaded("b", "a", "c");
			GenericDataCollectionView<Person> view = coll.DefaultView;
			view.Sort("Name", ListSortDirection.Descending);
			Assert.Equal("c", view[0]["Name"]);
			Assert.Equal("a", view[2]["Name"]);

			// Loaded order is b, a, c, so this renames "a". Under the descending sort "z" moves to
			// the front.
			coll[1]["Name"] = "z";
			Assert.Equal("z", view[0]["Name"]);

			// Find answers a position in the sorted view, not in coll, and -1 when nothing
			// matches.
			Assert.Equal(1, view.Find("Id", 3));
			Assert.Equal(-1, view.Find("Id", 99));
			PropertyDescriptor byName = ((ITypedList)view).GetItemProperties(null)["Name"];
			Assert.Equal(0, ((IBindingList)view).Find(byName, "z"));
			Assert.Equal(-1, ((IBindingList)view).Find(byName, "q"));
			// A descriptor taken from a plain type by TypeDescriptor rather than from the view.
			// Searching with it for a missing value still answers -1.
			PropertyDescriptor plain = TypeDescriptor.GetProperties(typeof(fwptt.Data.Request))["URL"];
			GenericDataCollection<fwptt.Data.Request> requests = new GenericDataCollection<fwptt.Data.Request>();
			requests.AddNew().EndEdit();
			Assert.Equal(-1, ((IBindingList)requests.DefaultView).Find(plain, "x"));

			DataTable dt = view.ToDataTable();
			// ToDataTable copies rows in the view's sorted order.
			Assert.Equal(new object[] { "z", "c", "b" }, new[] { dt.Rows[0]["Name"], dt.Rows[1]["Name"], dt.Rows[2]["Name"] });
		}

		[Fact]
		public void SortedViewResetsBoundListsAndCopiesInViewOrder()
		{
			PersonCollection coll = CollectionTests.Loaded("b", "a", "c");
			// "c" is deleted before the view is built, so the view and the copy hold only "a" and
			// "b".
			coll[2].Delete();
			GenericDataCollectionView<Person> view = new GenericDataCollectionView<Person>(coll);
			view.Sort("Name", ListSortDirection.Ascending);
			List<ListChangedType> seen = new List<ListChangedType>();
			view.ListChanged += (s, e) => seen.Add(e.ListChangedType);

			Person[] rows = new Person[view.Count];
			view.CopyTo(rows, 0);
			Assert.Equal(new object[] { "a", "b" }, new[] { rows[0]["Name"], rows[1]["Name"] });

			coll[1]["Name"] = "z";
			// Editing a record in a sorted view raises one Reset, not ItemChanged. RemoveSort adds
			// a second Reset and returns the view to collection order.
			Assert.Equal(new[] { ListChangedType.Reset }, seen);
			view.RemoveSort();
			Assert.False(view.IsSorted);
			Assert.Equal(new[] { ListChangedType.Reset, ListChangedType.Reset }, seen);
			Assert.Equal("b", view[0]["Name"]);

			view.Dispose();
			// After Dispose, editing the collection must not throw.
			coll[0]["Name"] = "y";
		}

		[Fact]
		public void ListChangedOnAddChangeAndDelete()
		{
			PersonCollection coll = CollectionTests.Loaded("a", "b");
			GenericDataCollectionView<Person> view = coll.DefaultView;
			List<string> seen = new List<string>();
			view.ListChanged += (s, e) => seen.Add(e.ListChangedType + "@" + e.NewIndex);

			Person p = new Person();
			p["Name"] = "c";
			p.EndEdit();
			// p is complete before Add, so it arrives as ItemAdded at index 2.
			coll.Add(p);
			coll[0]["Name"] = "A";
			coll[1].Delete();

			Assert.Equal(new[] { "ItemAdded@2", "ItemChanged@0", "ItemDeleted@1" }, seen);
		}

		[Fact]
		public void GetItemPropertiesListsRecordPropertiesFirst()
		{
			PersonCollection coll = CollectionTests.Loaded("a");
			PropertyDescriptorCollection props = ((ITypedList)coll.DefaultView).GetItemProperties(null);
			Assert.Equal(new[] { "Id", "Name", "Born", "Score", "Children" },
				new[] { props[0].Name, props[1].Name, props[2].Name, props[3].Name, props[4].Name });
			// The descriptors list record properties only; none is named "Properties".
			Assert.Null(props["Properties"]);
			Assert.Equal("a", props["Name"].GetValue(coll[0]));
		}
	}
}
