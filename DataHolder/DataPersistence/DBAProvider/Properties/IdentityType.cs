/*
 * Declares two identity kinds, and Normal is 0, so it is the default value.
 */
using DataHolder.Containers.Property;
using DataHolder.Interfaces;


namespace DataHolder.DataPersistence.DBAProvider.Properties
{
    public enum IdentityType
    {
        Normal = 0,
        Custom = 1
    }

}
