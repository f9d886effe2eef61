// SharePoint のオブジェクトモデルの代用品（スタンドイン）です。SharePoint そのものではありません。
using System;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// Webアプリケーション
    /// </summary>
    public class SPWebApplication
    {
        readonly Uri responseUri;

        /// <summary>
        /// URLのWebアプリケーションを作成する（ホスト用）
        /// </summary>
        public SPWebApplication(string url)
        {
            responseUri = new Uri(url);
        }

        public string FileNotFoundPage { get; set; }

        /// <summary>
        /// Stores nothing here; SharePoint persists the web application's changes.
        /// </summary>
        public void Update()
        {
        }

        public Uri GetResponseUri(SPUrlZone zone)
        {
            return responseUri;
        }
    }

    public enum SPUrlZone
    {
        Default
    }
}
