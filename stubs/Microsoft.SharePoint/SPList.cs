// SharePoint のオブジェクトモデルの代用品（スタンドイン）です。SharePoint そのものではありません。
// リスト・フィールド・ビュー・アイテムをメモリ上に持ち、プロジェクトのコードが呼ぶメンバーだけを備えます。
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Webのリストの一覧（列挙はコピーに対して行う）
    /// </summary>
    public class SPListCollection : IEnumerable
    {
        internal readonly List<SPList> lists = new List<SPList>();

        public SPList this[Guid uniqueID]
        {
            get
            {
                SPList list = lists.Find(l => l.ID == uniqueID);
                if (list == null)
                {
                    throw new ArgumentException("List does not exist: " + uniqueID);
                }
                return list;
            }
        }

        /// <summary>
        /// リストを作成してIDを返す
        /// </summary>
        public Guid Add(string title, string description, string url, string featureId, int templateType,
                        string docTemplateType, SPListTemplate.QuickLaunchOptions quickLaunchOptions)
        {
            SPList list = new SPList(this) { Title = title, Description = description, TemplateFeatureId = new Guid(featureId) };
            lists.Add(list);
            return list.ID;
        }

        public IEnumerator GetEnumerator()
        {
            return lists.ToArray().GetEnumerator();
        }
    }

    public class SPListTemplate
    {
        public enum QuickLaunchOptions
        {
            Off,
            On,
            DefaultValue
        }
    }

    /// <summary>
    /// リスト
    /// </summary>
    public class SPList
    {
        readonly SPListCollection parent;

        internal SPList(SPListCollection parent)
        {
            this.parent = parent;
            ID = Guid.NewGuid();
            Fields = new SPFieldCollection();
            Fields.Add("Title", SPFieldType.Text, true);
            Views = new List<SPView> { new SPView() };
            Items = new SPListItemCollection(this);
            AllowDeletion = true;
        }

        public Guid ID { get; private set; }
        public Guid TemplateFeatureId { get; internal set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public SPFieldCollection Fields { get; private set; }
        public List<SPView> Views { get; private set; }
        public SPListItemCollection Items { get; private set; }
        public bool NoCrawl { get; set; }
        public bool Hidden { get; set; }
        public bool AllowDeletion { get; set; }
        public bool EnableFolderCreation { get; set; }
        public bool EnableMinorVersions { get; set; }

        /// <summary>
        /// Empty here. In SharePoint, SPList.Update writes changed properties to the content
        /// database; in this stub, property setters take effect at once.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// Webからリストを削除する
        /// </summary>
        public void Delete()
        {
            if (!AllowDeletion)
            {
                throw new InvalidOperationException("This list cannot be deleted.");
            }
            parent.lists.Remove(this);
        }
    }

    public enum SPFieldType
    {
        Text,
        Note,
        Boolean,
        URL
    }

    public enum SPRichTextMode
    {
        Compatible,
        FullHtml
    }

    /// <summary>
    /// リストのフィールドの一覧（列挙はコピーに対して行う）
    /// </summary>
    public class SPFieldCollection : IEnumerable
    {
        readonly List<SPField> fields = new List<SPField>();

        /// <summary>
        /// フィールドを追加して内部名を返す
        /// </summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            SPField field = type == SPFieldType.Note ? new SPFieldMultiLineText() : new SPField();
            field.Id = Guid.NewGuid();
            // The internal name is the display name unchanged. SharePoint derives it from the
            // display name instead, encoding characters such as spaces (a space becomes _x0020_).
            field.InternalName = field.Title = strDisplayName;
            field.Type = type;
            field.Required = bRequired;
            field.AllowDeletion = true;
            fields.Add(field);
            return field.InternalName;
        }

        public SPField GetFieldByInternalName(string strName)
        {
            SPField field = fields.Find(f => f.InternalName == strName);
            if (field == null)
            {
                throw new ArgumentException("Field does not exist: " + strName);
            }
            return field;
        }

        public IEnumerator GetEnumerator()
        {
            return fields.ToArray().GetEnumerator();
        }
    }

    /// <summary>
    /// フィールド（リストに保存されているもの）
    /// </summary>
    public class SPField
    {
        internal SPField()
        {
        }

        public Guid Id { get; internal set; }
        public string InternalName { get; internal set; }
        public string Title { get; set; }
        public SPFieldType Type { get; set; }
        public bool Required { get; set; }
        public bool AllowDeletion { get; set; }

        public void Update()
        {
        }
    }

    /// <summary>
    /// 複数行テキストのフィールド
    /// </summary>
    public class SPFieldMultiLineText : SPField
    {
        internal SPFieldMultiLineText()
        {
        }

        public bool RichText { get; set; }
        public SPRichTextMode RichTextMode { get; set; }
    }

    /// <summary>
    /// ビュー
    /// </summary>
    public class SPView
    {
        public SPView()
        {
            ViewFields = new SPViewFieldCollection();
        }

        public SPViewFieldCollection ViewFields { get; private set; }

        public void Update()
        {
        }
    }

    /// <summary>
    /// ビューに表示するフィールド
    /// </summary>
    public class SPViewFieldCollection
    {
        readonly List<SPField> fields = new List<SPField>();

        /// <summary>
        /// 表示名または内部名でフィールドがすでに表示されているか
        /// </summary>
        public bool Explicit(string strField)
        {
            return fields.Exists(f => f.Title == strField || f.InternalName == strField);
        }

        public void Add(SPField field)
        {
            fields.Add(field);
        }
    }

    /// <summary>
    /// リストのアイテムの一覧（列挙はコピーに対して行う）
    /// </summary>
    public class SPListItemCollection : IEnumerable
    {
        readonly SPList list;
        internal readonly List<SPListItem> items = new List<SPListItem>();

        internal SPListItemCollection(SPList list)
        {
            this.list = list;
        }

        /// <summary>
        /// 新しいアイテム（Update()でリストに保存する）
        /// </summary>
        public SPListItem Add()
        {
            return new SPListItem(list);
        }

        public IEnumerator GetEnumerator()
        {
            return items.ToArray().GetEnumerator();
        }
    }

    /// <summary>
    /// リストのアイテム（値は内部名ごとに持つ）
    /// </summary>
    public class SPListItem
    {
        readonly SPList list;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal SPListItem(SPList list)
        {
            this.list = list;
        }

        /// <summary>
        /// Any key is accepted here: an unknown name reads as null and can be set freely.
        /// SharePoint's SPListItem throws ArgumentException for a field that the list does not
        /// have.
        /// </summary>
        public object this[string fieldName]
        {
            get
            {
                object value;
                return values.TryGetValue(fieldName, out value) ? value : null;
            }
            set { values[fieldName] = value; }
        }

        public object this[Guid fieldId]
        {
            get
            {
                foreach (SPField field in list.Fields)
                {
                    if (field.Id == fieldId)
                    {
                        return this[field.InternalName];
                    }
                }
                throw new ArgumentException("Field does not exist: " + fieldId);
            }
        }

        public void Update()
        {
            if (!list.Items.items.Contains(this))
            {
                list.Items.items.Add(this);
            }
        }
    }
}
