// Stand-in for the vendor's web services (registered number, balance, call history, SMS, Twitter, …),
// which can't be reached here. One small HTTP server on 127.0.0.1 that keeps its state in memory,
// loaded from the JSON files beside it, and does the work for real.
//
// Layout: `partial class Service` is split per area (Shell.cs, Dialer.cs, Sms.cs, Twitter.cs, Settings.cs);
// a method `[Route("/path")] string Name(Request request)` answers GET and POST on that path with the
// text it returns (a Reply to set the status code). Accounts shared by every area: accounts.json.
// Usage: WebServices [port] (default 8088).
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace WebServices
{
    [AttributeUsage(AttributeTargets.Method)]
    public class RouteAttribute : Attribute
    {
        public string Path { get; }
        public RouteAttribute(string path) { Path = path; }
    }

    /// <summary>A non-200 answer.</summary>
    public class Reply
    {
        public int Status;
        public string Text;
        public Reply(int status, string text) { Status = status; Text = text; }
    }

    /// <summary>One request: query string and form fields merged, names case-insensitive.</summary>
    public class Request
    {
        public string Method;
        public string Body;
        public Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string this[string name] => Fields.TryGetValue(name, out var v) ? v : null;

        public static Request From(HttpListenerRequest http)
        {
            var request = new Request { Method = http.HttpMethod };
            using (var reader = new StreamReader(http.InputStream, Encoding.Latin1))
                request.Body = reader.ReadToEnd();
            request.Add(http.Url.Query.TrimStart('?'));
            if ((http.ContentType ?? "").StartsWith("application/x-www-form-urlencoded"))
                request.Add(request.Body);
            return request;
        }

        private void Add(string encoded)
        {
            foreach (var pair in encoded.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                Fields[name] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
        }
    }

    public class Account
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string Number { get; set; }
        public string CountryCode { get; set; }
        public decimal Balance { get; set; }
    }

    public partial class Service
    {
        public static readonly string DataFolder = AppContext.BaseDirectory;
        public readonly object Sync = new object();
        public readonly List<Account> Accounts = Load<List<Account>>("accounts.json");

        public static T Load<T>(string file) =>
            JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(DataFolder, file)),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

        /// <summary>The account of a login (its name or its number), or null.</summary>
        public Account FindAccount(string login)
        {
            if (string.IsNullOrEmpty(login)) return null;
            login = login.TrimStart('+');
            return Accounts.FirstOrDefault(a => string.Equals(a.Login, login, StringComparison.OrdinalIgnoreCase)
                                                || a.Number == login || a.Number.TrimStart('0') == login.TrimStart('0'));
        }

        /// <summary>The account whose login and password match, or null.</summary>
        public Account Authenticate(string login, string password)
        {
            var account = FindAccount(login);
            return account != null && account.Password == password ? account : null;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8088;
            var service = new Service();
            var routes = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var method in typeof(Service).GetMethods())
                foreach (var route in method.GetCustomAttributes<RouteAttribute>())
                    routes[route.Path] = method;

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"web services stand-in on 127.0.0.1:{port}");
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Answer(service, routes, context));
            }
        }

        private static void Answer(Service service, Dictionary<string, MethodInfo> routes, HttpListenerContext context)
        {
            int status = 200;
            string text;
            try
            {
                if (routes.TryGetValue(context.Request.Url.AbsolutePath.TrimEnd('/'), out var method))
                {
                    object result = method.Invoke(service, new object[] { Request.From(context.Request) });
                    if (result is Reply reply) { status = reply.Status; text = reply.Text; }
                    else text = (string)result;
                }
                else { status = 404; text = "not found"; }
            }
            catch (Exception e)
            {
                status = 500;
                text = (e.InnerException ?? e).Message;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
