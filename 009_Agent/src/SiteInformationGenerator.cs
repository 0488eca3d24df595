using Newtonsoft.Json.Linq;
using ValreNex.Configuration;
using ValreNex.Configuration.IONEnterprise;
using ValreNex.SystemLog;
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    /// Responsible for generating the site information based on the specified site identifier.
    /// </summary>
    public class SiteInformationGenerator
    {
        /// <summary>
        /// Gets or sets a value indicating whether tag details are included in site information upload.
        /// </summary>
        /// <value>True when details are included; otherwise false.</value>
        public bool IncludeTagDetails { get; set; } = !CoreExtensions.IsSettingActive("ExcludeSiteInfoTagDetails");

        readonly IProductInfo _productInfo;

        /// <summary>
        /// The Log Target
        /// </summary>
        private const string LOG_TARGET = "Site Information";

        /// <summary>
        /// Creates an instance of the <see cref="T:SiteInformationGenerator"/> class.
        /// </summary>
        public SiteInformationGenerator():this (new ProductInfo())
        {

        }
        /// <summary>
        /// Creates an instance of the <see cref="T:SiteInformationGenerator"/> class.
        /// </summary>
        /// <param name="productInfo">the product info interface</param>
        public SiteInformationGenerator(IProductInfo productInfo)
        {
            if (productInfo == null) throw new ArgumentNullException("productInfo");

            _productInfo = productInfo;
        }

        /// <summary>
        /// Gets the site information for cloud services.
        /// </summary>
        /// <returns>Site information.</returns>
        /// <remarks>
        /// This information is subsequently uploaded to the cloud site manager.
        /// </remarks>
        public SiteInformation GetSiteInformation()
        {
            var siteConfiguration = new AgentConfiguration();

            // Build out basic site information
            var info = new SiteInformation
            {
                Id = siteConfiguration.SiteIdentifier.UniqueKey,
                SiteUrn = siteConfiguration.SiteIdentifier.Value,
                Platform = _productInfo.Product,
                PlatformVersion = _productInfo.Version,
                Agent = siteConfiguration.AgentName,
                AgentVersion = GetFileVersion()
            };

            // get installation information properties
            var installInfo = new InstallationInformation();
            // add dictionary to Information Info properties - Site specific values go here.
            installInfo.Add(info.Properties);

            var database = new PmeDatabase();
            ((Dictionary<string, string>)info.Properties).Add("DataSourceSignature", database.GetDataSourceSignature());

            database.ReadSourceMeasurements((source, measurement) =>
            {
                var tag = new PmeExtractTag(source, measurement);

                var tagDetail = new SiteTag{Key = tag.Key};
                if (IncludeTagDetails)
                {
                    ((IDictionary<string, object>)tagDetail.Properties).Add("source", source);
                    ((IDictionary<string, object>)tagDetail.Properties).Add("measurement", measurement);
                }

                info.Tags.Add(tagDetail);
            });

            // Include source metadata
            var sourceMetadata = new JObject();
            foreach (var sourceInfo in SourceInfoReader.GetSourceInfo())
            {
                sourceMetadata[sourceInfo.SourceName] = JObject.FromObject(sourceInfo);
            }

            // Design metadata for the cloud service to interpret
            var metadata = new JObject(new JProperty("source", sourceMetadata));

            // Include measurement metadata
            var measurementMetadata = GetMeasurementMetadata();
            metadata.Add("measurement", measurementMetadata);

            info.SetTagMetadata(metadata);

            // return the site information
            return info;
        }

        /// <summary>
        /// Gets extended information about the measurements supported by the product.
        /// </summary>
        /// <returns>Dynamic reference to <seealso cref="JObject"/> containing the measurement metadata.</returns>
        /// <remarks>The GetMeasurementStandardNames() method may throw an exception, in which case the resulting object will be empty.
        /// This method will not indicate failure.</remarks>
        #if CODE_ANALYSIS
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")] // Only called on timer
        #endif
        private static JObject GetMeasurementMetadata()
        {
            try
            {
                var database = new PmeDatabase();
                var names = database.GetMeasurementStandardNames(true);

                var result = new JObject();
                foreach (var measurement in names)
                {
                    result.Add(measurement, new JObject());
                }
                return result;
            }
            catch (Exception e)
            {
                Logger.WriteDiagnostic(e, LOG_TARGET,
                    string.Format("Could not retrieve measurement metadata: {0}", e.Message));
                return new JObject();
            }
        }

        /// <summary>
        /// Gets the file version.
        /// </summary>
        /// <returns>the file version</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private string GetFileVersion()
        {
            try
            {
                string location = GetType().Assembly.Location;
                var versionInfo = FileVersionInfo.GetVersionInfo(location);
                return versionInfo.FileVersion;
            }
            catch (Exception exception)
            {
                Logger.WriteDiagnostic(exception, LOG_TARGET, "Could not determine agent version.");
                return "unknown";
            }
        }
    }
}
