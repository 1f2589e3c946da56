using System;

namespace GalreBex
{
    /// <summary>
    /// Marks a property as a column of its class's table; the column takes the property's name. The
    /// three parameter names all mark the primary key, as the model classes use each of them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class DBColumnSchema : Attribute
    {
        /// <summary>
        /// True for the one primary-key column of a table.
        /// </summary>
        public bool IsPrimaryKey { get; }

        public DBColumnSchema(bool primaryKey = false, bool isPrimaryKey = false, bool isPrimaryID = false)
        {
            IsPrimaryKey = primaryKey || isPrimaryKey || isPrimaryID;
        }
    }
}
