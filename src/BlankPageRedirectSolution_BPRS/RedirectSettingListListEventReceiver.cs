using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using System.Runtime.InteropServices;
using VSeWSS;

namespace BlankPageRedirectSolution
{
    /// <summary>
    /// リストに変更があった場合の制御
    /// </summary>
    [TargetList("ba905861-613c-4b92-a0c1-c130a019b7b2")]
    [CLSCompliant(false)]
    [Guid("fbb7e2af-0c2a-43c8-b59c-b837b03f00d9")]
    public class RedirectSettingListListEventReceiver : SPListEventReceiver
    {
        /// <summary>
        /// リストにフィールドを追加した場合
        /// </summary>
        /// <param name="properties"></param>
        public override void FieldAdding(SPListEventProperties properties)
        {
            //Feature :BlankPageRedirectSolution1 の機能
            if (properties.List.TemplateFeatureId.ToString() == "7c4c74d1-4f1d-43e4-9f93-d50d12faed87")
            {
                // Cancelにtrueを指定すると何もさせない
                properties.Cancel = true;
            }
        }

        /// <summary>
        /// リストのフィールドを削除した場合
        /// </summary>
        /// <param name="properties"></param>
        public override void FieldDeleting(SPListEventProperties properties)
        {
            //Feature :BlankPageRedirectSolution1 の機能
            if (properties.List.TemplateFeatureId.ToString() == "7c4c74d1-4f1d-43e4-9f93-d50d12faed87")
            {
                // Cancelにtrueを指定すると何もさせない
                properties.Cancel = true;
            }
        }

        /// <summary>
        /// リストのフィールドを更新した場合
        /// </summary>
        /// <param name="properties"></param>
        public override void FieldUpdating(SPListEventProperties properties)
        {
            //Feature :BlankPageRedirectSolution1 の機能
            if (properties.List.TemplateFeatureId.ToString() == "7c4c74d1-4f1d-43e4-9f93-d50d12faed87")
            {
                // Cancelにtrueを指定すると何もさせない
                properties.Cancel = true;
            }
        }
    }
}
