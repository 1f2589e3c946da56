using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace GalreBex
{
    /// <summary>
    /// Base of every table object: T is the class that carries [DBTableSchema]. The schema is taken
    /// from the registered tables, so the database must be initialized first. Nothing here is a
    /// public read/write member, because the tables are XML-serialized.
    /// </summary>
    public abstract class DBTable<T> where T : class
    {
        private readonly DBTableSchema Schema;

        protected DBTable()
        {
            Schema = Database.GetTableSchema(typeof(T));
        }

        [XmlIgnore]
        public string TableName => Schema.TableName;

        [XmlIgnore]
        public string PrimaryKey => Schema.PrimaryKey;

        /// <summary>
        /// All columns in table order, shared by every instance of the table.
        /// </summary>
        protected List<string> FieldNames => Schema.FieldNames;

        /// <summary>
        /// Names of unknown XML elements that have no column yet and may become one.
        /// </summary>
        protected IEnumerable<string> GetNewUnknownColumnNames(XmlElement[] unknownElements)
        {
            return unknownElements.Select(e => e.Name)
                .Where(name => DBTableSchema.IsSafeName(name) && !Schema.HasColumn(name))
                .Distinct()
                .ToList();
        }

        protected void AddColumns(IEnumerable<string> columnNames)
        {
            Schema.AddColumns(columnNames);
        }

        /// <summary>
        /// Adds a column for each unknown element the table lacks; existing columns are skipped.
        /// </summary>
        protected void AddColumns(XmlElement[] unknownElements)
        {
            Schema.AddColumns(GetNewUnknownColumnNames(unknownElements));
        }

        public void CreateIndex(string column, bool unique)
        {
            Schema.CreateIndex(column, unique);
        }
    }
}
