using System;

namespace SharedResources.JsonDefinitions
{
    // Replies of the licence gateway, filled by JavaScriptSerializer (GatewayCall): public fields
    // named as the JSON keys, matched without regard to case; keys missing in a reply keep the default.

    /// <summary>
    /// The status part that every gateway reply carries.
    /// </summary>
    public class JsonMessage
    {
        public JsonReturnMessage returnmessage;
    }

    public class JsonReturnMessage
    {
        public int returncode;
        public string errortext;
        public uint internalerrorcode;
        public string internalerrortext;
        public string version;
    }

    /// <summary>
    /// Reply to a ticket lookup: the ticket ids of a customer (ticketsAsString, ';'-separated) or
    /// one ticket with its licences and the container types it may be bound to.
    /// </summary>
    public class JsonTicketInformation : JsonMessage
    {
        public JsonTicketResult result;
    }

    public class JsonTicketResult
    {
        public string ticketsAsString;
        public JsonTicket[] tickets;
        public JsonCmContainerType[] cmcontainertypes;
    }

    public class JsonTicket
    {
        public string id;
        public bool tempblocked;
        public JsonLicense[] licenses;
    }

    /// <summary>
    /// A licence of a ticket; cmcontainer holds the serial of the container it is bound to, or ""
    /// when unbound, and activationdate is null while not activated.
    /// </summary>
    public class JsonLicense
    {
        public int id;
        public string itemid;
        public string name;
        public string cmcontainer;
        public string activationdate;
        public bool ActionActivate;
        public bool ActionDeactivate;
        public bool ActionConfirm;
        public bool ActionAutoUpdate;
        public bool ActionReplace;
    }

    /// <summary>
    /// A container type a ticket may be bound to, or that a local container has.
    /// </summary>
    public class JsonCmContainerType
    {
        public enum CmContainerType
        {
            CmActLicense,
            CmCloudContainer,
            CmContainer,
            CmDongle,
            InvalidContainer,
        }

        public string name;
        public uint firmcode;
        public string cmactid;

        /// <summary>
        /// The type that name gives; other names go by the activation id range (1000-1999 dongle,
        /// 2000-2999 CmActLicense, 3000-3999 cloud, see Definitions), anything else is invalid.
        /// </summary>
        public CmContainerType getCmContainerType()
        {
            if (name != null && Enum.IsDefined(typeof(CmContainerType), name))
                return (CmContainerType)Enum.Parse(typeof(CmContainerType), name);
            int.TryParse(cmactid, out var actId);
            if (actId >= 1000 && actId < 2000)
                return CmContainerType.CmDongle;
            if (actId >= 2000 && actId < 3000)
                return CmContainerType.CmActLicense;
            if (actId >= 3000 && actId < 4000)
                return CmContainerType.CmCloudContainer;
            return CmContainerType.InvalidContainer;
        }
    }

    /// <summary>
    /// Reply to a licence update request; result.content is the update file in Base64.
    /// </summary>
    public class JsonUpdate : JsonMessage
    {
        public JsonUpdateResult result;
    }

    public class JsonUpdateResult
    {
        public string content;
    }

    /// <summary>
    /// Reply to the confirmation of an imported update; only its status is read.
    /// </summary>
    public class JsonConfirmation : JsonMessage
    {
    }
}
