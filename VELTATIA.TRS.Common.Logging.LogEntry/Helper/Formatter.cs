/*
 * Turns job and process log entries, each a format key plus arguments, into display text. Every
 * GetDescription overload follows the same path: it tries to resolve the key through resource
 * services, then cuts the result at the first "\r\n[]". If no text was found, it falls back to the
 * raw key followed by its non-empty arguments. The overloads differ only in which resource
 * services they ask and in what order. Unity injects the two lazy dependency properties, and they
 * must be set before any overload that reads them is called.
 */
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VELTATIA.TRS.Common.Logging.LogEntry.Helper
{
    /// <summary>
    /// フォーマッタクラス
    /// </summary>
    public class Formatter
    {
        #region Private Fields

        #region Static

        /// <summary>ロガー</summary>
        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #endregion

        #region Public Properties

        #region Dependency

        /// <summary>
        /// サービスヘルパー
        /// </summary>
        [Dependency]
        public Lazy<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// TRSアプリケーション
        /// </summary>
        [Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        [InjectionConstructor]
        public Formatter()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// ジョブのログのメッセージを返す処理
        /// </summary>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <param name="entry"></param>
        /// <returns></returns>
        public string GetDescription(IJobLogEntry entry)
        {
            // A null entry is rejected before any lookup, so none of the fallbacks can return text
            // for it.
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            // With no format key there is nothing to look up. The entry's own string is used
            // instead, minus everything up to and including the first " : ". For example, "Job1 :
            // started" becomes "started", and text without the separator is returned whole.
            if (entry.Format.IsNullOrEmpty(true) == true)
            {
                var s = entry.ToString();
                var i = s.IndexOf(" : ");
                if (i > -1)
                {
                    s = s.Substring(i + " : ".Length);
                }
                return s;
            }

            var message = default(string);

            try
            {
                // Any exception from resolving or calling the resource service is swallowed here
                // without logging, so a failed lookup quietly falls through to the raw-key
                // fallback.
                var s = GetServiceHelper.Value.ResourceService;

                if (s != null)
                {
                    message = s.GetString(entry.Format, entry.Arguments.ToArray());
                }
            }
            catch (Exception)
            {
            }

            if (message.IsNullOrEmpty(true) == false)
            {
                // Resolved text is cut at the first "\r\n[]". For example, "Saved\r\n[]detail"
                // returns "Saved".
                var i = message.IndexOf("\r\n[]");
                if (i >= 0)
                {
                    message = message.Substring(0, i);
                }
                return message;
            }

            // Fallback text is the key followed by ", arg" for each argument. Convert.ToString
            // gives an empty string for null, so nulls and empty values are skipped. For example,
            // key "MSG01" with arguments {"a", null, 5} gives "MSG01, a, 5".
            message = entry.Format;
            foreach (var it in entry.Arguments)
            {
                var arg = Convert.ToString(it);
                if (arg.IsNullOrEmpty(true) == false)
                {
                    message += string.Format(", {0}", arg);
                }
            }
            return message;
        }

        /// <summary>
        /// ジョブのログのメッセージを返す処理
        /// </summary>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <param name="entry"></param>
        /// <param name="submission">提出情報</param>
        /// <returns></returns>
        public string GetDescription(IJobLogEntry entry, ISubmission submission)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            if (entry.Format.IsNullOrEmpty(true) == true)
            {
                var s = entry.ToString();
                var i = s.IndexOf(" : ");
                if (i > -1)
                {
                    s = s.Substring(i + " : ".Length);
                }
                return s;
            }

            var message = default(string);

            try
            {
                if (submission != null)
                {
                    // An empty RegionVersion is replaced by whatever version the application
                    // reports for the region type; the empty value itself is passed to that call.
                    var version = submission.RegionVersion;
                    if (string.IsNullOrEmpty(version))
                    {
                        version = this.TrsApplication.Value.FindRegionVersion(submission.RegionType, version);
                    }

                    // All three packages are resolved before any lookup. An exception here skips
                    // every remaining lookup in this try block, including the general resource
                    // service below, and leaves message null.
                    var regionMefPackage = this.TrsApplication.Value.FindRegionMefPackage(submission.RegionType, version);
                    var ichMefPackage = this.TrsApplication.Value.FindIchMefPackage(submission.IchVersion);
                    var elnerenMefPackage = this.TrsApplication.Value.FindElnerenMefPackage(submission.ElnerenVersion);

                    // Lookup order is regional, then ICH, then ELNEREN package, and the first
                    // non-empty result wins; a missing package is skipped through the
                    // null-conditional call.
                    if (string.IsNullOrEmpty(message))
                    {
                        message = regionMefPackage?.PluginResourceService.GetString(entry.Format, false, entry.Arguments.ToArray());
                    }

                    if (string.IsNullOrEmpty(message))
                    {
                        message = ichMefPackage?.PluginResourceService.GetString(entry.Format, false, entry.Arguments.ToArray());
                    }

                    if (string.IsNullOrEmpty(message))
                    {
                        message = elnerenMefPackage?.PluginResourceService.GetString(entry.Format, false, entry.Arguments.ToArray());
                    }
                }

                // The general resource service is the last resort. It is also the only source when
                // submission is null.
                if (string.IsNullOrEmpty(message))
                {
                    message = this.GetServiceHelper.Value.ResourceService?.GetString(entry.Format, entry.Arguments.ToArray());
                }
            }
            catch (Exception e)
            {
                // Unlike the single-argument job overload, a failure here is logged before the
                // method falls back.
                Log.Error("GetDescription", e);
            }

            if (message.IsNullOrEmpty(true) == false)
            {
                var i = message.IndexOf("\r\n[]");
                if (i >= 0)
                {
                    message = message.Substring(0, i);
                }

                return message;
            }

            message = entry.Format;
            foreach (var it in entry.Arguments)
            {
                var arg = Convert.ToString(it);
                if (arg.IsNullOrEmpty(true) == false)
                {
                    message += string.Format(", {0}", arg);
                }
            }
            return message;
        }

        /// <summary>
        /// ジョブのログのメッセージを返す処理
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <param name="entry"></param>
        /// <returns></returns>
        public string GetDescription(IProcessLog entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            var message = default(string);

            try
            {

                // LeafID must split on ';' into exactly two parts, region type then version;
                // "A;1.0", for example, looks up the region package for "A" and "1.0". Any other
                // shape skips the lookup. A null DataModel throws here, and the catch below logs
                // it.
                var leafId = entry.DataModel.LeafID;

                if (string.IsNullOrEmpty(leafId) == false)
                {
                    var ss = leafId.Split(';');
                    if (ss.Length == 2)
                    {
                        var rp = TrsApplication.Value.FindRegionMefPackage(ss[0], ss[1]);
                        // Only the regional package is consulted; unlike the job overloads, there
                        // is no fallback to the general resource service.
                        message = rp?.PluginResourceService.GetString(entry.Format, true, entry.Arguments.ToArray());
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("GetDescription", e);
            }

            if (message.IsNullOrEmpty(true) == false)
            {
                var i = message.IndexOf("\r\n[]");
                if (i >= 0)
                {
                    message = message.Substring(0, i);
                }
                return message;
            }

            message = entry.Format;
            foreach (var it in entry.Arguments)
            {
                var arg = Convert.ToString(it);
                if (arg.IsNullOrEmpty(true) == false)
                {
                    message += string.Format(", {0}", arg);
                }
            }
            return message;
        }

        /// <summary>
        /// 引数指定されたメッセージフォーマットと引数からメッセージを生成して返します。
        /// </summary>
        /// <param name="format">メッセージフォーマット</param>
        /// <param name="args">引数</param>
        /// <returns>生成したログメッセージ</returns>
        public string GetDescription(string format, IEnumerable<object> args)
        {
            // The outer try covers the fallback as well. A null args fails inside the inner try at
            // ToArray and is logged there, then fails again in the foreach; the outer catch logs
            // that and returns the bare format.
            try
            {
                var message = default(string);
                try
                {
                    message = this.GetServiceHelper.Value.ResourceService?.GetString(format, args.ToArray());
                }
                catch (Exception e)
                {
                    Log.Error("GetDescription", e);
                }

                // Same trimming rule as the other overloads: text from the first "\r\n[]" onward
                // is dropped.
                if (message.IsNullOrEmpty(true) == false)
                {
                    var i = message.IndexOf("\r\n[]");
                    if (i >= 0)
                    {
                        message = message.Substring(0, i);
                    }

                    return message;
                }

                message = format;
                foreach (var it in args)
                {
                    var arg = Convert.ToString(it);
                    if (arg.IsNullOrEmpty(true) == false)
                    {
                        message += string.Format(", {0}", arg);
                    }
                }
                return message;

            }
            catch (Exception e)
            {
                Log.Error("GetDescription", e);
                // Whatever failed, the caller still gets the unformatted key, which is null when
                // format was null.
                return format;
            }
        }

        #endregion
    }
}
