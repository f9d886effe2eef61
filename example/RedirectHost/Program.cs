/*
 * Activates a RedirectHost for the site URL, registers each tab-separated line of the redirects
 * file, adds a column, browses the remaining argument URLs and deactivates, printing what those
 * calls return.
 */
using System;
using System.IO;

/// <summary>
/// mono RedirectHost.exe SITE_URL REDIRECTS_FILE URL...
/// </summary>
static class Program
{
    static void Main(string[] args)
    {
        RedirectHost host = RedirectHost.Start();
        Console.Write(host.Activate(args[0]));
        foreach (string line in File.ReadAllLines(args[1]))
        {
            // 旧URL、新URL、前方一致（true/false）、コメント（タブ区切り）
            string[] columns = line.Split('\t');
            // A line with fewer than three columns, including an empty line, or a third column
            // that bool.Parse rejects throws and ends the run.
            host.AddRedirect(columns[0], columns[1], bool.Parse(columns[2]), columns.Length > 3 ? columns[3] : string.Empty);
        }
        Console.Write(host.AddColumn("Extra"));
        for (int i = 2; i < args.Length; i++)
        {
            Console.Write(host.Browse(args[i]));
        }
        Console.Write(host.Deactivate());
    }
}
