// SharePoint のオブジェクトモデルの代用品（スタンドイン）です。SharePoint そのものではありません。
using System;
using System.Globalization;
using System.IO;
using System.Web.UI;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>
        /// "$Resources: Key" の値を実行中のプログラムの Resources フォルダーの .resx から読む
        /// </summary>
        public static string GetLocalizedString(string source, string defaultResourceFile, uint language)
        {
            // Everything after the first colon becomes the key; unlike SharePoint, a
            // "$Resources:File,Key" file part is not split off and used.
            string key = source.Substring(source.IndexOf(':') + 1).Trim();
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
            string path = Path.Combine(folder, defaultResourceFile + "." + new CultureInfo((int)language).Name + ".resx");
            if (!File.Exists(path))
            {
                path = Path.Combine(folder, defaultResourceFile + ".resx");
            }
            foreach (XElement data in XDocument.Load(path).Root.Elements("data"))
            {
                if ((string)data.Attribute("name") == key)
                {
                    return (string)data.Element("value");
                }
            }
            return source;
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// _layouts のページの基底クラス
    /// </summary>
    public class LayoutsPageBase : Page
    {
        public new SPSite Site
        {
            get { return SPContext.Current.Site; }
        }
    }
}
