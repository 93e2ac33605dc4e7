/*
 * Names the two directions in which a master-detail relation is followed.
 */
namespace DataHolder.DataPersistence.DBAProvider
{
    public enum RelationDirection
    {
        MasterDetail = 1,
        DetailMaster =2
    }
}
