/*
 * Provides a per-test database and the persistence setup the database tests use. TestDatabase
 * starts a TdsServer on a fresh temp file and registers it under the connection name "main". It
 * then creates and seeds Person and Child, and registers persistence mappings once per process.
 * DbActions builds a GeneralDBActionTemplate from a ConnectionManager entry. ChildWithParent is
 * the record read through a join of Child with Person. The server must be started before the
 * connection is added, since ConnectionString reads the server's port.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using DataHolder.DataPersistence.DBAProvider;
using DataHolder.DataPersistence.DBAProvider.MSQL;
using DataHolder.DataPersistence.DBAProvider.Properties;
using DataHolder.DataPersistence.Template;
using SqlServerStandIn;

namespace BackEnd.Tests
{
	/// <summary>
	/// A GeneralDBActionTemplate as a caller writes one: connection and command provider from a
	/// ConnectionManager entry, and its own persistor.
	/// </summary>
	public class DbActions : GeneralDBActionTemplate
	{
		/// <summary>
		/// Fills the inherited connection, command provider and persistor from the entry named
		/// p_Name, which must already have been added to p_Connections.
		/// </summary>
		public DbActions(ConnectionManager p_Connections, string p_Name)
		{
			Connection = p_Connections.GetConnection(p_Name);
			l_CommandProvider = p_Connections[p_Name].CommandProvider;
			l_DBPersistor = new DatabasePersistor();
		}

		public DatabasePersistor Persistor
		{
			get { return l_DBPersistor; }
		}
	}

	/// <summary>
	/// Record type read through a join of Child and Person.
	/// </summary>
	public class ChildWithParent : DataHolder.Containers.GenericData
	{
		protected override DataHolder.Containers.Property.PropertyCollection NewPropertyCollection
		{
			// The property names must match the names in the joined field mapping in
			// RegisterHolders (Label and ParentName).
			get
			{
				return new DataHolder.Containers.Property.PropertyCollection(new DataHolder.Containers.Property.GenericDataProperty[] {
					new DataHolder.Containers.Property.Property("Label", typeof(string)),
					new DataHolder.Containers.Property.Property("ParentName", typeof(string)) });
			}
		}
	}

	public class ChildWithParentCollection : DataHolder.Containers.GenericDataCollection<ChildWithParent> { }

	/// <summary>
	/// A SQL Server stand-in of its own for one test, on a fresh database file holding five people
	/// (Ann, Bob, Cid, anna, Dan) and three children (a1 and a2 of Ann, c1 of Cid).
	/// </summary>
	internal sealed class TestDatabase : IDisposable
	{
		/// <summary>
		/// PersistenceManager registration is process-wide. This lock and the Registered flag make
		/// it run once even when several tests construct a TestDatabase at the same time.
		/// </summary>
		private static readonly object RegisterLock = new object();
		private static bool Registered;
		/// <summary>
		/// GetTempFileName creates an empty file at once. The server is opened on it, and Dispose
		/// deletes it.
		/// </summary>
		private readonly string l_File = Path.GetTempFileName();
		private readonly TdsServer l_Server;
		public readonly ConnectionManager Connections = new ConnectionManager();

		public TestDatabase()
		{
			RegisterHolders();
			l_Server = new TdsServer(0, l_File);
			l_Server.Start();
			Connections.AddConnection("main", ConnectionString, new MSqlCommandProvider());
			Execute("create table Person (Id int identity(1,1) primary key, Name nvarchar(50), Born datetime, Score decimal(18,2))");
			Execute("create table Child (ChildId int identity(1,1) primary key, ParentId int, Label nvarchar(50))");
			// The second and fourth people get DBNull, so the Born column holds nulls to test
			// against. born, names and scores are read with the same index and all hold five
			// entries.
			object[] born = { new DateTime(1990, 5, 17), DBNull.Value, new DateTime(1985, 1, 1), DBNull.Value, new DateTime(1970, 3, 3) };
			string[] names = { "Ann", "Bob", "Cid", "anna", "Dan" };
			decimal[] scores = { 12.5m, 3m, 7.25m, 1m, 4m };
			// Id is identity(1,1), so the five people get Ids 1 to 5 in this order. The children's
			// ParentId 1 and 3 therefore point at the first and third person.
			for (int i = 0; i < names.Length; i++)
				Execute("insert into Person (Name, Born, Score) values (@n, @b, @s)", "@n", names[i], "@b", born[i], "@s", scores[i]);
			foreach (object[] child in new[] { new object[] { 1, "a1" }, new object[] { 1, "a2" }, new object[] { 3, "c1" } })
				Execute("insert into Child (ParentId, Label) values (@p, @l)", "@p", child[0], "@l", child[1]);
		}

		public string ConnectionString
		{
			get { return "Data Source=127.0.0.1," + l_Server.Port + ";Initial Catalog=test;User ID=sa;Password=x;Encrypt=false"; }
		}

		public DbActions Actions()
		{
			return new DbActions(Connections, "main");
		}

		/// <summary>
		/// Runs new SQL with its values as parameters, given as name, value pairs.
		/// </summary>
		public object Execute(string p_Sql, params object[] p_NamesAndValues)
		{
			using (SqlConnection conn = new SqlConnection(ConnectionString))
			using (SqlCommand cmd = new SqlCommand(p_Sql, conn))
			{
				// Values come as name, value pairs, so an odd count would fail reading i + 1. Each
				// call opens its own connection. ExecuteScalar gives the first column of the first
				// row, which is null for these inserts.
				for (int i = 0; i < p_NamesAndValues.Length; i += 2)
					cmd.Parameters.AddWithValue((string)p_NamesAndValues[i], p_NamesAndValues[i + 1]);
				conn.Open();
				return cmd.ExecuteScalar();
			}
		}

		private static void RegisterHolders()
		{
			lock (RegisterLock)
			{
				if (Registered)
					return;
				PersistenceManager.InitPersistenceManager(3);
				PersistenceFieldCollection personFields = new PersistenceFieldCollection();
				personFields.Add(new IdentityPersistenceField("Id", IdentityType.Normal, 0, "Id", null));
				personFields.Add(new TablePersistenceField("Name", 0, "Name", null));
				personFields.Add(new TablePersistenceField("Born", 0, "Born", null));
				personFields.Add(new TablePersistenceField("Score", 0, "Score", null));
				GenericDataPropertiesHolder person = new GenericDataPropertiesHolder(typeof(Person),
					new PersistenceProperty(new DBDataSource("Person"), personFields),
					new PersistenceProperty(new DBDataSource("Person"), personFields));
				// Links the Children property to Child rows by matching Person.Id to
				// Child.ParentId.
				person.TypeDataRelations = new DataRelation[] { new DataRelation("Children", new RelationPropertyMapping[] { new RelationPropertyMapping("Id", "ParentId") }) };
				PersistenceManager.AddProperty(person);

				PersistenceFieldCollection childFields = new PersistenceFieldCollection();
				childFields.Add(new IdentityPersistenceField("ChildId", IdentityType.Normal, 0, "ChildId", null));
				childFields.Add(new TablePersistenceField("ParentId", 0, "ParentId", null));
				childFields.Add(new TablePersistenceField("Label", 0, "Label", null));
				PersistenceManager.AddProperty(new GenericDataPropertiesHolder(typeof(Child), new PersistenceProperty(new DBDataSource("Child"), childFields)));
				PersistenceFieldCollection labelOnly = new PersistenceFieldCollection();
				labelOnly.Add(new TablePersistenceField("Label", 0, "Label", null, false));
				// A second Child mapping holding only Label, registered under the key "Unchecked"
				// beside the default one.
				PersistenceManager.AddProperty(new GenericDataPropertiesHolder(typeof(Child), new PersistenceProperty(new DBDataSource("Child"), labelOnly)), "Unchecked");

				PersistenceFieldCollection joinedFields = new PersistenceFieldCollection();
				joinedFields.Add(new TablePersistenceField("Label", 0, "Label", null));
				// ParentName comes from table index 1, the joined Person table, column Name. Label
				// comes from table 0, Child.
				joinedFields.Add(new TablePersistenceField("ParentName", 1, "Name", "ParentName"));
				// Inner join on Child.ParentId = Person.Id. Children whose ParentId matches no
				// person are left out, though every seeded child has a parent.
				DBTable parent = new DBTable("Person", new TableJoin[] { new TableJoin(0, new RelationPropertyMapping[] { new RelationPropertyMapping("ParentId", "Id") }, TableJoinType.InnerJoin) });
				PersistenceManager.AddProperty(new GenericDataPropertiesHolder(typeof(ChildWithParent),
					new PersistenceProperty(new DBDataSource(new DBTable[] { new DBTable("Child"), parent }), joinedFields)));
				// Set only after all mappings are added, so a throw partway leaves the flag false.
				Registered = true;
			}
		}

		public void Dispose()
		{
			// The server is stopped before the file it was opened on is deleted.
			l_Server.Dispose();
			File.Delete(l_File);
		}
	}
}
