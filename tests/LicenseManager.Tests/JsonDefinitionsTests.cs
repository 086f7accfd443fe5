/*
 * Reads one gateway reply with JavaScriptSerializer as two definition types: JsonMessage takes the
 * returnmessage block and JsonTicketInformation takes the result block of the same JSON. The test
 * then checks scalar, nested list, empty and null values, and the mapping of container entries to
 * container kinds. A second, smaller reply checks the content string of JsonUpdate.
 */
using System.Web.Script.Serialization;
using SharedResources.JsonDefinitions;
using Xunit;

namespace LicenseManager.Tests
{
    public class JsonDefinitionsTests
    {
        [Fact]
        public void GatewayReplyFillsTicketInformation()
        {
            // The string carries both returnmessage and result so that it can feed both
            // deserializations. The third container type has only a cmactid and no name or
            // firmcode, and that is the entry expected to map to InvalidContainer.
            const string reply = "{\"returnmessage\":{\"returncode\":403046401,\"errortext\":\"refused\",\"internalerrorcode\":10312,\"internalerrortext\":\"no usage\",\"version\":\"1904\"}," +
                "\"result\":{\"ticketsAsString\":\"T1;T2\",\"tickets\":[{\"id\":\"T1\",\"tempblocked\":true,\"licenses\":[{\"id\":7,\"itemid\":\"20000_BOR\"," +
                "\"name\":\"DRAVOLIA Vissim Base\",\"cmcontainer\":\"\",\"activationdate\":null,\"actionactivate\":true,\"actionreplace\":false}]}]," +
                "\"cmcontainertypes\":[{\"name\":\"CmActLicense\",\"firmcode\":6000459,\"cmactid\":\"2001\"},{\"name\":\"Cloud\",\"cmactid\":\"3000\"},{\"cmactid\":\"x\"}]}}";
            var serializer = new JavaScriptSerializer();

            var status = serializer.Deserialize<JsonMessage>(reply).returnmessage;
            Assert.Equal(403046401, status.returncode);
            // internalerrorcode is compared with an unsigned literal while returncode is compared
            // with an int, which matches the numeric types the definitions are expected to use.
            Assert.Equal(10312u, status.internalerrorcode);
            Assert.Equal("no usage", status.internalerrortext);

            var result = serializer.Deserialize<JsonTicketInformation>(reply).result;
            // The ticket ids stay a single semicolon-separated string after deserialization, so
            // splitting "T1;T2" gives the two ids.
            Assert.Equal(new[] { "T1", "T2" }, result.ticketsAsString.Split(';'));
            var license = result.tickets[0].licenses[0];
            Assert.True(result.tickets[0].tempblocked);
            Assert.Equal(7, license.id);
            Assert.Equal("20000_BOR", license.itemid);
            // An empty JSON string is expected to stay empty rather than become null, while the
            // JSON null for activationdate stays null.
            Assert.Equal("", license.cmcontainer);
            Assert.Null(license.activationdate);
            Assert.True(license.ActionActivate);
            Assert.Equal(6000459u, result.cmcontainertypes[0].firmcode);
            // The three entries differ in name, firmcode and cmactid, and each is expected to give
            // a different kind through getCmContainerType.
            Assert.Equal(JsonCmContainerType.CmContainerType.CmActLicense, result.cmcontainertypes[0].getCmContainerType());
            Assert.Equal(JsonCmContainerType.CmContainerType.CmCloudContainer, result.cmcontainertypes[1].getCmContainerType());
            Assert.Equal(JsonCmContainerType.CmContainerType.InvalidContainer, result.cmcontainertypes[2].getCmContainerType());

            // The content value is expected back exactly as sent, with no decoding.
            Assert.Equal("UmFV", serializer.Deserialize<JsonUpdate>("{\"returnmessage\":{\"returncode\":0},\"result\":{\"content\":\"UmFV\"}}").result.content);
        }
    }
}
