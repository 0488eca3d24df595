/*
 * Maps each named provider to a fixed Guid id. Private string constants hold the text of each id,
 * and public static properties turn that text into Guid values. Most properties are
 * expression-bodied, so every read parses the constant again and returns a fresh Guid. Because
 * Guid is a value type compared by value, two reads still compare equal. UserAuthorizationProvider
 * is the only one built once, during type initialization. The class holds no mutable state.
 */
using System;


namespace Framework.Interfaces.ProviderEngine
{
    public static class ProviderDefinition
    {
        /// <summary>
        /// Each string is the lasting identity of one provider. Changing any character yields a
        /// different Guid, and every caller comparing against the old value would stop matching.
        /// The strings are private and reach callers only through the properties below.
        /// </summary>
        private const string PROVIDER_DATA_SERIES_CONTROL_DEVICES                               = "964A0204-82F4-463B-8CA5-60836EAEC5BD";
        private const string PROVIDER_DATA_SERIES_CONTROL_TOPICS                                = "60065507-0D2A-4324-9B21-F3ACA4E3EDAC";
        private const string PROVIDER_DEVICE_LIST                                               = "B8255140-973C-4E32-810D-D8C72C55C533";
        private const string PROVIDER_DEVICE_REALTIME_LIST                                      = "F5772192-4B0E-41CC-A783-2BF866916CCC";
        private const string PROVIDER_FILTERED_TOPIC_LIST_FOR_LOGICAL_DEVICE                    = "F569559A-6280-455C-BFD8-644AB495447B";
        private const string PROVIDER_TOPIC_LIST_DATA                                           = "10F32B43-68BA-4328-BF3B-9A1B06F4CC6D";
        private const string PROVIDER_TOPIC_LIST                                                = "0FE8EAE4-80A0-4D4F-BA67-3B95B883F71C";
        private const string PROVIDER_TRANSLATE_TOPICS                                          = "54AD83E2-DD44-441F-B6BE-EEFA3636F8CE";
        private const string PROVIDER_ALLOWABLE_VALUES_FOR_METADATA_NAME                        = "D4A226B0-DE0F-47A5-9D83-EB505277CA41";
        private const string PROVIDER_ALLOWABLE_VALUES_FOR_METADATA_NAME_AND_DEVICE             = "27849BB0-1CF6-41AC-BAC0-DD05EE479FD4";
        private const string PROVIDER_SERIES_COLLECTION_CULTURE_SENSITIVE                       = "26D613CF-5556-433C-AB70-97A514FD4CD8";
        private const string PROVIDER_SERIES_COLLECTION_REQUESTS                                = "06D793F1-B44E-42B1-B8D6-1764365A032C";
        private const string PROVIDER_REALTIME                                                  = "8332E03E-8A94-470A-8C79-E9E2A5FAEA7D";
        private const string PROVIDER_REALTIMEDEVICES                                           = "ED80641E-2480-4E74-B372-802F64F840E3";
        private const string PROVIDER_REALTIMEDATA                                              = "0ABDB5D9-ADB1-4E59-A45C-28BAABC6A08A";
        private const string PROVIDER_LOGICALDEVICES                                            = "DAC3206B-F798-44EF-AFE1-FD241527F739";
        private const string PROVIDER_WEBPAGE_SNAPSHOT                                          = "5EF6BB70-85D6-4E0E-9339-481B4CFED5FA";
        private const string PROVIDER_HIERARCHYFLATTABLE                                        = "D5BD8101-43C0-43F7-BC7E-2CEB2559856B";
        private const string PROVIDER_HIERARCHYVIEWNODEDATA                                     = "4C01F7FE-6ABB-4E19-A2DF-910697835111";
        private const string PROVIDER_HIERARCHYCONTEXTDATA                                      = "423919C9-49F9-4CE0-AACE-1D7176646688";
        private const string PROVIDER_EWS_EXPOSED_TOPICS                                        = "D66CC6C3-02F7-4939-BD05-DC50DF9A96C3";
        /// <summary>
        /// This constant has lowercase hex digits. Guid parsing ignores case, so it yields the same
        /// value as the uppercase spelling.
        /// </summary>
        private const string PROVIDER_EWS_EXPOSED_DEVICES                                       = "C124F1F9-4754-43be-B01C-F3F99FA277F5";
        private const string PROVIDER_EWS_DEVICES                                               = "71DED21C-636A-4A13-89D1-D8F0706E1B9B";
        private const string PROVIDER_EWS_LOGGED_TOPICS                                         = "B432D7F2-FEDE-4BEC-A711-6E91B3178359";
        private const string PROVIDER_EWS_REAL_TIME_DATA                                        = "F500E272-4789-48A5-902F-8810AABB23FE";
        private const string PROVIDER_EWS_TOPICS_FOR_TOPICIDS                                   = "2469F26F-9797-4999-84B8-7B6F752D6DA4";
        private const string PROVIDER_EWS_MEASUREMENT_FORMATS                                   = "9A645884-A684-4157-8253-CBDCB9D90C10";
        private const string PROVIDER_AUTH_USERAUTHORIZATION                                    = "4639A7CF-B17E-4EB8-8CF2-6E6E6B3207BF";



        /// <summary>
        /// new Guid(string) runs on every access. It throws FormatException if a constant is not in
        /// a valid Guid format, so a bad edit shows up only when the property is first read, not at
        /// compile time.
        /// </summary>
        public static Guid DataSeriesControlDeviceProvider => new Guid(PROVIDER_DATA_SERIES_CONTROL_DEVICES);

        public static Guid DataSeriesControlTopicProvider => new Guid(PROVIDER_DATA_SERIES_CONTROL_TOPICS);

        public static Guid DeviceListProvider => new Guid(PROVIDER_DEVICE_LIST);

        public static Guid DeviceRealTimeListProvider => new Guid(PROVIDER_DEVICE_REALTIME_LIST);

        public static Guid FilteredTopicListForLogicalDeviceProvider => new Guid(PROVIDER_FILTERED_TOPIC_LIST_FOR_LOGICAL_DEVICE);

        /// <summary>
        /// TopicListProvider and TopicListDataProvider read two different constants, so they are
        /// distinct ids despite their similar names.
        /// </summary>
        public static Guid TopicListProvider => new Guid(PROVIDER_TOPIC_LIST);
        public static Guid TopicListDataProvider => new Guid(PROVIDER_TOPIC_LIST_DATA);
        
        public static Guid TranslateTopicsProvider => new Guid(PROVIDER_TRANSLATE_TOPICS);

        public static Guid AllowableValuesForMetadataNameProvider => new Guid(PROVIDER_ALLOWABLE_VALUES_FOR_METADATA_NAME);

        public static Guid AllowableValuesForMetadataNameAndDeviceProvider => new Guid(PROVIDER_ALLOWABLE_VALUES_FOR_METADATA_NAME_AND_DEVICE);

        public static Guid SeriesCollectionCultureSensitiveProvider => new Guid(PROVIDER_SERIES_COLLECTION_CULTURE_SENSITIVE);

        public static Guid SeriesCollectionRequestsProvider => new Guid(PROVIDER_SERIES_COLLECTION_REQUESTS);

        public static Guid WebpageSnapshotProvider => new Guid(PROVIDER_WEBPAGE_SNAPSHOT);

        /// <summary>
        /// Property names do not follow one pattern: some end in Provider and some do not. Identify
        /// a property by the constant it reads.
        /// </summary>
        public static Guid RealTimeProvider => new Guid(PROVIDER_REALTIME);
        public static Guid RealTimeDataProvider => new Guid(PROVIDER_REALTIMEDATA);
        public static Guid RealTimeDevices => new Guid(PROVIDER_REALTIMEDEVICES);

        public static Guid LogicalDevices => new Guid(PROVIDER_LOGICALDEVICES);

        public static Guid HierarchyFlatTable => new Guid(PROVIDER_HIERARCHYFLATTABLE);
        public static Guid HierarchyViewNodeData => new Guid(PROVIDER_HIERARCHYVIEWNODEDATA);
        public static Guid HierarchyContextData => new Guid(PROVIDER_HIERARCHYCONTEXTDATA);

        /// <summary>
        /// These Get-prefixed members are properties that return ids, not operations that fetch
        /// anything. Each reads a PROVIDER_EWS_ constant.
        /// </summary>
        public static Guid GetExposedTopicsForLogicalDevice => new Guid(PROVIDER_EWS_EXPOSED_TOPICS);

        public static Guid GetExposedLogicalDevices => new Guid(PROVIDER_EWS_EXPOSED_DEVICES);

        public static Guid GetLogicalDevices => new Guid(PROVIDER_EWS_DEVICES);

        public static Guid GetLoggedTopics => new Guid(PROVIDER_EWS_LOGGED_TOPICS);

        public static Guid GetRealTimeData => new Guid(PROVIDER_EWS_REAL_TIME_DATA);

        public static Guid GetTopicForTopicIds => new Guid(PROVIDER_EWS_TOPICS_FOR_TOPICIDS);

        public static Guid GetMeasurementFormats => new Guid(PROVIDER_EWS_MEASUREMENT_FORMATS);

        /// <summary>
        /// This is the only id written inline rather than through a named constant, so searching
        /// the constant list will not find it.
        /// </summary>
        public static Guid LocalizeResources => new Guid("BEA34810-2516-4FC0-9D15-FF161B1F54B9");

        /// <summary>
        /// Unlike the others, this is a get-only auto-property with an initializer. Its Guid is
        /// parsed once during type initialization, and the same stored value is returned after
        /// that. A malformed string here would surface as a TypeInitializationException on first
        /// use of the class.
        /// </summary>
        public static Guid UserAuthorizationProvider { get; } = new Guid(PROVIDER_AUTH_USERAUTHORIZATION);
        
        
    }
}
