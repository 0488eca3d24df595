using System.ServiceModel;
using Framework.Interfaces.Faults;

namespace Framework.Interfaces.Internationalization
{
    /// <summary>
    /// WCF service contract for interacting with the internationalization service
    /// </summary>
    [ServiceContract(Namespace = NamespaceInfo.NamespaceV1, Name = "InternationalizationService")]
    public interface IInternationalizationService
    {
        /// <summary>
        /// Get a list of the available langauges.
        /// </summary>
        /// <returns>The list of languages available.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        Language[] GetAvailableLanguages();

        /// <summary>
        /// Get a list of the available name display formats.
        /// </summary>
        /// <returns>The list of name display formats available.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        NameDisplayFormat[] GetAvailableNameDisplayFormats();

        /// <summary>
        /// Get the user's internationalization settings using also the default if no setting for the user are found.
        /// </summary>
        /// <param name="userId">The ID of the user to get the settings for.</param>
        /// <returns>The user's settings if any hav been defined.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        InternationalizationSettings GetUserSettings(string userId);

        /// <summary>
        /// Get the default internationalization settings .
        /// </summary>
        /// <returns>The default settings.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        InternationalizationSettings GetDefaultSettings();

        /// <summary>
        /// Get the user's language settings using also the default if no setting for the user are found.
        /// </summary>
        /// <param name="userId">The ID of the user to get the settings for.</param>
        /// <returns>The user's settings if any hav been defined.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        LanguageSettings GetUserLanguageSettings(string userId);

        /// <summary>
        /// Get the default language settings .
        /// </summary>
        /// <returns>The default settings.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        LanguageSettings GetDefaultLanguageSettings();

        /// <summary>
        /// Save the user's language settings.
        /// </summary>
        /// <param name="userId">The ID of the user to save the settings for.</param>
        /// <param name="languageSettings">The user's settings.</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void SaveUserLanguageSettings(string userId, LanguageSettings languageSettings);

        /// <summary>
        /// Save the default language settings.
        /// </summary>
        /// <param name="languageSettings">The default settings.</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void SaveDefaultLanguageSettings(LanguageSettings languageSettings);

        /// <summary>
        /// Get a list of the available regions.
        /// </summary>
        /// <returns>The list of available regions.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        Region[] GetAvailableRegions();

        /// <summary>
        /// Get the user's regional settings using also the default if no setting for the user are found.
        /// </summary>
        /// <param name="userId">The ID of the user to get the settings for.</param>
        /// <returns>The user's settings if any hav been defined.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        RegionalSettings GetUserRegionalSettings(string userId);

        /// <summary>
        /// Get the default regional settings .
        /// </summary>
        /// <returns>The default settings.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        RegionalSettings GetDefaultRegionalSettings();

        /// <summary>
        /// Save the user's regional settings.
        /// </summary>
        /// <param name="userId">The ID of the user to save the settings for.</param>
        /// <param name="regionalSettings">The user's settings.</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void SaveUserRegionalSettings(string userId, RegionalSettings regionalSettings);

        /// <summary>
        /// Save the default regional settings.
        /// </summary>
        /// <param name="regionalSettings">The default settings.</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void SaveDefaultRegionalSettings(RegionalSettings regionalSettings);

        /// <summary>
        /// Get all of the locale strings for a resource set.
        /// </summary>
        /// <param name="resourceSetName">The name of the resource set.</param>
        /// <param name="localeName">The name of the locale.</param>
        /// <returns>The values for the resource set and locale.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        LocalizedValueForResourceKey[] GetStringsForResourceSetAndLocale(string resourceSetName, string localeName);

        /// <summary>
        /// Get all the default locale strings for a resource set.
        /// </summary>
        /// <param name="resourceSetName">The name of the resource set.</param>
        /// <returns>The default values for the resource set.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        LocalizedValueForResourceKey[] GetDefaultStringsForResourceSet(string resourceSetName);

        /// <summary>
        /// Get all of the locale strings for a locale for all resource sets.
        /// </summary>
        /// <param name="localeName">The name of the locale.</param>
        /// <returns>The values for each resource set for the locale.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        LocalizedValuesForResourceSet[] GetStringsForLocale(string localeName);

        /// <summary>
        /// Get all the default locale strings for all resource sets.
        /// </summary>
        /// <returns>The values for each resource set.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        LocalizedValuesForResourceSet[] GetDefaultStrings();

        /// <summary>
        /// Get the unique names of every resource set in the service.
        /// </summary>
        /// <returns>The names of all resource sets in the service.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        string[] GetNamesForAllResourceSets();

        /// <summary>
        /// Get the unique names of every resource set in the service that has at least one
        /// resource with a value in the service.  A resource having a value indicates that
        /// at least one locale is configured with a value for the resource.
        /// </summary>
        /// <returns>The names of all resource sets in the service.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        string[] GetNamesForResourceSetsWithAssociatedResources();
    }
}
