// Stand-in for the maker's web framework (Applications.Web): the filter that signs a request in to the product. The product's
// sign-in is not rebuilt: the user, roles, privileges and teams come from the application's settings (appSettings
// "<prefix>.User", "<prefix>.Roles", "<prefix>.Privileges", "<prefix>.Teams", prefix "AlarmViewer" by default), and a
// request is refused (401) when no user is configured.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Framework.Interfaces.Security;
using Framework.Interfaces.Teams;

namespace Applications.Web.Mvc.Filters
{
    /// <summary>
    /// Makes the configured user the request's <see cref="UserAuthorization"/> (HttpContext.User), or refuses the request.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class PmeAuthorizeAttribute : AuthorizeAttribute
    {
        public const string DefaultSettingsPrefix = "AlarmViewer";

        private static readonly char[] ListSeparators = { ',' };

        private static string _settingsPrefix = DefaultSettingsPrefix;

        /// <summary>Gets or sets the start of the names of the settings read.</summary>
        public static string SettingsPrefix
        {
            get
            {
                return _settingsPrefix;
            }
            set
            {
                _settingsPrefix = string.IsNullOrWhiteSpace(value) ? DefaultSettingsPrefix : value;
            }
        }

        /// <summary>
        /// The authorization of the user that the settings configure, or <c>null</c> when none is configured:
        /// <list type="bullet">
        ///   <item><description>"AlarmViewer.User": a user name ("jdoe", an internal database user of that id and name) or a PME
        ///   identity ("internal:database:7:jdoe");</description></item>
        ///   <item><description>"AlarmViewer.Privileges": comma separated privileges ("AlarmViewer.AccessApplication,...");</description></item>
        ///   <item><description>"AlarmViewer.Roles": comma separated roles ("Administrator" makes the user an administrator);</description></item>
        ///   <item><description>"AlarmViewer.Teams": comma separated team ids, each optionally followed by "=" and the team's name.</description></item>
        /// </list>
        /// </summary>
        /// <exception cref="ConfigurationErrorsException">A team id is not a GUID, or the user is not a valid user name or PME identity.</exception>
        public static UserAuthorization GetConfiguredAuthorization()
        {
            string user = ReadSetting("User");
            if (string.IsNullOrWhiteSpace(user))
            {
                return null;
            }

            user = user.Trim();
            PmeIdentity identity;
            try
            {
                identity = PmeIdentity.IsValidString(user) ? new PmeIdentity(user) : PmeIdentity.FromInternalUser(user, user);
            }
            catch (ArgumentException error)
            {
                throw new ConfigurationErrorsException($"The setting {SettingsPrefix}.User ({user}) is neither a user name nor a PME identity.", error);
            }

            return new UserAuthorization
            {
                UserIdentity = new UserIdentity(identity) { IsAuthenticated = true },
                Privileges = ReadList("Privileges"),
                Roles = ReadList("Roles"),
                Teams = ReadList("Teams").Select(ParseTeam).ToList()
            };
        }

        protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
            if (httpContext == null)
            {
                throw new ArgumentNullException(nameof(httpContext));
            }

            var authorization = GetConfiguredAuthorization();
            if (authorization == null)
            {
                return false;
            }

            httpContext.User = authorization;
            return true;
        }

        protected override void HandleUnauthorizedRequest(AuthorizationContext filterContext)
        {
            filterContext.Result = ErrorResponseBuilder.GetErrorResponse(filterContext, "No user is signed in.",
                $"The application's setting {SettingsPrefix}.User names no user.", ErrorResponseBuilder.HttpUnauthorized);
        }

        private static string ReadSetting(string name)
        {
            return ConfigurationManager.AppSettings[SettingsPrefix + "." + name];
        }

        private static List<string> ReadList(string name)
        {
            string value = ReadSetting(name) ?? string.Empty;
            return value.Split(ListSeparators, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => v.Trim()).Where(v => v.Length > 0).Distinct(StringComparer.Ordinal).ToList();
        }

        private static Team ParseTeam(string text)
        {
            int equals = text.IndexOf('=');
            string idText = equals < 0 ? text : text.Substring(0, equals).Trim();
            string name = equals < 0 ? idText : text.Substring(equals + 1).Trim();
            if (!Guid.TryParse(idText, out Guid id))
            {
                throw new ConfigurationErrorsException($"The team id {idText} of the setting {SettingsPrefix}.Teams is not a GUID.");
            }
            return new Team(id, name);
        }
    }
}
