namespace DraveDex.Cloud.Core.Registration
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Net;
	using System.Net.Http;
	using System.Text;
	using System.Threading.Tasks;
	using Configuration;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	/// <summary>
	/// Provides a class for registering sites with the cloud registration service.
	/// </summary>
	public class RegistrationHelper : IRegistrationClient
	{
		/// <summary>
		/// Log target shared by every message this helper writes.
		/// </summary>
		private const string TARGET = "Cloud Agent Registration";
		/// <summary>
		/// Static, so it records the most recent request from any instance. It is set before the
		/// POST is sent, so failed and timed-out attempts also update it.
		/// </summary>
		public static DateTime LastRegistrationRequestUtc { get; private set; } = DateTime.MinValue;
		/// <summary>
		/// One client shared by all instances. It is created on first use and never disposed here.
		/// </summary>
		private static HttpClient _httpClient;

		/// <summary>
		/// Gets the registration response from the server.
		/// </summary>
		/// <value>
		/// The response.
		/// </value>
		public RegistrationResponse Response { get; private set; }

		/// <summary>
		/// Gets the connection string associated with a successful registration.
		/// </summary>
		/// <value>
		/// The connection string.
		/// </value>
		public System.Security.SecureString ConnectionString { get; private set; }

		/// <summary>
		/// Gets the result of the registration attempt.
		/// </summary>
		/// <value>
		/// The result.
		/// </value>
		public RegistrationResult Result { get; private set; }

		/// <summary>
		/// Gets the error message for external inspection.
		/// </summary>
		/// <value>
		/// The error message.
		/// </value>
		public string ErrorMessage { get; private set; }

		/// <summary>
		/// Gets the error from an exceptional condition.
		/// </summary>
		/// <value>
		/// The error.
		/// </value>
		public Exception Error { get; private set; }

		/// <summary>
		/// Gets or sets the registration address.
		/// </summary>
		/// <value>
		/// The registration address.
		/// </value>
		public Uri RegistrationAddress { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="RegistrationHelper" /> class.
		/// </summary>
		public RegistrationHelper()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RegistrationHelper" /> class.
		/// </summary>
		/// <param name="registrationServiceAddress">The registration service address.</param>
		public RegistrationHelper(string registrationServiceAddress)
		{
			// A blank address is rejected here. A non-blank address that is not a valid absolute
			// URI makes the Uri constructor throw UriFormatException instead.
			if (string.IsNullOrWhiteSpace(registrationServiceAddress))
			{
				throw new ArgumentNullException("registrationServiceAddress");
			}

			this.RegistrationAddress = new Uri(registrationServiceAddress);
		}

		/// <summary>
		/// Registers the specified site with the remote registration service.
		/// </summary>
		/// <param name="registrationPayload">The device information.</param>
		/// <returns>
		/// A <see cref="RegistrationResult" /> value indicating the result of the registration.
		/// </returns>
		public async Task<RegistrationResult> RegisterAsync(RegistrationPayload registrationPayload)
		{
			if (this.RegistrationAddress == null)
			{
				throw new InvalidOperationException("Registration address must be set before registration.");
			}

			if (registrationPayload == null)
			{
				throw new ArgumentNullException("registrationPayload");
			}
			// Errors from the previous call are cleared below, but Result keeps its old value
			// until this call assigns one.
			var client = GetHttpClient();
			try
			{
				this.Error = null;
				this.ErrorMessage = null;
				var content = new StringContent(JsonConvert.SerializeObject(registrationPayload), Encoding.UTF8, "application/json");
				// Stamped before the await, so the time reflects when the request started rather
				// than when it finished.
				LastRegistrationRequestUtc = DateTime.UtcNow;
				var responseMessage = await client.PostAsync(this.RegistrationAddress, content);
				// Only 201 Created counts as accepted. Any other 2xx code falls through to the
				// failure handling.
				if (responseMessage.StatusCode == HttpStatusCode.Created)
				{
					// A body that is not valid JSON makes JToken.Parse throw. That exception
					// reaches the general catch and yields ServiceUnavailable.
					await this.ProcessSuccessfulRegistration(responseMessage);
					if (this.ConnectionString != null)
					{
						// Written only to the log. The response does not go back to the initiator of the request.
						CloudLog.WriteVerbose(TARGET, string.Format("CloudAgent successfully registered device: {0}.", registrationPayload.SiteId));
					}
					// May be Incomplete rather than Success when the server sent no connection
					// string.
					return this.Result;
				}

				this.ErrorMessage = await GetResponseMessageAsync(responseMessage);
				CloudLog.WriteVerbose(TARGET, string.Format("Registration for site {0} could not be completed: {1}", registrationPayload.SiteId, this.ErrorMessage));
				// These status codes are treated as permanent failures. The manager waits 1440
				// minutes before retrying after one of them.
				if (IsBadRequest(responseMessage.StatusCode))
				{
					return this.SetRegistrationResult(RegistrationResult.BadRequest);
				}
			}
			catch (HttpRequestException http)
			{
				this.Error = http;
				this.ErrorMessage = http.Message;
				// Uses the socket-level status when present, e.g. "Unable to connect
				// (ConnectFailure)", because it says more than the outer message.
				if (http.InnerException is WebException webException)
				{
					this.ErrorMessage = $"{webException.Message} ({webException.Status})";
				}
				CloudLog.WriteVerbose(TARGET, string.Format("Registration for site {0} could not be completed: {1}", registrationPayload.SiteId, this.ErrorMessage));
			}
			catch (Exception other)
			{
				this.Error = other;
				this.ErrorMessage = other.Message;
				CloudLog.WriteVerbose(TARGET, string.Format("Registration for site {0} could not be completed: {1}", registrationPayload.SiteId, other.Message));
			}

			// Status codes that are not in IsBadRequest, and all exceptions, are reported as
			// ServiceUnavailable.
			return this.SetRegistrationResult(RegistrationResult.ServiceUnavailable);
		}

		private static async Task<string> GetResponseMessageAsync(HttpResponseMessage response)
		{
			string detail;
			switch (response.StatusCode)
			{
				case HttpStatusCode.Conflict:
					detail = "Site already registered.";
					break;
				case HttpStatusCode.MethodNotAllowed:
					detail = "Invalid method.";
					break;
				case HttpStatusCode.Unauthorized:
				case HttpStatusCode.Forbidden:
					detail = "Site license already claimed.";
					break;
				case HttpStatusCode.NotFound:
					detail = "Endpoint is not valid.";
					break;
				case HttpStatusCode.NotAcceptable:
					detail = "Incorrect data format.";
					break;

				// Only a 400 reads the body, so the server's own validation text reaches the log.
				case HttpStatusCode.BadRequest:
					{
						detail = await ReadHttpResponseContent(response);
						break;
					}

				default:
					detail = "Unexpected response from server.";
					break;
			}

			// Example: a 409 gives "Conflict (Conflict): Site already registered."
			return $"{response.ReasonPhrase} ({response.StatusCode}): {detail}";
		}

		private static async Task<string> ReadHttpResponseContent(HttpResponseMessage response)
		{
			string content = null;
			try
			{
				// Read failures are swallowed here and replaced by the default text below.
				content = await response.Content.ReadAsStringAsync()
					.ConfigureAwait(false);
			}
			catch (Exception)
			{
			}

			if (string.IsNullOrWhiteSpace(content))
			{
				// This is expected on occasion, so rather than dealing with it everywhere, we override
				// defensively.
				content = "Incorrect or missing data.";
			}

			return content;
		}

		private RegistrationResult SetRegistrationResult(RegistrationResult result)
		{
			this.Result = result;
			return result;
		}

		/// <summary>
		/// Lazily created. The Accept header is added only once, when the client is built.
		/// </summary>
		private static HttpClient GetHttpClient()
		{
			if (_httpClient == null)
			{
				_httpClient = new HttpClient();
				_httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
			}

			return _httpClient;
		}

		private async Task ProcessSuccessfulRegistration(HttpResponseMessage responseMessage)
		{
			var output = await responseMessage.Content.ReadAsStringAsync();
			if (output != null)
			{
				// Stays Incomplete unless a non-blank connection string is found below.
				this.Result = RegistrationResult.Incomplete;
				var token = JToken.Parse(output);
				this.Response = token.ToObject<RegistrationResponse>();
				// Runs before the connection-string check, so settings, addresses and tokens are
				// saved even when the result is Incomplete.
				this.ApplyAgentSettings();

				if (!string.IsNullOrWhiteSpace(this.Response.ConnectionString))
				{
					this.ConnectionString = ToSecureString(this.Response.ConnectionString);
					this.Result = RegistrationResult.Success;
				}
			}
		}

		[SuppressMessage(
			"Microsoft.Design",
			"CA1031:DoNotCatchGeneralExceptionTypes")]
		private void ApplyAgentSettings()
		{
			if (this.Response == null)
			{
				return;
			}

			// Failures to save settings are never rethrown, so they cannot change the registration
			// result.
			try
			{
				CloudAgentSettings.SaveConfiguration(this.Response.Settings, this.Response.Addresses, this.Response.Tokens, "Registration Service");
			}
			catch (InvalidOperationException)
			{
				// This should happen from preview settings or unit tests only. It shouldn't happen in production.
			}
			catch (Exception other)
			{
				CloudLog.WriteInformation(TARGET, "Could not save all configuration received from registration service.", other);
			}
		}

		/// <summary>
		/// Must list the same codes that GetResponseMessageAsync gives specific text for. Any code
		/// added there needs adding here to get BadRequest handling.
		/// </summary>
		private static bool IsBadRequest(HttpStatusCode statusCode)
		{
			return statusCode == HttpStatusCode.BadRequest ||
				statusCode == HttpStatusCode.Unauthorized ||
				statusCode == HttpStatusCode.Forbidden ||
				statusCode == HttpStatusCode.NotFound ||
				statusCode == HttpStatusCode.MethodNotAllowed ||
				statusCode == HttpStatusCode.Conflict ||
				statusCode == HttpStatusCode.NotAcceptable;
		}

		[SuppressMessage(
			"Microsoft.Reliability",
			"CA2000:Dispose objects before losing scope")]
		private static System.Security.SecureString ToSecureString(string source)
		{
			if (string.IsNullOrWhiteSpace(source))
			{
				return null;
			}
			else
			{
				var output = new System.Security.SecureString();

				foreach (char c in source)
				{
					output.AppendChar(c);
				}

				return output;
			}
		}
	}
}
