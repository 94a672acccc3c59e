// Test fixture: starts the back end the README's way (start.sh, own ports and data folder) and
// gives the tests HTTP calls with the client's headers and direct access to the databases.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Xunit;

/// <summary>
/// Binds the fixture to the "sunucu" collection, so xunit creates one back end that every test
/// class in that collection shares and disposes it after the last one.
/// </summary>
[CollectionDefinition("sunucu")]
public class SunucuKoleksiyon : ICollectionFixture<Sunucu> { }

public sealed class Sunucu : IDisposable
{
    /// <summary>
    /// Resolved once per process by walking up from the test binary's folder.
    /// </summary>
    public static readonly string Kok = KokBul();
    /// <summary>
    /// Each fixture gets a new GUID-named temp folder, so separate runs never share database files.
    /// </summary>
    public readonly string Veri = Path.Combine(Path.GetTempPath(), "ellefen-test-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The port here must match HTTP_PORT below. The long timeout lets slow first calls finish.
    /// </summary>
    readonly HttpClient http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:18480/"), Timeout = TimeSpan.FromMinutes(2) };
    readonly Process islem;

    public Sunucu()
    {
        Directory.CreateDirectory(Veri);
        // exec replaces bash with start.sh, so the process killed in Dispose is the script itself.
        // All output goes to start.log in the data folder, which is read back if startup fails.
        var psi = new ProcessStartInfo("bash", new[] { "-c", "exec ./start.sh > \"$DATA_DIR/start.log\" 2>&1" }) { WorkingDirectory = Kok };
        psi.Environment["HTTP_PORT"] = "18480";
        psi.Environment["FCGI_PORT"] = "19480";
        psi.Environment["DATA_DIR"] = Veri;
        islem = Process.Start(psi);
        // Polls "update" once a second for up to eight minutes. Connection errors while the server
        // comes up are swallowed, and an exited process or a passed deadline throws with the log.
        for (var son = DateTime.Now.AddMinutes(8); ; Thread.Sleep(1000))
        {
            try { if (http.GetAsync("update").Result.IsSuccessStatusCode) break; } catch (Exception) { }
            if (islem.HasExited || DateTime.Now > son)
                throw new Exception("the back end did not start: " + File.ReadAllText(Path.Combine(Veri, "start.log")));
        }
    }

    static string KokBul()
    {
        var d = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "start.sh"))) d = d.Parent;
        return d.FullName;
    }

    public string Pdf(string ad) => Path.Combine(Kok, "src", "bin", "pdf", ad);

    /// <summary>Runs SQL on a database of the stand-in (company "ornek" unless named).</summary>
    public void Sql(string sql, string db = "ornek")
    {
        // Each call opens its own connection to <db>.db in the data folder, e.g. "ornek" gives
        // Veri/ornek.db.
        using var c = new SqliteConnection("Data Source=" + Path.Combine(Veri, db + ".db"));
        c.Open();
        var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    public object Deger(string sql, string db = "ornek")
    {
        using var c = new SqliteConnection("Data Source=" + Path.Combine(Veri, db + ".db"));
        c.Open();
        var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        // Returns the first column of the first row, or null when the query yields no rows.
        return cmd.ExecuteScalar();
    }

    public Task<HttpResponseMessage> Istek(string yol, string data = "ornek", string kno = null, object govde = null, string posno = null)
    {
        // Sends a POST with a JSON body when govde is given, otherwise a GET. Headers are added
        // only for non-null values, so passing data as null omits the default "ornek".
        var m = new HttpRequestMessage(govde == null ? HttpMethod.Get : HttpMethod.Post, yol);
        if (data != null) m.Headers.Add("data", data);
        if (kno != null) m.Headers.Add("kno", kno);
        if (posno != null) m.Headers.Add("posno", posno);
        if (govde != null) m.Content = new StringContent(JsonSerializer.Serialize(govde), Encoding.UTF8, "application/json");
        return http.SendAsync(m);
    }

    public async Task<JsonElement> Json(string yol, string data = "ornek", string kno = null, object govde = null, string posno = null)
    {
        var r = await Istek(yol, data, kno, govde, posno);
        // The body is parsed whatever the status code, and a non-JSON body throws.
        return JsonDocument.Parse(await r.Content.ReadAsStringAsync()).RootElement;
    }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree. Failures are ignored so the folder deletion
        // still runs.
        try { islem.Kill(true); } catch (Exception) { }
        try { Directory.Delete(Veri, true); } catch (Exception) { }
    }
}

public static class SonucExt
{
    /// <summary>
    /// Reads the IsSuccess/Data/Message result envelope. GetProperty throws if a key is missing.
    /// </summary>
    public static bool Ok(this JsonElement j) => j.GetProperty("IsSuccess").GetBoolean();
    public static JsonElement Data(this JsonElement j) => j.GetProperty("Data");
    public static string Mesaj(this JsonElement j) => j.GetProperty("Message").GetString();
    public static double Sayi(this JsonElement j, string ad) => j.GetProperty(ad).GetDouble();
}
