/*
 * Sends license requests as form-encoded HTTP POSTs to PHP endpoints under a configured server URL
 * and turns the JSON replies into typed results. Each public method only formats a query string
 * and picks an endpoint. CreateAndParseRequest appends the language, gateway mode and required
 * version. DoHttpRequest posts the query and maps the reply's returncode or transport failure to a
 * JsonReturnType, and the same reply text is then deserialized into the caller's type. Language
 * goes into every request and Comment into every license update, so set them before calling.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.Net;
using System.IO;

namespace LicenseManager
{
    public class GatewayCall
    {
        private string _urlConfirmLicenseUpdate = "doConfirmLicenseUpdate2.php";          // Please adapt to your server
        private string _urlGetLicenseInformationFile = "doGetLicenseInformationFile2.php";// Please adapt to your server
        private string _urlGetLicenseUpdateAgain = "doGetLicenseUpdateAgain2.php";        // Please adapt to your server
        private string _urlGetTicketInformation = "doGetTicketInformation2.php";          // Please adapt to your server
        private string _urlLicenseUpdate = "doLicenseUpdate2.php";                        // Please adapt to your server

        /// <summary>
        /// Prefix joined to each endpoint name by plain concatenation, so it must end with the path
        /// separator the server expects.
        /// </summary>
        private string _urlServer = "";
        /// <summary>
        /// Sent as the lang field with every request.
        /// </summary>
        private string _lang = "";
        /// <summary>
        /// Sent only with license update requests, as the comment field.
        /// </summary>
        private string _comment = "";
        /// <summary>
        /// Sent as requiredversion with every request.
        /// </summary>
        private string _requiredVersion = "1904"; // _procedureVersion on server side

        /// <summary>
        /// Endpoint used only by GetAllOtherTickets; unlike the others it includes a sub-path.
        /// </summary>
        private string _urlGetAllTickets = "DRAVOLIA/SAWGetAllTickets.php";        // Please adapt to your server
        

        public GatewayCall(string urlServer)
        {
            _urlServer = urlServer;
            _lang = "en"; // default language
            _comment = "";
        }

        ///////////////////////////////////////////////////////////////////////////
        // Properties
        ///////////////////////////////////////////////////////////////////////////
        #region Properties

        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        public string Language
        {
            get { return _lang; }
            set { _lang = value; }
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////////
        // Public functions
        ///////////////////////////////////////////////////////////////////////////
        public JsonReturnType GetAllOtherTickets(string ticket, out JsonTicketInformation ticketInformation,
            out JsonMessage nativeHttpRequestReturnValue)
        {
            // Same id query as GetTicketInformation, sent to the all-tickets endpoint instead.
            string query = string.Format("id={0}", ticket);
            return CreateAndParseRequest(_urlGetAllTickets, query, out ticketInformation, out nativeHttpRequestReturnValue);
        }

        public JsonReturnType GetTicketInformation(string ticket, out JsonTicketInformation ticketInformation,
            out JsonMessage nativeHttpRequestReturnValue)
        {
            string query = string.Format("id={0}", ticket);
            return CreateAndParseRequest(_urlGetTicketInformation, query, out ticketInformation, out nativeHttpRequestReturnValue);
        }

        /// <summary>
        /// Activation sends lcaction=get with empty cmserial and oldcmactserial; the sibling
        /// methods below differ only in these fields and in which values they leave empty.
        /// </summary>
        public JsonReturnType DoActivation(string ticket, uint firmCode, string context, string licensesIds, string cmActId, 
            out JsonUpdate getLicenses, out JsonMessage nativeHttpRequestReturnValue)
        {
            return DoLicenseUpdate(ticket, firmCode, context, licensesIds, cmActId, 
                "", "", "get", out getLicenses, out nativeHttpRequestReturnValue);
        }

        public JsonReturnType DoReactivation(string ticket, uint firmCode, string context, string licensesIds, string cmActId, 
            out JsonUpdate getLicenses, out JsonMessage nativeHttpRequestReturnValue)
        {
            return DoLicenseUpdate(ticket, firmCode, context, licensesIds, cmActId, 
                "", "", "reactivate", out getLicenses, out nativeHttpRequestReturnValue);
        }

        public JsonReturnType DoDeactivation(string ticket, uint firmCode, string context, string licensesIds, string cmActId, 
            string serial, out JsonUpdate getLicenses, out JsonMessage nativeHttpRequestReturnValue)
        {
            // Deactivation is the only action here that passes the container serial as cmserial.
            return DoLicenseUpdate(ticket, firmCode, context, licensesIds, cmActId, 
                serial, "", "deactivate", out getLicenses, out nativeHttpRequestReturnValue);
        }

        public JsonReturnType DoAutoUpdate(uint firmCode, string context, string cmActId, 
            out JsonUpdate getLicenses, out JsonMessage nativeHttpRequestReturnValue)
        {
            // Auto update has no ticket or license ids; the server gets only firm code, context
            // and cmactid.
            return DoLicenseUpdate("", firmCode, context, "", cmActId, 
                "", "", "autoupdate", out getLicenses, out nativeHttpRequestReturnValue);
        }

        public JsonReturnType DoContainerRestore(string ticket, uint firmCode, string context,
            string oldCmActSerial, out JsonUpdate getLicenses, out JsonMessage nativeHttpRequestReturnValue)
        {
            // Container restore sends the old serial as oldcmactserial and leaves license ids and
            // cmactid empty.
            return DoLicenseUpdate(ticket, firmCode, context, "", "", 
                "", oldCmActSerial, "containerrestore", out getLicenses, out nativeHttpRequestReturnValue);
        }

        public JsonReturnType ConfirmLicenseUpdate(string context, string ticket, string serial, 
            out JsonConfirmation confirmation, out JsonMessage nativeHttpRequestReturnValue)
        {
            // Confirms an update for the ticket and container serial; the context is inserted with
            // no escaping apart from the '+' replacement done later.
            string query = string.Format("id={0}&cmserial={1}&context={2}", ticket, serial, context);
            return CreateAndParseRequest(_urlConfirmLicenseUpdate, query, out confirmation, out nativeHttpRequestReturnValue);
        }

        public JsonReturnType GetLicenseInformationFile(uint firmCode, string cmActId, out JsonUpdate update, out JsonMessage nativeHttpRequestReturnValue)
        {
            string query = string.Format("firmcode={0}&cmactid={1}", firmCode, cmActId);
            return CreateAndParseRequest(_urlGetLicenseInformationFile, query, out update, out nativeHttpRequestReturnValue);
        }

        public JsonReturnType DoLicenseUpdateAgain(string ticket, string serial, out JsonUpdate update, out JsonMessage nativeHttpRequestReturnValue)
        {
            // Sends base64=0, whereas the single activation id variant below sends base64=1.
            string query = string.Format("id={0}&cmserial={1}&base64=0", ticket, serial);
            return CreateAndParseRequest(_urlGetLicenseUpdateAgain, query, out update, out nativeHttpRequestReturnValue);
        }
        
        public JsonReturnType DoLicenseUpdateAgainWithActivationIDs(string ticket, string serial, string activationids, out JsonUpdate update, out JsonMessage nativeHttpRequestReturnValue)
        {
            string query = string.Format("id={0}&cmserial={1}&base64=0&activationid={2}", ticket, serial, activationids);
            return CreateAndParseRequest(_urlGetLicenseUpdateAgain, query, out update, out nativeHttpRequestReturnValue);
        }

        /// <summary>
        /// Has no ticket id; the container serial and one activation id identify the update.
        /// </summary>
        public JsonReturnType DoLicenseUpdateAgainWithActivationID(string serial, string activationid, out JsonUpdate update, out JsonMessage nativeHttpRequestReturnValue)
        {
            string query = string.Format("cmserial={0}&base64=1&activationid={1}", serial, activationid);
            return CreateAndParseRequest(_urlGetLicenseUpdateAgain, query, out update, out nativeHttpRequestReturnValue);
        }

        ///////////////////////////////////////////////////////////////////////////
        // Private / internal functions
        ///////////////////////////////////////////////////////////////////////////
        private JsonReturnType DoLicenseUpdate(string ticket, uint firmCode, string context,
            string licensesIds, string cmActId, 
            string serial, string oldCmActSerial, string licenseUpdateType, out JsonUpdate update, out JsonMessage nativeHttpRequestReturnValue)
        {
            // Placeholders are not in argument order: {4} is cmActId and {5} lcaction, so changes
            // must keep indices and arguments aligned. For example DoActivation("T1", 10, "ctx",
            // "1,2", "1000", ...) gives
            // "id=T1&firmcode=10&context=ctx&ticketlicenseids=1,2&lcaction=get&cmserial=&oldcmactserial=&cmactid=1000&comment=".
            // Values go in unencoded, so none may contain '&'.
            string query = string.Format("id={0}&firmcode={1}&context={2}&ticketlicenseids={3}&lcaction={5}&cmserial={6}&oldcmactserial={7}&cmactid={4}&comment={8}",
                ticket, firmCode, context, licensesIds, cmActId, licenseUpdateType, serial, oldCmActSerial, _comment);
            return CreateAndParseRequest(_urlLicenseUpdate, query, out update, out nativeHttpRequestReturnValue);
        }

        // Generic method
        private JsonReturnType CreateAndParseRequest<T>(string function, string query, out T jsonObject, out JsonMessage nativeHttpRequestReturnValue)
        {
            // Plain concatenation of the server prefix and the endpoint name, for example prefix
            // plus "doLicenseUpdate2.php".
            string url = _urlServer + function;

            // Every request ends with these three fields after the method's own, for example
            // "...&lang=en&modus=gateway&requiredversion=1904".
            query = query + "&lang=" + _lang + "&modus=gateway&requiredversion=" + _requiredVersion;
            // Stays default, null for reference types, when the request fails early or parsing
            // throws.
            jsonObject = default(T);

            // Start HTTP POST request
            string response, message;
            JsonReturnType ret = DoHttpRequest(url, query, out response, out message, out nativeHttpRequestReturnValue);
            // For these results the reply is not parsed into T and jsonObject stays default; every
            // other result, including ServerError and ClientError, goes on to parsing.
            if (ret == JsonReturnType.ServerNotFound || ret == JsonReturnType.TemporarilyUnreachable || ret == JsonReturnType.ServerFormatError ||
                ret == JsonReturnType.InvalidRaCFile || ret == JsonReturnType.UnexpectedState)
            {
                return ret;
            }

            // Parse JSON file
            try
            {
                var js = new JavaScriptSerializer();
                // The whole reply is deserialized again, this time into T, so T's fields must
                // match the same JSON that JsonMessage was read from.
                jsonObject = js.Deserialize<T>(response);
            }
            catch
            {
                // A parse failure replaces whatever status the server returned, even Success.
                return JsonReturnType.UnknownError;
            }
            // Returns the status from DoHttpRequest; nothing in T affects it.
            return ret;
        }

        /// <summary>
        /// Posts query to url and classifies the outcome: transport and HTTP failures become
        /// ServerNotFound or TemporarilyUnreachable with details in message, and a readable reply
        /// is judged by its returnmessage.returncode.
        /// </summary>
        private JsonReturnType DoHttpRequest(string url, string query, out string response, out string message, out JsonMessage nativeHttpRequestReturnValue)
        {
			response = "";
			message = "";

			// avoid bug in PHP that converts '+' back to ' '
			query = query.Replace("+", "%2B");

			// C# http Post request example taken from:
			// https://msdn.microsoft.com/en-us/library/debx8sh9(v=vs.90).aspx

			HttpWebRequest httpRequest = (HttpWebRequest)HttpWebRequest.Create(url);
			// The query becomes the POST body, not part of the URL, and the request goes through
			// the system proxy.
			httpRequest.Method = "POST";
			// The character count equals the number of bytes written below when the query is
			// ASCII-only.
			httpRequest.ContentLength = query.Length;
			httpRequest.ContentType = "application/x-www-form-urlencoded";
			httpRequest.Proxy = WebRequest.GetSystemWebProxy();
            httpRequest.Timeout = 15*60*1000; // Change 15 minutes, default is 100 seconds

            // Stays null unless the reply body is deserialized.
            nativeHttpRequestReturnValue = null;

            // Write the request URI
            try
            {
                // Any exception while opening or writing the request stream, such as a failed
                // connection, is reported as ServerNotFound with the exception message.
                httpRequest.GetRequestStream().Write(Encoding.ASCII.GetBytes(query), 0, query.Length);
                httpRequest.GetRequestStream().Close();
            }
            catch (Exception exp)
            {
                message = exp.Message;
                return JsonReturnType.ServerNotFound;
            }

            // Read the response
            try
            {
                // For error HTTP statuses GetResponse throws WebException, which the outer catch
                // below handles.
                StreamReader sr = new StreamReader(httpRequest.GetResponse().GetResponseStream());
                response = sr.ReadToEnd();

                sr.Close();
                httpRequest.GetResponse().Close();

                try
                {
                    var js = new JavaScriptSerializer();
                    nativeHttpRequestReturnValue = js.Deserialize<JsonMessage>(response);

                    // A reply without returnmessage is a format error, and so is any exception
                    // while deserializing or inspecting it, through the catch below.
                    if (nativeHttpRequestReturnValue.returnmessage == null)
                    {
                        return JsonReturnType.ServerFormatError;
                    }
                    else if (nativeHttpRequestReturnValue.returnmessage.returncode == 0)
                    {
                        return JsonReturnType.Success;
                    }
                    else if (nativeHttpRequestReturnValue.returnmessage.returncode == 403046401)
                    {
                        return JsonReturnType.ServerError;
                    }
                    else if (nativeHttpRequestReturnValue.returnmessage.returncode == 403046421)
                    {
                        return JsonReturnType.UnexpectedState;
                    }
                    else if (nativeHttpRequestReturnValue.returnmessage.returncode == 403046416)
                    {
                        return JsonReturnType.TransferConfirmationError;
                    }
                    else if (nativeHttpRequestReturnValue.returnmessage.returncode == 403046412)
                    {
                        return JsonReturnType.InvalidRaCFile;
                    }
                    else
                    {
                        // Any other nonzero code becomes ClientError, with the server's internal
                        // error text passed back in message.
                        message = nativeHttpRequestReturnValue.returnmessage.internalerrortext;
                        return JsonReturnType.ClientError;
                    }
                }
                catch
                {
                    return JsonReturnType.ServerFormatError;
                }
            }
            catch (WebException exp)
            {
                // Only WebException is caught here; other exceptions while reading the response
                // stream reach the caller.
                if (exp.Response != null)
                {
                    try
                    {
                        // A 503 status means TemporarilyUnreachable; the cast sits in its own try
                        // so that a response of another type falls through to reading the body.
                        if (((HttpWebResponse)exp.Response).StatusCode == HttpStatusCode.ServiceUnavailable)
                        {
                            return JsonReturnType.TemporarilyUnreachable;
                        }
                    }
                    catch { }

                    StreamReader sr = new StreamReader(exp.Response.GetResponseStream());
                    // For other HTTP errors the response body becomes message and the result is
                    // ServerNotFound.
                    message = sr.ReadToEnd();
                }
                else
                {
                    // No response arrived at all, for example after a connection failure.
                    message = "Error: Reading response from Server failed!";
                }
                return JsonReturnType.ServerNotFound;
            }
        }
    }
}
