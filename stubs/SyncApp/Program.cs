// Stand-in for the Sync app (MelbeNix.Sync.exe): a loopback HTTP server answering the client's routes from the markups of the PDF it holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using MelbeNix.Sync.Models;
using Newtonsoft.Json;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace MelbeNix.Sync.App
{
    /// <summary>
    /// Usage: MelbeNix.Sync.exe [pdf [active markup name]]. It listens on MELBENIX_SYNC_URL
    /// (default http://127.0.0.1:47613/). A console line that ends in .pdf opens that PDF, any
    /// other line makes the markup of that name active, and "quit" ends the app.
    /// </summary>
    internal static class Program
    {
        private class Held
        {
            public MarkupModel Model;
            public string PathJson;
        }

        private static readonly object Gate = new object();
        // Markups read per PDF path; a PDF read again keeps the statuses set since.
        private static readonly Dictionary<string, List<Held>> Documents = new Dictionary<string, List<Held>>(StringComparer.OrdinalIgnoreCase);
        private static string _path;
        private static Held _active;

        private static void Main(string[] args)
        {
            var url = Environment.GetEnvironmentVariable("MELBENIX_SYNC_URL");
            url = string.IsNullOrEmpty(url) ? "http://127.0.0.1:47613/" : url;
            if (args.Length > 0)
                Open(args[0]);
            if (args.Length > 1)
                Console.WriteLine(SetActive(args[1]));
            var listener = new HttpListener();
            listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            listener.Start();
            Console.WriteLine($"Listening on {url}");
            new Thread(ReadConsole) { IsBackground = true }.Start();
            while (true)
                Answer(listener.GetContext());
        }

        private static void ReadConsole()
        {
            string line;
            while ((line = Console.ReadLine()?.Trim()) != null)
            {
                if (line == "quit")
                    Environment.Exit(0);
                if (line.Length > 0)
                {
                    if (line.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                        Open(line);
                    else
                        Console.WriteLine(SetActive(line));
                }
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            int code = 200;
            ResponseModel res;
            try
            {
                res = Handle(context.Request, ref code);
            }
            catch (Exception ex)
            {
                code = 500;
                res = Fail(ex.Message);
            }
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(res));
            context.Response.StatusCode = code;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Routes are "/route/{clientid}"; the PDF argument comes as ?arg=, the JSON in the body.
        /// </summary>
        private static ResponseModel Handle(HttpListenerRequest request, ref int code)
        {
            var parts = request.Url.AbsolutePath.Trim('/').Split('/');
            if (parts.Length < 2)
            {
                code = 400;
                return Fail("A route and a client id are needed.");
            }
            var route = "/" + string.Join("/", parts, 0, parts.Length - 1);
            var arg = request.QueryString["arg"];
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            Console.WriteLine($"{request.HttpMethod} {route} from {request.Headers["X-Product"]} ({parts.Last()}) {arg}");
            lock (Gate)
            {
                switch (route)
                {
                    case "/ping":
                        return Ok(_path == null ? "No PDF open." : $"{_path}: {Documents[_path].Count} markups.");
                    case "/app/open":
                        Console.WriteLine("Asked to show the app.");
                        return Ok(_path ?? "No PDF open.");
                    case "/markup/read":
                        if (!string.IsNullOrEmpty(arg) && !Open(arg))
                            return Fail("Cannot open " + arg);
                        if (_path == null)
                            return Fail("No PDF open.");
                        return Ok(_path, Documents[_path].Select(o => o.Model));
                    case "/markup/setstatus":
                        return SetStatus(JsonConvert.DeserializeObject<StatusArgumentModel>(body));
                    case "/markup/getactive":
                        return _active == null ? Fail("No active markup.") : Ok(_active.Model.Name, new[] { _active.Model });
                    case "/markup/getactivepath":
                        if (_active == null)
                            return Fail("No active markup.");
                        var m = _active.Model;
                        var withPath = new MarkupModel { Name = m.Name, Subject = m.Subject, Contents = _active.PathJson, StatusLevel = m.StatusLevel, GroupKey = m.GroupKey, StatusDate = m.StatusDate, PageResolusion = m.PageResolusion };
                        return Ok(m.Name, new[] { withPath });
                    default:
                        code = 404;
                        return Fail("Unknown route " + route);
                }
            }
        }

        private static ResponseModel SetStatus(StatusArgumentModel arg)
        {
            if (_path == null)
                return Fail("No PDF open.");
            var missing = new List<string>();
            foreach (var update in arg?.MarkupUpdate ?? new List<MarkupUpdateModel>())
            {
                var held = Find(update.MarkupName);
                if (held == null)
                {
                    missing.Add(update.MarkupName);
                    continue;
                }
                held.Model.StatusLevel = update.Status;
                if (!string.IsNullOrEmpty(update.GroupKey))
                    held.Model.GroupKey = update.GroupKey;
                held.Model.StatusDate = DateTime.Now;
            }
            return missing.Count == 0 ? Ok($"{arg?.MarkupUpdate.Count ?? 0} statuses set.") : Fail("Markups not found in " + _path + ": " + string.Join(", ", missing));
        }

        private static Held Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            var markups = Documents[_path];
            return markups.FirstOrDefault(o => o.Model.Name == name) ?? markups.FirstOrDefault(o => o.Model.Name.StartsWith(name));
        }

        /// <summary>
        /// Makes the PDF the open one, reading its markups the first time, and lists them on the
        /// console.
        /// </summary>
        private static bool Open(string path)
        {
            lock (Gate)
            {
                if (!File.Exists(path))
                {
                    Console.WriteLine("File not found: " + path);
                    return false;
                }
                if (!Documents.ContainsKey(path))
                    Documents[path] = Read(path);
                if (_path != path)
                    _active = null;
                _path = path;
                var markups = Documents[path];
                Console.WriteLine($"Opened {path}: {markups.Count} markups.");
                foreach (var held in markups)
                    Console.WriteLine($"  {held.Model.Name} | {held.Model.Subject} | {held.Model.GroupKey} {held.Model.StatusLevel} {held.Model.StatusDate}");
                return true;
            }
        }

        private static string SetActive(string name)
        {
            lock (Gate)
            {
                var held = _path == null ? null : Documents[_path].FirstOrDefault(o => o.Model.Name == name);
                if (held == null)
                    return "No markup named " + name;
                _active = held;
                return "Active markup: " + name;
            }
        }

        /// <summary>
        /// Reads the markups of a PDF: every annotation with an /NM that is no popup, link, widget
        /// or reply. A review state (an annotation with /StateModel) gives the status of the
        /// markup its /IRT chain leads to; the last one in page order wins.
        /// </summary>
        private static List<Held> Read(string path)
        {
            var markups = new List<Held>();
            var states = new Dictionary<string, PdfDictionary>();
            using (var document = PdfReader.Open(path, PdfDocumentOpenMode.Import))
            {
                foreach (var page in document.Pages)
                {
                    var annots = page.Elements.GetArray("/Annots");
                    for (int i = 0; annots != null && i < annots.Elements.Count; i++)
                    {
                        var annot = annots.Elements.GetDictionary(i);
                        if (annot == null)
                            continue;
                        if (annot.Elements.ContainsKey("/StateModel"))
                        {
                            var root = annot;
                            while (root != null && root.Elements.ContainsKey("/StateModel"))
                                root = root.Elements.GetDictionary("/IRT");
                            if (root != null)
                                states[root.Elements.GetString("/NM")] = annot;
                            continue;
                        }
                        var subtype = annot.Elements.GetName("/Subtype");
                        if (subtype == "/Popup" || subtype == "/Link" || subtype == "/Widget" || annot.Elements.ContainsKey("/IRT") || !annot.Elements.ContainsKey("/NM"))
                            continue;
                        var model = new MarkupModel { Name = annot.Elements.GetString("/NM"), Subject = annot.Elements.GetString("/Subj"), Contents = annot.Elements.GetString("/Contents"), PageResolusion = 72 };
                        markups.Add(new Held { Model = model, PathJson = PathPoints(annot) });
                    }
                }
            }
            foreach (var held in markups)
            {
                if (!states.TryGetValue(held.Model.Name, out var state))
                    continue;
                held.Model.StatusLevel = state.Elements.GetString("/State");
                held.Model.GroupKey = state.Elements.GetString("/StateModel");
                held.Model.StatusDate = state.Elements.GetDateTime("/M", DateTime.MinValue);
            }
            return markups;
        }

        /// <summary>
        /// The markup's page points as a JSON array of {X, Y}: its /Vertices, /InkList, /L or
        /// /QuadPoints, else the corners of its /Rect.
        /// </summary>
        private static string PathPoints(PdfDictionary annot)
        {
            var numbers = new List<double>();
            var key = new[] { "/Vertices", "/InkList", "/L", "/QuadPoints" }.FirstOrDefault(annot.Elements.ContainsKey);
            if (key != null)
                AddNumbers(annot.Elements.GetArray(key), numbers);
            else
            {
                var r = annot.Elements.GetRectangle("/Rect");
                numbers.AddRange(new[] { r.X1, r.Y1, r.X2, r.Y1, r.X2, r.Y2, r.X1, r.Y2 });
            }
            var points = new List<object>();
            for (int i = 0; i + 1 < numbers.Count; i += 2)
                points.Add(new { X = numbers[i], Y = numbers[i + 1] });
            return JsonConvert.SerializeObject(points);
        }

        private static void AddNumbers(PdfArray array, List<double> numbers)
        {
            for (int i = 0; array != null && i < array.Elements.Count; i++)
            {
                var inner = array.Elements.GetArray(i);
                if (inner != null)
                    AddNumbers(inner, numbers);
                else
                    numbers.Add(array.Elements.GetReal(i));
            }
        }

        private static ResponseModel Ok(string message, IEnumerable<MarkupModel> markups = null)
        {
            return new ResponseModel { Valid = true, Message = message, Markups = markups?.ToList() ?? new List<MarkupModel>() };
        }

        private static ResponseModel Fail(string message)
        {
            return new ResponseModel { Valid = false, Message = message };
        }
    }
}
