/*
 * Contract for an object that receives change notices from child data items and child collections,
 * and links to its own Parent.
 */
namespace DataHolder.Containers.ParentActions
{
    public interface IGenericDataParent
    {
        void GenericDataChildModified(GenericData ge, GEChangeEventArgs args);
        void GenericDataCollectionModified(GenericDataCollection gecoll, GECollectionChangeEventArgs args);

        IGenericDataParent Parent { get;set; }
    }
}
