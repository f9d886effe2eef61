/*
 * Opens the site collection containing the URL in the oldUrl parameter and redirects to that
 * site's RedirectPage.aspx layouts page, passing the old URL along URL-encoded.
 */
using System;
using System.Web;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using System.Text;

/// <summary>
/// OldUrlRedirectPage.aspx コード隠し
/// </summary>
public class OldUrlRedirectPage : LayoutsPageBase
{
    /// <summary>
    /// PageLoad 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {
        string oldUrl = Request.Params["oldUrl"];
        // Any exception, for example when oldUrl names no site, is swallowed and no redirect is
        // sent.
        try
        {
            using (SPSite site = new SPSite(oldUrl)) { 
                StringBuilder sb = new StringBuilder();
                sb.Append(site.Url);
                sb.Append("/_Layouts/TalveVel/BPRS/RedirectPage.aspx?oldUrl=");
                sb.Append(HttpUtility.UrlEncode(oldUrl));

                Response.Redirect(sb.ToString());
            }

        }
        catch (Exception)
        {

        }
    }
}
