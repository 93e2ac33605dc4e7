/*
 * Lists the inner, left and right join kinds, numbered from 1.
 */
namespace DataHolder.DataPersistence.DBAProvider
{
    public enum TableJoinType
    {
        InnerJoin = 1,
        LeftJoin = 2,
        RightJoin = 3
    }
}
