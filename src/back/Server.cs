/*
 * Embedded HTTP server that lets a browser view a loaded database. The constructor prepares shared
 * web data and, optionally, 3D geometry, then registers the listener prefixes. Start opens the
 * listener and runs a blocking loop on a background task that handles one request at a time,
 * chosen by URL. A local "/svcexit" ends the loop; "/stl/" serves files under the current
 * directory; "/api/" and "/json" are answered through JsonFilterManager's static results; other
 * URLs with a known extension come from embedded resources; anything else gets 404. MimeByFile
 * both picks content types and decides which URLs count as static resources.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Security.Policy;
using System.Collections.Generic;

using obdera.spm.db;
using obdera.spm.par;
using obdera.spm.csg;
using obdera.spm.trn;
using obdera.tools;

namespace obdera.spm.back
{
    /// <summary>
    /// Класс для создание web-сервера
    /// </summary>
    public partial class Server
    {
        /// <summary>
        /// Static but reassigned by every Server constructor; the request loop reads it for
        /// resource matching and content types.
        /// </summary>
        private static MimeByFile _mbf = null;
        private string manualAddreses = string.Empty; 

        private HttpListener srv = new HttpListener();

        /// <summary>
        /// Конструктор
        /// </summary>
        public Server(string manAdrs, spmDB db, bool withCSG, bool stereoAllowed, string dbPath)
        {
            // Used both as the listener prefix and as the "serverUrl" value injected into every
            // /api/ request.
            manualAddreses = manAdrs;

            _mbf = new MimeByFile();

            // The web data manager is fetched for this database, and the .spd directory is stored
            // on it before any request can arrive.
            WebDataManager wdm = WebDataManager.GetWebDataManager(db);
            wdm.SPBPath = dbPath;
            
            if (withCSG)
            {
                Builder3D bd = new Builder3D(db);
                // Geometry is built synchronously here, before the listener starts, so wview waits
                // until it is done.
                bd.Build();
            }

            // On Windows the same prefix is also registered with the host replaced by a wildcard,
            // the loopback address and the any-address form. The replacement has an effect only
            // when the prefix contains "localhost".
            srv.Prefixes.Add(manualAddreses);
            if (OperatingSystem.IsWindows())
            {
                srv.Prefixes.Add(manualAddreses.Replace("localhost", "*") );
                srv.Prefixes.Add(manualAddreses.Replace("localhost", "127.0.0.1"));
                srv.Prefixes.Add(manualAddreses.Replace("localhost", "0.0.0.0"));
            }
        }

        /// <summary>
        /// Запуск сервера (метод асинхронный)
        /// </summary>
        public void Start()
        {
            // The listener must be started before the loop calls GetContext. The returned task is
            // not awaited, so Start returns at once.
            srv.Start();
            ExecuteInBackgroundAsync(() => StartWorking());
        }

        /// <summary>
        /// An exception thrown by the request loop ends it; it is caught here and reported, and no
        /// further requests are served.
        /// </summary>
        private async Task ExecuteInBackgroundAsync(Action action)
        {
            try
            {
                await Task.Run(action);
            }
            catch (Exception ex)
            {
                wdm_EditMessageOut("Сервер остановлен с ошибкой: " + ex.Message);
            }
        }

        /// <summary>
        /// Combines the path with the current directory, normalises it, and returns the full path
        /// only when it starts, by ordinal comparison, with that directory plus a trailing
        /// separator. Example: "models/a.stl" gives cwd/models/a.stl, while "../a.stl" gives null.
        /// Malformed paths also give null.
        /// </summary>
        private static string ResolveStlPath(string relativePath)
        {
            try
            {
                string baseDir = Path.GetFullPath(Directory.GetCurrentDirectory());
                string basePrefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(Path.Combine(baseDir, relativePath));
                return fullPath.StartsWith(basePrefix, StringComparison.Ordinal) ? fullPath : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void StartWorking()
        {
            while (true)
            {
                // Blocks until a request arrives. Because each request is fully answered before
                // the next GetContext, the static JsonFilterManager results below are never shared
                // between requests.
                var context = srv.GetContext();
                wdm_EditMessageOut("Получен запрос Url=" + context.Request.RawUrl);

                // Only local clients can end the loop. The listener itself is not stopped here;
                // the background task simply finishes.
                if (context.Request.IsLocal && context.Request.RawUrl.ToLower().Contains("/svcexit"))
                {
                    byte[] svcexitbuffer = System.Text.Encoding.UTF8.GetBytes("Выход");

                    context.Response.ContentLength64 = svcexitbuffer.Length;
                    context.Response.OutputStream.Write(svcexitbuffer, 0, svcexitbuffer.Length);
                    context.Response.OutputStream.Close();

                    break;
                }

                if (context.Request.RawUrl.ToLower().StartsWith("/stl/"))
                {
                    byte[] buffer;

                    // "/stl/" is removed and percent-escapes are decoded, so "/stl/my%20part.stl"
                    // looks for "my part.stl" under the current directory.
                    string filename = ResolveStlPath(Uri.UnescapeDataString(context.Request.RawUrl.Replace("/stl/", "")));
                    
                    if(filename != null && File.Exists(filename))
                    {
                        buffer = File.ReadAllBytes(filename);
                    }
                    else
                    {
                        // A missing or rejected file still gets the default status, with a short
                        // text body.
                        buffer = System.Text.Encoding.UTF8.GetBytes("File no exists");
                    }

                    context.Response.ContentLength64 = buffer.Length;
                    context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                    context.Response.OutputStream.Close();
                }
                else
                if (context.Request.RawUrl.ToLower().StartsWith("/api/"))
                {
                    byte[] buffer;

                    // Example: "/api/data?id=5&x" gives apiName "data" and parameters {id: "5", x:
                    // ""}. Values are not URL-decoded, and for a repeated key the last value wins.
                    string apiName = context.Request.RawUrl.Replace("/api/", "").Split('?')[0];
                    string[] pairs = context.Request.RawUrl.Replace("/api/", "").Replace(apiName + "?", "").Split('&');
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    for (int itr = 0; itr < pairs.Length; itr++)
                    {
                        string[] parts = pairs[itr].Split('=');
                        parameters[parts[0]] = parts.Length > 1 ? parts[1] : string.Empty;
                    }
                    // Set after parsing, so a query value named serverUrl is always replaced by
                    // the listener prefix.
                    parameters["serverUrl"] = manualAddreses;
                    // ParseFromUrl leaves its result in the static ContentType and JsonData, which
                    // are read immediately afterwards.
                    JsonFilterManager.ParseFromUrl(apiName, parameters);

                    context.Response.ContentType = JsonFilterManager.ContentType;

                    buffer = System.Text.Encoding.UTF8.GetBytes(JsonFilterManager.JsonData);

                    context.Response.ContentLength64 = buffer.Length;
                    context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                    context.Response.OutputStream.Close();
                }
                else
                if (context.Request.RawUrl.ToLower().StartsWith("/json"))
                {
                    byte[] buffer;

                    // Example: "/json/tree?x=1" gives "tree"; the query string is ignored for this
                    // route.
                    string jsonName = context.Request.RawUrl.Replace("/json/", "").Split('?')[0];
                    JsonFilterManager.ParseFromUrl(jsonName);
                    context.Response.ContentType = JsonFilterManager.ContentType;

                    buffer = System.Text.Encoding.UTF8.GetBytes(JsonFilterManager.JsonData);

                    context.Response.ContentLength64 = buffer.Length;
                    context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                    context.Response.OutputStream.Close();
                }
                else if (context.Request.RawUrl.ContainsAny(_mbf.AllExts()))
                {
                    byte[] buffer;

                    // Example: "/view.html" maps to the resource "obdera.spm.html.view.html". This
                    // route is taken when the URL contains any known extension anywhere as a
                    // substring.
                    string resourceName = "obdera.spm.html." + context.Request.RawUrl.Substring(1);

                    using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                    {
                        if (stream == null)
                        {
                            context.Response.StatusCode = 404;
                            context.Response.OutputStream.Close();
                            // Skips the rest of this iteration and waits for the next request.
                            continue;
                        }

                        buffer = new byte[stream.Length];

                        stream.Position = 0;

                        // Fills the whole buffer, throwing if the stream ends before stream.Length
                        // bytes have been read.
                        stream.ReadExactly(buffer, 0, buffer.Length);
                    }

                		// The content type comes from the text after the last dot in the raw URL,
                		// so a query such as "?v=1.2" yields ".2" and "application/unknown".
                		context.Response.ContentType = _mbf.GetContentType(context.Request.RawUrl);

                    context.Response.ContentLength64 = buffer.Length;
                    context.Response.OutputStream.Write(buffer, 0, buffer.Length);

                    context.Response.OutputStream.Close();

                    wdm_EditMessageOut("Отдали: " + context.Request.RawUrl);			
                }
                else
                {
                    // Any URL that no route matched gets 404 with an empty body.
                    context.Response.StatusCode = 404;
                    context.Response.OutputStream.Close();
                }
            }
        }
    }

    /// <summary>
    /// Maps extensions, including the leading dot, to Content-Type values. Keys are compared
    /// case-sensitively by the default comparer, and Add throws on a duplicate, so each extension
    /// may be listed only once.
    /// </summary>
    public class MimeByFile : System.Collections.Generic.Dictionary<string, string>
    {
        public MimeByFile()
        {
            this.Add(".svg", "image/svg+xml; charset=utf-8");
            this.Add(".html", "text/html; charset=utf-8");
            this.Add(".htm", "text/html; charset=utf-8");
            this.Add(".txt", "text/plain; charset=utf-8");
            this.Add(".css", "text/css; charset=utf-8");
            this.Add(".js", "text/javascript; charset=utf-8");
            this.Add(".ico", "image/x-icon; charset=utf-8");
            this.Add(".png", "image/png");
            this.Add(".jpg", "image/jpeg");
            this.Add(".jpeg", "image/jpeg");
            this.Add(".gif", "image/gif");
            this.Add(".bmp", "image/bmp");
            this.Add(".map", "application/octet-stream");
            this.Add(".webm", "video/webm");
            this.Add(".mp4", "video/mp4");
            this.Add(".3gp", "video/3gpp");
            this.Add(".ogv", "video/ogg");
            this.Add(".mov", "video/quicktime");
            this.Add(".url", "application/x-mswinurl");
            this.Add(".sct", "text/scriptlet");
            this.Add(".sh", "application/x-sh");
            this.Add(".mp3", "audio/mpeg");
            this.Add(".aac", "audio/aac");
            this.Add(".oga", "audio/ogg");
            this.Add(".wav", "audio/x-wav");


    		//Add custom types for source files
    		this.Add(@".cs", "application/octet-stream");
    		this.Add(@".cpp", "application/octet-stream");
    		this.Add(@".c", "application/octet-stream");
    		this.Add(@".pas", "application/octet-stream");
    		this.Add(@".f", "application/octet-stream");
    		this.Add(@".m", "application/octet-stream");
    		this.Add(@".r", "application/octet-stream");
    		this.Add(@".rb", "application/octet-stream");
    		this.Add(@".py", "application/octet-stream");
        }

        /// <summary>
        /// Callers reach this only for URLs that matched one of the keys, each of which contains a
        /// dot, so LastIndexOf finds one. An unlisted extension yields "application/unknown".
        /// </summary>
        public string GetContentType(string filename)
        {
            string file_ext = filename.Substring(filename.LastIndexOf('.'));
            if(this.ContainsKey(file_ext))
        		return this[file_ext];
        	
            return "application/unknown";
        }

        /// <summary>
        /// Returns a copy of the keys taken at the time of the call.
        /// </summary>
        public string[] AllExts()
        {
            List<string> res= new List<string>();
            res.AddRange(this.Keys);
            return res.ToArray();
        }
    }

    /// <summary>
    /// Holds the string extension used to match request URLs against known extensions.
    /// </summary>
    public static class ConverterExtensions
    {
        /// <summary>
        /// Ordinal substring test that stops at the first match. It returns false for an empty key
        /// list, and short keys also match inside longer ones: ".c" matches "/a.css".
        /// </summary>
        public static bool ContainsAny(this string text, string[] keys)
        {
        	foreach(string key in keys)
        		if (text.Contains(key)) return true;
        	return false;
        }
    }
}
