/*
 * Static registry of GenericDataPropertiesHolder objects, keyed first by data type and then by a
 * holder name, with "Default" used when no name is given. InitPersistenceManager must run before
 * AddProperty or any lookup. GetAllProperties starts from one type and follows its loaded or saved
 * relations, collecting the holder of each related type under the same name.
 */
using System;
using System.Collections;
using DataHolder.Containers;
using DataHolder.Containers.Property;

namespace DataHolder.DataPersistence.DBAProvider
{
	public class PersistenceManager
	{
		/// <summary>
		/// Maps a Type to a Hashtable that maps holder name to holder.
		/// </summary>
		private static Hashtable GEProperties=null;
		
		public static void InitPersistenceManager(int nrOfEntities)
		{
			// The count is only the initial capacity; calling this again discards every registered
			// holder.
			GEProperties = new Hashtable(nrOfEntities);
		}
		
		public static GenericDataPropertiesHolder GetProperty (Type genericDataType)
		{
			return GetProperty(genericDataType,PersistenceManager.DefaultName);
		}

		public static GenericDataPropertiesHolder GetProperty (Type genericDataType, string PropertyName)
		{
			if (PropertyName==null)
				PropertyName=PersistenceManager.DefaultName;

			CheckProperties ();
			Hashtable DictProp = (Hashtable) GEProperties[genericDataType];
			
			if (DictProp==null)
				throw new Exception("The type" + genericDataType.ToString() +" has no DBA properties set!");
			
			GenericDataPropertiesHolder DBAHolder = (GenericDataPropertiesHolder)DictProp[PropertyName];
			
			// A missing type and a missing name produce the same exception.
			if (DBAHolder==null)
				throw new Exception("The type" + genericDataType.ToString() +" has no DBA properties set!");

			return DBAHolder;
		}
		
		public static GenericDataPropertiesHolder[] GetAllProperties ( Type genericDataType, string PropertiesIdentifier )
		{
			// Holders are returned in visit order, with the starting type first and each holder
			// listed once.
			ArrayList needProps = new ArrayList(2);
			GetAllProperties(genericDataType,PropertiesIdentifier,ref needProps);
			GenericDataPropertiesHolder[] r = new GenericDataPropertiesHolder[needProps.Count];
			needProps.CopyTo(r);
			needProps.Clear();
			return r;
		}

		private static void GetAllProperties ( Type genericDataType, string PropertyName, ref ArrayList needProps)
		{
			GenericDataPropertiesHolder geDpropAttrib = GetProperty(genericDataType,PropertyName);
			// Stops on a holder already collected, which ends cycles. For example, if A relates to
			// B and B back to A, A and B are added, and the second visit to A returns at once.
			if (needProps.Contains(geDpropAttrib))
				return;
			needProps.Add(geDpropAttrib);
			PropertyCollection pc = GenericData.TCollection.GetProperties(genericDataType);
			if (geDpropAttrib.TypeDataRelations!=null)
			{
				foreach (DataRelation dr in geDpropAttrib.TypeDataRelations)
				{
					if (dr.LoadWithMaster||dr.SaveWithMaster)
					{
						GenericDataProperty gdp = pc[dr.PropertyName];
						if (gdp == null) 
							throw new Exception("There is now property with name " + dr.PropertyName + " for type "+ genericDataType.ToString());
						Type tgeType = gdp.PropertyType;	
						// For a collection property, a throwaway instance is created only to read
						// its element type, then disposed.
						if (tgeType.IsSubclassOf(typeof(GenericDataCollection)))
						{
							GenericDataCollection gtmp = (GenericDataCollection)Activator.CreateInstance(tgeType);
							tgeType=gtmp.GenericDataType;
							gtmp.Dispose();
						}
						// Related types are looked up under the same holder name, so each one must
						// be registered under it or GetProperty throws.
						GetAllProperties(tgeType,PropertyName, ref needProps);
						gdp = null;
					}
				}
			}
		}
		
		public static string DefaultName 
		{
			get {return "Default";}
		}

		private static void CheckProperties()
		{
			if (GEProperties==null)
				throw new Exception ("DBA Properties are not ititialized ");
		}

		public static void AddProperty ( GenericDataPropertiesHolder Prop )
		{
			PersistenceManager.AddProperty(Prop,PersistenceManager.DefaultName);
		}

		public static void AddProperty ( GenericDataPropertiesHolder Prop, string PropHolderName )
		{
			// No initialization check is made here, so calling this before InitPersistenceManager
			// fails on the null table.
			Hashtable DictProp = (Hashtable) GEProperties[Prop.DataType];

			if (DictProp == null)
			{
				DictProp = new Hashtable ();
				GEProperties[Prop.DataType] = DictProp;
			}

			// Registering a second holder under the same type and name replaces the first.
			DictProp[PropHolderName]=Prop;
		}
	}
}
