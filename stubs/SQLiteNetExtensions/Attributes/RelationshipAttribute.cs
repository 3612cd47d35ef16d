// Stand-in for SQLiteNetExtensions (SQLiteNetExtensions.Attributes): the relationship attributes. Each
// derives from SQLite.IgnoreAttribute, so sqlite-net does not map the property as a column; the
// extension methods in SQLiteNetExtensions.Extensions read and write the related rows instead.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Base of the relationship attributes. CascadeOperations says which operations follow the
    /// relationship when the extension methods run recursively.
    /// </summary>
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    /// <summary>
    /// A list of rows of another table whose foreign key (marked with ForeignKey(typeof(owner)))
    /// points at this row.
    /// </summary>
    public class OneToManyAttribute : RelationshipAttribute
    {
    }

    /// <summary>
    /// The row of another table that this row's foreign key (marked with ForeignKey(typeof(target)))
    /// points at.
    /// </summary>
    public class ManyToOneAttribute : RelationshipAttribute
    {
    }

    /// <summary>
    /// One row of another table: through this row's foreign key to it if there is one, else through
    /// the other row's foreign key to this one.
    /// </summary>
    public class OneToOneAttribute : RelationshipAttribute
    {
    }

    /// <summary>
    /// A list of rows of another table linked through the rows of an intermediate table that holds a
    /// foreign key to each side.
    /// </summary>
    public class ManyToManyAttribute : RelationshipAttribute
    {
        public ManyToManyAttribute(Type intermediateType)
        {
            IntermediateType = intermediateType;
        }

        public Type IntermediateType { get; private set; }
    }

    /// <summary>
    /// An object kept as JSON text in another (string) property of the same row.
    /// </summary>
    public class TextBlobAttribute : RelationshipAttribute
    {
        public TextBlobAttribute(string textProperty)
        {
            TextProperty = textProperty;
        }

        public string TextProperty { get; private set; }
    }

    /// <summary>
    /// Marks a column that holds the primary key of a row of ForeignType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; private set; }
    }
}
