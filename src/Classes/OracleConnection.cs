/*
 * Settings for reading values from an Oracle table, with format strings for the queries run
 * against it.
 */
namespace FieldUpdater.Classes
{
    public class OracleConnection
    {
        public OracleConnection() { }

        public string ColumnName { get; set; }
        public string ConnectionString { get; set; }
        public string TableName { get; set; }
        public string SourceColumn { get; set; } // Source column
        public string TargetColumns { get; set; } // Dest.Column1=Source.Column1;Dest.Column2=Source.Column2 etc.

        public const string TableSelect = "SELECT {0} FROM {1} WHERE {2}='{3}'";
        /// <summary>
        /// Here {0} is the table and {1} the column, which is the reverse of the placeholder order
        /// in TableSelect.
        /// </summary>
        public const string ValuesSelect = "SELECT DISTINCT {1} FROM {0} ORDER BY {1}";
    }
}
