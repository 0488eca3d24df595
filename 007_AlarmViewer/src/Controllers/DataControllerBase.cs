/*
 * Narrows a device filter to the devices the current user's teams may access, for controllers
 * built on this base. SanitizeDeviceFilter uses team mode, the user's teams and the Global team to
 * decide whether to pass the filter through unchanged. Otherwise it asks the team service for the
 * Device resources the chosen teams have AccessTo and parses their text ids into longs. It then
 * either fills an empty selection with those devices or keeps only the selected devices that are
 * among them. One team service is resolved per call, passed to every helper, and disposed at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IonDataApi.Core.IonSources.Data.Filters;
using Framework.Common.Factory;
using Framework.Interfaces.Teams;


namespace Applications.Web.AlarmViewer.Controllers
{
	public abstract class DataControllerBase : Mvc.ServiceControllerBase
	{
		public DataControllerBase(string dataServiceName) : base(dataServiceName) { }

	    /// <summary>
	    /// Returns the input filter itself when team mode is off or a Global team is among the
	    /// teams in play; otherwise it returns a new filter. A non-null filterTeamIds narrows the
	    /// user's teams by intersection, and null means all of them. Example: user teams {A,
	    /// Global} with filterTeamIds {A} leave {A}, so the result is restricted to A's devices.
	    /// </summary>
	    protected DeviceFilter SanitizeDeviceFilter(DeviceFilter deviceFilter, IEnumerable<Guid> filterTeamIds)
	    {
            using (var teamService = GetTeamService())
            {
                if (!teamService.TeamModeEnabled)
                    return deviceFilter;

                // This yields null only when UserAuthorization or its Teams is null; null team
                // entries are skipped.
                var teamIds = UserAuthorization?.Teams?.Where(t => t != null).Select(t => t.Id);
                if (teamIds == null)
                    throw new InvalidOperationException("Could not retrieve the teams that the current user belongs to.");

                // Intersect is deferred, so each enumeration, first by ContainsGlobalTeamId and
                // then by the team service query, evaluates it again.
                var teamIdsToUse = (filterTeamIds == null) ? teamIds : teamIds.Intersect(filterTeamIds);
                if (ContainsGlobalTeamId(teamIdsToUse))
                    return deviceFilter;  // at least one of the teams is the Global team, so all devices are returned

                var sanitizedDeviceFilter = new DeviceFilter();
                var selectedDevices = deviceFilter?.SelectedDevices;
                // A null filter counts as having no selection, so it too is replaced by every
                // device the teams can reach.
                if ((selectedDevices == null) || (selectedDevices.Count == 0))
                {
                    // all devices are selected, but only because the Global team was not in the user's team list so add all team devices
                    AddAllDevicesAccessibleToTeams(teamService, teamIdsToUse, sanitizedDeviceFilter);
                }
                else
                {
                    //user selected devices in the selection control, so only return the ones that are part of the teams.
                    sanitizedDeviceFilter = RemoveDevicesNotAccessibleToTeams(teamService, teamIdsToUse, deviceFilter.SelectedDevices);
                }

                return sanitizedDeviceFilter;
            }
        }


        protected static List<SelectedDevice> GetAllDevicesForTeams(ITeamService teamService, IEnumerable<Guid> teamIds)
        {
            // Distinct compares text, so "7" and "07" both survive and both parse to device 7.
            var distinctDeviceIdsAsText = GetDistinctDeviceIdsAsText(teamService, teamIds);
            return GetSelectedDevices(distinctDeviceIdsAsText);
        }

        protected static ITeamService GetTeamService()
        {
	        var teamService = ObjectFactory.Resolve<ITeamService>();
            if (teamService == null)
                throw new InvalidOperationException("Could not retrieve the team service.");
            return teamService;
        }

        protected static bool ContainsGlobalTeamId(IEnumerable<Guid> teamIds)
        {
            if (teamIds == null)
                return false;
            // A null sequence counts as having no Global team.
            return teamIds.Any(t => t == TeamResource.GlobalTeamId);
        }

        private static DeviceFilter RemoveDevicesNotAccessibleToTeams(ITeamService teamService, IEnumerable<Guid> teamIds, IEnumerable<SelectedDevice> selectedDevices)
        {
            if (teamService == null)
                throw new ArgumentNullException(nameof(teamService));
            if (selectedDevices == null)
                throw new ArgumentNullException(nameof(selectedDevices));

            var sanitizedDeviceFilter = new DeviceFilter();
            var teamDevices = GetAllDevicesForTeams(teamService, teamIds);
            // Join keeps the caller's own SelectedDevice objects, in their order, whose Id matches
            // a team device. Example: selected {5, 9} with team devices {9} gives {9} and
            // NoValidTeamDevices false, while selected {5} gives an empty list and true.
            var filteredDevices = selectedDevices.Join(teamDevices, device => device.Id, teamDevice => teamDevice.Id,
                (device, teamDevice) => device).ToList();
            sanitizedDeviceFilter.SelectedDevices = filteredDevices;
            sanitizedDeviceFilter.NoValidTeamDevices = sanitizedDeviceFilter.SelectedDevices.Count == 0;

            return sanitizedDeviceFilter;
        }

        private static void AddAllDevicesAccessibleToTeams(ITeamService teamService, IEnumerable<Guid> teamIds, DeviceFilter sanitizedDeviceFilter)
        {
            if (teamService == null)
                throw new ArgumentNullException(nameof(teamService));
            if (sanitizedDeviceFilter == null)
                throw new ArgumentNullException(nameof(sanitizedDeviceFilter));

            var teamDevices = GetAllDevicesForTeams(teamService, teamIds);
            // AddRange needs the new filter's SelectedDevices list to exist already; when the
            // teams reach no devices, the list stays empty and NoValidTeamDevices becomes true.
            sanitizedDeviceFilter.SelectedDevices.AddRange(teamDevices);
            sanitizedDeviceFilter.NoValidTeamDevices = sanitizedDeviceFilter.SelectedDevices.Count == 0;
        }

        private static List<SelectedDevice> GetSelectedDevices(IEnumerable<string> deviceIdsToParse)
        {
            if (deviceIdsToParse == null)
                throw new ArgumentNullException(nameof(deviceIdsToParse));

            var deviceList = new List<SelectedDevice>();

            foreach (var deviceIdText in deviceIdsToParse)
            {
                // ignore any string that is not a valid id
                if (TryParseDeviceId(deviceIdText, out var deviceId))
                {
                    deviceList.Add(new SelectedDevice{Id = deviceId});
                }
            }

            return deviceList;
        }

        private static List<long> GetDevicesIds(IEnumerable<string> deviceIdsToParse, HashSet<long> processedDeviceIds)
        {
            if (deviceIdsToParse == null)
                throw new ArgumentNullException(nameof(deviceIdsToParse));
            if (processedDeviceIds == null)
                throw new ArgumentNullException(nameof(processedDeviceIds));

            var deviceIds = new List<long>();

            foreach (var deviceIdText in deviceIdsToParse)
            {
                // ignore any string that is not a valid id
                if (TryParseDeviceId(deviceIdText, out var deviceId))
                {
                    // ignore any id that was already parsed
                    if (!processedDeviceIds.Contains(deviceId))
                    {
                        deviceIds.Add(deviceId);
                        processedDeviceIds.Add(deviceId);
                    }
                }
            }

            return deviceIds;
        }

        private static bool TryParseDeviceId(string deviceIdToParse, out long deviceId)
        {
            // NumberStyles.None accepts plain digits only: "42" parses, while " 42", "-3", "+3",
            // "1,000" and anything above long.MaxValue fail, leaving deviceId 0.
            return long.TryParse(deviceIdToParse, NumberStyles.None, CultureInfo.InvariantCulture, out deviceId);
        }

        private static IEnumerable<string> GetDistinctDeviceIdsAsText(ITeamService teamService, IEnumerable<Guid> teamIds)
        {
            // Drops null resources and blank ids before taking distinct text; nothing runs until
            // GetSelectedDevices enumerates the result.
            return GetDevicesByTeams(teamService, teamIds)
                .Where(d => (d != null) && !String.IsNullOrWhiteSpace(d.Id))
                .Select(d => d.Id)
                .Distinct();
        }

        private static TeamResourceCollection GetDevicesByTeams(ITeamService teamService, IEnumerable<Guid> teamIds)
        {
            if (teamService == null)
                throw new ArgumentNullException(nameof(teamService));

            // Requests the Device resources linked to the given teams by the AccessTo
            // relationship.
            return teamService.GetResourcesForTeams(
                teamIds,
                CommonRelationshipType.AccessTo,
                CommonResourceType.Device);
        }
	}
}
