// Stand-in for the licence gateway (a licence server that cannot be had here). It answers the form
// POSTs of the gateway scripts on 127.0.0.1 in the gateway's JSON shape and ALWAYS refuses: it holds
// no licences, and no ticket lookup, activation, update, return, continuation, licence information
// file or confirmation is ever granted. With a folder argument it also serves that folder's files on
// GET, as the download server of version info and blacklist would.
// Usage: Gateway.exe <port> [folder]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Gateway
{
    public sealed class GatewayStandIn : IDisposable
    {
        private static readonly string[] Scripts =
        {
            "/DRAVOLIA/SAWGetAllTickets.php", "/doGetTicketInformation2.php", "/doLicenseUpdate2.php",
            "/doConfirmLicenseUpdate2.php", "/doGetLicenseInformationFile2.php", "/doGetLicenseUpdateAgain2.php"
        };

        // Not one of the codes GatewayCall treats specially, so it is a client error; 10312 tells the
        // program that there is no licence to be had for the ticket.
        private const string Refusal = "{{\"returnmessage\":{{\"returncode\":1,\"errortext\":\"{0}\"," +
            "\"internalerrorcode\":10312,\"internalerrortext\":\"{0}\",\"version\":\"1904\"}},\"result\":null}}";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        public GatewayStandIn(int port, string folder = null)
        {
            _folder = folder;
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>Called with "METHOD path body" for each request.</summary>
        public Action<string> RequestLog = Console.WriteLine;

        public static void Main(string[] args)
        {
            using (new GatewayStandIn(int.Parse(args[0]), args.Length > 1 ? args[1] : null))
            {
                Console.WriteLine("Gateway stand-in (always refuses) on http://127.0.0.1:{0}/", args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch (Exception) { return; }
                try { Answer(ctx); } catch (Exception e) { Console.Error.WriteLine(e.Message); }
                finally { ctx.Response.Close(); }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var path = req.Url.AbsolutePath;
            string body;
            using (var reader = new StreamReader(req.InputStream, Encoding.ASCII)) body = reader.ReadToEnd();
            RequestLog?.Invoke(req.HttpMethod + " " + path + " " + body);

            if (req.HttpMethod == "GET" && _folder != null)
            {
                var file = Path.Combine(_folder, Path.GetFileName(path));
                if (File.Exists(file)) { Write(ctx, File.ReadAllBytes(file), "text/xml"); return; }
            }
            if (req.HttpMethod != "POST" || !Scripts.Contains(path))
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            // The form fields are the gateway's (id, lcaction, cmserial, ...); whatever they hold, the
            // answer is a refusal.
            var id = body.Split('&').Select(f => f.Split(new[] { '=' }, 2)).Where(f => f[0] == "id").Select(f => f.Length > 1 ? f[1] : "").FirstOrDefault();
            var text = string.Format("No license available for ticket '{0}': this license gateway stand-in holds no licenses and refuses every request.", id);
            Write(ctx, Encoding.UTF8.GetBytes(string.Format(Refusal, text.Replace("\\", "\\\\").Replace("\"", "\\\""))), "application/json");
        }

        private static void Write(HttpListenerContext ctx, byte[] data, string type)
        {
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
