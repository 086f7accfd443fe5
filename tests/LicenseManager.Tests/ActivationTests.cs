using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web.Script.Serialization;
using Gateway;
using SharedResources.JsonDefinitions;
using LicenseManager.GUI;
using Xunit;

namespace LicenseManager.Tests
{
    public class ActivationTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ActivationIntoANewSoftwareContainerEndsInTheGatewayRefusal()
        {
            // A ticket with one unbound licence whose binding is a software container, as the gateway describes it.
            var ticket = new JavaScriptSerializer().Deserialize<JsonTicketInformation>(
                "{\"returnmessage\":{\"returncode\":0},\"result\":{\"tickets\":[{\"id\":\"T1\",\"licenses\":[" +
                "{\"id\":7,\"itemid\":\"20000\",\"name\":\"DRAVOLIA Visum Base\",\"cmcontainer\":\"\",\"actionactivate\":true}]}]," +
                "\"cmcontainertypes\":[{\"name\":\"CmActLicense\",\"firmcode\":6000459,\"cmactid\":\"2001\"}]}}");
            var helper = new SortedTicketInformationHelper();
            helper.InsertTicket(new SortableJsonTicketInformation(ticket));
            var requests = new List<string>();
            int port = FreePort();
            using (new GatewayStandIn(port) { RequestLog = r => { lock (requests) requests.Add(r); } })
            {
                // The setting is static, so any later gateway call in this process also goes to
                // this port.
                EnterTicket.UrlServer = string.Format("http://127.0.0.1:{0}/", port);
                var para = new WibuWrapperParaObject(new ProductName("VISUM"), helper, new CmSerialHelper(""), "ENG")
                {
                    TicketsWithLicenseIDs = new List<Tuple<JsonTicketInformation, string>>(),
                    TicketMode = ActivationMode.LicenseActivation,
                    Ticket = "T1"
                };

                // As ActivationProgressDialog runs it for each ticket: prepare the single ticket, then activate.
                Assert.True(WibuFunctionsWrapper.PrepareActivateTicketsSingle(ref para));
                // The ticket's only licence has id 7 and an empty cmcontainer, so the prepared id
                // list is just "7".
                Assert.Equal("7", para.LicenseIdsStr);
                bool activated = true;
                // Activation shows a message box, so it runs inside ModalCloser.Run, and exactly
                // one entry is expected in what Run returns.
                var boxes = ModalCloser.Run(() => activated = WibuFunctionsWrapper.ActivateTickets(ref para));

                Assert.False(activated);
                Assert.Single(boxes);
                Assert.Contains(requests, r => r.StartsWith("POST /doGetLicenseInformationFile2.php firmcode=6000459&cmactid=2001&"));
                Assert.DoesNotContain(requests, r => r.Contains("doLicenseUpdate2.php"));
                Assert.Contains("InternalErrorCode: 10312", File.ReadAllText(para.Logger.LogPath));
            }
        }

        [Fact]
        public void BlacklistFromTheDownloadServerIsReadAndApplied()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ActivationTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Blacklist.xml"),
                "<Blacklist><MaintenanceMode>true</MaintenanceMode><BlockContainer>true</BlockContainer>" +
                "<Container><Serial><No>130-5</No><Firmcode>6000459</Firmcode><BlockContainer>true</BlockContainer></Serial></Container></Blacklist>");
            int port = FreePort();
            // Setting RequestLog to null turns off request logging for this test.
            using (new GatewayStandIn(port, folder) { RequestLog = null })
            {
                CmManager.BlacklistUrl = string.Format("http://127.0.0.1:{0}/blacklist/Blacklist.xml", port);
                var cmManager = new CmManager(null);
                Blacklist blacklist = cmManager.ReadBlacklistFromServer(null).Result;
                Assert.True(blacklist.MaintenanceMode);
                Assert.Equal("130-5", blacklist.Container.Single().No);

                // The CodeMeter stand-in holds no container, so none of this machine is blocked.
                cmManager.ProcessBlacklist(blacklist, out List<CmContainer> containerToBlock, new Logger("VISUM"));
                Assert.Empty(containerToBlock);
            }
            Directory.Delete(folder, true);
        }
    }
}
