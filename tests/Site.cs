using System.Net;
using System.Text.RegularExpressions;
using Npgsql;

/// <summary>A browser's part against the running site: sign-in, pages, post-backs, callbacks and page methods.</summary>
public class Site
{
    public const string Root = "http://127.0.0.1:8080/app/";
    public const string Db = "Host=127.0.0.1;Database=erp;Username=erp;Password=erp";
    readonly HttpClient http;
    readonly CookieContainer cookies = new CookieContainer();
    public string Html = "";
    string url = "";

    public Site()
    {
        http = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = true })
        { Timeout = TimeSpan.FromMinutes(5) };
    }

    /// <summary>Signs in the seeded user on the given company segment (1 NSE-CM, 2 CDSL, 3 NSDL).</summary>
    public static Site SignedIn(int segment = 1)
    {
        var s = new Site();
        s.Get("SignIn.aspx");
        s.PostBack(new() { ["ddlUser"] = "1", ["ddlSegment"] = segment.ToString(), ["txtFinYear"] = "2026-2027", ["btnSignIn"] = "Sign in" });
        Assert.Contains("Signed in.", s.Html);
        return s;
    }

    /// <summary>Drops the session cookie, as when the session has expired.</summary>
    public void ForgetSession()
    {
        foreach (Cookie c in cookies.GetCookies(new Uri(Root))) c.Expired = true;
    }

    public string Get(string path)
    {
        url = Root + path;
        var r = http.GetAsync(url).Result;
        Html = r.Content.ReadAsStringAsync().Result;
        url = r.RequestMessage.RequestUri.ToString();
        return Html;
    }

    /// <summary>The value of a hidden or text input of the current page.</summary>
    public string Field(string name)
    {
        var m = Regex.Match(Html, "<input[^>]*name=\"" + Regex.Escape(name) + "\"[^>]*>");
        if (!m.Success) return null;
        var v = Regex.Match(m.Value, "value=\"([^\"]*)\"");
        return v.Success ? WebUtility.HtmlDecode(v.Groups[1].Value) : "";
    }

    Dictionary<string, string> State(Dictionary<string, string> fields)
    {
        var all = new Dictionary<string, string>();
        foreach (var n in new[] { "__VIEWSTATE", "__EVENTVALIDATION", "__VIEWSTATEGENERATOR" })
            if (Field(n) != null) all[n] = Field(n);
        foreach (var f in fields) all[f.Key] = f.Value;
        return all;
    }

    /// <summary>Posts the current page back with its hidden state and the given control values.</summary>
    public string PostBack(Dictionary<string, string> fields, string eventTarget = null, string eventArgument = "")
    {
        var all = State(fields);
        if (eventTarget != null) { all["__EVENTTARGET"] = eventTarget; all["__EVENTARGUMENT"] = eventArgument; }
        var r = http.PostAsync(url, new FormUrlEncodedContent(all)).Result;
        Html = r.Content.ReadAsStringAsync().Result;
        return Html;
    }

    /// <summary>An ASP.NET callback to the control, as its client object's PerformCallback sends it.</summary>
    public string Callback(string controlId, string argument, Dictionary<string, string> fields = null)
    {
        var all = State(fields ?? new());
        all["__CALLBACKID"] = controlId; all["__CALLBACKPARAM"] = argument;
        var r = http.PostAsync(url, new FormUrlEncodedContent(all)).Result;
        return r.Content.ReadAsStringAsync().Result;
    }

    /// <summary>Calls a page method as ScriptManager's PageMethods proxy does; returns the JSON answer.</summary>
    public string PageMethod(string page, string method, string json)
    {
        var r = http.PostAsync(Root + page + "/" + method, new StringContent(json, System.Text.Encoding.UTF8, "application/json")).Result;
        return r.Content.ReadAsStringAsync().Result;
    }

    /// <summary>Posts the current page back as a multipart form with one file.</summary>
    public string PostBackFile(Dictionary<string, string> fields, string fileField, string fileName, string content)
    {
        var form = new MultipartFormDataContent();
        foreach (var f in State(fields)) form.Add(new StringContent(f.Value), f.Key);
        form.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(content)), fileField, fileName);
        Html = http.PostAsync(url, form).Result.Content.ReadAsStringAsync().Result;
        return Html;
    }

    /// <summary>Posts the current page back and returns the raw answer, for downloads.</summary>
    public HttpResponseMessage PostBackRaw(Dictionary<string, string> fields, string eventTarget)
    {
        var all = State(fields);
        all["__EVENTTARGET"] = eventTarget; all["__EVENTARGUMENT"] = "";
        return http.PostAsync(url, new FormUrlEncodedContent(all)).Result;
    }

    /// <summary>The project's folder (the one that holds build.sh).</summary>
    public static string ProjectRoot
    {
        get
        {
            var d = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(d.FullName, "build.sh"))) d = d.Parent;
            return d.FullName;
        }
    }

    /// <summary>Runs SQL on the database, for a test's own data.</summary>
    public static void Sql(string sql, params (string, object)[] args)
    {
        using var c = new NpgsqlConnection(Db);
        c.Open();
        using var cmd = new NpgsqlCommand(sql, c);
        foreach (var (n, v) in args) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
        cmd.ExecuteNonQuery();
    }

    public static object Scalar(string sql, params (string, object)[] args)
    {
        using var c = new NpgsqlConnection(Db);
        c.Open();
        using var cmd = new NpgsqlCommand(sql, c);
        foreach (var (n, v) in args) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
        return cmd.ExecuteScalar();
    }
}
