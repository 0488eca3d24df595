// Stand-in for the reporting platform's data layer (ValreNex.Data): table schemas made of column generators, and the tables
// they generate.
using System;
using System.Data;

namespace ValreNex.Data
{
    public interface ITableSchema
    {
        string TableName { get; }

        ColumnGenerator[] Columns { get; }
    }

    public abstract class TableSchemaBase : ITableSchema
    {
        public abstract string TableName { get; }

        public ColumnGenerator[] Columns => GetColumnList();

        /// <summary>The table's columns, in their order.</summary>
        protected abstract ColumnGenerator[] GetColumnList();
    }

    public static class TableGenerator
    {
        /// <summary>An empty table named and shaped as the schema says.</summary>
        public static DataTable CreateNewTable(ITableSchema schema)
        {
            var table = new DataTable(schema.TableName);
            foreach (var column in schema.Columns)
            {
                table.Columns.Add(column.Generate());
            }
            return table;
        }
    }

    /// <summary>Makes one column of a table: its name and type (object when none is given).</summary>
    public class ColumnGenerator
    {
        public ColumnGenerator(string name, Type columnType)
        {
            Name = name;
            ColumnType = columnType;
        }

        public ColumnGenerator(string name)
            : this(name, typeof(object))
        {
        }

        public string Name { get; }

        public Type ColumnType { get; }

        public DataColumn Generate() => new DataColumn(Name, ColumnType);
    }

    public class StringColumnGenerator : ColumnGenerator
    {
        public StringColumnGenerator(string name) : base(name, typeof(string)) { }
    }

    public class DateTimeColumnGenerator : ColumnGenerator
    {
        public DateTimeColumnGenerator(string name) : base(name, typeof(DateTime)) { }
    }

    public class FloatColumnGenerator : ColumnGenerator
    {
        public FloatColumnGenerator(string name) : base(name, typeof(float)) { }
    }

    public class DoubleColumnGenerator : ColumnGenerator
    {
        public DoubleColumnGenerator(string name) : base(name, typeof(double)) { }
    }

    /// <summary>A source's data store id (text, as identity mappings hold it).</summary>
    public class SourceIdColumnGenerator : ColumnGenerator
    {
        public SourceIdColumnGenerator(string name = "SourceId") : base(name, typeof(string)) { }
    }

    public class SourceNameColumnGenerator : StringColumnGenerator
    {
        public SourceNameColumnGenerator(string name = "SourceName") : base(name) { }
    }

    /// <summary>A measurement's id (an integer).</summary>
    public class MeasurementIdColumnGenerator : ColumnGenerator
    {
        public MeasurementIdColumnGenerator(string name = "MeasurementId") : base(name, typeof(int)) { }
    }

    public class MeasurementNameColumnGenerator : StringColumnGenerator
    {
        public MeasurementNameColumnGenerator(string name = "MeasurementName") : base(name) { }
    }

    public class TimestampUtcColumnGenerator : DateTimeColumnGenerator
    {
        public TimestampUtcColumnGenerator(string name = "TimestampUtc") : base(name) { }
    }

    public class TimestampServerColumnGenerator : DateTimeColumnGenerator
    {
        public TimestampServerColumnGenerator(string name = "TimestampServer") : base(name) { }
    }

    public class TimestampColumnGenerator : DateTimeColumnGenerator
    {
        public TimestampColumnGenerator(string name = "Timestamp") : base(name) { }
    }

    /// <summary>The columns of a hierarchy (tree) table and of a list of hierarchies, as the report controls read them.</summary>
    public static class HierarchyTableColumns
    {
        public const string BeadId = "BeadId";
        public const string ParentBeadId = "ParentBeadId";
        public const string ItemDisplayText = "ItemDisplayText";
        public const string ItemValue = "ItemValue";
        public const string HierarchyListId = "HierarchyListId";
        public const string HierarchyListDisplay = "HierarchyListDisplay";
        public const string HierarchyIsDefault = "HierarchyIsDefault";
        public const string HierarchyListName = "HierarchyListName";
    }
}
