/*
 * Base for interval-data views: it reads four view arguments (sources, measurements, date range,
 * include duplicates) from envelopes into fields, resolves the source and measurement ids into
 * identity mappings on demand, and validates a result table against every source and measurement
 * pair that has a data store id. DeserializeViewArgument dispatches by argument name. The
 * SourceIdentities and MeasurementIdentities properties load their collections on first read under
 * m_Lock. The GetSourceIdentities and GetMeasurementIdentities overrides return the backing
 * fields, which stay null until those properties have been read, for example by GetExpectedPairs
 * during validation. ValidateDataTable reads m_DateRange, so the DateRange argument must have been
 * deserialized first.
 */
using System.Collections.Generic;
using System.Data;
using ValreNex.Data;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Reporting.View.Validation;
using ValreNex.Reporting.View.Platform;

namespace ValreNex.Reporting.View.Provider
{
    public abstract class IntervalDataViewProviderBase : ViewProviderBase
    {
        #region Fields

        /// <summary>
        /// Serializes the lazy loading of both identity collections, so concurrent first reads
        /// trigger only one lookup each.
        /// </summary>
        protected object m_Lock = new object();

        #endregion

        #region Fields

        protected ITableSchema m_TableSchema;
        protected SourceIdListArgument m_SourceIds;
        protected MeasurementIdListArgument m_MeasurementIds;
        protected DateRangeArgument m_DateRange;
        /// <summary>
        /// Stays false until an IncludeDuplicates argument is deserialized.
        /// </summary>
        protected bool m_IncludeDuplicates;
        private IdentityMappingCollection m_SourceIdentities;
        private IdentityMappingCollection m_MeasurementIdentities;

        #endregion

        #region Public Methods

        /// <summary>
        /// A null envelope and unknown argument names are ignored; a repeated name overwrites the
        /// field, so the last one wins.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            if (argument == null)
            {
                return;
            }

            switch (argument.ArgumentName)
            {
                case "MultipleSources":
                    this.DeserializeSourceIdsArgument(argument);
                    break;
                case "MultipleMeasurements":
                    this.DeserializeMeasurementIdsArgument(argument);
                    break;
                case "DateRange":
                    this.DeserializeDateRangeArgument(argument);
                    break;
                case "IncludeDuplicates":
                    this.DeserializeIncludeDuplicatesArgument(argument);
                    break;
                default:
                    break;
            }
        }



        /// <summary>
        /// Returns the names of the arguments used by this view.
        /// </summary>
        /// <returns>The names of the arguments used by this view.</returns>
        public override string[] GetArgumentNames()
        {
            var rtn = new string[]
            {
                "MultipleSources",
                "MultipleMeasurements",
                "DateRange",
                "IncludeDuplicates",
            };

            return rtn;
        }


        #endregion

        #region Protected Methods

        /// <summary>
        /// The returned value is the base result; the no-data and irregular-interval checks run
        /// only when it is true, and their return values do not change it.
        /// </summary>
        protected override bool ValidateDataTable(DataTable dataTable)
        {
            bool rtn = base.ValidateDataTable(dataTable);

            // Runs even when base validation fails, and reading the properties inside it loads
            // both identity collections.
            IList<Pair> expectedPairs = GetExpectedPairs();

            if (rtn)
            {
                CheckForNoData(dataTable, expectedPairs, dataTable.Columns.IndexOf("SourceId"), dataTable.Columns.IndexOf("MeasurementId"));
                CheckForIrregularIntervalData(dataTable, dataTable.Columns.IndexOf("TimestampUtc"), dataTable.Columns.IndexOf("SourceId"), dataTable.Columns.IndexOf("MeasurementId"), m_DateRange.StartDateUtc, m_DateRange.EndDateUtc);
            }
            
            // Runs whatever the validation result was, and needs m_DateRange to be set.
            base.CheckForDstTransition(m_DateRange);

            return rtn;
        }

        /// <summary>
        /// Returns the backing field directly, so this is null until SourceIdentities has been
        /// read.
        /// </summary>
        protected override IEnumerable<IIdentityMapping> GetSourceIdentities()
        {
            return this.m_SourceIdentities;
        }

        /// <summary>
        /// The null check happens inside the lock; the return after the lock reads the field that
        /// was set inside it.
        /// </summary>
        protected IdentityMappingCollection SourceIdentities
        {
            get
            {
                lock (m_Lock)
                {
                    if (this.m_SourceIdentities == null)
                    {
                        this.m_SourceIdentities = this.DataAccess.GetSourceIdentityMappingCollection(this.m_SourceIds);
                    }
                }
                return this.m_SourceIdentities;
            }
        }

        /// <summary>
        /// Like the source version, null until MeasurementIdentities has been read.
        /// </summary>
        protected override IEnumerable<IIdentityMapping> GetMeasurementIdentities()
        {
            return this.m_MeasurementIdentities;
        }

        protected IdentityMappingCollection MeasurementIdentities
        {
            get
            {
                lock (m_Lock)
                {
                    if (this.m_MeasurementIdentities == null)
                    {
                        this.m_MeasurementIdentities = this.DataAccess.GetMeasurementIdentityMappingCollection(this.m_MeasurementIds);
                    }
                }
                return this.m_MeasurementIdentities;
            }
        }


        /// <summary>
        /// A failed TryDeserialize throws, naming the argument and the type it was expected to
        /// hold.
        /// </summary>
        protected void DeserializeSourceIdsArgument(ArgumentEnvelope argument)
        {
            if (!this.Serializer.TryDeserialize<SourceIdListArgument>(argument.ArgumentData, out m_SourceIds))
            {
                throw new ArgumentDeserializationException("MultipleSources", typeof(SourceIdListArgument));
            }
        }

        protected void DeserializeMeasurementIdsArgument(ArgumentEnvelope argument)
        {
            if (!this.Serializer.TryDeserialize<MeasurementIdListArgument>(argument.ArgumentData, out m_MeasurementIds))
            {
                throw new ArgumentDeserializationException("MultipleMeasurements", typeof(MeasurementIdListArgument));
            }
        }

        protected void DeserializeDateRangeArgument(ArgumentEnvelope argument)
        {
            if (!this.Serializer.TryDeserialize<DateRangeArgument>(argument.ArgumentData, out m_DateRange))
            {
                throw new ArgumentDeserializationException("DateRange", typeof(DateRangeArgument));
            }
        }

        protected void DeserializeIncludeDuplicatesArgument(ArgumentEnvelope argument)
        {
            if (!this.Serializer.TryDeserialize<bool>(argument.ArgumentData, out m_IncludeDuplicates))
            {
                throw new ArgumentDeserializationException("IncludeDuplicates", typeof(string));
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Builds the cross product of sources and measurements, skipping any pair where either
        /// DataStoreId is null: 2 sources, one without an id, and 3 measurements give capacity 6
        /// but 3 pairs.
        /// </summary>
        protected IList<Pair> GetExpectedPairs()
        {
            List<Pair> rtn = new List<Pair>(this.SourceIdentities.Count * this.MeasurementIdentities.Count);

            foreach (var sourceIdentityMapping in this.SourceIdentities)
            {
                foreach (var measurementIdentityMapping in this.MeasurementIdentities)
                {
                    if ((sourceIdentityMapping.DataStoreId != null) && (measurementIdentityMapping.DataStoreId != null))
                    {
                        Pair pair = CreateSourceMeasurementPair(sourceIdentityMapping, measurementIdentityMapping);
                        rtn.Add(pair);
                    }
                }
            }

            return rtn;
        }

        #endregion
    }
}
