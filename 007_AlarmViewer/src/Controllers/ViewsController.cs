using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.UI;
using Applications.Web.Models;
using Applications.Web.Mvc;
using Applications.Web.Mvc.Filters;
using Framework.Interfaces.Configuration;

namespace Applications.Web.AlarmViewer.Controllers
{
	public class ViewsController : ConfigurationControllerBase
	{
		private const string LOCATION = "Alarm Views Service";
		private const string ViewsItemType = "Alarm Views";
		private const string UserViewItemIdentifier = "User Alarm View";
		private const string SystemViewsItemIdentifier = "System Alarm View";
		private const string Privilege_DeleteAny = "AlarmViewer.DeleteAny";
		private const string Privilege_EditAny = "AlarmViewer.EditAny";
		private const string Privilege_Own = "AlarmViewer.Own";

		public ViewsController() : base("Alarm Views Service") { }

        /// <summary>
        /// Gets all of the user and system views
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [PmeAuthorize]
		[CompressFilter]
		[Route(@"view/all")]
		public ActionResult GetAllViewItems()
        {
            // Only Key and Value are sent to the client.
            var items = GetPublicConfigurationItems(ViewsItemType, true).Select(i => new { i.Key, i.Value });
            return BigJson(items);
        }

        /// <summary>
        /// Retrieves all of the system views
        /// </summary>
		[HttpGet]
        [PmeAuthorize]
		[CompressFilter]
		[Route(@"view/system")]
		public ActionResult GetSystemViewItems()
        {
            var items = GetPublicConfigurationItems(ViewsItemType, SystemViewsItemIdentifier, false).Select(i => new { i.Key, i.Value });
            return BigJson(items);
        }

        /// <summary>
        /// Retrieves a specific user, or system view config item.
        /// </summary>
        /// <param name="id">the id of the view to retrieve</param>
        /// <returns></returns>
        [HttpGet]
        [PmeAuthorize]
		[CompressFilter]
		[Route(@"view/{id}")]
		public ActionResult GetViewItem(string id)
        {
            if (String.IsNullOrEmpty(id))
                throw new ArgumentNullException("id");

			// User views are searched before system views, so a user view with the same id shadows
			// a system view.
			var item = GetConfigurationItem(ViewsItemType, UserViewItemIdentifier, id);
            if (item == null)
            {
                item = GetConfigurationItem(ViewsItemType, SystemViewsItemIdentifier, id);
                if (item == null)
                    return GetNotFoundResponse("Invalid ID");
            }

            return BigJson(ConvertToClientItem(item));
        }

        /// <summary>
        /// Removes a view item
        /// </summary>
        /// <param name="ids">a comma seperated string of ids representing config items to delete.</param>
        /// <returns></returns>
        [HttpDelete]
        [PmeAuthorize]
		[CompressFilter]
		[Route(@"view/delete")]
		public ActionResult DeleteViewItem(string ids)
        {
            if (String.IsNullOrEmpty(ids))
                throw new ArgumentNullException("ids");

            // For example, "a,b" gives ["a", "b"]. Entries are not trimmed, and "a,,b" yields an
            // empty id that is simply not found.
            var decodedIds = (ids.IndexOf(',') >= 0) ? ids.Split(',') : new[] { ids };

            var configItemsFound = new List<ConfigurationItem>();
            foreach (var id in decodedIds)
            {
                // Only user views are looked up, so system view ids and unknown ids are skipped
                // without an error.
                var configItem = GetConfigurationItem(ViewsItemType, UserViewItemIdentifier, id);
                if (configItem == null)
                    continue;

                // Fails on the first item the caller neither owns nor may delete. Since nothing
                // has been removed yet, permissions are all-or-nothing for the whole list.
                if (!CheckCurrentUser(configItem.UserId) && !UserAuthorization.Privileges.Contains(Privilege_DeleteAny))
                {
					return GetAuthorizationFailedResponse("Alarm View State", id);
                }
                configItemsFound.Add(configItem);
            }
            // Removal starts only after every found item passed the check above.
            foreach (var item in configItemsFound)
            {
                //now that we've verified that the current user has access to delete all configuration items, remove them.
                RemoveClientConfigItemWithNoPermissionCheck(ConvertToClientItem(item));
            }

            return new EmptyResult();
        }

        /// <summary>
        /// Saves an alarm view
        /// </summary>
        /// <param name="config">the configuration item that represents the alarm view being saved.</param>
        /// <returns></returns>
        [HttpPost]
        [PmeAuthorize]
		[CompressFilter]
		[Route(@"view/save")]
		public ActionResult SaveViewItem(ConfigItem config)
        {
            if (config == null)
                throw new ArgumentNullException("config");

            // Overwritten so that a client can only ever save user views, whatever type it sent.
            config.ItemType = ViewsItemType;
		    config.Identifier = UserViewItemIdentifier;

            var isAuthorized = false;
            // An existing view is found by Key alone within the user views.
            var existing = GetConfigurationItem(config.ItemType, config.Identifier, config.Key);
		    // New views must belong to the caller, and the caller must be an administrator or hold
		    // the own privilege.
		    if (existing == null)
            {
                //the view has not been saved before.  Determine whether the current user has the privilege to create anything.
                //additionally, if the current user is not an administrator, ensure that the user is only saving their own.
                isAuthorized = CheckCurrentUser(config.UserId) && (IsCurrentUserAnAdministrator || UserAuthorization.Privileges.Contains(Privilege_Own));
            }
            else
            {
                // For an existing view the stored owner is checked, not the UserId sent in the
                // request. Holders of the edit-any privilege may save anyone's view.
                isAuthorized = CheckCurrentUser(existing.UserId) || UserAuthorization.Privileges.Contains(Privilege_EditAny);
            }

            if (!isAuthorized)
            {
                return GetAuthorizationFailedResponse("Alarm View State", config.Key);
            }

            return SaveClientConfigItem(config);
        }
	}
}
