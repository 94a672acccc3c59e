// Stand-in for SQL Server: the program. Listens for TDS on 127.0.0.1 and keeps each database
// (catalog) in one SQLite file DIR/<catalog>.db, made at start from the --schema files.
// dotnet sqlserver.dll --port 14330 --data DIR --schema sistem=sistem.sql --schema ornek=firma.sql
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

static class Program
{
    public static string Dizin = ".";
    static readonly object kilit = new object();

    static void Main(string[] args)
    {
        int port = 14330;
        var semalar = new List<string>();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port")
                port = int.Parse(args[i + 1]);
            else if (args[i] == "--data")
                Dizin = args[i + 1];
            else if (args[i] == "--schema")
                semalar.Add(args[i + 1]);
        }
        Dizin = Path.GetFullPath(Dizin);
        Directory.CreateDirectory(Dizin);
        try
        {
            foreach (string s in semalar)
            {
                int esit = s.IndexOf('=');
                Olustur(s.Substring(0, esit), s.Substring(esit + 1));
            }
        }
        catch (Exception e)
        {
            Log(e.Message);
            Environment.Exit(1);
        }
        // Only connections from the local machine are accepted, unlike SQL Server, whose TCP
        // listener can also take connections from other hosts.
        var dinleyici = new TcpListener(IPAddress.Loopback, port);
        dinleyici.Start();
        Log("listening on 127.0.0.1:" + port + ", data in " + Dizin);
        while (true)
        {
            var istemci = dinleyici.AcceptTcpClient();
            istemci.NoDelay = true;
            new Thread(new Oturum(istemci).Calis) { IsBackground = true }.Start();
        }
    }

    // Runs the schema file statement by statement (split on ";" at line ends and on GO lines).
    static void Olustur(string ad, string dosya)
    {
        string yol = Path.Combine(Dizin, ad + ".db");
        if (File.Exists(yol))
            return;
        string[] parcalar = Regex.Split(File.ReadAllText(dosya), @";[ \t]*\r?$|^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        using (var c = new SqliteConnection("Data Source=" + yol + ";Pooling=False"))
        {
            c.Open();
            var cmd = c.CreateCommand();
            cmd.CommandText = "PRAGMA journal_mode=WAL";
            cmd.ExecuteNonQuery();
            foreach (string parca in parcalar)
            {
                cmd.CommandText = TSql.Cevir(parca, ad);
                if (string.IsNullOrWhiteSpace(cmd.CommandText))
                    continue;
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (SqliteException e)
                {
                    c.Close();
                    File.Delete(yol);
                    throw new Exception(dosya + ": " + e.Message + " in: " + parca.Trim(), e);
                }
            }
        }
        Log("created " + yol + " from " + dosya);
    }

    public static void Log(string s)
    {
        lock (kilit)
        {
            Console.WriteLine(Regex.Replace(s ?? "", @"\s*[\r\n]+\s*", " "));
            Console.Out.Flush();
        }
    }
}
