using System.ComponentModel;
using DataHolder.Containers.Property;

namespace DataHolder.Containers
{
    // delegate
    public delegate void SortChangedDelegate(GenericDataProperty property, ListSortDirection direction);

}
