/*
 * Tests that Person records and collections survive round trips through XmlSerializer and
 * BinaryFormatter. NewPerson builds a record with a fixed birth time and score, one child per
 * label, and accepted changes. The XML tests check values, record state and nested children, both
 * alone and as members of Envelope written under a German culture. The binary tests check that
 * null value fields, the Added state and an open edit survive. They also check that a record
 * holding itself in its own Children can be written.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using DataHolder.Containers;
using Xunit;

namespace BackEnd.Tests
{
	/// <summary>
	/// A larger XML document holding a record and a collection as members.
	/// </summary>
	public class Envelope
	{
		public Person Owner;
		public PersonCollection People;
		public string Note;
	}

	public class SerializationTests
	{
		/// <summary>
		/// Children get ChildId 1, 2, … in label order. AcceptChanges leaves the record Unchanged,
		/// which the XML test expects to find after reading it back.
		/// </summary>
		internal static Person NewPerson(int id, string name, params string[] labels)
		{
			Person p = new Person();
			p["Id"] = id;
			p["Name"] = name;
			p["Born"] = new DateTime(1990, 5, 17, 8, 30, 0);
			p["Score"] = 12.5m;
			// Children is read from the record, not assigned, and cast to the type its
			// TypedProperty declares in Person.
			ChildCollection children = (ChildCollection)p["Children"];
			for (int i = 0; i < labels.Length; i++)
			{
				Child c = (Child)children.AddNew();
				c["ChildId"] = i + 1;
				c["Label"] = labels[i];
			}
			p.AcceptChanges();
			return p;
		}

		[Fact]
		public void XmlRoundTripKeepsValuesAndNestedCollection()
		{
			Person p = NewPerson(7, "Ann", "a", "b");
			XmlSerializer ser = new XmlSerializer(typeof(Person));
			StringWriter sw = new StringWriter();
			ser.Serialize(sw, p);

			Person back = (Person)ser.Deserialize(new StringReader(sw.ToString()));

			Assert.Equal(7, back["Id"]);
			Assert.Equal("Ann", back["Name"]);
			Assert.Equal(new DateTime(1990, 5, 17, 8, 30, 0), back["Born"]);
			Assert.Equal(12.5m, back["Score"]);
			Assert.Equal(GenericDataState.Unchanged, back.State);
			ChildCollection children = (ChildCollection)back["Children"];
			Assert.Equal(2, children.Count);
			Assert.Equal("b", children[1]["Label"]);
			Assert.Equal(2, children[1]["ChildId"]);
			// NewPerson never sets ParentId, so it must still be null after the round trip.
			Assert.True(children[0].IsNull("ParentId"));
		}

		[Fact]
		public void XmlKeepsFractionsAcrossCulturesAndMembersOfALargerDocument()
		{
			Person p = NewPerson(7, "Ann", "a");
			p["Born"] = new DateTime(1990, 5, 17, 8, 30, 0, 250);
			p["Score"] = 1234.5m;
			Envelope env = new Envelope { Owner = p, People = CollectionTests.Loaded("x", "y"), Note = "end" };
			XmlSerializer ser = new XmlSerializer(typeof(Envelope));
			StringWriter sw = new StringWriter();
			CultureInfo culture = CultureInfo.CurrentCulture;
			try
			{
				// de-DE writes a comma as the decimal separator. Serializing under it checks that
				// 1234.5 and the 250 ms fraction read back after the culture is restored.
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				ser.Serialize(sw, env);
			}
			finally
			{
				// Restored in finally so a failed Serialize does not leave the culture changed for
				// later tests.
				CultureInfo.CurrentCulture = culture;
			}

			Envelope back = (Envelope)ser.Deserialize(new StringReader(sw.ToString()));

			Assert.Equal(new DateTime(1990, 5, 17, 8, 30, 0, 250), back.Owner["Born"]);
			Assert.Equal(1234.5m, back.Owner["Score"]);
			Assert.Equal("a", ((ChildCollection)back.Owner["Children"])[0]["Label"]);
			Assert.Equal(new[] { "x", "y" }, new[] { back.People[0]["Name"], back.People[1]["Name"] });
			Assert.Equal("end", back.Note);
		}

		[Fact]
		public void BinaryRoundTripKeepsDBNullValueTypesAndAnOpenEdit()
		{
			PersonCollection coll = new PersonCollection();
			Person p = (Person)coll.AddNew();
			p["Name"] = "Ann";
			// EndEdit commits the new record without accepting it, so it stays Added. BeginEdit
			// then opens an edit that is still open when the collection is serialized.
			p.EndEdit();
			p.BeginEdit();
			BinaryFormatter bf = new BinaryFormatter();
			MemoryStream ms = new MemoryStream();
			bf.Serialize(ms, coll);
			ms.Position = 0;

			PersonCollection back = (PersonCollection)bf.Deserialize(ms);

			Assert.Single(back);
			Assert.Equal("Ann", back[0]["Name"]);
			// Id and Born are never set, so these value-type fields must come back null rather
			// than defaulted.
			Assert.True(back[0].IsNull("Id"));
			Assert.True(back[0].IsNull("Born"));
			Assert.Equal(GenericDataState.Added, back[0].State);
			Assert.True(back[0].InEdit);
			back[0]["Name"] = "Bob";
			// Cancelling the edit opened before serialization must restore the name held at
			// BeginEdit.
			back[0].CancelEdit();
			Assert.Equal("Ann", back[0]["Name"]);
		}

		[Fact]
		public void BinarySerializationOfARecordThatHoldsItself()
		{
			Person p = NewPerson(7, "Ann");
			((GenericDataCollection)p["Children"]).Add(p);
			new BinaryFormatter().Serialize(new MemoryStream(), p);
		}
	}
}
