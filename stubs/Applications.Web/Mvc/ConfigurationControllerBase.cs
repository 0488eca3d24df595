// Stand-in for the maker's web framework (Applications.Web): the base of controllers whose items (saved views and the like)
// are kept in the product's configuration store, the IConfigurationService that Framework.Common's ServiceFactory gives
// (a hosted service of the service inventory, else the implementation registered in the object factory).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Applications.Web.Models;
using Framework.Common.ClientServices;
using Framework.Interfaces.Configuration;
using Framework.Interfaces.Security;

namespace Applications.Web.Mvc
{
    public abstract class ConfigurationControllerBase : ServiceControllerBase
    {
        private ServiceFactory _serviceFactory;
        private IConfigurationService _configurationService;

        protected ConfigurationControllerBase(string serviceName)
            : base(serviceName)
        {
        }

        /// <summary>Gets the configuration store.</summary>
        protected IConfigurationService ConfigurationService
        {
            get
            {
                if (_configurationService == null)
                {
                    _serviceFactory = new ServiceFactory(ServiceName);
                    _configurationService = _serviceFactory.ResolveService<IConfigurationService>();
                }
                return _configurationService;
            }
        }

        /// <summary>Gets a value indicating whether the current user is an administrator (has the role "Administrator").</summary>
        protected bool IsCurrentUserAnAdministrator => UserAuthorization.IsAdministrator();

        /// <summary>
        /// The item of the type, identifier and key, or <c>null</c>.
        /// </summary>
        protected ConfigurationItem GetConfigurationItem(string itemType, string identifier, string key)
        {
            if (itemType == null || identifier == null || key == null)
            {
                return null;
            }
            return ConfigurationService.GetConfigurationsByItemTypeAndIdentifierAndKey(itemType, identifier, key);
        }

        /// <summary>
        /// The items of the type (every identifier) that the current user may see: those of no user and the current user's,
        /// and with <paramref name="includeAllUsers"/> also those of the other users.
        /// </summary>
        protected IEnumerable<ConfigItem> GetPublicConfigurationItems(string itemType, bool includeAllUsers)
        {
            if (itemType == null)
            {
                throw new ArgumentNullException(nameof(itemType));
            }
            return SelectPublicItems(ConfigurationService.GetConfigurationsByItemType(itemType), includeAllUsers);
        }

        /// <summary>
        /// The items of the type and identifier that the current user may see: those of no user and the current user's,
        /// and with <paramref name="includeAllUsers"/> also those of the other users.
        /// </summary>
        protected IEnumerable<ConfigItem> GetPublicConfigurationItems(string itemType, string identifier, bool includeAllUsers)
        {
            if (itemType == null)
            {
                throw new ArgumentNullException(nameof(itemType));
            }
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier));
            }
            return SelectPublicItems(ConfigurationService.GetConfigurationsByItemTypeAndIdentifier(itemType, identifier), includeAllUsers);
        }

        /// <summary>
        /// Whether <paramref name="userId"/> names the current user: as a PME identity ("internal:database:7:jdoe", compared
        /// by type, provider and id) or as a user name (compared ignoring case).
        /// </summary>
        protected bool CheckCurrentUser(string userId)
        {
            var identity = UserAuthorization == null || UserAuthorization.UserIdentity == null ? null : UserAuthorization.UserIdentity.PmeIdentity;
            if (string.IsNullOrWhiteSpace(userId) || identity == (PmeIdentity)null)
            {
                return false;
            }
            if (PmeIdentity.IsValidString(userId))
            {
                return PmeIdentity.AreEqual(userId, identity.Value);
            }
            return string.Equals(userId.Trim(), identity.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The response to a change of an item that the current user may not make (HTTP 403).
        /// </summary>
        protected ActionResult GetAuthorizationFailedResponse(string itemDescription, string id)
        {
            return ErrorResponseBuilder.GetAuthorizationFailedResponse(ControllerContext,
                $"The current user may not change the {itemDescription} \"{id}\".");
        }

        /// <summary>
        /// Saves the item (an item already saved keeps its user) and answers the saved item; an item without item type,
        /// identifier or key is refused (HTTP 400).
        /// </summary>
        protected ActionResult SaveClientConfigItem(ConfigItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            var configurationItem = ConvertToConfigurationItem(item);
            if (!configurationItem.IsValid())
            {
                return ErrorResponseBuilder.GetErrorResponse(ControllerContext, "The item cannot be saved.",
                    "An item needs an item type, an identifier and a key.", ErrorResponseBuilder.HttpBadRequest);
            }

            var existing = GetConfigurationItem(item.ItemType, item.Identifier, item.Key);
            if (existing != null)
            {
                configurationItem.UserId = existing.UserId;
            }
            ConfigurationService.SaveConfigurations(new[] { configurationItem });
            return BigJson(ConvertToClientItem(configurationItem));
        }

        /// <summary>
        /// Removes the item of the item's type, identifier and key, without checking that the current user may.
        /// </summary>
        protected void RemoveClientConfigItemWithNoPermissionCheck(ConfigItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            ConfigurationService.RemoveConfigurationByItemTypeAndIdentifierAndKey(item.ItemType, item.Identifier, item.Key);
        }

        protected static ConfigItem ConvertToClientItem(ConfigurationItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            return new ConfigItem
            {
                ItemType = item.ItemType,
                Identifier = item.Identifier,
                Key = item.Key,
                KeyDescription = item.KeyDescription,
                UserId = item.UserId,
                Value = item.Value
            };
        }

        protected static ConfigurationItem ConvertToConfigurationItem(ConfigItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            return new ConfigurationItem(item.Identifier, item.ItemType, item.Key, item.KeyDescription, item.UserId, item.Value);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _serviceFactory != null)
            {
                _serviceFactory.Dispose();
                _serviceFactory = null;
                _configurationService = null;
            }
            base.Dispose(disposing);
        }

        private IEnumerable<ConfigItem> SelectPublicItems(IEnumerable<ConfigurationItem> items, bool includeAllUsers)
        {
            return (items ?? Enumerable.Empty<ConfigurationItem>())
                .Where(i => i != null && (includeAllUsers || string.IsNullOrEmpty(i.UserId) || CheckCurrentUser(i.UserId)))
                .Select(ConvertToClientItem)
                .ToList();
        }
    }
}
