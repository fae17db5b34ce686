/*
 * Destinations of a registered scanner, through IJobManager on the running service: the types come
 * from the Definitions beside the server, and each setting is moved into and out of its plug-in's
 * action and saved in the scanner's actions folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DcpServer;
using Xunit;

namespace Jobs.Tests
{
    [Collection("service")]
    public class DestinationTests
    {
        private readonly Service service;

        public DestinationTests(Service service)
        {
            this.service = service;
        }

        [Fact]
        public void FolderAndFtpDestinationsAreCreatedReadChangedAndDeleted()
        {
            DestinationDefinition[] types = service.Jobs.GetDestinationTypes();
            Assert.Equal(new[] { "FTP", "Folder", "Mail", "Print", "SharePoint" }, types.Select(t => t.Name).OrderBy(n => n, StringComparer.Ordinal));

            RoundTrip(types.Single(t => t.Name == "Folder").TypeId, "TargetFolder", "/tmp/scans", "/tmp/letters");
            RoundTrip(types.Single(t => t.Name == "FTP").TypeId, "DestinationUri", "ftp://127.0.0.1:2121/scans", "ftp://127.0.0.1:2121/letters");
        }

        private void RoundTrip(Guid typeId, string property, string value, string changed)
        {
            Guid sid = service.Scanner.Id;
            Dictionary<string, string> setting = service.Jobs.CreateDestinationSetting(sid, typeId);
            Guid id = new Guid(setting["Id"]);
            setting["Name"] = "dest " + typeId;
            setting[property] = value;
            service.Jobs.SaveDestinationSettings(sid, typeId, id, setting);
            Assert.Contains(id, service.Jobs.GetDestinations(sid, typeId));
            Assert.Equal(setting, service.Jobs.GetDestinationSettings(sid, typeId, id));

            setting[property] = changed;
            service.Jobs.SaveDestinationSettings(sid, typeId, id, setting);
            Assert.Equal(setting, service.Jobs.GetDestinationSettings(sid, typeId, id));

            // Settings without their Id are refused with a fault, and nothing of them is saved.
            Dictionary<string, string> withoutId = new Dictionary<string, string>(setting);
            withoutId.Remove("Id");
            withoutId[property] = value;
            Assert.Throws<System.ServiceModel.FaultException>(() => service.Jobs.SaveDestinationSettings(sid, typeId, id, withoutId));
            Assert.Equal(setting, service.Jobs.GetDestinationSettings(sid, typeId, id));

            service.Jobs.DeleteDestinationSetting(sid, typeId, id);
            Assert.DoesNotContain(id, service.Jobs.GetDestinations(sid, typeId));
        }
    }
}
