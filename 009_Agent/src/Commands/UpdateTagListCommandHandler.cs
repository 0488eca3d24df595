/*
 * Replaces the saved extraction tag list with the keys from the command. Each key becomes a
 * PmeExtractTag, and the list is saved through a PmeExtractionProfile that is disposed straight
 * afterwards. An OK response then reports how many tags were saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ValreNex.SystemLog;
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Transport;

namespace DraveDex.Cloud.Agent.Pme.Commands
{
    public class UpdateTagListCommandHandler : CommandHandlerBase<UpdateTagListCommand>
    {
        protected override CloudCommandResponse Process(UpdateTagListCommand command, ICloudDataSender sender)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            var tagList = new List<PmeExtractTag>();

            // Keys are not de-duplicated, so three keys with one repeat still give TagCount "3".
            // An empty key list passes an empty list to SaveExtractTags and reports "0".
            foreach (var tagKey in command.TagKeys)
            {
                var tag = new PmeExtractTag(tagKey);

                tagList.Add(tag);
            }

            using (var extractionProfile = new PmeExtractionProfile())
            {
                extractionProfile.SaveExtractTags(tagList);
            }

            Logger.WriteDiagnostic("Cloud Agent", $"Updated extraction profile with {tagList.Count} tags.");

            var response = new CloudCommandResponse(command)
            {
                Status = "OK"
            };
            response.Properties["TagCount"] = tagList.Count.ToString(CultureInfo.InvariantCulture);

            return response;
        }

    }
}
