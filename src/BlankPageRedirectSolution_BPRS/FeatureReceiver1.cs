/*
 * Switches a web application's 404 page to BPRS404.html while this feature is active, and back to
 * the default on deactivation or uninstall. The event overrides pass the feature's parent web
 * application to WebApplicationSetting or WebApplicationUnSetting, which change FileNotFoundPage,
 * persist it with Update and log the result. Both write to the local Application event log under
 * the TalveVel source through PutEventLog, logging the default-zone URL on success. On failure
 * they log an error with event id 102 or 103 and throw again, so the feature operation fails.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace BlankPageRedirectSolution
{
    /// <summary>
    /// Redirectの設定
    /// </summary>
    [Guid("5b677bec-2fb2-424d-91ef-8bb485ff7216")]
    [CLSCompliant(false)]
    public class FeatureReceiver1 : SPFeatureReceiver
    {
        /// <summary>
        /// Featureが有効になった時
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // The as-cast yields null when the feature is not scoped to a web application;
            // WebApplicationSetting then returns false and changes nothing.
            WebApplicationSetting(properties.Feature.Parent as SPWebApplication);
        }

        /// <summary>
        /// Featureが無効になる前
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            WebApplicationUnSetting(properties.Feature.Parent as SPWebApplication);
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
            // Defaultに戻しておく
            WebApplicationUnSetting(properties.Feature.Parent as SPWebApplication);
        }

        /// <summary>
        /// WebApplicationにRedirect用のページの情報を登録
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        bool WebApplicationSetting(object parent)
        {
            // Returns false without logging when parent is null, and true only after the setting
            // has been saved and the success entry written.
            if (parent != null)
            {
                string strURL = string.Empty;

                try
                {
                    SPWebApplication targetWebApp = (SPWebApplication)parent;
                    if (targetWebApp == null)
                    {
                        return false;
                    }

                    //RedirectページをWebアプリケーションの404エラーページに設定
                    targetWebApp.FileNotFoundPage = "BPRS404.html";
                    // Update persists the FileNotFoundPage change to the farm configuration;
                    // without it the assignment is lost.
                    targetWebApp.Update();
                    // The default-zone URL is read only for the success log message.
                    strURL = targetWebApp.GetResponseUri(SPUrlZone.Default).ToString();
                }
                catch (Exception ex)
                {
                    PutEventLog("[RedirectPageSettings:WebApplicationSetting]" + ex.Message, 102);
                    // A new Exception carrying only the original message is thrown after logging,
                    // so activation is reported as failed.
                    throw new Exception(ex.Message);
                }
                PutEventLog("[RedirectPageSettings:WebApplicationSetting]" + strURL,
                           0, EventLogEntryType.Information);
                return true;
            }
            return false;
        }

        /// <summary>
        /// WebApplicationからRedirect用のページの情報を削除する
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        bool WebApplicationUnSetting(object parent)
        {
            if (parent != null)
            {
                string strURL = string.Empty;

                try
                {
                    SPWebApplication targetWebApp = (SPWebApplication)parent;
                    if (targetWebApp == null)
                    {
                        return false;
                    }

                    //Webアプリケーションの404エラーページの設定をデフォルトにする
                    targetWebApp.FileNotFoundPage = null;
                    // Setting FileNotFoundPage to null and saving it returns the web application
                    // to its default 404 handling; uninstall runs this path too, so it also runs
                    // if deactivation has already reset it.
                    targetWebApp.Update();
                    strURL = targetWebApp.GetResponseUri(SPUrlZone.Default).ToString();
                }
                catch (Exception ex)
                {
                    PutEventLog("[RedirectPageSettings:WebApplicationUnSetting]" + ex.Message, 103);
                    // Same error handling as the setting path, with event id 103.
                    throw new Exception(ex.Message);
                }
                PutEventLog("[RedirectPageSettings:WebApplicationUnSetting]" + strURL,
                           0, EventLogEntryType.Information);
                return true;
            }
            return false;
        }

        /// <summary>
        /// イベントビューアにログ登録
        /// </summary>
        /// <param name="message"></param>
        /// <param name="eventId"></param>
        /// <param name="errorType"></param>
        private void PutEventLog(string message, int eventId, EventLogEntryType errorType)
        {
            // "." addresses the local computer.
            string machine = ".";
            string logName = "Application";
            string source = "TalveVel";

            // ソースが存在しない場合は登録
            if (!EventLog.SourceExists(source, machine))
            {
                // リモート接続ではこの方法でない（アクセス拒否）とソース登録不可
                EventSourceCreationData ESCD = new EventSourceCreationData(source, logName);
                // The TalveVel source is registered against the Application log before the first
                // write; any exception from this or from WriteEntry propagates to the caller.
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
            // Shortcut for error entries, used by the catch blocks.
            PutEventLog(message, eventId, EventLogEntryType.Error);
        }
    }
}
