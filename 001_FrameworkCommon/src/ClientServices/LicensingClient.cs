namespace Framework.Common.ClientServices
  {
  using System;
  using Diagnostic;
  using Factory;
  using Framework.Common.Serialization;
  using Interfaces.Diagnostic;

  /// <summary>
  /// This class provides the methods for interacting with the licensing providers.
  /// </summary>
  public static class LicensingClient
    {
    #region Constants

    private const string LOCATION = "LicensingClient";

    /// <summary>
    /// The provider Guid of LicenseProvider
    /// </summary>
    private const string LICENSING_PROVIDER_SINGLE_REQUEST_GUID = "FF12C7B8-B94E-486F-B572-0B137CE66E8C";

    /// <summary>
    /// The provider Guid of AggregatedLicenseProvider
    /// </summary>
    private const string LICENSING_PROVIDER_AGGREG_REQUEST_GUID = "FF12C7B8-B94E-486F-B572-0B137CE66E8D";

    /// <summary>
    /// The provider Guid of ReserveLicensesProvider
    /// </summary>
    private const string LICENSING_PROVIDER_RESERVE_LICENSES_GUID = "006DE0FB-C0E5-4C02-BA78-92ADC7E0CFE7";

    /// <summary>
    /// The provider GUID for ValidateDeviceLicensesProvider.
    /// </summary>
    private const string LICENSING_PROVIDER_VALIDATE_DEVICE_LICENSES_GUID = "1E65D86C-4967-462E-86E5-64206E8C09B5";

    #endregion Constants

    /// <summary>
    /// Queries the specified feature to determine if it is licensed and active.
    /// This call will request fresh data from the Licensing Service.
    /// </summary>
    /// <param name="featureKey">The feature key.</param>
    /// <returns><c>True</c> if the feature exists, is active and licensed; otherwise <c>false</c>.</returns>
    public static bool IsFeatureActive(string featureKey)
      {
      // Defaults to bypassing the cache, so every call asks the licensing service again. Provider
      // failures are thrown as ProviderRequestException rather than returned as false.
      return IsFeatureActive(featureKey, false);
      }

    /// <summary>
    /// Queries the specified feature to determine if it is licensed and active.
    /// </summary>
    /// <param name="featureKey">The feature key.</param>
    /// <param name="useCache">if set to <c>true</c> [use cache].</param>
    /// <returns><c>True</c> if the feature exists, is active and licensed; otherwise <c>false</c>.</returns>
    public static bool IsFeatureActive(string featureKey, bool useCache)
      {
      ILogger logger = ObjectFactory.Resolve<ILogger>();

      var helper = new ProviderEngineHelper<bool>(new Guid(LICENSING_PROVIDER_SINGLE_REQUEST_GUID));
      // GetData returns the deserialized bool and also stores it in helper.Result.
      var resultObtained = helper.GetData(new object[] { featureKey }, new[] { typeof(string) }, useCache, logger);

      // Both operands come from the same call, so this is true only when the provider answered
      // true.
      return resultObtained && helper.Result;
      }

    /// <summary>
    /// Queries the specified features to determine if they are licensed and active.
    /// This call will request fresh data from the Licensing Service.
    /// </summary>
    /// <param name="featureKeys">The feature keys.</param>
    /// <returns>Boolean representation of active state which corresponds to the feature keys requested.</returns>
    /// <exception cref="System.ArgumentException"/>
    /// <exception cref="System.Runtime.Serialization.SerializationException"/>
    public static System.Collections.Generic.IList<bool> AreFeaturesActive(System.Collections.Generic.IList<string> featureKeys)
      {
      return AreFeaturesActive(featureKeys, false);
      }

    /// <summary>
    /// Queries the specified features to determine if they are licensed and active.
    /// </summary>
    /// <param name="featureKeys">The feature keys.</param>
    /// <param name="useCache">if set to <c>true</c> [use cache].</param>
    /// <returns>Boolean representation of active state which corresponds to the feature keys requested.</returns>
    /// <exception cref="System.ArgumentException"/>
    /// <exception cref="System.Runtime.Serialization.SerializationException"/>
    public static System.Collections.Generic.IList<bool> AreFeaturesActive(System.Collections.Generic.IList<string> featureKeys, bool useCache)
      {
      // default return
      System.Collections.Generic.IList<bool> result = new bool[] { };

      // Null or empty input skips the provider call and returns an empty array, never null.
      if (featureKeys != null && featureKeys.Count > 0)
        {
        try
          {
          ILogger logger = ObjectFactory.Resolve<ILogger>();

          // The aggregated provider takes and returns JSON strings, so the helper is typed string
          // and the bool array is parsed here.
          var helper = new ProviderEngineHelper<string>(new Guid(LICENSING_PROVIDER_AGGREG_REQUEST_GUID));
          var converter = new JsonSerializer();

          // The whole key list travels as one JSON string argument, which is why there is a single
          // string type hint.
          var input = converter.Serialize(featureKeys);
          // A provider failure is swallowed and leaves the empty default result. Serialization
          // errors from this block reach the outer handler instead.
          try 
            {
            var resultObtained = helper.GetData(new object[] { input }, new[] { typeof(string) }, useCache, logger);
            result = converter.Deserialize<bool[]>(resultObtained);
            }
          catch (ProviderRequestException)
            {
            }
          }
        catch (System.Runtime.Serialization.SerializationException)
          {
          // Serialization errors are rethrown unchanged so callers see the documented
          // SerializationException with its original stack.
          throw;
          }
        }

      return result;
      }

    /// <summary>
    /// Pings the license provider, requesting licenses for the feature specified.
    /// </summary>
    /// <param name="featureKey">The feature key.</param>
    /// <param name="totalToReserve">The total to reserve.</param>
    /// <param name="refresh">if set to <c>true</c> [refresh].</param>
    /// <param name="queryAvailable">if set to <c>true</c> [query available].</param>
    /// <returns>Returns the total licenses.</returns>
    public static int ReserveLicenses(string featureKey, int totalToReserve, bool refresh, bool queryAvailable)
      {
      try
        {
        ILogger logger = ObjectFactory.Resolve<ILogger>();
        var helper = new ProviderEngineHelper<int>(new Guid(LICENSING_PROVIDER_RESERVE_LICENSES_GUID));

        // The cache is always off so each reservation reaches the provider. Values and type hints
        // must stay in the same order.
        return helper.GetData(
          new object[] { featureKey, totalToReserve, refresh, queryAvailable },
          new[] { typeof(string), typeof(int), typeof(bool), typeof(bool) },
          false,
          logger);
        }
      catch (ProviderRequestException)
        {
        // Provider failures pass through unwrapped, so they are not wrapped twice.
        throw;
        }
      catch (Exception ex)
        {
        // Any other failure, such as resolving the logger, is wrapped so callers need to handle
        // only ProviderRequestException.
        throw new ProviderRequestException("Failed to call provider engine.", ex);
        }
      }

    /// <summary>
    /// Pings the license provider, validating concurrency licences.
    /// </summary>
    public static string ValidateDeviceLicenses()
    {
      try
      {
        var logger = ObjectFactory.Resolve<ILogger>();
        var helper = new ProviderEngineHelper<string>(new Guid(LICENSING_PROVIDER_VALIDATE_DEVICE_LICENSES_GUID));

        // This provider takes no arguments, so both arrays are empty. The cache is bypassed on
        // every call.
        return helper.GetData(new object[] { }, new Type[] { }, false, logger);
      }
      catch (ProviderRequestException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new ProviderRequestException("Failed to call provider engine.", ex);
      }
    }
    }
  }
