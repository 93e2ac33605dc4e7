/*
 * Exercises DbActions and DatabasePersistor against a TestDatabase: loading with filters,
 * ordering, TOP, paging and query by example, and saving inserts, updates and deletes of master
 * records together with their detail collections. The expected results assume people Ann, Bob,
 * Cid, anna and Dan with Ids 1 to 5, children a1 and a2 under Ann and c1 under Cid.
 * RecordingAction is registered on a persistor to show which hooks fire and in what order, and
 * LoadPeople reloads everything so a test can compare the database with the records in memory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using DataHolder.Containers;
using DataHolder.DataPersistence;
using DataHolder.DataPersistence.DBAProvider;
using Xunit;

namespace BackEnd.Tests
{
	public class PersistenceTests
	{
		/// <summary>
		/// Writes down every hook call it gets for Person records.
		/// </summary>
		class RecordingAction : BaseOnPersistAction
		{
			/// <summary>
			/// One entry per hook call, in call order, which the tests compare as a whole.
			/// </summary>
			public List<string> Calls = new List<string>();
			public override Type CoveredType { get { return typeof(Person); } }
			public override void OnAfterLoad(IDbConnection conn, IDbTransaction tran, DatabasePersistor persistor, CommandProvider cmdProvider, GenericData ge, GenericDataPropertiesHolder gdph, object PersistenceInfo) { Calls.Add("load " + ge["Name"]); }
			public override void OnBeforeInsert(IDbConnection conn, IDbTransaction tran, DatabasePersistor persistor, CommandProvider cmdProvider, GenericData ge, GenericDataPropertiesHolder gdph, object PersistenceInfo) { Calls.Add("insert " + ge["Name"]); }
			public override void OnAfterUpdate(IDbConnection conn, IDbTransaction tran, DatabasePersistor persistor, CommandProvider cmdProvider, GenericData ge, GenericDataPropertiesHolder gdph, object PersistenceInfo) { Calls.Add("updated " + ge["Name"]); }
			public override void OnBeforeDelete(IDbConnection conn, IDbTransaction tran, DatabasePersistor persistor, CommandProvider cmdProvider, GenericData ge, GenericDataPropertiesHolder gdph, object PersistenceInfo) { Calls.Add("delete " + ge["Name"]); }
		}

		/// <summary>
		/// Orders by Id so that positions stay the same across reloads, with Ann at index 0.
		/// </summary>
		static PersonCollection LoadPeople(TestDatabase db)
		{
			SelectCommandOption all = new SelectCommandOption();
			all.OrderByInfo.Add(new OrderByInfo("Id", ListSortDirection.Ascending));
			return (PersonCollection)db.Actions().LoadData(typeof(PersonCollection), all);
		}

		static string[] Names(GenericDataCollection coll, string property)
		{
			List<string> names = new List<string>();
			foreach (GenericData ge in coll)
				names.Add((string)ge[property]);
			return names.ToArray();
		}

		[Fact]
		public void LoadDataFiltersOrdersAndLoadsDetails()
		{
			using (TestDatabase db = new TestDatabase())
			{
				DbActions actions = db.Actions();
				RecordingAction action = new RecordingAction();
				actions.Persistor.AddPersistorAction(action);
				SelectCommandOption opt = new SelectCommandOption(CommandLockType.Nolock);
				opt.DetailsLockType = CommandLockType.Rowlock;
				// Id in 1, 3, 4, 5 and then any of the three conditions: Ann and anna match AN%
				// ignoring case, Cid matches Id 3, and Dan is left out.
				opt.Sentence.Filters.Add(new ColumnFilterInfo("Id", FilterOperator.In, new[] { 1, 3, 4, 5 }));
				FilterSentence either = new FilterSentence(FilterSentenceOperator.Or);
				either.Filters.Add(new ColumnFilterInfo("Name", FilterOperator.CaseInsensitiveLike, "AN%"));
				either.Filters.Add(new ColumnFilterInfo("Born", FilterOperator.IsNull, null));
				either.Filters.Add(new ColumnFilterInfo("Id", FilterOperator.Equal, 3));
				opt.Sentence.Sentences.Add(either);
				opt.OrderByInfo.Add(new OrderByInfo("Name", ListSortDirection.Descending));

				PersonCollection people = (PersonCollection)actions.LoadData(typeof(PersonCollection), opt);

				// The expected order puts lower-case anna ahead of Cid and Ann, the order of
				// character codes rather than a case-insensitive one.
				Assert.Equal(new[] { "anna", "Cid", "Ann" }, Names(people, "Name"));
				Assert.Equal(12.5m, people[2]["Score"]);
				Assert.Equal(new DateTime(1990, 5, 17), people[2]["Born"]);
				Assert.Equal(GenericDataState.Unchanged, people[2].State);
				Assert.Equal(new[] { "a1", "a2" }, Names((ChildCollection)people[2]["Children"], "Label"));
				Assert.Equal(new[] { "c1" }, Names((ChildCollection)people[1]["Children"], "Label"));
				Assert.Empty((ChildCollection)people[0]["Children"]);
				// Only the three Person records are expected to be reported, in result order, with
				// nothing for the loaded children.
				Assert.Equal(new[] { "load anna", "load Cid", "load Ann" }, action.Calls);
			}
		}

		[Fact]
		public void PersistorLoadsOneRecordAsUnchanged()
		{
			using (TestDatabase db = new TestDatabase())
			using (SqlConnection conn = new SqlConnection(db.ConnectionString))
			{
				conn.Open();
				GenericDataPropertiesHolder holder = PersistenceManager.GetProperty(typeof(Person));
				FilterSentence byId = new FilterSentence();
				byId.Filters.Add(new ColumnFilterInfo("Id", FilterOperator.Equal, 3));
				// Builds the select by hand from the main connection's command provider and points
				// it at a separately opened connection.
				IDbCommand cmd = db.Connections["main"].CommandProvider.GetSelectCommand(holder, byId, null, CommandLockType.Normal, null);
				cmd.Connection = conn;
				GenericData cid = new Person();
				// The existing Person is passed by ref and is expected to come back filled and
				// Unchanged.
				Assert.True(new DatabasePersistor().LoadData(cmd, holder, ref cid));
				Assert.Equal("Cid", cid["Name"]);
				Assert.Equal(GenericDataState.Unchanged, cid.State);
			}
		}

		[Fact]
		public void TopDistinctQueryByExampleAndJoinedSource()
		{
			using (TestDatabase db = new TestDatabase())
			{
				SelectCommandOption top = new SelectCommandOption();
				top.SelectOptions.Top = 2;
				top.SelectOptions.UseDistinct = true;
				top.LoadTypedProperties = false;
				top.OrderByInfo.Add(new OrderByInfo("Score", ListSortDirection.Descending));
				Assert.Equal(new[] { "Ann", "Cid" }, Names(db.Actions().LoadData(typeof(PersonCollection), top), "Name"));

				SelectCommandOption percent = new SelectCommandOption();
				// Seventy percent of the four rows with Ids 1, 2, 3 and 5 is 2.8, and three names
				// are expected, so the count is rounded up.
				percent.SelectOptions.Top = 70;
				percent.SelectOptions.UsePercentForTop = true;
				percent.Sentence.Filters.Add(new ColumnFilterInfo("Id", FilterOperator.In, new[] { 1, 2, 3, 5 }));
				percent.OrderByInfo.Add(new OrderByInfo("Score", ListSortDirection.Ascending));
				Assert.Equal(new[] { "Bob", "Dan", "Cid" }, Names(db.Actions().LoadData(typeof(PersonCollection), percent), "Name"));

				Child example = new Child();
				// The padded label still finds a1 and a2, so its spaces take no part in the match.
				example["Label"] = " a ";
				SelectCommandOption byExample = new SelectCommandOption();
				byExample.Sentence.Filters.Add(example);
				Assert.Equal(new[] { "a1", "a2" }, Names(db.Actions().LoadData(typeof(ChildCollection), byExample), "Label"));

				SelectCommandOption joined = new SelectCommandOption();
				joined.OrderByInfo.Add(new OrderByInfo("Label", ListSortDirection.Descending));
				// Labels in descending order are c1, a2, a1, whose parents are Cid, Ann and Ann.
				Assert.Equal(new[] { "Cid", "Ann", "Ann" }, Names(db.Actions().LoadData(typeof(ChildWithParentCollection), joined), "ParentName"));
			}
		}

		[Fact]
		public void LoadDataWrapsFilterAndServerErrors()
		{
			using (TestDatabase db = new TestDatabase())
			{
				SelectCommandOption unmapped = new SelectCommandOption();
				// Children is a nested collection rather than a column, so filtering on it must
				// fail.
				unmapped.Sentence.Filters.Add(new ColumnFilterInfo("Children", FilterOperator.Equal, 1));
				Assert.Throws<ApplicationException>(() => db.Actions().LoadData(typeof(PersonCollection), unmapped));

				SelectCommandOption emptyIn = new SelectCommandOption();
				emptyIn.Sentence.Filters.Add(new ColumnFilterInfo("Id", FilterOperator.In, new int[0]));
				// Each failure, from the filter or from the server, is expected as an
				// ApplicationException whose InnerException is the original error.
				Exception ex = Assert.Throws<ApplicationException>(() => db.Actions().LoadData(typeof(PersonCollection), emptyIn));
				Assert.IsType<DataHolder.Exceptions.DataHolderPropertyException>(ex.InnerException);

				db.Execute("drop table Child");
				ex = Assert.Throws<ApplicationException>(() => db.Actions().LoadData(typeof(ChildCollection), new SelectCommandOption()));
				Assert.IsType<System.Data.SqlClient.SqlException>(ex.InnerException);
			}
		}

		[Fact]
		public void LoadDataPagedDataGivesOnePageAndTheRowCount()
		{
			using (TestDatabase db = new TestDatabase())
			{
				OrderByInfoCollection order = new OrderByInfoCollection();
				order.Add(new OrderByInfo("Id", ListSortDirection.Ascending));
				int rows;
				// Ordered by Id, the expected page holds Ids 3 and 4, the second block of two,
				// while rows reports all 5.
				GenericDataCollection page = db.Actions().LoadDataPagedData(out rows, typeof(PersonCollection), null, order, 2, 1, 0);
				Assert.Equal(5, rows);
				Assert.Equal(new[] { "Cid", "anna" }, Names(page, "Name"));
				Assert.Equal(GenericDataState.Unchanged, page.GetObjectAt(0).State);
			}
		}

		[Fact]
		public void SaveDataInsertsUpdatesDeletesMasterAndDetails()
		{
			using (TestDatabase db = new TestDatabase())
			{
				PersonCollection people = LoadPeople(db);
				// Changes cover all three kinds at once: an update of Bob, a delete of Dan, and an
				// insert of Eve with a new child, plus a new child under the unchanged Ann.
				people[1]["Name"] = "Bobby";
				people[4].Delete();
				Person eve = (Person)people.AddNew();
				eve["Name"] = "Eve";
				eve.EndEdit();
				Child e1 = (Child)((ChildCollection)eve["Children"]).AddNew();
				e1["Label"] = "e1";
				e1.EndEdit();
				Child a3 = (Child)((ChildCollection)people[0]["Children"]).AddNew();
				a3["Label"] = "a3";
				a3.EndEdit();
				DbActions actions = db.Actions();
				RecordingAction action = new RecordingAction();
				actions.Persistor.AddPersistorAction(action);

				actions.SaveData(people);

				// The expected order runs updates first, then deletes, then inserts, whatever the
				// positions in the collection.
				Assert.Equal(new[] { "updated Bobby", "delete Dan", "insert Eve" }, action.Calls);
				Assert.Equal(5, people.Count);
				// Eve gets the next identity value, 6, which is then copied into e1's ParentId
				// before e1 is inserted.
				Assert.Equal(6, eve["Id"]);
				Assert.Equal(6, e1["ParentId"]);
				Assert.Equal(1, a3["ParentId"]);
				Assert.Equal(GenericDataState.Unchanged, eve.State);
				Assert.Equal(GenericDataState.Unchanged, e1.State);

				PersonCollection again = LoadPeople(db);
				Assert.Equal(new[] { "Ann", "Bobby", "Cid", "anna", "Eve" }, Names(again, "Name"));
				Assert.Equal(new[] { "a1", "a2", "a3" }, Names((ChildCollection)again[0]["Children"], "Label"));
				Assert.Equal(new[] { "e1" }, Names((ChildCollection)again[4]["Children"], "Label"));
			}
		}

		[Fact]
		public void ConflictingUpdateRollsBackTheWholeSave()
		{
			using (TestDatabase db = new TestDatabase())
			{
				PersonCollection people = LoadPeople(db);
				// The row behind Bob is changed behind the collection's back, so the later update
				// no longer matches what was loaded.
				db.Execute("update Person set Name = @n where Id = @id", "@n", "Robert", "@id", 2);
				Person fay = new Person();
				fay["Name"] = "Fay";
				fay.EndEdit();
				people.Insert(0, fay);
				// The insert at index 0 shifts Bob to index 2.
				people[2]["Name"] = "Bobby";

				Assert.ThrowsAny<Exception>(() => db.Actions().SaveData(people));

				// The failed save leaves every record in memory in its earlier state and writes
				// nothing, not even Fay's insert.
				Assert.Equal(GenericDataState.Added, fay.State);
				Assert.Equal(GenericDataState.Modified, people[2].State);
				Assert.Equal("Bobby", people[2]["Name"]);
				Assert.Equal(new[] { "Ann", "Robert", "Cid", "anna", "Dan" }, Names(LoadPeople(db), "Name"));
			}
		}

		[Fact]
		public void SaveMappingWithoutConcurrencyFieldsOrForAnOutputParameter()
		{
			using (TestDatabase db = new TestDatabase())
			{
				db.Execute("delete from Child where ChildId > 1");
				// The Unchecked mapping is used for both load and save, and the update is expected
				// to succeed.
				ChildCollection children = (ChildCollection)db.Actions().LoadData(typeof(ChildCollection), new SelectCommandOption(), "Unchecked");
				children[0]["Label"] = "only";
				db.Actions().SaveData(children, "Unchecked");
				Assert.Equal(new[] { "only" }, Names(db.Actions().LoadData(typeof(ChildCollection), new SelectCommandOption()), "Label"));
			}

			SqlCommand cmd = new SqlCommand();
			cmd.Parameters.Add(new SqlParameter("@Label", "x") { SourceColumn = "Label" });
			cmd.Parameters.Add(new SqlParameter("@Total", SqlDbType.Int) { SourceColumn = "Total", Direction = ParameterDirection.Output });
			// The test pins the result for one input parameter and one output parameter to 2 and
			// 0, in parameter order.
			Assert.Equal(new[] { 2, 0 }, PersistenceManager.GetProperty(typeof(Child)).InsertProperty.GetSaveColumnMapping(new Child(), cmd.Parameters));
		}
	}
}
