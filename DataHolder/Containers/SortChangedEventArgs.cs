using System.ComponentModel;
using DataHolder.Containers.Property;

namespace DataHolder.Containers
{

}
