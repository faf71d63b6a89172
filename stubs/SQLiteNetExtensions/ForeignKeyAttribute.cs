// Stand-in for the SQLiteNetExtensions package (not served): only the attribute the models use.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Marks an integer column as holding the primary key of another table. It is indexed, as the
    /// package does.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public Type ForeignType { get; private set; }

        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }
    }
}

namespace SQLiteNetExtensions.Extensions
{
    /// <summary>
    /// The namespace is imported by the data services; they use nothing from it.
    /// </summary>
    public static class ReadOperations
    {
    }
}
