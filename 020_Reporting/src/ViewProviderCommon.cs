using System;
using ValreNex.Configuration;
using ValreNex.Reporting.Common;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View.Factory;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Serialization;

namespace ValreNex.Reporting.View.Provider
{
  /// <summary>
  /// Shared helpers for view providers: typed deserialization of argument envelopes and lookup of
  /// measurement metadata.
  /// </summary>
  public static class Common
  {
    /// <summary>
    /// These re-export the ViewArgumentConstants values. C# const values are compiled into every
    /// referencing assembly, so a change to them only takes effect after those callers are rebuilt.
    /// </summary>
    public const string c_MultipleSourcesArgumentName = ViewArgumentConstants.SourceIdListArgumentName;
    public const string c_DateRangeArgumentName = ViewArgumentConstants.DateRangeArgumentName;
    /// <summary>
    /// Inspects an argument envelope, attempts to deserialize the contents into
    /// a SourceIdListArgument
    /// </summary>
    /// <param name="argument">The argument to inspect for SourceIdListArgument data.</param>
    /// <returns></returns>
    /// <exception cref="ArgumentDeserializationException">Thrown when the data stored
    /// in the envelope cannot be deserialized into a SourceIdListArgument.</exception>
    public static SourceIdListArgument DeserializeSourceIdsArgument(ArgumentEnvelope argument)
    {
      // The out parameter overwrites this instance. On failure the method throws, so it never
      // returns a default-constructed argument.
      var sourceIdListArgument = new SourceIdListArgument();

      if (!Serializer.TryDeserialize(argument.ArgumentData, out sourceIdListArgument))
      {
        throw new ArgumentDeserializationException(argument.ArgumentName,
                                                   typeof (SourceIdListArgument));
      }
      return sourceIdListArgument;
    }

    /// <summary>
    /// Same contract as DeserializeSourceIdsArgument. If the data does not deserialize, it throws
    /// ArgumentDeserializationException naming the envelope's argument.
    /// </summary>
    public static MeasurementIdListArgument DeserializeMeasurementIdsArgument(ArgumentEnvelope argument)
    {
      var result = new MeasurementIdListArgument();

      if (!Serializer.TryDeserialize(argument.ArgumentData, out result))
      {
        throw new ArgumentDeserializationException(argument.ArgumentName,
                                                   typeof(MeasurementIdListArgument));
      }
      return result;
    }

    /// <summary>
    /// Same contract as the other deserializers: it returns the parsed range or throws
    /// ArgumentDeserializationException.
    /// </summary>
    public static DateRangeArgument DeserializeDateRangeArgument(ArgumentEnvelope argument)
    {
      var dateRangeArgument = new DateRangeArgument();
      if (!Serializer.TryDeserialize(argument.ArgumentData, out dateRangeArgument))
      {
        throw new ArgumentDeserializationException(argument.ArgumentName,
                                                   typeof(DateRangeArgument));
      }
      return dateRangeArgument;
    }

    /// <summary>
    /// The factory is asked on every access. No serializer is cached in this class.
    /// </summary>
    public static IStringSerializer Serializer
    {
      get { return ViewSerializerFactory.GetStringSerializer(); }
    }

    /// <summary>
    /// Obsolete with error set to true, so any call fails to compile. It only forwards to the
    /// single-argument overload, which is itself a compile error to call.
    /// </summary>
    [Obsolete("Should use overload providing just the measurement control ID, the IdentityMappingCollection is redundant", true)]
    public static bool IsCumulativeMeasurement(IdentityMappingCollection measurementIdentities,
                                               string controlMeasurementId)
    {
      return IsCumulativeMeasurement(controlMeasurementId);
    }

    /// <summary>
    /// This method now uses the control ID of the measurement to determine whether a
    /// measurement is cumulative as opposed to the data store ID.  This matches the
    /// other places where this functionality is determined and allows for hierarchy
    /// control ids to be tested, as hierarchy measurements no longer have data
    /// store ids.
    /// </summary>
    /// <param name="controlMeasurementId">The control ID of the measurement, as configured in the
    /// device that this view manager instance is assisting with configuration.</param>
    /// <returns>true when <paramref name="controlMeasurementId"/> refers to a cumulative measurement.</returns>
    [Obsolete("The IsCumulativeMeasurement method on ViewProviderBase should be called instead. This method does not properly support Hierarchy data.", true)]
    public static bool IsCumulativeMeasurement(string controlMeasurementId)
    {
      // A null control ID is reported as not cumulative without querying the data access layer.
      if (controlMeasurementId == null)
      {
        return false;
      }
      bool result = false;
      MeasurementMetaData metaData = GetMeasurementMetadata(controlMeasurementId);
      if(metaData != null)
      {
        // A measurement counts as cumulative only when MeasurementCumulative is non-empty. Missing
        // metadata also gives false.
        result = !string.IsNullOrEmpty(metaData.MeasurementCumulative);
      }
    return result;
    }

    /// <summary>
    /// A new data access instance is requested from the factory on each call.
    /// IsCumulativeMeasurement treats a null result as not cumulative.
    /// </summary>
    public static MeasurementMetaData GetMeasurementMetadata(string controlMeasurementId)
    {
      PlatformDataAccess dataAccess = PlatformDataAccessFactory.GetInstance();
      MeasurementMetaData measurement = dataAccess.GetMeasurementMetaData(controlMeasurementId);
      return measurement;
    }
  }
}
