// Stand-in for SQLiteNetExtensions' relationship attributes. sqlite-net skips a property marked
// with an IgnoreAttribute, so the relationship lists never become columns; a foreign key stays
// an ordinary column.
using SQLite;

namespace SQLiteNetExtensions.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class ManyToManyAttribute : IgnoreAttribute
{
    public ManyToManyAttribute(Type intermediateType) => IntermediateType = intermediateType;

    /// <summary>The link table joining the two sides.</summary>
    public Type IntermediateType { get; }
}

[AttributeUsage(AttributeTargets.Property)]
public class ForeignKeyAttribute : Attribute
{
    public ForeignKeyAttribute(Type foreignType) => ForeignType = foreignType;

    public Type ForeignType { get; }
}
