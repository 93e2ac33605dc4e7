/*
 * Declares the shared enumerations for collection change events, view filtering, data state and
 * value versions, plus an internal callback taking a data object and a SerializationHelper; none
 * of these enums defines zero, so a default-initialized value matches no member.
 */
using System;

namespace DataHolder.Containers
{
    public enum GenericDataCollectionEventType
    {
     Added = 1,
     Modified = 2,
     Deleted = 3,
     SubCollectionModified =4,
     Clear = 5,
     Reset = 6
    }

    public enum GenericDataCollectionViewState
    {
        Current = 1,
        All = 2
    }

    public enum GenericDataState
    {
        Added = 1,
        Deleted = 2,
        Detached = 3,
        Modified = 4,
        Unchanged = 5
    }

    public enum GenericDataVersion
    {
        Current = 1,
        Original = 2,
        Intermediar = 3
    }

    //Delegates

    internal delegate void PreSerializatonActionDelegate(Object data, SerializationHelper srinfo);
}
