// SharePoint のオブジェクトモデルの代用品（スタンドイン）です。SharePoint そのものではありません。
// サイトコレクション・Web・機能をメモリ上に持ち、プロジェクトのコードが呼ぶメンバーだけを備えます。
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// サイトコレクション
    /// </summary>
    public class SPSite : IDisposable
    {
        static readonly List<SPSite> sites = new List<SPSite>();

        /// <summary>
        /// Webアプリケーションにサイトコレクションを作成する（ホスト用）
        /// </summary>
        public SPSite(SPWebApplication webApplication, string url, uint language)
        {
            WebApplication = webApplication;
            Url = url.TrimEnd('/');
            rootWeb = new SPWeb(language);
            Features = new SPFeatureCollection(this);
            lock (sites)
            {
                sites.Add(this);
            }
        }

        /// <summary>
        /// URLを含むサイトコレクションを開く
        /// </summary>
        public SPSite(string requestUrl)
        {
            SPSite found = null;
            lock (sites)
            {
                foreach (SPSite site in sites)
                {
                    if (requestUrl.StartsWith(site.Url, StringComparison.OrdinalIgnoreCase)
                        && (found == null || site.Url.Length > found.Url.Length))
                    {
                        found = site;
                    }
                }
            }
            if (found == null)
            {
                throw new FileNotFoundException("The site " + requestUrl + " could not be found.");
            }
            WebApplication = found.WebApplication;
            Url = found.Url;
            rootWeb = found.rootWeb;
            Features = found.Features;
        }

        readonly SPWeb rootWeb;
        bool disposed;

        public SPWebApplication WebApplication { get; private set; }
        public string Url { get; private set; }
        public SPFeatureCollection Features { get; private set; }

        /// <summary>
        /// ルートWeb（Dispose()の後は使えない）
        /// </summary>
        public SPWeb RootWeb
        {
            get
            {
                if (disposed)
                {
                    throw new ObjectDisposedException("SPSite");
                }
                return rootWeb;
            }
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    /// <summary>
    /// Webサイト
    /// </summary>
    public class SPWeb : IDisposable
    {
        internal SPWeb(uint language)
        {
            Language = language;
            Lists = new SPListCollection();
            Features = new SPFeatureCollection(this);
        }

        public uint Language { get; private set; }
        public SPListCollection Lists { get; private set; }
        public SPFeatureCollection Features { get; private set; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// 要求されたURLのサイトコレクション（HttpContext.Current から求める）
    /// </summary>
    public class SPContext
    {
        public static SPContext Current
        {
            get
            {
                HttpContext context = HttpContext.Current;
                return context == null ? null : new SPContext { Site = new SPSite(context.Request.Url.ToString()) };
            }
        }

        public SPSite Site { get; private set; }

        public SPWeb Web
        {
            get { return Site.RootWeb; }
        }
    }

    /// <summary>
    /// 機能
    /// </summary>
    public class SPFeature
    {
        public Guid DefinitionId { get; set; }
        public object Parent { get; set; }
    }

    /// <summary>
    /// 有効な機能の一覧（列挙中に変更すると次の列挙で例外になる）
    /// </summary>
    public class SPFeatureCollection : IEnumerable
    {
        readonly List<SPFeature> features = new List<SPFeature>();
        readonly object parent;

        internal SPFeatureCollection(object parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// 有効な機能（無効ならnull）
        /// </summary>
        public SPFeature this[Guid featureId]
        {
            get { return features.Find(f => f.DefinitionId == featureId); }
        }

        /// <summary>
        /// This only records the feature. In SharePoint, Add activates the feature and runs its
        /// receiver's FeatureActivated.
        /// </summary>
        public SPFeature Add(Guid featureId, bool force)
        {
            SPFeature feature = this[featureId];
            if (feature == null)
            {
                feature = new SPFeature { DefinitionId = featureId, Parent = parent };
                features.Add(feature);
            }
            return feature;
        }

        /// <summary>
        /// This only drops the record. In SharePoint, Remove deactivates the feature, running its
        /// receiver's FeatureDeactivating.
        /// </summary>
        public void Remove(Guid featureId)
        {
            features.RemoveAll(f => f.DefinitionId == featureId);
        }

        public IEnumerator GetEnumerator()
        {
            return features.GetEnumerator();
        }
    }

    /// <summary>
    /// 機能のイベントレシーバー
    /// </summary>
    public abstract class SPFeatureReceiver
    {
        public abstract void FeatureActivated(SPFeatureReceiverProperties properties);
        public abstract void FeatureDeactivating(SPFeatureReceiverProperties properties);
        public abstract void FeatureInstalled(SPFeatureReceiverProperties properties);
        public abstract void FeatureUninstalling(SPFeatureReceiverProperties properties);
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
    }

    /// <summary>
    /// リストのイベントレシーバー
    /// </summary>
    public class SPListEventReceiver
    {
        public virtual void FieldAdding(SPListEventProperties properties)
        {
        }

        public virtual void FieldDeleting(SPListEventProperties properties)
        {
        }

        public virtual void FieldUpdating(SPListEventProperties properties)
        {
        }
    }

    public class SPListEventProperties
    {
        public SPList List { get; set; }
        public bool Cancel { get; set; }
    }
}
