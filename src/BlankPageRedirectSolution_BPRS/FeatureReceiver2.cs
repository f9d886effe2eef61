/*
 * Builds, and later removes, a hidden redirect-settings list in the root web of the site
 * collection the feature belongs to. FeatureActivated activates the list-template site feature and
 * finds or creates the list by that template feature id. It gives the Title, NewUrl, PrefixSearch
 * and Comments fields localized titles and fixed settings, adds them to the first view, locks the
 * list down, and finally activates the web feature. Deactivation and uninstall both call
 * Uninstall, which deletes the list and removes both features, logging each failure and carrying
 * on. RedirectPage finds the list by the same template feature id.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Collections.Generic;
using Microsoft.SharePoint.Utilities;

namespace BlankPageRedirectSolution
{
    /// <summary>
    /// Redirectページのリスト作成
    /// </summary>
    [Guid("021f9340-8528-49f6-8dba-c58b60cbeaa9")]
    [CLSCompliant(false)]
    public class FeatureReceiver2 : SPFeatureReceiver
    {
        /// <summary>
        /// Featureが有効になった時
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            //言語（機能の親サイトのルートWebから取る。要求のない有効化もある）
            uint lCultureID = 0;

            // 機能
            SPFeatureCollection spfcSite = null;
            // サイト
            SPSite spSite = null;

            // リスト
            SPList spList = null;

            // リストのGUID
            Guid itemID = System.Guid.Empty;
            //機能のGUID(TemplateFeatureId)
            Guid targetFeatureID = new Guid("7c4c74d1-4f1d-43e4-9f93-d50d12faed87");
            //Feature GUID:Blank Page Redirect List
            Guid targetWebFeatureID = new Guid("bb73eb0b-e83d-410a-94c1-c31158ec8b19");

            //イベントログ用テキスト
            string strLog = string.Empty;

            //リストの有無
            bool existFlg = false;

            //機能の親サイト（呼び出し元のものなので、ここでは解放しない）
            spSite = properties.Feature.Parent as SPSite;

            // Without a site collection parent nothing is set up; an error with event id 100 is
            // logged and activation returns normally.
            if (spSite == null)
            {
                PutEventLog("[RedirectPageSettings:FeatureActivated](siteObject is null)", 100);
                return;
            }

            try
            {
                SPWeb rootWeb = spSite.RootWeb;
                // The root web's language is the culture used for every localized list and field
                // string below.
                lCultureID = rootWeb.Language;

                //サイト
                strLog = spSite.Url;
                //サイトに機能を追加
                spfcSite = spSite.Features;
                // Force-activates the list-template feature so that its template is available
                // before the list is created from it.
                spfcSite.Add(targetFeatureID, true);

                // リストがすでに存在しているかどうか判断する
                foreach (SPList tmpList in rootWeb.Lists)
                {
                    // An existing list is recognised by the feature that provides its template,
                    // not by its title, so a renamed or relocalized list is still found.
                    if (tmpList.TemplateFeatureId == targetFeatureID)
                    {
                        itemID = tmpList.ID;
                        existFlg = true;
                        break;
                    }
                }

                //Webに機能を追加
                //既に機能していたら削除する
                foreach (SPFeature feature in rootWeb.Features)
                {
                    if (feature.DefinitionId == targetWebFeatureID)
                    {
                        // Deactivating the web feature here means the Add at the end activates it
                        // afresh after the list is configured; break leaves the loop because the
                        // collection has just changed.
                        rootWeb.Features.Remove(feature.DefinitionId);
                        break;
                    }
                }

                // リストが存在しない
                if (!existFlg)
                {
                    // The list is created only when none was found, at _catalogs/RedirectSettings
                    // with a localized name and description; Lists.Add returns the new list's id,
                    // which the lookup below uses.
                    string ListName = SPUtility.GetLocalizedString("$Resources: RedirectSettingListName", "TalveVel_BPRS", lCultureID).ToString();
                    string ListDesc = SPUtility.GetLocalizedString("$Resources: RedirectSettingListDescription", "TalveVel_BPRS", lCultureID).ToString();
                    itemID = rootWeb.Lists.Add(ListName, ListDesc, "_catalogs/RedirectSettings", targetFeatureID.ToString(), 100, "100", SPListTemplate.QuickLaunchOptions.DefaultValue);
                }

                //指定したリストを取得する
                spList = rootWeb.Lists[itemID];

                //フィールドの編集

                //タイトルオールドURL
                SPField fldTitle = spList.Fields.GetFieldByInternalName("Title");
                // The built-in Title column holds the old URL, so only its display title is
                // changed.
                fldTitle.Title = SPUtility.GetLocalizedString("$Resources: OldUrlFieldName", "TalveVel_BPRS", lCultureID).ToString();
                fldTitle.Update();

                //ニューURL
                SPField fldNewUrlField = null;
                fldNewUrlField = GetFieldByInternalName(spList, "NewUrl");
                // Each custom field is looked up first and added only if missing, so activation
                // can run again on a list that already has it; after Add it is fetched again to
                // get the field object.
                if (fldNewUrlField == null)
                {
                    spList.Fields.Add("NewUrl", SPFieldType.URL, true);
                    fldNewUrlField = GetFieldByInternalName(spList, "NewUrl");
                }
                fldNewUrlField.Type = SPFieldType.URL;
                fldNewUrlField.Title = SPUtility.GetLocalizedString("$Resources: NewUrlFieldName", "TalveVel_BPRS", lCultureID).ToString();
                // AllowDeletion false keeps users from deleting the field; these settings are
                // reapplied on every activation.
                fldNewUrlField.AllowDeletion = false;
                fldNewUrlField.Required = true;
                fldNewUrlField.Update();

                //オールド接頭辞が一致すれば、ニューURLと連結する
                SPField fldPrefixSearch = null;
                fldPrefixSearch = GetFieldByInternalName(spList, "PrefixSearch");
                if (fldPrefixSearch == null)
                {
                    // PrefixSearch is optional; when true, RedirectPage treats Title as a prefix
                    // and appends the rest of the requested URL to NewUrl.
                    spList.Fields.Add("PrefixSearch", SPFieldType.Boolean, false);
                    fldPrefixSearch = GetFieldByInternalName(spList, "PrefixSearch");
                }
                fldPrefixSearch.Type = SPFieldType.Boolean;
                fldPrefixSearch.Title = SPUtility.GetLocalizedString("$Resources: PrefixSearchFieldName", "TalveVel_BPRS", lCultureID).ToString();
                fldPrefixSearch.AllowDeletion = false;
                fldPrefixSearch.Required = false;
                fldPrefixSearch.Update();

                //コメント
                SPFieldMultiLineText fldCommentsField = null;

                // An existing field named Comments must be a multi-line text field, or this cast
                // throws.
                fldCommentsField = (SPFieldMultiLineText)GetFieldByInternalName(spList, "Comments");
                if (fldCommentsField == null)
                {
                    spList.Fields.Add("Comments", SPFieldType.Note, false);
                    fldCommentsField = (SPFieldMultiLineText)GetFieldByInternalName(spList, "Comments");
                }
                fldCommentsField.Type = SPFieldType.Note;
                fldCommentsField.Title = SPUtility.GetLocalizedString("$Resources: CommentsFieldName", "TalveVel_BPRS", lCultureID).ToString();
                fldCommentsField.RichText = true;
                fldCommentsField.RichTextMode = SPRichTextMode.Compatible;
                fldCommentsField.AllowDeletion = false;
                fldCommentsField.Required = false;
                fldCommentsField.Update();

                // 標準ビューにフィールドを表示する
                SPView fldView = spList.Views[0];
                // Each field is added to the first view only when the Explicit check on its title
                // returns false; the view is saved once after all three.
                if (!fldView.ViewFields.Explicit(fldNewUrlField.Title))
                {
                    fldView.ViewFields.Add(fldNewUrlField);
                }
                if (!fldView.ViewFields.Explicit(fldPrefixSearch.Title))
                {
                    fldView.ViewFields.Add(fldPrefixSearch);
                }
                if (!fldView.ViewFields.Explicit(fldCommentsField.Title))
                {
                    fldView.ViewFields.Add(fldCommentsField);
                }
                fldView.Update();


                //リストのプロパティを調整する

                //検索にヒットしないようにする
                spList.NoCrawl = true;
                //サイトのナビゲーションなどに表示しない
                spList.Hidden = true;

                //以下、参照ユーザが混乱しないようにプロパティの設定をしておく。
                spList.AllowDeletion = false;   //リスト削除禁止
                spList.EnableFolderCreation = false;    //フォルダ作成禁止
                spList.EnableMinorVersions = false;     //バージョン管理禁止

                // One Update saves all the list property changes; because AllowDeletion is now
                // false, Uninstall must turn it back on before deleting.
                spList.Update();

                //Webに機能を追加
                rootWeb.Features.Add(targetWebFeatureID, true);
            }
            catch (Exception ex)
            {
                // The failure is logged with the site URL and rethrown with only its message, so
                // activation fails and the web feature is not activated.
                PutEventLog("[RedirectPageSettings:FeatureActivated](" + strLog + ")" + ex.Message,
                            100);
                throw new Exception("[RedirectPageSettings:FeatureActivated] " + ex.Message);
            }

            PutEventLog("[RedirectPageSettings:FeatureActivated](" + strLog + ")",
                                0, EventLogEntryType.Information);
        }

        /// <summary>
        /// リストから内部名で参照する
        /// </summary>
        /// <param name="list"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private SPField GetFieldByInternalName(SPList list, string name)
        {
            // Case-insensitive linear search by internal name; returns null when no field matches,
            // which callers treat as the signal to add it.
            foreach (SPField fld in list.Fields)
            {
                if (fld.InternalName.ToLower() == name.ToLower())
                {
                    return fld;
                }
            }
            return null;
        }

        /// <summary>
        /// Featureが無効になる前
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            // Passes the parent unchecked; Uninstall itself handles a parent that is not a site
            // collection.
            Uninstall(properties.Feature.Parent);
        }

        /// <summary>
        /// Featureがインストールされた時
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// Featureがアンインストールされる前
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            Uninstall(properties.Feature.Parent);
        }

        /// <summary>
        /// アンインストール用メソッド
        /// </summary>
        /// <param name="oSite"></param>
        private void Uninstall(object oSite)
        {
            SPFeatureCollection spfcSite = null;
            SPFeatureCollection spfcWeb = null;
            SPSite spSite = null;

            //機能の親サイト（呼び出し元のものなので、ここでは解放しない）
            spSite = oSite as SPSite;
            string strLog = string.Empty;

            // As in activation, a missing site collection only logs event 101 and returns.
            if (spSite == null)
            {
                PutEventLog("[RedirectPageSettings:Uninstall](siteObject is null)", 101);
                return;
            }

            spfcSite = spSite.Features;
            spfcWeb = spSite.RootWeb.Features;

            //機能のGUID(TemplateFeatureId)
            Guid targetFeatureID = new Guid("7c4c74d1-4f1d-43e4-9f93-d50d12faed87");
            //Feature GUID:Blank Page Redirect List
            Guid targetWebFeatureID = new Guid("bb73eb0b-e83d-410a-94c1-c31158ec8b19");

            //サイト
            strLog = spSite.Url;

            //サイトからリストの削除
            foreach (SPList tmpList in spSite.RootWeb.Lists)
            {
                // Deletion is attempted on a list built from the template; break stops the
                // enumeration once the collection has changed, while a failure is logged and the
                // loop moves on to the next list.
                if (tmpList.TemplateFeatureId == targetFeatureID)
                {
                    try
                    {
                        // Activation set AllowDeletion to false, so it is switched back on and
                        // saved before Delete.
                        tmpList.AllowDeletion = true;
                        tmpList.Update();

                        tmpList.Delete();
                        break;
                    }
                    catch (Exception ex)
                    {
                        PutEventLog("[RedirectPageSettings:Uninstall]SPListDelete(" + strLog + ")" + ex.Message, 101);
                    }
                }
            }


            //サイトから機能の削除
            foreach (SPFeature feature in spfcSite)
            {
                // The site feature is removed after the list, so the list is gone before its
                // template's feature goes; failures are logged, not thrown, so removal of the web
                // feature below still runs.
                if (feature.DefinitionId == targetFeatureID)
                {
                    try
                    {
                        spfcSite.Remove(feature.DefinitionId);
                        break;
                    }
                    catch (Exception ex)
                    {
                        PutEventLog("[RedirectPageSettings:Uninstall]SPSiteFeatureRemove(" + strLog + ")" + ex.Message, 101);
                    }
                }
            }

            //Webから機能の削除
            foreach (SPFeature feature in spfcWeb)
            {
                if (feature.DefinitionId == targetWebFeatureID)
                {
                    try
                    {
                        spfcWeb.Remove(feature.DefinitionId);
                        break;
                    }
                    catch (Exception ex)
                    {
                        PutEventLog("[RedirectPageSettings:Uninstall]SPWebFeatureRemove(" + strLog + ")" + ex.Message, 101);
                    }
                }

            }

            // The success entry is written even when one of the steps above logged a failure.
            PutEventLog("[RedirectPageSettings:Uninstall](" + strLog + ")",
                              0, EventLogEntryType.Information);
        }

        /// <summary>
        /// イベントビューアにログ登録
        /// </summary>
        /// <param name="message"></param>
        /// <param name="eventId"></param>
        /// <param name="errorType"></param>
        private void PutEventLog(string message, int eventId, EventLogEntryType errorType)
        {
            // Same event log helper as in FeatureReceiver1: local machine, Application log,
            // TalveVel source, created on first use.
            string machine = ".";
            string logName = "Application";
            string source = "TalveVel";

            // ソースが存在しない場合は登録
            if (!EventLog.SourceExists(source, machine))
            {
                // リモート接続ではこの方法でない（アクセス拒否）とソース登録不可
                EventSourceCreationData ESCD = new EventSourceCreationData(source, logName);
                EventLog.CreateEventSource(ESCD);
            }

            EventLog eventLog1 = new EventLog(logName, machine, source);
            eventLog1.WriteEntry(message, errorType, eventId);
        }

        /// <summary>
        /// イベントビューアにログ登録（エラー）
        /// </summary>
        /// <param name="message"></param>
        /// <param name="eventId"></param>
        private void PutEventLog(string message, int eventId)
        {
            // Error entries in this class use event ids 100 and 101.
            PutEventLog(message, eventId, EventLogEntryType.Error);
        }
    }
}
