/*
 * Shows where an old URL now lives and sends the browser there. Page_Load takes the oldUrl request
 * parameter and finds the redirect-settings list in the root web by its template feature id. It
 * then walks the items in list order until one matches, either exactly or as a prefix, ignoring
 * letter case. A match fills the labels and sets RedirectUrl; Render then writes a meta refresh to
 * that URL ahead of the page markup. With no match, or once the shared counter has passed 50, only
 * the header text is shown and no refresh is written.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Text;

/// <summary>
/// Redirect実行ページ
/// </summary>
public class RedirectPage : LayoutsPageBase 
{
    /// <summary>
    /// Label and link controls declared in the page markup; Page_Load either fills them or hides
    /// all but the header.
    /// </summary>
    protected Label HedderTextTitle;
    protected Label OldUrlTitle;
    protected HyperLink OldUrl;
    protected Label NewUrlTitle;
    protected HyperLink NewUrl;
    protected Label Comment;

    /// <summary>
    /// 脆弱性対策：継続的なアクセス防止
    /// </summary>
    static int cnt;

    /// <summary>
    /// 転送用のURLを退避しておく
    /// </summary>
    protected string RedirectUrl = string.Empty;

    /// <summary>
    /// Page_Load
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        uint lCultureID = SPContext.Current.Web.Language;

        //旧URLストリング
        string oldUrlStr = string.Empty;
        string oldUrlBase = string.Empty;

        //旧URLからのリダイレクトＵＲＬ
        string newUrlBase = string.Empty;
        //コメント
        string comments = string.Empty;
        //前方一致検索
        bool prefixSearch = false;

        //リダイレクトフラグ
        bool redirectflg = false;

        oldUrlStr = Request.Params["oldUrl"];               

        //Redirect情報リストのインスタンス変数
        SPList redirectInfoList = null;

        //継続的なアクセス防止
        if (cnt > 50)
        {
            // cnt is static, so it counts page loads across all requests in the application domain
            // and is only incremented here; from the 52nd load on, every request gets this header
            // with the other fields hidden.
            HedderTextTitle.Text = SPUtility.GetLocalizedString("$Resources: HedderTextTrial",
                                "TalveVel_BPRS", lCultureID).ToString();
            OldUrlTitle.Visible = false;
            OldUrl.Visible = false;
            NewUrlTitle.Visible = false;
            NewUrl.Visible = false;
            Comment.Visible = false;
            return;
        }
        cnt++;

        //Redirect情報リストを探す
        Guid redirectInfoListFeatureId = new Guid("7c4c74d1-4f1d-43e4-9f93-d50d12faed87");
        // The list is found by the same template feature id FeatureReceiver2 uses when creating
        // it, not by name.
        foreach (SPList list in this.Site.RootWeb.Lists)
        {
            if (list.TemplateFeatureId == redirectInfoListFeatureId)
            {
                redirectInfoList = list;
                break;
            }
        }

        if (redirectInfoList != null)
        {
            //リスト内のアイテムをすべて列挙して比較する
            foreach (SPListItem item in redirectInfoList.Items)
            {
                //アイテムを取得する
                SPFieldCollection fields = redirectInfoList.Fields;

                // Columns are read by id through their internal names; missing Title or NewUrl
                // values become empty strings below.
                oldUrlBase = item[fields.GetFieldByInternalName("Title").Id] as string;
                newUrlBase = item[fields.GetFieldByInternalName("NewUrl").Id] as string;
                prefixSearch = (bool)item[fields.GetFieldByInternalName("PrefixSearch").Id];
                comments = item[fields.GetFieldByInternalName("Comments").Id] as string;

                // Reset for each item, so after the loop RedirectUrl is non-empty only when an
                // item matched.
                RedirectUrl = string.Empty;

                if (oldUrlBase == null)
                {
                    oldUrlBase = string.Empty;
                }
                if (newUrlBase == null)
                {
                    newUrlBase = string.Empty;
                }
                if (RedirectUrl == null)
                {
                    RedirectUrl = string.Empty;
                }

                //完全一致
                if (!prefixSearch)
                {  
                    // Exact mode: the whole requested URL must equal Title apart from letter case.
                    if (oldUrlStr.ToLower().CompareTo(oldUrlBase.ToLower()) == 0)
                    {
                        RedirectUrl = newUrlBase;
                        //ラベルにタイトルを設定
                        HedderTextTitle.Text = SPUtility.GetLocalizedString("$Resources: HedderTextRedirectTitleTrial",
                                            "TalveVel_BPRS", lCultureID).ToString();
                        OldUrlTitle.Text=SPUtility.GetLocalizedString("$Resources: OldUrlTitle",
                                            "TalveVel_BPRS", lCultureID).ToString(); 
                        OldUrl.Text = HttpUtility.HtmlEncode(oldUrlStr);
                        // The old link points nowhere; only the new URL is a live link, and both
                        // displayed URLs are HTML-encoded.
                        OldUrl.NavigateUrl = "#";
                        NewUrlTitle.Text=SPUtility.GetLocalizedString("$Resources: NewUrlTitle",
                            "TalveVel_BPRS", lCultureID).ToString();
                        NewUrl.Text = HttpUtility.HtmlEncode(RedirectUrl);
                        NewUrl.NavigateUrl = RedirectUrl;
                        Comment.Text = comments;

                        redirectflg = true;
                        break;
                    }
                }
                //前方一致
                else
                {
                    //登録URLの方が長い場合は、「/」で終わるときだけ末尾の「/」を除いて比較する
                    if (oldUrlBase.Length > oldUrlStr.Length)
                    {
                        // A registered URL longer than the request can only match if it ends in
                        // '/'. For example, Title "/sites/old/" with request "/sites/old" is cut
                        // to "/sites/old"; without a trailing slash the item is skipped.
                        if (oldUrlBase.Length != oldUrlBase.LastIndexOf('/') + 1)
                        {
                            continue;
                        }
                        else
                        {
                            oldUrlBase = oldUrlBase.Substring(0, oldUrlBase.LastIndexOf('/'));
                        }
                    }

                    //頭部分がオールドURLと同じ場合はURLをくっつける
                    if (oldUrlStr.Length >= oldUrlBase.Length &&
                        oldUrlStr.Substring(0, oldUrlBase.Length).ToLower().
                        CompareTo(oldUrlBase.ToLower()) == 0)
                    {
                        // The rest of the request after the matched prefix is appended: Title
                        // "/old", NewUrl "/new" and request "/old/a.aspx" give "/new/a.aspx".
                        RedirectUrl = newUrlBase + oldUrlStr.Substring(oldUrlBase.Length);
                        //ラベルにタイトルを設定
                        HedderTextTitle.Text = SPUtility.GetLocalizedString("$Resources: HedderTextRedirectTitleTrial",
                                            "TalveVel_BPRS", lCultureID).ToString();
                        OldUrlTitle.Text=SPUtility.GetLocalizedString("$Resources: OldUrlTitle",
                                            "TalveVel_BPRS", lCultureID).ToString(); 
                        OldUrl.Text = HttpUtility.HtmlEncode(oldUrlStr);
                        OldUrl.NavigateUrl = "#";
                        NewUrlTitle.Text=SPUtility.GetLocalizedString("$Resources: NewUrlTitle",
                            "TalveVel_BPRS", lCultureID).ToString();
                        NewUrl.Text = HttpUtility.HtmlEncode(RedirectUrl);
                        NewUrl.NavigateUrl = RedirectUrl;
                        Comment.Text = comments;

                        redirectflg = true;
                        break;
                    }
                }
            }
        }

        //リダイレクト用のURLが見つからないとき
        if (!redirectflg)
        {
            // Reached when the list is missing, is empty, or no item matched.
            HedderTextTitle.Text = SPUtility.GetLocalizedString("$Resources: HedderText404Trial",
                                   "TalveVel_BPRS", lCultureID).ToString();
            OldUrlTitle.Visible = false;
            OldUrl.Visible = false;
            NewUrlTitle.Visible = false;
            NewUrl.Visible = false;
            Comment.Visible = false;
        }
    }

    /// <summary>
    /// Appendで<meta http-equiv="REFRESH" content="3;URL=XXX">の設定
    /// </summary>
    /// <param name="writer"></param>
    protected override void Render(System.Web.UI.HtmlTextWriter writer)
    {
        uint lCultureID = SPContext.Current.Web.Language;

        //Metaタグの追加
        if (RedirectUrl != string.Empty)
        {
            // Only written when a match set RedirectUrl; the delay before the refresh comes from
            // the RedirectWaitTime resource, and the URL is attribute-encoded for the content
            // value.
            StringBuilder mySb = new StringBuilder();
            mySb.Append("<meta http-equiv=\"REFRESH\" content=\"");
            mySb.Append(SPUtility.GetLocalizedString("$Resources: RedirectWaitTime",
                        "TalveVel_BPRS", lCultureID).ToString());
            mySb.Append(";url=");
            mySb.Append(HttpUtility.HtmlAttributeEncode(RedirectUrl));
            mySb.Append("\">");
            writer.WriteLine(mySb.ToString());
        }
        // The meta tag is written before the page's own output.
        base.Render(writer);
    }
}
