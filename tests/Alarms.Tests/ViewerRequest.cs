/*
 * Serves one alarm viewer request through MVC without a web server. The first request in the
 * process registers the application's routes and replaces MVC's form and query-string value
 * providers; every request then builds a fake HTTP context, matches it to a route, finds the
 * controller by the route's name in the application's assembly and executes it. The controller's
 * action invoker removes output caching, records the action's result and executes every result
 * except a view, which leaves status, headers and body in the fake response for tests to read.
 * FakeRequest derives the URL, content type, body, form and files from the constructor's
 * arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Applications.Web.AlarmViewer;

namespace Alarms.Tests
{
    /// <summary>
    /// One request to the alarm viewer as MVC serves it: routed by the application's own routes, the controller the
    /// route names made and executed (its filters, model binding from the JSON body, query string or form, the action
    /// and its result); views are captured instead of rendered (that needs the ASP.NET host).
    /// </summary>
    internal sealed class ViewerRequest
    {
        /// <summary>
        /// Guards the one-time setup of the process-wide route table and value provider list when
        /// tests create requests concurrently.
        /// </summary>
        private static readonly object RoutesLock = new object();
        private readonly FakeContext _context;

        public ViewerRequest(string method, string path, string json = null, NameValueCollection form = null, HttpPostedFileBase file = null)
        {
            lock (RoutesLock)
            {
                // Only the first request registers the routes; registering them again would add
                // duplicate route names.
                if (RouteTable.Routes.Count == 0)
                {
                    // Mono's HttpRuntime switches the process to the web configuration system, which outside the ASP.NET
                    // host reads the machine's web.config instead of the program's settings: keep the program's.
                    var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
                    // The current configuration system is saved before HttpRuntime is touched and
                    // put back right after, so the order of these three lines matters.
                    var programs = configSystem.GetValue(null);
                    // Reading this property makes HttpRuntime initialize; KeepAlive keeps the read
                    // from being dropped as unused.
                    GC.KeepAlive(HttpRuntime.AppDomainAppVirtualPath);
                    configSystem.SetValue(null, programs);

                    MvcApplication.RegisterRoutes(RouteTable.Routes);

                    // Outside the ASP.NET host MVC cannot read form and query string values unvalidated (it goes through
                    // HttpContext.Current): they are read from the request itself.
                    var factories = ValueProviderFactories.Factories;
                    // Single throws unless each default factory is present exactly once, which
                    // holds because this block runs once.
                    factories.Remove(factories.OfType<FormValueProviderFactory>().Single());
                    factories.Remove(factories.OfType<QueryStringValueProviderFactory>().Single());
                    factories.Add(new RequestValuesFactory(request => request.Form));
                    factories.Add(new RequestValuesFactory(request => request.QueryString));
                }
            }

            _context = new FakeContext(method, path, json, form, file);
            // A path that no route matches throws with the path, instead of failing later on
            // missing route data.
            var routeData = RouteTable.Routes.GetRouteData(_context) ?? throw new InvalidOperationException("No route for " + path);
            var name = (string)routeData.Values["controller"];
            // The route's controller value plus "Controller" is matched ignoring case; Single
            // throws if no type or several types match.
            var type = typeof(MvcApplication).Assembly.GetTypes().Single(t => t.Name.Equals(name + "Controller", StringComparison.OrdinalIgnoreCase));
            var controller = (Controller)Activator.CreateInstance(type);
            controller.ActionInvoker = new CapturingInvoker(this);
            // Request validation is turned off, so binding does not depend on the ASP.NET host's
            // validated reads.
            controller.ValidateRequest = false;
            ((IController)controller).Execute(new RequestContext(_context, routeData));
        }

        /// <summary>The action's result (a view is not rendered).</summary>
        public ActionResult Result { get; private set; }

        /// <summary>
        /// Stays 200 unless the action's result or a redirect sets another code.
        /// </summary>
        public int StatusCode => _context.FakeResponse.StatusCode;

        public string RedirectLocation => _context.FakeResponse.RedirectLocation;

        public byte[] BodyBytes => _context.FakeResponse.Body.ToArray();

        public string Body => Encoding.UTF8.GetString(BodyBytes);

        private sealed class RequestValuesFactory : ValueProviderFactory
        {
            private readonly Func<HttpRequestBase, NameValueCollection> _values;

            public RequestValuesFactory(Func<HttpRequestBase, NameValueCollection> values) => _values = values;

            /// <summary>
            /// Values are converted with the invariant culture, so numbers and dates bind the same
            /// on any machine.
            /// </summary>
            public override IValueProvider GetValueProvider(ControllerContext controllerContext) =>
                new NameValueCollectionValueProvider(_values(controllerContext.HttpContext.Request), System.Globalization.CultureInfo.InvariantCulture);
        }

        private sealed class CapturingInvoker : ControllerActionInvoker
        {
            private readonly ViewerRequest _request;

            public CapturingInvoker(ViewerRequest request) => _request = request;

            // Output caching is the ASP.NET host's cache, which is not there
            protected override FilterInfo GetFilters(ControllerContext controllerContext, ActionDescriptor actionDescriptor)
            {
                var filters = base.GetFilters(controllerContext, actionDescriptor);
                // OutputCacheAttribute is both an action filter and a result filter, so it is
                // removed from both lists; ToList copies the matches first so the list is not
                // changed while it is being enumerated.
                foreach (var outputCache in filters.ResultFilters.OfType<OutputCacheAttribute>().ToList())
                {
                    filters.ResultFilters.Remove(outputCache);
                    filters.ActionFilters.Remove(outputCache);
                }

                return filters;
            }

            protected override void InvokeActionResult(ControllerContext controllerContext, ActionResult actionResult)
            {
                // The result is recorded for every action, views included.
                _request.Result = actionResult;
                if (!(actionResult is ViewResultBase))
                {
                    // Results other than views, such as JSON, content, files and redirects, write
                    // to the fake response.
                    base.InvokeActionResult(controllerContext, actionResult);
                }
            }
        }

        private sealed class FakeContext : HttpContextBase
        {
            private readonly Hashtable _items = new Hashtable();

            public FakeContext(string method, string path, string json, NameValueCollection form, HttpPostedFileBase file)
            {
                FakeRequest = new FakeRequest(method, path, json, form, file);
            }

            public FakeRequest FakeRequest { get; }

            public FakeResponse FakeResponse { get; } = new FakeResponse();

            public override HttpRequestBase Request => FakeRequest;

            public override HttpResponseBase Response => FakeResponse;

            public override IDictionary Items => _items;

            public override IPrincipal User { get; set; }

            public override HttpSessionStateBase Session => null;
        }

        private sealed class FakeRequest : HttpRequestBase
        {
            private readonly string _method;
            private readonly Uri _url;
            private readonly string _json;
            private readonly NameValueCollection _form;
            private readonly FakeFiles _files;

            public FakeRequest(string method, string path, string json, NameValueCollection form, HttpPostedFileBase file)
            {
                _method = method;
                // The path may carry a query string: "a/b?x=1" gives Path "/a/b" and Query "?x=1",
                // which QueryString parses.
                _url = new Uri("http://127.0.0.1/" + path);
                _json = json;
                _form = form ?? new NameValueCollection();
                _files = new FakeFiles(file);
            }

            public override string HttpMethod => _method;

            public override Uri Url => _url;

            public override string RawUrl => _url.PathAndQuery;

            public override string Path => _url.AbsolutePath;

            public override string ApplicationPath => "/";

            /// <summary>
            /// Routing matches on the app-relative form, for example "~/a/b".
            /// </summary>
            public override string AppRelativeCurrentExecutionFilePath => "~" + _url.AbsolutePath;

            public override string PathInfo => string.Empty;

            public override string ContentType
            {
                // A JSON body makes MVC bind the model from the body; otherwise form values are
                // used. The setter is ignored so the type stays tied to the body.
                get => _json != null ? "application/json" : "application/x-www-form-urlencoded";
                set { }
            }

            /// <summary>
            /// A new stream is made on every read, so the body can be read more than once; it is
            /// empty when no JSON was given.
            /// </summary>
            public override Stream InputStream => new MemoryStream(Encoding.UTF8.GetBytes(_json ?? string.Empty));

            public override NameValueCollection QueryString => HttpUtility.ParseQueryString(_url.Query);

            public override NameValueCollection Form => _form;

            public override NameValueCollection Headers { get; } = new NameValueCollection();

            public override NameValueCollection ServerVariables { get; } = new NameValueCollection();

            public override HttpCookieCollection Cookies { get; } = new HttpCookieCollection();

            public override HttpFileCollectionBase Files => _files;

            public override bool IsLocal => true;

            /// <summary>
            /// Query string values win over form values with the same key.
            /// </summary>
            public override string this[string key] => QueryString[key] ?? Form[key];
        }

        private sealed class FakeFiles : HttpFileCollectionBase
        {
            private readonly HttpPostedFileBase _file;

            public FakeFiles(HttpPostedFileBase file) => _file = file;

            /// <summary>
            /// The collection holds at most the one file, under the key "file".
            /// </summary>
            public override int Count => _file == null ? 0 : 1;

            public override string[] AllKeys => _file == null ? new string[0] : new[] { "file" };

            /// <summary>
            /// Every index returns the single file; only index 0 is meaningful.
            /// </summary>
            public override HttpPostedFileBase this[int index] => _file;

            public override HttpPostedFileBase this[string name] => name == "file" ? _file : null;

            public override HttpPostedFileBase Get(int index) => _file;

            public override HttpPostedFileBase Get(string name) => this[name];

            public override string GetKey(int index) => "file";

            public override IEnumerator GetEnumerator() => AllKeys.GetEnumerator();
        }

        private sealed class FakeResponse : HttpResponseBase
        {
            private readonly NameValueCollection _headers = new NameValueCollection();
            private StreamWriter _output;

            public MemoryStream Body { get; } = new MemoryStream();

            public override int StatusCode { get; set; } = 200;

            public override string StatusDescription { get; set; }

            public override string ContentType { get; set; }

            public override Encoding ContentEncoding { get; set; } = Encoding.UTF8;

            public override string RedirectLocation { get; set; }

            public override bool TrySkipIisCustomErrors { get; set; }

            public override NameValueCollection Headers => _headers;

            public override Stream Filter { get; set; }

            public override Stream OutputStream => Body;

            public override TextWriter Output
            {
                // The writer is created on first use over Body, without a byte order mark so the
                // bytes begin with the text, and with AutoFlush so Body holds the text right after
                // each Write.
                get => _output ?? (_output = new StreamWriter(Body, new UTF8Encoding(false)) { AutoFlush = true });
                // The setter is ignored so output cannot be redirected away from Body.
                set { }
            }

            public override HttpCachePolicyBase Cache { get; } = new FakeCachePolicy();

            public override void Write(string s) => Output.Write(s);

            public override void BinaryWrite(byte[] buffer) => Body.Write(buffer, 0, buffer.Length);

            /// <summary>
            /// The whole file is copied into the body at once, so tests read it like any other
            /// written bytes.
            /// </summary>
            public override void TransmitFile(string filename) => BinaryWrite(File.ReadAllBytes(filename));

            /// <summary>
            /// Setting a header again replaces its value instead of adding another.
            /// </summary>
            public override void AppendHeader(string name, string value) => _headers[name] = value;

            public override void AddHeader(string name, string value) => _headers[name] = value;

            public override void Redirect(string url) => Redirect(url, false);

            public override void Redirect(string url, bool endResponse)
            {
                // A redirect only records a 302 and the location, whether or not endResponse is
                // set.
                StatusCode = 302;
                RedirectLocation = url;
            }

            public override string ApplyAppPathModifier(string virtualPath) => virtualPath;

            /// <summary>
            /// Both clears empty the body, so any output written before is lost.
            /// </summary>
            public override void Clear() => Body.SetLength(0);

            public override void ClearContent() => Body.SetLength(0);

            public override void End()
            {
            }
        }
    }

    /// <summary>What MVC's authorization filter asks of the response's cache policy.</summary>
    internal sealed class FakeCachePolicy : HttpCachePolicyBase
    {
        /// <summary>
        /// These are the only members MVC's authorization filter uses, and they do nothing.
        /// </summary>
        public override void SetProxyMaxAge(TimeSpan delta)
        {
        }

        public override void AddValidationCallback(HttpCacheValidateHandler handler, object data)
        {
        }
    }

    /// <summary>A file posted with a request.</summary>
    internal sealed class PostedFile : HttpPostedFileBase
    {
        private readonly byte[] _content;

        public PostedFile(string fileName, string contentType, byte[] content)
        {
            FileName = fileName;
            ContentType = contentType;
            _content = content;
        }

        public override string FileName { get; }

        public override string ContentType { get; }

        public override int ContentLength => _content.Length;

        /// <summary>
        /// Each read gets a new stream positioned at the start of the content.
        /// </summary>
        public override Stream InputStream => new MemoryStream(_content);

        /// <summary>
        /// Saving writes exactly the bytes the file was created with.
        /// </summary>
        public override void SaveAs(string filename) => File.WriteAllBytes(filename, _content);
    }
}
