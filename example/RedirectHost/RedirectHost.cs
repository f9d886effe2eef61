// SharePoint（このソリューションを読み込むホスト）の役を演じる例です。SharePoint そのものではありません。
// 機能の有効化・リストのイベント・_layouts のページの配信を、プロジェクトのクラスと Mono の ASP.NET で行います。
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using BlankPageRedirectSolution;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

/// <summary>
/// ASP.NETのアプリケーションの中でSharePointの役をするホスト
/// </summary>
public class RedirectHost : MarshalByRefObject
{
    /// <summary>
    /// Identifies the redirect-settings list: RedirectList picks the root-web list whose
    /// TemplateFeatureId equals this id.
    /// </summary>
    static readonly Guid listFeatureId = new Guid("7c4c74d1-4f1d-43e4-9f93-d50d12faed87");
    /// <summary>
    /// AddColumn fires the list event receiver only while a feature with this id is active on the
    /// root web. This stands in for the binding that such a feature would make.
    /// </summary>
    static readonly Guid webFeatureId = new Guid("bb73eb0b-e83d-410a-94c1-c31158ec8b19");

    /// <summary>
    /// Activate sets both fields. AddRedirect, AddColumn, Browse and Deactivate all reach
    /// site.RootWeb, so Activate has to run first.
    /// </summary>
    SPWebApplication webApp;
    SPSite site;

    /// <summary>
    /// Webルート（ページ、Resources、bin）を作ってASP.NETを開始する
    /// </summary>
    public static RedirectHost Start()
    {
        // The _Layouts and Resources folders are read from under this directory, and their paths
        // relative to it are kept in the new root.
        string from = AppDomain.CurrentDomain.BaseDirectory;
        // A fresh folder name for each Start lets several hosts (the tests start more than one)
        // copy their files without colliding. File.Copy in Copy throws when a target file already
        // exists.
        string root = Path.Combine(Path.GetTempPath(), "bprs-web-" + Guid.NewGuid().ToString("N"));
        foreach (string folder in new[] { "_Layouts", "Resources" })
        {
            foreach (string file in Directory.GetFiles(Path.Combine(from, folder), "*", SearchOption.AllDirectories))
            {
                // Cutting off the base directory keeps the relative path. For example, base
                // "/app/" and file "/app/_Layouts/1033/BPRS404.html" give
                // "_Layouts/1033/BPRS404.html" under root. TrimStart covers a base directory given
                // without a trailing separator.
                Copy(file, Path.Combine(root, file.Substring(from.Length).TrimStart(Path.DirectorySeparatorChar)));
            }
        }
        // ASP.NET loads application assemblies from bin. Copying the stubs, the solution's
        // receivers and pages, and this host's own assembly lets the new application domain
        // resolve them.
        foreach (Type type in new[] { typeof(SPSite), typeof(FeatureReceiver1), typeof(OldUrlRedirectPage), typeof(RedirectHost) })
        {
            Copy(type.Assembly.Location, Path.Combine(root, "bin", Path.GetFileName(type.Assembly.Location)));
        }
        // CreateApplicationHost starts an application domain rooted at the copied folder and
        // returns a proxy, which is why the class derives from MarshalByRefObject. Every later
        // call on the returned object runs inside that domain, next to the pages it serves and the
        // SPSite list they search.
        return (RedirectHost)ApplicationHost.CreateApplicationHost(typeof(RedirectHost), "/", root);
    }

    /// <summary>
    /// Creates any missing folders first. It does not overwrite, so it throws if the target already
    /// exists.
    /// </summary>
    static void Copy(string file, string target)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        File.Copy(file, target);
    }

    /// <summary>
    /// Receivers read the activation scope from Feature.Parent (a web application or a site), so
    /// only Parent is filled in.
    /// </summary>
    static SPFeatureReceiverProperties Properties(object parent)
    {
        return new SPFeatureReceiverProperties { Feature = new SPFeature { Parent = parent } };
    }

    /// <summary>
    /// Returns the first matching list, or null when there is none, as after Deactivate. Activate,
    /// AddRedirect and AddColumn use the result without checking it, so the list must already exist
    /// when they are called.
    /// </summary>
    SPList RedirectList()
    {
        foreach (SPList list in site.RootWeb.Lists)
        {
            if (list.TemplateFeatureId == listFeatureId)
            {
                return list;
            }
        }
        return null;
    }

    /// <summary>
    /// Webアプリケーションとサイトコレクションを作り、二つの機能を有効にする
    /// </summary>
    public string Activate(string siteUrl)
    {
        // Language 1033 becomes site.RootWeb.Language, which Browse puts into the _Layouts path of
        // the 404 page.
        webApp = new SPWebApplication(siteUrl);
        site = new SPSite(webApp, siteUrl, 1033);
        // The web-application receiver runs first and the site receiver second. RedirectList on
        // the next line can only find the list once the site receiver has run.
        new FeatureReceiver1().FeatureActivated(Properties(webApp));
        new FeatureReceiver2().FeatureActivated(Properties(site));
        SPList list = RedirectList();
        // With the receivers behaving as the tests expect, this gives "FileNotFoundPage:
        // BPRS404.html", then "List: Redirect Settings", then "Columns: [Old URL] [New URL]
        // [Prefix Search] [Comments]".
        StringBuilder text = new StringBuilder("FileNotFoundPage: " + webApp.FileNotFoundPage + "\nList: " + list.Title + "\nColumns:");
        foreach (SPField field in list.Fields)
        {
            text.Append(" [" + field.Title + "]");
        }
        return text.Append("\n").ToString();
    }

    /// <summary>
    /// リストの新規フォームのようにアイテムを登録する
    /// </summary>
    public void AddRedirect(string oldUrl, string newUrl, bool prefixSearch, string comments)
    {
        // Items.Add returns an item that is not yet in the list; the item is stored only when
        // Update is called at the end. The keys are internal names, and the old URL goes into the
        // built-in Title field.
        SPListItem item = RedirectList().Items.Add();
        item["Title"] = oldUrl;
        item["NewUrl"] = newUrl;
        item["PrefixSearch"] = prefixSearch;
        item["Comments"] = comments;
        item.Update();
    }

    /// <summary>
    /// リストの設定ページのように列を追加する（Web機能が結び付けたイベントレシーバーを呼ぶ）
    /// </summary>
    public string AddColumn(string name)
    {
        // A single properties object carries the receiver's Cancel decision to the check that
        // follows, so the receiver must run before the field is added.
        SPListEventProperties properties = new SPListEventProperties { List = RedirectList() };
        if (site.RootWeb.Features[webFeatureId] != null)
        {
            new RedirectSettingListListEventReceiver().FieldAdding(properties);
        }
        if (!properties.Cancel)
        {
            properties.List.Fields.Add(name, SPFieldType.Text, false);
        }
        return "Column " + name + ": " + (properties.Cancel ? "cancelled" : "added") + "\n";
    }

    /// <summary>
    /// 存在しないページを訪問者として開き、404ページのスクリプトのようにリダイレクトをたどる
    /// </summary>
    public string Browse(string url)
    {
        StringBuilder text = new StringBuilder("GET " + url + "\n");
        // For example "_Layouts/1033/BPRS404.html". When FileNotFoundPage is null (after
        // Deactivate), this becomes the folder "_Layouts/1033/", and File.Exists is false for a
        // folder. The result is then a plain 404.
        string notFoundPage = "_Layouts/" + site.RootWeb.Language + "/" + webApp.FileNotFoundPage;
        if (!File.Exists(Path.Combine(HttpRuntime.AppDomainAppPath, notFoundPage)))
        {
            return text.Append("404 Not Found\n").ToString();
        }
        text.Append("404 page served: /" + notFoundPage + "\n");
        // The host follows what the 404 page's script does: it moves on to the old-URL page on the
        // same host and port, with the missing URL escaped into the oldUrl query value.
        Uri next = new Uri(new Uri(url), "/_Layouts/TalveVel/OldUrlRedirectPage.aspx?oldUrl=" + Uri.EscapeDataString(url));
        // Each pass records "status URL" and resolves a relative Location against the current URL.
        // The first response without a Location ends the loop, and its body is appended.
        while (true)
        {
            // Each hop gets a new request and writer, so Status, Location and Output belong to
            // that response only.
            HostRequest request = new HostRequest(next, new StringWriter());
            HttpRuntime.ProcessRequest(request);
            // ProcessRequest may finish after it returns. Status, Location and Output are read
            // only after EndOfRequest has set Done.
            request.Done.WaitOne();
            text.Append(request.Status + " " + next + "\n");
            if (request.Location == null)
            {
                return text.Append(request.Output + "\n").ToString();
            }
            next = new Uri(next, request.Location);
        }
    }

    /// <summary>
    /// 二つの機能を無効にする
    /// </summary>
    public string Deactivate()
    {
        // This runs in the reverse of Activate's order. After it, FileNotFoundPage is expected to
        // be null, which concatenates as an empty string.
        new FeatureReceiver2().FeatureDeactivating(Properties(site));
        new FeatureReceiver1().FeatureDeactivating(Properties(webApp));
        return "FileNotFoundPage: " + webApp.FileNotFoundPage + "\nList still there: " + (RedirectList() != null) + "\n";
    }

    /// <summary>
    /// 要求のホスト名を渡し、状態とLocationヘッダーを記録する要求
    /// </summary>
    class HostRequest : SimpleWorkerRequest
    {
        /// <summary>
        /// The request keeps the full URL so that Request.Url, from which SPContext.Current finds
        /// the site collection, shows the original host and port (such as portal:8080) and not the
        /// defaults of SimpleWorkerRequest.
        /// </summary>
        readonly Uri url;
        public readonly TextWriter Output;
        public readonly ManualResetEvent Done = new ManualResetEvent(false);
        public int Status;
        public string Location;

        /// <summary>
        /// The application sits at "/", so the base class gets the page path without its leading
        /// slash, and the query without its "?".
        /// </summary>
        public HostRequest(Uri url, TextWriter output)
            : base(url.AbsolutePath.TrimStart('/'), url.Query.TrimStart('?'), output)
        {
            this.url = url;
            Output = output;
        }

        /// <summary>
        /// The next four overrides give the whole absolute path as the file path, with no extra
        /// path info, and map it under the copied web root for ASP.NET to find the .aspx file.
        /// </summary>
        public override string GetUriPath()
        {
            return url.AbsolutePath;
        }

        public override string GetFilePath()
        {
            return url.AbsolutePath;
        }

        public override string GetPathInfo()
        {
            return string.Empty;
        }

        public override string GetFilePathTranslated()
        {
            return Path.Combine(HttpRuntime.AppDomainAppPath, url.AbsolutePath.TrimStart('/'));
        }

        public override string GetServerName()
        {
            return url.Host;
        }

        public override int GetLocalPort()
        {
            return url.Port;
        }

        /// <summary>
        /// Only the code is kept; the description is ignored.
        /// </summary>
        public override void SendStatus(int statusCode, string statusDescription)
        {
            Status = statusCode;
        }

        /// <summary>
        /// ASP.NET may send Location either as a known header (index HeaderLocation) or by name, so
        /// both paths record it. A Location that stays null ends the loop in Browse.
        /// </summary>
        public override void SendKnownResponseHeader(int index, string value)
        {
            if (index == HeaderLocation)
            {
                Location = value;
            }
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            if (name == "Location")
            {
                Location = value;
            }
        }

        /// <summary>
        /// Releases Browse, which waits on Done before reading the result.
        /// </summary>
        public override void EndOfRequest()
        {
            Done.Set();
        }
    }
}
