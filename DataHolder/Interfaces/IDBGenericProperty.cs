/*
 * Contract for a property that carries a settable default value and a settable mandatory flag.
 */
using System;
using DataHolder.Containers.Property;

namespace DataHolder.Interfaces
{
    public interface IDBGenericProperty
    {
        System.Object PropertyDefaultValue { get; set;}
        bool Mandatory { get; set;}

    }
}
