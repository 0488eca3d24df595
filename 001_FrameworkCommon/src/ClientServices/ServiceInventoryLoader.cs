/*
 * Loads the list of hosted services and stores it in the AppDomain data slot "ServiceRegistry",
 * where ServiceLocator reads it. If an endpoint address is configured in appSettings or the
 * product registry, the list comes from that web service, with retries governed by named retry
 * settings. Otherwise it comes from the IServiceInventory resolved from ObjectFactory. Each
 * successful load records the time through Interlocked operations so InventoryAge can be read
 * safely from any thread. TryLoad logs expected data-access, communication and module failures and
 * returns false.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using Framework.Common.Exceptions;
using Framework.Common.Factory;
using Framework.Common.ServiceModel;
using Framework.Interfaces.Inventory;
using ValreNex.Configuration;

namespace Framework.Common.ClientServices
{
	public static class ServiceInventoryLoader
	{
		public const string ServiceInventoryEndpointKey = "ServiceInventoryEndpoint";
		private const string SERVICE_INVENTORY_LOAD_RETRY_KEY = "ServiceInventoryLoader.RetrySettings";

		/// <summary>
		/// Set at type initialization rather than at the first load, so InventoryAge counts from
		/// that moment even before anything has been loaded.
		/// </summary>
		private static long _lastInventoryUpdateTicks = DateTime.UtcNow.Ticks;

		public static DateTime LastUpdate
		{
			// Interlocked.Read keeps the 64-bit read atomic in a 32-bit process.
			get { return new DateTime(Interlocked.Read(ref _lastInventoryUpdateTicks), DateTimeKind.Utc); }
		}

		public static TimeSpan InventoryAge
		{
			get { return DateTime.UtcNow - LastUpdate; }
		}

		public static void Load()
		{
			Load(AppDomain.CurrentDomain);
		}

		public static bool TryLoad()
		{
			return TryLoad(AppDomain.CurrentDomain);
		}

		public static bool TryLoad(AppDomain appDomain)
		{
			if (appDomain == null) throw new ArgumentNullException("appDomain");
			try
			{
				Load(appDomain);
				return true;
			}
			catch (SqlException ex)
			{
				Trace.WriteLine("Could not load the service inventory from database: " + ex.Message);
			}
			catch (CommunicationException ex)
			{
				Trace.WriteLine("Could not load the service inventory from web service: " + ex.Message);
			}
			catch (ModuleException ex)
			{
				Trace.WriteLine("Could not load the service inventory: " + ex.Message);
			}
			catch (Exception ex)
			{
				// Any other exception is wrapped in a ModuleException and rethrown instead of
				// being reported as false.
				throw new ModuleException("Could not load the service inventory: " + ex.Message, ex) {Source = typeof(ServiceInventoryLoader).Name};
			}
			return false;
		}

		public static bool IsLoaded()
		{
			return IsLoaded(AppDomain.CurrentDomain);
		}

		public static bool IsLoaded(AppDomain appDomain)
		{
			if (appDomain == null) throw new ArgumentNullException("appDomain");
			var serviceRegistry = appDomain.GetData("ServiceRegistry");
			return serviceRegistry != null;
		}

		public static void Load(AppDomain appDomain)
		{
			if (appDomain == null) throw new ArgumentNullException("appDomain");
			HostedService[] inventory;
			var serviceInventoryAddress = GetServiceInventoryAddress();
			if (string.IsNullOrWhiteSpace(serviceInventoryAddress))
			{
				inventory = GetInventoryFromDatabase();
			}
			else
			{
				inventory = GetInventoryFromWebServiceWithRetry(serviceInventoryAddress);
			}

			// The timestamp is updated only after the inventory has been stored, so a failed load
			// leaves the previous age in place.
			EmbedInventoryInAppDomain(inventory, appDomain);

			SetServiceUpdateTimestamp();
		}

		private static void SetServiceUpdateTimestamp()
		{
			var now = DateTime.UtcNow.Ticks;
			Interlocked.Exchange(ref _lastInventoryUpdateTicks, now);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public static string GetServiceInventoryAddress()
		{
			var createRegistry = ConfigurationManager.AppSettings[ServiceInventoryEndpointKey];
			// appSettings takes precedence. The product registry is consulted only when the
			// setting is blank, and any registry failure yields an empty string, which sends Load
			// to the database.
			if (string.IsNullOrWhiteSpace(createRegistry))
			{
				try
				{
					createRegistry = new ProductRegistry().GetRegistryValue(null, ServiceInventoryEndpointKey, string.Empty);
				}
				catch (Exception)
				{
					createRegistry = string.Empty;
				}
			}
			return createRegistry;
		}

		private static HostedService[] GetInventoryFromDatabase()
		{
			return ObjectFactory.Resolve<IServiceInventory>().GetServicesInSystem();
		}

		private static HostedService[] GetInventoryFromWebServiceWithRetry(string endpointAddress)
		{
			var uponRetry = new Retry(GetRetrySettings());
			Func<string, HostedService[]> getInventoryFromWebService = GetInventoryFromWebService;
			return uponRetry.Execute(getInventoryFromWebService, endpointAddress);
		}

		private static RetrySettings GetRetrySettings()
		{
			// Fallback of 2 attempts with 5 seconds of sleep, used when the configured section or
			// the named entry is missing.
			var retrySettings = new RetrySettings {Name = SERVICE_INVENTORY_LOAD_RETRY_KEY, MaxRetryAttempts = 2, SleepTimeInSeconds = 5};
			try
			{
				retrySettings = RetrySettingsManager.TryGetRetrySettings(SERVICE_INVENTORY_LOAD_RETRY_KEY);
			}
			catch (ConfigurationErrorsException)
			{
				// Defaults will be used
			}

			return retrySettings;
		}

		private static HostedService[] GetInventoryFromWebService(string endpointAddress)
		{
			// The client is disposed as soon as the inventory array has been returned.
			using (var serviceInventoryEndpoint = new CommunicationClient<IServiceInventory>(GetHostedServiceFromUri(endpointAddress)))
			{
				return serviceInventoryEndpoint.Channel.GetServicesInSystem();
			}
		}

		private static HostedService GetHostedServiceFromUri(string uri)
		{
			var uriAssistant = new UriAssistant(new Uri(uri));
			return uriAssistant.ToHostedService();
		}

		private static void EmbedInventoryInAppDomain(HostedService[] inventory, AppDomain appDomain)
		{
			appDomain.SetData("ServiceRegistry", inventory);
		}
	}
}
