/*
 * Defines the table layout for the generator run information summary view: its table name and an
 * ordered list of typed columns. The public name constants match the column strings the summary
 * provider writes, so renaming one here needs the same change there. The column list covers
 * generator identity and nameplate fields, UTC and local start/stop times, serialized time
 * strings, and eleven boolean display flags.
 */
using System.Collections.Generic;
using System.Linq;
using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// The table schema definition for the generator run information summary provider.
    /// </summary>
    public class GeneratorRunInformationSummaryViewSchema : TableSchemaBase
    {
        /// <summary>
        /// Column names as public constants, so other code can refer to columns without repeating
        /// the strings.
        /// </summary>
        public const string GeneratorIDColumn = "GeneratorID";
        public const string GeneratorNameColumn = "GeneratorName";
        public const string NameplateRatingColumn = "NameplateRating";
        public const string NameplateUnitColumn = "NameplateUnit";
        public const string GeneratorStartColumn = "GeneratorStart";
        public const string GeneratorStopColumn = "GeneratorStop";
        public const string GeneratorStartLocalColumn = "GeneratorStartLocal";
        public const string GeneratorStopLocalColumn = "GeneratorStopLocal";
        public const string SerializedGeneratorStartColumn = "SerializedGeneratorStart";
        public const string SerializedGeneratorStopColumn = "SerializedGeneratorStop";
        /// <summary>
        /// These eleven boolean columns each hold a display flag copied from the summary argument,
        /// with the same value on every row.
        /// </summary>
        public const string ShowPassFailColumn = "ShowPassFail";
        public const string ShowLoadGraphColumn = "ShowLoadGraph";
        public const string ShowElectricalDetailsColumn = "ShowElectricalDetails";
        public const string ShowElectricalRollupColumn = "ShowElectricalRollup";
        public const string ShowEngineTempGraphColumn = "ShowEngineTempGraph";
        public const string ShowEngineTempDetailsColumn = "ShowEngineTempDetails";
        public const string ShowEngineTempRollupColumn = "ShowEngineTempRollup";
        public const string ShowExhaustGasTempGraphColumn = "ShowExhaustGasTempGraph";
        public const string ShowExhaustGasTempDetailsColumn = "ShowExhaustGasTempDetails";
        public const string ShowExhaustGasTempRollupColumn = "ShowExhaustGasTempRollup";
        public const string ShowEngineDetailsColumn = "ShowEngineDetails";

        /// <summary>
        /// Matches the summary provider's Name, so the schema and the provider refer to the same
        /// view.
        /// </summary>
        public override string TableName
        {
            get { return "ReportView_EPSS_GeneratorRunInformationSummary"; }
        }

        /// <summary>
        /// Defines the table columns, their data types, and their localizable messages
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            // Column order follows this list. The four time columns use DateTimeColumnGenerator,
            // and every other column is declared with an explicit CLR type. The list is converted
            // to the array the base class expects.
            return new List<ColumnGenerator>()
            {
                { new ColumnGenerator(GeneratorIDColumn, typeof(int)) },
                { new ColumnGenerator(GeneratorNameColumn, typeof(string)) },
                { new ColumnGenerator(NameplateRatingColumn, typeof(int)) },
                { new ColumnGenerator(NameplateUnitColumn, typeof(string)) },
                { new DateTimeColumnGenerator(GeneratorStartColumn) },
                { new DateTimeColumnGenerator(GeneratorStopColumn) },
                { new DateTimeColumnGenerator(GeneratorStartLocalColumn) },
                { new DateTimeColumnGenerator(GeneratorStopLocalColumn) },
                { new ColumnGenerator(SerializedGeneratorStartColumn, typeof(string)) },
                { new ColumnGenerator(SerializedGeneratorStopColumn, typeof(string)) },
                { new ColumnGenerator(ShowPassFailColumn, typeof(bool)) },
                { new ColumnGenerator(ShowLoadGraphColumn, typeof(bool)) },
                { new ColumnGenerator(ShowElectricalDetailsColumn, typeof(bool)) },
                { new ColumnGenerator(ShowElectricalRollupColumn, typeof(bool)) },
                { new ColumnGenerator(ShowEngineTempGraphColumn, typeof(bool)) },
                { new ColumnGenerator(ShowEngineTempDetailsColumn, typeof(bool)) },
                { new ColumnGenerator(ShowEngineTempRollupColumn, typeof(bool)) },
                { new ColumnGenerator(ShowExhaustGasTempGraphColumn, typeof(bool)) },
                { new ColumnGenerator(ShowExhaustGasTempDetailsColumn, typeof(bool)) },
                { new ColumnGenerator(ShowExhaustGasTempRollupColumn, typeof(bool)) },
                { new ColumnGenerator(ShowEngineDetailsColumn, typeof(bool)) }
            }.ToArray<ColumnGenerator>();
        }
    }
}
