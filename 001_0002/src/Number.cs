/*
 * Maps rows of the Number table to objects for LINQ to SQL, keyed by IDNumber.
 */
using System.Data.Linq.Mapping;

[Table(Name = "Number")]
public class Number
{
    private int _IDNumber;
    private int _digit;

    /// <summary>
    /// Storage lets the mapper fill _IDNumber directly, without calling the setter.
    /// </summary>
    [Column(IsPrimaryKey = true, Storage = "_IDNumber")]
    public int IDNumber
    {
        get
        {
            return _IDNumber;
        }
        set
        {
            _IDNumber = value;
        }
    }

    [Column(Storage = "_digit")]
    public int Digit
    {
        get
        {
            return _digit;
        }
        set
        {
            _digit = value;
        }
    }

    
}
