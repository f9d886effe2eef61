/*
 * Runs the whole visitor path through real ASP.NET requests: the 404 page, then
 * OldUrlRedirectPage, then RedirectPage. Through IClassFixture, RedirectSite starts one host for
 * the class at portal:8080 and fills the list with items made for the tests below. Each test reads
 * the text from Browse: one "status URL" line for each hop, followed by the final page's HTML.
 */
using System;
using System.Linq;
using Xunit;

/// <summary>
/// 例のホストで登録したサイト（要求はすべてASP.NETを通る）
/// </summary>
public class RedirectSite
{
    /// <summary>
    /// The host starts in the field initializer, before the constructor body activates and fills
    /// it.
    /// </summary>
    public readonly RedirectHost Host = RedirectHost.Start();

    public RedirectSite()
    {
        Host.Activate("http://portal:8080");
        // Each item serves a test. "/docs", "/team/" and "/wiki/x" are prefix items for the prefix
        // rules. The two "first.aspx" items check that the first one wins. The "q.aspx" target
        // holds & and quotes to test encoding.
        Host.AddRedirect("http://portal:8080/Old/News.aspx", "http://portal:8080/news/default.aspx", false, "Moved.");
        Host.AddRedirect("http://portal:8080/docs", "http://portal:8080/library", true, "");
        Host.AddRedirect("http://portal:8080/team/", "http://portal:8080/groups/", true, "");
        Host.AddRedirect("http://portal:8080/wiki/x", "http://portal:8080/kb", true, "");
        Host.AddRedirect("http://portal:8080/first.aspx", "http://portal:8080/one.aspx", false, "");
        Host.AddRedirect("http://portal:8080/first.aspx", "http://portal:8080/two.aspx", false, "");
        Host.AddRedirect("http://portal:8080/q.aspx", "http://portal:8080/search.aspx?a=1&b=\"2\"", false, "");
    }
}

/// <summary>
/// 404ページ → OldUrlRedirectPage → RedirectPage のテスト
/// </summary>
public class RedirectPageTests : IClassFixture<RedirectSite>
{
    readonly RedirectHost host;

    public RedirectPageTests(RedirectSite site)
    {
        host = site.Host;
    }

    static string Meta(string url)
    {
        // The expected refresh tag, with its 3-second delay, that RedirectPage writes for a found
        // URL.
        return "<meta http-equiv=\"REFRESH\" content=\"3;url=" + url + "\">";
    }

    [Fact]
    public void MissingPageIsSentThroughTheOldUrlPageToTheRedirectPage()
    {
        string text = host.Browse("http://portal:8080/old/news.aspx");

        Assert.Contains("404 page served: /_Layouts/1033/BPRS404.html", text);
        Assert.Contains("302 http://portal:8080/_Layouts/TalveVel/OldUrlRedirectPage.aspx?oldUrl=", text);
        // The 302 answer leads to RedirectPage, which answers 200 with the old URL carried on in
        // the query.
        Assert.Contains("200 http://portal:8080/_Layouts/TalveVel/BPRS/RedirectPage.aspx?oldUrl=http:%2f%2fportal:8080%2fold%2fnews.aspx", text);
    }

    [Fact]
    public void ExactMatchIgnoresCaseAndShowsTheRedirect()
    {
        string text = host.Browse("http://portal:8080/OLD/NEWS.ASPX");

        Assert.Contains(Meta("http://portal:8080/news/default.aspx"), text);
        Assert.Contains("This page has moved.", text);
        Assert.Contains(">Old URL</span> <a id=\"OldUrl\" href=\"#\">http://portal:8080/OLD/NEWS.ASPX</a>", text);
        Assert.Contains("<a id=\"NewUrl\" href=\"http://portal:8080/news/default.aspx\">", text);
        Assert.Contains("Moved.", text);
    }

    [Fact]
    public void PrefixMatchAppendsTheRestAndLongerAddressesNeedATrailingSlash()
    {
        // "/docs" followed by "/a/b.aspx" maps onto "/library/a/b.aspx". "/team" matches the
        // "/team/" item. "/wiki", shorter than the "/wiki/x" item, gets no redirect.
        Assert.Contains(Meta("http://portal:8080/library/a/b.aspx"), host.Browse("http://portal:8080/docs/a/b.aspx"));
        Assert.Contains(Meta("http://portal:8080/groups/"), host.Browse("http://portal:8080/team"));
        Assert.DoesNotContain("<meta", host.Browse("http://portal:8080/wiki"));

        string query = host.Browse("http://portal:8080/docs/a.aspx?a=1&copy=2");
        // The query is kept and shown HTML-encoded. Unencoded, "&copy" would display as the ©
        // entity.
        Assert.Contains(">http://portal:8080/docs/a.aspx?a=1&amp;copy=2</a>", query);
        Assert.Contains(">http://portal:8080/library/a.aspx?a=1&amp;copy=2</a>", query);
    }

    [Fact]
    public void FirstMatchingItemWins()
    {
        // The item for one.aspx was added before the one for two.aspx, and one.aspx is the result.
        Assert.Contains(Meta("http://portal:8080/one.aspx"), host.Browse("http://portal:8080/first.aspx"));
    }

    [Fact]
    public void NewUrlIsAttributeEncodedInTheMetaTag()
    {
        Assert.Contains(Meta("http://portal:8080/search.aspx?a=1&amp;b=&quot;2&quot;"), host.Browse("http://portal:8080/q.aspx"));
    }

    [Fact]
    public void NoMatchShowsOnlyThe404Header()
    {
        string text = host.Browse("http://portal:8080/nothing.aspx");

        Assert.Contains("The page you requested could not be found.", text);
        Assert.DoesNotContain("<meta", text);
        Assert.DoesNotContain("OldUrlTitle", text);
    }

    [Fact]
    public void OldUrlOnNoSiteCollectionIsNotRedirected()
    {
        // No site collection is registered for this host, so there must be no 302. The old-URL
        // page answers 200 with an empty body, which is why the text ends in two newlines.
        string text = host.Browse("http://elsewhere:81/x.aspx");

        Assert.DoesNotContain("302", text);
        Assert.EndsWith("200 http://elsewhere:81/_Layouts/TalveVel/OldUrlRedirectPage.aspx?oldUrl=http:%2F%2Felsewhere:81%2Fx.aspx\n\n", text);
    }

    [Fact]
    public void TheFiftySecondLoadInANewApplicationShowsTheTrialHeader()
    {
        // A new RedirectSite is a separate application, so the loads counted here start from zero.
        // Load 51 (index 50) still redirects, while load 52 (index 51) shows only the trial
        // header.
        RedirectHost fresh = new RedirectSite().Host;
        string[] loads = Enumerable.Range(0, 52).Select(i => fresh.Browse("http://portal:8080/old/news.aspx")).ToArray();

        Assert.Contains(Meta("http://portal:8080/news/default.aspx"), loads[50]);
        Assert.Contains("(trial): this page can no longer be shown.", loads[51]);
        Assert.DoesNotContain("<meta", loads[51]);
        Assert.DoesNotContain("This page has moved.", loads[51]);
    }
}
