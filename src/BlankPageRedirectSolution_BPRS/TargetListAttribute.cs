/*
 * Two attributes that each store one id string given at construction and expose it read-only
 * through Id; TargetListAttribute marks the list event receiver with a list GUID.
 */
using System;

namespace VSeWSS
{
    /// <summary>
    /// ListEventReceiver1.cs用の属性クラス
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class TargetListAttribute : System.Attribute
    {
        /// <summary>
        /// Starts empty and is set only by the constructor.
        /// </summary>
        private string m_id = string.Empty;

        public TargetListAttribute(string id)
        {
            m_id = id;
        }

        public string Id
        {
            get{return m_id;}
        }
    }

    /// <summary>
    /// ItemEventReceiver1.cs用の属性クラス
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class TargetContentTypeAttribute : System.Attribute
    {
        private string m_id = string.Empty;

        public TargetContentTypeAttribute(string id)
        {
            m_id = id;
        }

        public string Id
        {
            get { return m_id; }
        }
    }
}
