/*
 * Calls the two feature receivers and the list event receiver directly, the way SharePoint would,
 * against new in-memory sites. Their results are checked both in the object model and in the event
 * log. The static constructor points Mono's event log at a temporary folder, and LogEntries reads
 * the entry files back from there. That folder is shared by all tests in the run, so assertions
 * pick out their own entries by a unique site URL or by comparing counts taken before and after.
 */
using System;
using System.IO;
using System.Linq;
using BlankPageRedirectSolution;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

/// <summary>
/// SharePointが呼ぶとおりにFeatureReceiverとリストのイベントレシーバーを呼ぶテスト
/// </summary>
public class ReceiverTests
{
    static readonly Guid listFeatureId = new Guid("7c4c74d1-4f1d-43e4-9f93-d50d12faed87");
    static readonly Guid webFeatureId = new Guid("bb73eb0b-e83d-410a-94c1-c31158ec8b19");
    /// <summary>
    /// A new folder for each run, so entries left by earlier runs are never counted.
    /// </summary>
    static readonly string logDir = Path.Combine(Path.GetTempPath(), "bprs-tests-" + Guid.NewGuid());

    static ReceiverTests()
    {
        // This must be set before the first EventLog write. The "local:" prefix makes Mono keep
        // entries as files under logDir instead of in a system log.
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + logDir);
    }

    /// <summary>
    /// イベントログの全エントリ
    /// </summary>
    static string[] LogEntries()
    {
        // Gives an empty array until the first entry creates the folder. Each element is the text
        // of one .log file, and the tests count these as entries.
        return Directory.Exists(logDir)
            ? Directory.GetFiles(logDir, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText).ToArray()
            : new string[0];
    }

    static SPFeatureReceiverProperties Feature(object parent)
    {
        return new SPFeatureReceiverProperties { Feature = new SPFeature { Parent = parent } };
    }

    static SPSite NewSite()
    {
        // Each site gets its own host name because SPSite keeps every site in one static list and
        // matches URLs by prefix. The unique URL also sets this test's log lines apart from those
        // of other tests.
        string url = "http://bprs-" + Guid.NewGuid().ToString("N") + ":8080";
        return new SPSite(new SPWebApplication(url), url, 1033);
    }

    /// <summary>
    /// サイトコレクションの機能を有効にする（要求のないスクリプトからの有効化のように）
    /// </summary>
    static SPList Activate(SPSite site)
    {
        new FeatureReceiver2().FeatureActivated(Feature(site));
        // Single also asserts that exactly one list was created from the list feature id; zero or
        // two would throw.
        return site.RootWeb.Lists.Cast<SPList>().Single(l => l.TemplateFeatureId == listFeatureId);
    }

    [Fact]
    public void WebApplicationFeatureSetsAndResetsThe404PageAndLogs()
    {
        SPSite site = NewSite();
        SPWebApplication webApp = site.WebApplication;

        new FeatureReceiver1().FeatureActivated(Feature(webApp));
        Assert.Equal("BPRS404.html", webApp.FileNotFoundPage);
        Assert.Contains(LogEntries(), e => e.Contains("EntryType: 4") && e.Contains("Source: TalveVel")
                                           && e.Contains("WebApplicationSetting]" + site.Url));

        new FeatureReceiver1().FeatureDeactivating(Feature(webApp));
        Assert.Null(webApp.FileNotFoundPage);
        webApp.FileNotFoundPage = "BPRS404.html";
        new FeatureReceiver1().FeatureUninstalling(Feature(webApp));
        Assert.Null(webApp.FileNotFoundPage);
        Assert.Equal(2, LogEntries().Count(e => e.Contains("WebApplicationUnSetting]" + site.Url)));

        // Given a site instead of a web application as Parent, the web-application receiver must
        // leave the page untouched.
        webApp.FileNotFoundPage = "x.html";
        new FeatureReceiver1().FeatureActivated(Feature(site));
        Assert.Equal("x.html", webApp.FileNotFoundPage);
    }

    [Fact]
    public void SiteFeatureCreatesTheHiddenRedirectSettingsList()
    {
        SPSite site = NewSite();
        SPList list = Activate(site);

        Assert.Equal("Redirect Settings", list.Title);
        Assert.Equal("Old URLs and the new URLs that their visitors are sent to.", list.Description);
        // The order is the order of enumeration. "Old URL" is the list's built-in Title field, so
        // it comes first.
        Assert.Equal(new[] { "Old URL", "New URL", "Prefix Search", "Comments" },
                     list.Fields.Cast<SPField>().Select(f => f.Title));
        Assert.Equal(SPFieldType.URL, list.Fields.GetFieldByInternalName("NewUrl").Type);
        Assert.True(list.Fields.GetFieldByInternalName("NewUrl").Required);
        Assert.Equal(SPFieldType.Boolean, list.Fields.GetFieldByInternalName("PrefixSearch").Type);
        SPFieldMultiLineText comments = (SPFieldMultiLineText)list.Fields.GetFieldByInternalName("Comments");
        Assert.True(comments.RichText);
        Assert.True(list.Views[0].ViewFields.Explicit("New URL") && list.Views[0].ViewFields.Explicit("Prefix Search")
                    && list.Views[0].ViewFields.Explicit("Comments"));
        Assert.True(list.Hidden && list.NoCrawl);
        Assert.False(list.AllowDeletion || list.EnableFolderCreation || list.EnableMinorVersions);
        Assert.NotNull(site.Features[listFeatureId]);
        Assert.NotNull(site.RootWeb.Features[webFeatureId]);
    }

    [Fact]
    public void SecondActivationReusesTheListAndItsFields()
    {
        SPSite site = NewSite();
        SPList first = Activate(site);
        // A second activation on the same site must reuse the list. The count of four fields and
        // the single root-web feature show that nothing was added twice.
        SPList second = Activate(site);

        Assert.Same(first, second);
        Assert.Single(site.RootWeb.Lists.Cast<SPList>());
        Assert.Equal(4, second.Fields.Cast<SPField>().Count());
        Assert.IsType<SPFieldMultiLineText>(second.Fields.GetFieldByInternalName("Comments"));
        Assert.Single(site.RootWeb.Features.Cast<SPFeature>());
    }

    [Fact]
    public void SiteFeatureRemovalDeletesTheListAndItsFeatures()
    {
        SPSite site = NewSite();
        Activate(site);

        new FeatureReceiver2().FeatureDeactivating(Feature(site));

        Assert.Empty(site.RootWeb.Lists.Cast<SPList>());
        Assert.Null(site.Features[listFeatureId]);
        Assert.Null(site.RootWeb.Features[webFeatureId]);

        // Uninstalling must also delete the list, and not only deactivating.
        Activate(site);
        new FeatureReceiver2().FeatureUninstalling(Feature(site));
        Assert.Empty(site.RootWeb.Lists.Cast<SPList>());
    }

    [Fact]
    public void SiteFeatureOnAnotherParentLogsAnErrorAndChangesNothing()
    {
        SPSite site = NewSite();
        Activate(site);
        // The log is shared across tests, so a count is taken first and a single new error entry
        // is expected after it.
        int before = LogEntries().Count(e => e.Contains("(siteObject is null)"));

        // The web application is the wrong parent for the site receiver. It must log an error
        // (EntryType 1) and leave the list and the web feature in place.
        new FeatureReceiver2().FeatureDeactivating(Feature(site.WebApplication));

        Assert.Single(site.RootWeb.Lists.Cast<SPList>());
        Assert.NotNull(site.RootWeb.Features[webFeatureId]);
        Assert.Equal(before + 1, LogEntries().Count(e => e.Contains("EntryType: 1") && e.Contains("Uninstall](siteObject is null)")));
    }

    [Fact]
    public void ColumnChangesAreCancelledOnlyOnTheRedirectSettingsList()
    {
        SPSite site = NewSite();
        SPList list = Activate(site);
        // A random template feature id keeps this list from matching the redirect list, so it
        // shows the receiver tells lists apart by that id.
        SPList other = site.RootWeb.Lists[site.RootWeb.Lists.Add("Other", "", "Lists/Other", Guid.NewGuid().ToString(),
                                                                 100, "100", SPListTemplate.QuickLaunchOptions.DefaultValue)];
        RedirectSettingListListEventReceiver receiver = new RedirectSettingListListEventReceiver();
        Action<SPListEventProperties>[] events = { receiver.FieldAdding, receiver.FieldDeleting, receiver.FieldUpdating };

        foreach (Action<SPListEventProperties> fire in events)
        {
            // New properties are made for each event, since Cancel stays true once a receiver has
            // set it.
            SPListEventProperties onRedirectList = new SPListEventProperties { List = list };
            SPListEventProperties onOther = new SPListEventProperties { List = other };
            fire(onRedirectList);
            fire(onOther);
            Assert.True(onRedirectList.Cancel);
            Assert.False(onOther.Cancel);
        }
    }
}
