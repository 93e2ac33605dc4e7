/*
 * Describes one named, typed field of a GenericData record: its default value, whether it is
 * mandatory, how its values are written to and read from XML, and how two values are ordered.
 * WriteXml emits one element for the field, optionally followed by elements for the original and
 * intermediar versions, and ReadXml consumes them in that same order. Text is written and parsed
 * in the invariant culture. Compare puts null and DBNull first and hands any other pair to a
 * per-type delegate, which is chosen again whenever PropertyType changes.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using DataHolder.DataPersistence;
using DataHolder.DataPersistence.DBAProvider;
using DataHolder.Interfaces;

namespace DataHolder.Containers.Property
{
	/// <summary>
	/// PropertyName:PropertyContentType(used for .Net Framework)
	/// Database: HasDatabaseMapping,DatabaseTypeOfField,NrOfBytes
	/// WebServices: Serializable,DeSerializable
	/// </summary>
	public sealed class Property:GenericDataProperty , IDBGenericProperty,IComparer
	{
		private string _PropertyName;
		private Type   _PropertyType;

		private object _PropertyDefaultValue=null;
		private bool   _Mandatory=false;
			
		private delegate int ComparerDelagate(object Value1, object Value2);
		/// <summary>
		/// Chosen by SetComparerDelegate from _PropertyType; Compare calls it only when neither
		/// value is null or DBNull.
		/// </summary>
		private ComparerDelagate Comparer=null;

		public Property(string Name,Type type)
		{
			_PropertyName = Name;
			_PropertyType = type;
			_Mandatory    = false;

			// Comparer is picked from the type given here, and again when PropertyType changes.
			SetComparerDelegate(); 
		}

		public Property(string Name,Type type,object DefaultValue):this(Name,type)
		{
			_PropertyDefaultValue = DefaultValue;
		}

		public Property(string Name,Type type,object DefaultValue,bool pMandatory):this(Name,type)
		{
			_PropertyDefaultValue = DefaultValue;
			_Mandatory			= pMandatory;
		} 

		public Property(string Name,Type type,object DefaultValue,bool pMandatory,IPropAttribute[] pAttributes):this(Name,type,DefaultValue,pMandatory)
		{
			locAttributes = pAttributes;
		}

		private void SetComparerDelegate()
		{
			// Returns early when a comparer is already set, which is why the PropertyType setter
			// clears Comparer before calling this.
			if(Comparer!=null) return;
					
			// sbyte shares the Int16 comparer and every unsigned type shares the UInt64 one, so
			// values widen without loss. float goes to the double comparer, and any type not
			// listed, such as string, falls back to CompareOther.
			if(_PropertyType==typeof(bool))		 Comparer = new ComparerDelagate(CompareBool    ); 
			else if(_PropertyType==typeof(sbyte)) Comparer = new ComparerDelagate(CompareInt16   );
			else if(_PropertyType==typeof(Int16)) Comparer = new ComparerDelagate(CompareInt16   );
			else if(_PropertyType==typeof(Int32)) Comparer = new ComparerDelagate(CompareInt32   ); 
			else if(_PropertyType==typeof(Int64)) Comparer = new ComparerDelagate(CompareInt64   ); 
			else if(_PropertyType==typeof(byte))  Comparer = new ComparerDelagate(CompareUInt    );
			else if(_PropertyType==typeof(UInt16))Comparer = new ComparerDelagate(CompareUInt    );
			else if(_PropertyType==typeof(UInt32))Comparer = new ComparerDelagate(CompareUInt    );
			else if(_PropertyType==typeof(UInt64))Comparer = new ComparerDelagate(CompareUInt    );
			else if(_PropertyType==typeof(decimal))Comparer = new ComparerDelagate(CompareDecimal);
			else if(_PropertyType==typeof(double)) Comparer = new ComparerDelagate(CompareDouble); 
			else if(_PropertyType==typeof(float))  Comparer = new ComparerDelagate(CompareDouble); 
			else if(_PropertyType==typeof(DateTime))Comparer = new ComparerDelagate(CompareDateTime);   
			else                                   Comparer = new ComparerDelagate(CompareOther);
		}

		
		public override string PropertyName
		{
			get
			{
				return _PropertyName;
			}
			set
			{
				_PropertyName = value;
			}
		}

		public override Type PropertyType
		{
			get
			{
				return _PropertyType;
			}
			set
			{
				_PropertyType = value;
				// Cleared so that SetComparerDelegate does not return early and the comparer
				// matches the new type.
				Comparer = null;
				SetComparerDelegate();
			}
		}

		#region IGenericProperty Members

		public override void PreSerializatonAction(object data, SerializationHelper srinfo)
		{

		}		
		#endregion

		#region IDBGenericProperty Members

		public  object PropertyDefaultValue
		{
			get
			{
				return _PropertyDefaultValue;
			}
			set
			{
				_PropertyDefaultValue = value;
			}
		}

		public  bool Mandatory
		{
			get
			{
				return _Mandatory;
			}
			set
			{
				_Mandatory = value;
			}
		}
		

		#endregion
		private void Validate()
		{
			
			if(_PropertyName==null || _PropertyName.Trim().Length==0)
			{
				throw new Exceptions.DataHolderPropertyException("Wrong Name"); 
			}

			if(_PropertyType==null)
			{
				throw new Exceptions.DataHolderPropertyException("Wrong Type"); 
			}
		} 

		/// <summary>
		/// Each value becomes an element named after the property, and a null or DBNull value is
		/// written as an empty element with attribute Null="1". When the flags are set, the
		/// original and intermediar versions follow as sibling elements, with the serialization
		/// identifiers as name prefixes.
		/// </summary>
		public override void WriteXml(System.Xml.XmlWriter writer,GenericData ge,int PropertyIndex,bool SerializeOriginalValues,bool SerializeIntermediarValues)
		{
			object currentValue=ge[PropertyIndex];
			
			writer.WriteStartElement(PropertyName);
			if (currentValue==null || currentValue==DBNull.Value)
				writer.WriteAttributeString("Null","1");
			else
				writer.WriteString(ToXmlText(currentValue));
			writer.WriteEndElement();

			if(SerializeOriginalValues)
			{
				writer.WriteStartElement(GenericData.OriginalValuesSerializationIdentifier+PropertyName);
				currentValue=ge[PropertyIndex,GenericDataVersion.Original];
				if (currentValue==null || currentValue==DBNull.Value)
					writer.WriteAttributeString("Null","1");
				else
					writer.WriteString(ToXmlText(currentValue));
				writer.WriteEndElement();
			}
			if(SerializeIntermediarValues)
			{
				writer.WriteStartElement(GenericData.IntermediarValuesSerializationIdentifier+PropertyName);
				currentValue=ge[PropertyIndex,GenericDataVersion.Intermediar];
				if (currentValue==null || currentValue==DBNull.Value)
					writer.WriteAttributeString("Null","1");
				else
					writer.WriteString(ToXmlText(currentValue));
				writer.WriteEndElement();
			}
		}
		/// <summary>
		/// Text in the invariant culture, and a DateTime with its fraction of a second (its Kind
		/// is not kept), so that ReadXml gets the same value back on any machine.
		/// </summary>
		private static string ToXmlText(object Value)
		{
			// A DateTime keeps seven fractional digits, which is its full tick precision. Other
			// values go through Convert.ToString in the invariant culture, so 1.5 is written with
			// a dot.
			if (Value is DateTime)
				return ((DateTime)Value).ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture);
			return Convert.ToString(Value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Expects the reader on the element that WriteXml wrote for this property, and ReadString
		/// takes its text. Empty text gives PropertyDefaultValue for a mandatory property and
		/// DBNull otherwise; the Null attribute is not read. Non-empty text is parsed by
		/// Convert.ChangeType, which throws when the text does not fit PropertyType.
		/// </summary>
		public override void ReadXml(System.Xml.XmlReader reader,GenericData ge,bool DeSerializeOriginalValues,bool DeSerializeIntermediarValues)
		{
			object currentValue=System.DBNull.Value;
			string val=reader.ReadString();
			if(val==null || val.Length==0)
			{
				if(Mandatory)
					currentValue=PropertyDefaultValue;
				else
					currentValue=System.DBNull.Value;
			}
			else
				currentValue=Convert.ChangeType(val,this.PropertyType,CultureInfo.InvariantCulture);
			// The slot is found by name in the record's own property list.
			int pos=ge.Properties.IndexOf(this.PropertyName);
			ge[pos]=currentValue;
			if(DeSerializeOriginalValues)
			{
				// Moves on to the next node. If that is not the original-value element,
				// currentValue still holds the value just read, and that value is stored as the
				// original.
				reader.Read();
				if(reader.IsStartElement(GenericData.OriginalValuesSerializationIdentifier+this.PropertyName))
				{
					val=reader.ReadString();
					if(val==null || val.Length==0)
					{
						if(Mandatory)
							currentValue=PropertyDefaultValue;
						else
							currentValue=System.DBNull.Value;
					}
					else
						currentValue=Convert.ChangeType(val,this.PropertyType,CultureInfo.InvariantCulture);
				}
				ge[pos,GenericDataVersion.Original] = currentValue;
			}
			if(DeSerializeIntermediarValues)
			{
				// Same steps for the intermediar version, which WriteXml writes after the original
				// one.
				reader.Read();
				if(reader.IsStartElement(GenericData.IntermediarValuesSerializationIdentifier+this.PropertyName))
				{
					val=reader.ReadString();
					if(val==null || val.Length==0)
					{
						if(Mandatory)
							currentValue=PropertyDefaultValue;
						else
							currentValue=System.DBNull.Value;
					}
					else
						currentValue=Convert.ChangeType(val,this.PropertyType,CultureInfo.InvariantCulture); 
				}
				ge[pos,GenericDataVersion.Intermediar]= currentValue;
			}
		}
		
		#region IComparer Members

		/// <summary>
		/// Null and DBNull sort first and count as equal to each other: Compare(null, 5) is -1, and
		/// Compare(DBNull.Value, null) is 0.
		/// </summary>
		public int Compare(object Value1, object Value2)
		{
			if (Value1 == DBNull.Value || Value1 == null)
			{
				if (Value2 == DBNull.Value  || Value2 == null) return 0;
				else return -1;
			}
			else
			{
				if (Value2 == DBNull.Value || Value2 == null) return 1;
				else return Comparer(Value1, Value2);
			}
		}

		private int CompareBool(object Value1, object Value2)
		{
			// Example: true against false gives 1 - 0 = 1.
			return Convert.ToInt32(Value1) - Convert.ToInt32(Value2);
		}
		private int CompareInt16(object Value1, object Value2)
		{
			// Both values fit in Int16, so their int difference cannot overflow: -32768 against
			// 32767 gives -65535.
			return Convert.ToInt16(Value1) - Convert.ToInt16(Value2); 
		}
		private int CompareInt32(object Value1, object Value2)
		{
			// CompareTo, not a subtraction, so far-apart values cannot wrap.
			return Convert.ToInt32(Value1).CompareTo(Convert.ToInt32(Value2)); 
		}
		private int CompareInt64(object Value1, object Value2)
		{
			return Convert.ToInt64(Value1).CompareTo(Convert.ToInt64(Value2)); 
		}
		private int CompareUInt(object Value1, object Value2)
		{
			return Convert.ToUInt64(Value1).CompareTo(Convert.ToUInt64(Value2)); 
		}
		private int CompareDecimal(object Value1, object Value2)
		{
			return Convert.ToDecimal(Value1).CompareTo(Convert.ToDecimal(Value2)); 
		}
		private int CompareDouble(object Value1, object Value2)
		{
			// Compared as double, so NaN, infinities and values beyond decimal's range do not throw.
			return Convert.ToDouble(Value1).CompareTo(Convert.ToDouble(Value2)); 
		}
		private int CompareDateTime(object Value1, object Value2)
		{
			// Both values must be DateTime, or the casts throw InvalidCastException.
			if((DateTime)Value1==(DateTime)Value2) return 0;
			if((DateTime)Value1>(DateTime)Value2) return 1;
			return -1;
		}
		/// <summary>
		/// Orders values by their string form. Characters are compared by UTF-16 code, and when one
		/// string is a prefix of the other the shorter one sorts first. Example: "ab" against "abc"
		/// matches for two characters and returns 2 - 3 = -1, while "b" against "abc" returns 1 at
		/// the first character. A result can be any length difference, not just -1 or 1.
		/// </summary>
		private int CompareOther(object Value1, object Value2)
		{
			string str1=Value1.ToString();
			string str2=Value2.ToString();
			int retVal=str1.Length-str2.Length;
			int minLength=str1.Length>str2.Length?str2.Length:str1.Length;
			// With an empty string the loop is skipped and the length difference decides: ""
			// against "xy" gives -2.
			if (minLength==0) return retVal;

			for(int i=0;i<minLength;i++) 
			{
				if(str1[i]>str2[i]) return 1;
				if(str1[i]<str2[i]) return -1;
			}
			return retVal;
		}

		#endregion
	}
}
