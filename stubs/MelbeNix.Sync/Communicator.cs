// Stand-in for the MelbeNix.Sync client (Communicator, SyncSettings): real HTTP requests to the Sync app at the address in MELBENIX_SYNC_URL.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using MelbeNix.Sync.Models;
using Newtonsoft.Json;

namespace MelbeNix.Sync
{
    public static class SyncSettings
    {
        /// <summary>
        /// Environment variable that holds the Sync app's base address.
        /// </summary>
        public const string UrlVariable = "MELBENIX_SYNC_URL";

        public const string DefaultUrl = "http://127.0.0.1:47613/";

        public static string GetUrl()
        {
            var url = Environment.GetEnvironmentVariable(UrlVariable);
            return string.IsNullOrEmpty(url) ? DefaultUrl : url;
        }

        /// <summary>
        /// Name of the product the client runs in: the program's entry assembly, or the host
        /// process (Revit, AutoCAD) when that has none.
        /// </summary>
        public static string GetProductName()
        {
            return Assembly.GetEntryAssembly()?.GetName().Name ?? System.Diagnostics.Process.GetCurrentProcess().ProcessName;
        }
    }

    public class Communicator
    {
        /// <summary>
        /// Identifies this client to the Sync app; it replaces {clientid} in the routes.
        /// </summary>
        public string ClientId { get; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Sends one request. arg goes in the query string, jsonBody is the request body and
        /// product goes in the X-Product header. A failed request gives a response that is not
        /// Valid, with the reason in Message.
        /// </summary>
        public void SendMsg(HttpMethod method, string route, string arg, string jsonBody, string product, out ResponseModel response)
        {
            var url = SyncSettings.GetUrl().TrimEnd('/') + route.Replace("{clientid}", ClientId);
            if (!string.IsNullOrEmpty(arg))
                url += "?arg=" + Uri.EscapeDataString(arg);
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method.Method;
                request.Proxy = null;
                request.Headers["X-Product"] = product ?? "";
                if (method != HttpMethod.Get)
                {
                    var body = Encoding.UTF8.GetBytes(jsonBody ?? "");
                    request.ContentType = "application/json";
                    request.ContentLength = body.Length;
                    using (var stream = request.GetRequestStream())
                        stream.Write(body, 0, body.Length);
                }
                using (var reply = request.GetResponse())
                    response = Read(reply);
            }
            catch (Exception ex)
            {
                response = new ResponseModel { Valid = false, Message = ex.Message };
                // The Sync app answers refusals with an error status and a ResponseModel body.
                if (ex is WebException web && web.Response != null)
                    using (web.Response)
                        try { response = Read(web.Response); } catch (JsonException) { }
            }
        }

        private static ResponseModel Read(WebResponse reply)
        {
            using (var reader = new StreamReader(reply.GetResponseStream(), Encoding.UTF8))
                return JsonConvert.DeserializeObject<ResponseModel>(reader.ReadToEnd()) ?? new ResponseModel { Message = "Empty answer" };
        }
    }
}
