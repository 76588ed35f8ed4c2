/*
 * Builds a throwaway copy of the site, seeds its SQLite database, starts both servers and gives
 * tests one HTTP client for them. The constructor runs these steps in order and returns only once
 * the page answers 200. Dispose stops both servers and removes the copy. Through IClassFixture,
 * xUnit shares one instance across a test class, so all of that class's requests reach the same
 * server and data.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;

// Serves a copy of src/ with fastcgi-mono-server4 and nginx on other ports, over a POS.db holding
// two stores, a head-office user (hq), a store user (s2), a user without the right (nob) and ten days of sales.
public class SiteFixture : IDisposable
{
    public readonly HttpClient Client;
    private readonly Process mono;
    private readonly Process nginx;
    private readonly string root;

    /// <summary>
    /// Formats a date as the page's date fields show it; for example, 1 gives yesterday as
    /// yyyy/MM/dd. The invariant culture keeps the slashes whatever the machine's locale.
    /// </summary>
    public static string Day(int daysAgo)
    {
        return DateTime.Today.AddDays(-daysAgo).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
    }

    public SiteFixture()
    {
        // The folder four levels above the test binaries is taken as the repository root, which
        // holds src, POS.sql and nginx.conf.
        string repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        root = Directory.CreateTempSubdirectory("chart_rpt2_").FullName;
        Run("cp", null, "-r", Path.Combine(repo, "src"), root);
        Directory.CreateDirectory(Path.Combine(root, "tmp"));
        string db = Path.Combine(root, "src/App_Data/POS.db");
        // Any POS.db copied over with src is deleted, so that sqlite3 builds the schema from
        // POS.sql in a fresh file.
        File.Delete(db);

        StringBuilder sql = new StringBuilder(File.ReadAllText(Path.Combine(repo, "src/App_Data/POS.sql")));
        // hq and nob have an empty store number, s2 belongs to 002, and nob's only menu grant is
        // CHART_RPT5.
        sql.AppendLine("insert into POS_storedat values ('001', '門市A', 1), ('002', '門市B', 2);");
        sql.AppendLine("insert into POS_userdat values ('hq', '', 'HQ'), ('s2', '002', 'HQ'), ('nob', '', 'HQ');");
        sql.AppendLine("insert into POS_usermenu values ('hq', 'CHART_RPT2'), ('s2', 'CHART_RPT2'), ('nob', 'CHART_RPT5');");
        for (int d = 0; d < 10; d++)
        {
            // Day d holds 10+d and 1000+d for store 001 and 20+d and 2000+d for store 002, so
            // today's figures for store 001 are 10 and 1000, as the tests expect.
            sql.AppendLine(string.Format("insert into POS_saledat values ('001', '{0}', {1}, {2}), ('002', '{0}', {3}, {4});", Day(d), 10 + d, 1000 + d, 20 + d, 2000 + d));
        }
        Run("sqlite3", sql.ToString(), db);

        // The ports in nginx.conf are moved to 18080 and 19000. The FastCGI socket below must use
        // the second one and the client the first.
        File.WriteAllText(Path.Combine(root, "nginx.conf"), File.ReadAllText(Path.Combine(repo, "nginx.conf")).Replace("8080", "18080").Replace("9000", "19000"));
        mono = Start("fastcgi-mono-server4", "--applications=/:src", "--socket=tcp:127.0.0.1:19000");
        nginx = Start("nginx", "-p", root + "/", "-c", "nginx.conf");

        HttpClientHandler handler = new HttpClientHandler();
        handler.CookieContainer = new CookieContainer();
        // Redirects are not followed, so a test can see the 302 itself. The cookie container keeps
        // the ASP.NET session between requests.
        handler.AllowAutoRedirect = false;
        Client = new HttpClient(handler);
        Client.BaseAddress = new Uri("http://127.0.0.1:18080/");
        // Polls once a second until the page answers 200. Connection failures while the servers
        // start surface from .Result as AggregateException and are retried. After 91 tries the
        // fixture gives up.
        for (int i = 0; ; i++)
        {
            try
            {
                if (Client.GetAsync("CHART_RPT2.aspx?Sel=CHART_RPT2&LoginUserId=hq").Result.StatusCode == HttpStatusCode.OK)
                {
                    break;
                }
            }
            catch (AggregateException)
            {
            }
            if (i == 90)
            {
                throw new TimeoutException("the page did not answer");
            }
            Thread.Sleep(1000);
        }
    }

    private Process Start(string file, params string[] args)
    {
        ProcessStartInfo info = new ProcessStartInfo(file, args);
        // Both servers run in the copy, so nginx's -p prefix and the relative src path resolve
        // there.
        info.WorkingDirectory = root;
        return Process.Start(info);
    }

    /// <summary>
    /// Runs a command to completion, writing input to its standard input when input is given, and
    /// throws if the command exits with a non-zero code. Closing standard input lets sqlite3 reach
    /// the end of its input and exit.
    /// </summary>
    private void Run(string file, string input, params string[] args)
    {
        ProcessStartInfo info = new ProcessStartInfo(file, args);
        info.RedirectStandardInput = input != null;
        using (Process process = Process.Start(info))
        {
            if (input != null)
            {
                process.StandardInput.Write(input);
                process.StandardInput.Close();
            }
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException(file + " failed");
            }
        }
    }

    /// <summary>
    /// Kill(true) also ends each server's child processes before the copy is deleted.
    /// </summary>
    public void Dispose()
    {
        Client.Dispose();
        nginx.Kill(true);
        mono.Kill(true);
        Directory.Delete(root, true);
    }
}
