/*
 * Maps a property to a record-set column name and to the select text used to read it. The
 * two-argument constructor uses the property name as the record-set name. Alias returns the
 * record-set name only when p_UseAlias is true, and null otherwise.
 */
using DataHolder.Containers.Property;
using DataHolder.Exceptions;
using DataHolder.DataPersistence;

namespace DataHolder.DataPersistence.DBAProvider.Properties
{
	/// <summary>
	/// Class SimplePersistenceField
	/// </summary>
	public class SimplePersistenceField : APersistenceField
	{
		protected string l_RecordSetName;
		protected string l_SelectText;
		protected bool l_UseAlias = false;


		public SimplePersistenceField(string p_PropertyName, string p_RecordSetName, string p_SelectText)
			:
			base(p_PropertyName)
		{
			l_RecordSetName = p_RecordSetName;
			l_SelectText = p_SelectText;
		}

		public SimplePersistenceField(string p_PropertyName, string p_SelectText) : this(p_PropertyName, p_PropertyName, p_SelectText){}

		public SimplePersistenceField(string p_PropertyName, string p_RecordSetName, string p_SelectText, bool p_UseAlias)
			:
			this(p_PropertyName, p_RecordSetName, p_SelectText)
		{
			l_UseAlias = p_UseAlias;
		}


		public string SelectText
		{
			get { return l_SelectText; }
		}


		public override string RecordSetName
		{
			get 
			{ 
				return l_RecordSetName; 
			}
		}

		public override string Alias
		{
			get {
				// For example, a field built with ("Price", "P", text, true) has Alias "P"; built
				// with false, its Alias is null.
				if (l_UseAlias)
					return l_RecordSetName;
				else
					return null;
			}
		}

	}
}
