// Stand-in for the licence web service that MelbeNix.Licensing calls (.../service.asmx paths).
// A loopback HTTP server: it refuses every activation and deactivation, and answers CheckVersion
// with the version numbers it was started with. It never issues a licence code.
using System;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;

namespace LicenseService
{
    public class LicenseServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _versionsJson;

        /// <summary>The input of the last activation request, as the caller sent it.</summary>
        public string LastActivationInput { get; private set; }

        /// <param name="prefix">Loopback prefix to listen on, e.g. http://127.0.0.1:8790/</param>
        /// <param name="versions">RevitToolkit, CivilToolkit, AcadToolkit and SignsAndStripes versions.</param>
        public LicenseServer(string prefix, params string[] versions)
        {
            string[] names = { "RevitToolkit", "CivilToolkit", "AcadToolkit", "SignsAndStripes" };
            var json = new StringBuilder("{");
            for (int i = 0; i < names.Length && i < versions.Length; i++)
                json.AppendFormat("{0}\"{1}\":\"{2}\"", i == 0 ? "" : ",", names[i], versions[i]);
            _versionsJson = json.Append("}").ToString();
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                string path = ctx.Request.Url.AbsolutePath;
                string answer;
                if (path.EndsWith("/service2000.asmx/CheckVersion"))
                    answer = _versionsJson;
                else if (path.EndsWith("/service2000.asmx/Activate"))
                {
                    LastActivationInput = ctx.Request.QueryString["input"];
                    answer = "Activation refused: no licence can be issued here.";
                }
                else if (path.EndsWith("/service2000.asmx/Deactivate"))
                    answer = "refused";
                else
                {
                    ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                    continue;
                }
                byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<string xmlns=\"http://tempuri.org/\">" + SecurityElement.Escape(answer) + "</string>");
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>LicenseService.exe prefix [versions...]; runs until Enter or the end of input.</summary>
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8790/";
            string[] versions = new string[Math.Max(0, args.Length - 1)];
            Array.Copy(args, 1, versions, 0, versions.Length);
            using (new LicenseServer(prefix, versions))
            {
                Console.WriteLine("Licence service stand-in listening on " + prefix);
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
