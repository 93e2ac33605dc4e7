/*
 * Enumerations for command lock hints, filter comparison operators and how filter sentences are
 * joined; each is numbered from 1, so zero matches no member.
 */
namespace DataHolder.DataPersistence
{
    public enum CommandLockType
    {
        Normal =1 ,
        Nolock = 2,
        Rowlock = 3
    }

    public enum FilterOperator
    {
        Custom = 1,
        In = 2,
        CaseSensitiveLike =3,
        CaseInsensitiveLike=4,
        Equal=5,
        GraterOrEqual=6,
        Grater=7,
        LessOrEqual=8,
        Less=9,
        IsNull=10,
        IsNotNull=11
    }


    public enum FilterSentenceOperator
    {        
        And =1,
        Or = 2
    }

}
