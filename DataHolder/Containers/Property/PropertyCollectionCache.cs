using System;
using System.Collections.Generic;

namespace DataHolder.Containers.Property
{
    /// <summary>
    /// Cache which is reponsible for of Properties collection used for same GenericData type.
    /// </summary>
    public class PropertyCollectionCache
    {
        /// <summary>
        /// TypeDictionary where it is held the property collections
        /// </summary>
        protected Dictionary<Type, PropertyCollection> l_TypeDictionary = new Dictionary<System.Type, PropertyCollection>();
		
		public PropertyCollectionCache()
        {
        }

        /// <summary>
        /// Method which retrieves the property collection based on provided GenericData
        /// </summary>
        /// <param name="genent"></param>
        /// <returns></returns>
        public virtual PropertyCollection GetProperties(GenericData genent)
        {
            // The cache key is the runtime type, so a subclass gets its own entry, separate from
            // its base type.
            Type t = genent.GetType();

            try
            {
                // A missing key is handled through the exception instead of TryGetValue. The
                // Dictionary is not locked, so concurrent first lookups can race.
                return l_TypeDictionary[t];
            }
            catch (KeyNotFoundException)
            {
                PropertyCollection pc = genent.GetNewPropertyCollection();
                // The indexer overwrites on assignment, so building the same type twice does not
                // throw.
                l_TypeDictionary[t] = pc;
                return pc;
            }
        }

        /// <summary>
        /// Method which retrieves the property collection based on provided GenericData type
        /// </summary>
        /// <param name="GenricDataType"></param>
        /// <returns></returns>
        public virtual PropertyCollection GetProperties(Type GenricDataType)
        {
            try
            {
                return l_TypeDictionary[GenricDataType];
            }
            catch (KeyNotFoundException)
            {
                // The type must be a GenericData with a public parameterless constructor;
                // otherwise CreateInstance or the cast throws.
                GenericData gd = (GenericData)Activator.CreateInstance(GenricDataType);
                PropertyCollection pc = gd.GetNewPropertyCollection();

                l_TypeDictionary[GenricDataType] = pc;
                // The temporary instance is needed only to build the collection and is disposed
                // after the collection is cached.
                gd.Dispose();
                return pc;
            }
        }

    }
}
