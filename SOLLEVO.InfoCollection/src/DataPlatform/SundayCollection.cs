/*
 * Sends ExceptionReports to the Sunday report address, one report at a time, without batching.
 * Each ReportEvent queues a work item that converts the report, writes it to a .message file under
 * AppData\Myou\Cache\<process name>\<CollectionInfoId>\Sunday and posts it with signed headers
 * when the network is up. The file is deleted only after a successful post. FlushCacheData queues
 * a resend for each file left in that folder. FlushReportEvent and CacheData do nothing here.
 */
using System;
using System.IO;
using SOLLEVO.InfoCollection.Environments;
using SOLLEVO.InfoCollection.Extensions;
using SOLLEVO.InfoCollection.Utils;
using Newtonsoft.Json;

namespace SOLLEVO.InfoCollection.DataPlatform
{
    internal class SundayCollection : DataPlatformBase
    {
        private const string MessageFileExtension = ".message";

        public string CacheRootFolder { get; }

        public SundayCollection()
        {
            // The process name is read once, when the instance is constructed.
            CacheRootFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Myou",
                "Cache",
                System.Diagnostics.Process.GetCurrentProcess().ProcessName);
        }

        public override void ReportEvent(object report, CollectionInitInfo initInfo)
        {
            if (initInfo == null)
            {
                throw new ArgumentNullException(nameof(initInfo));
            }

            // A null report or a report of any other type fails the cast and leads to the
            // ArgumentException below.
            var exceptionReport = report as ExceptionReport;

            if (exceptionReport == null)
            {
                throw new ArgumentException(nameof(report));
            }

            if (!ConfigManager.GetCanReport())
            {
                return;
            }

            // The conversion, the disk write and the post all run on the worker thread. Only the
            // optional FlushCacheData scan below runs on the caller's thread.
            Worker.InsertWorkItem(() =>
            {
                var reportData = new ExceptionReportData(exceptionReport);

                reportData.CommonProperty = CommonProperty.GetInstance(initInfo);

                //save cache to disk
                var cacheFileBase = Path.Combine(GetCacheFolder(initInfo), Guid.NewGuid().ToString() + MessageFileExtension);
                Safety.TryExecute(() =>
                {
                    var json = JsonConvert.SerializeObject(reportData);
                    // Written before the network check, so an offline or failed post leaves the
                    // file to be resent.
                    File.WriteAllText(cacheFileBase, json);
                });

                if (!InternetConnectedStateUtil.IsNetworkConnect())
                {
                    return;
                }

                if (PostCommit(reportData, initInfo))
                {
                    // Deleted only on success; otherwise FlushCacheData retries it later.
                    File.Delete(cacheFileBase);
                }
            });

            // The scan may see the just-written file before the first work item deletes it; the
            // second work item then finds it gone.
            if (initInfo.IsRefreshCacheWhenReport)
            {
                FlushCacheData(initInfo);
            }
        }

        public override void FlushReportEvent(CollectionInitInfo initInfo)
        {
        }

        public override void CacheData(CollectionInitInfo initInfo)
        {
        }

        public override void FlushCacheData(CollectionInitInfo initInfo)
        {
            if (initInfo == null)
            {
                throw new ArgumentNullException(nameof(initInfo));
            }

            if (!ConfigManager.GetCanReport())
            {
                return;
            }

            if (!InternetConnectedStateUtil.IsNetworkConnect())
            {
                return;
            }

            var cacheFolder = GetCacheFolder(initInfo);
            var files = Directory.GetFiles(cacheFolder, "*" + MessageFileExtension);
            foreach (var cacheFile in files)
            {
                Worker.InsertWorkItem(() =>
                {
                    // Already posted and deleted by an earlier work item.
                    if (!File.Exists(cacheFile))
                    {
                        return;
                    }
                    // Newtonsoft reads the "extra" property, typed object, back as a JSON object
                    // rather than an Exception, and then writes the same shape again when posting.
                    var cacheData = JsonConvert.DeserializeObject<ExceptionReportData>(File.ReadAllText(cacheFile));
                    if (PostCommit(cacheData, initInfo))
                    {
                        File.Delete(cacheFile);
                    }
                });
            }
        }

        public override string GetCacheFolder(CollectionInitInfo initInfo)
        {
            // A null CollectionInfoId becomes an empty segment that Path.Combine skips, giving
            // ...\<process name>\Sunday.
            var collectionCacheRootFolder = Path.Combine(CacheRootFolder, initInfo.CollectionInfoId ?? "", "Sunday");
            if (!Directory.Exists(collectionCacheRootFolder))
            {
                Directory.CreateDirectory(collectionCacheRootFolder);
            }
            return collectionCacheRootFolder;
        }

        private bool PostCommit(ExceptionReportData reportData, CollectionInitInfo initInfo)
        {
            var appId = initInfo.SundayAuthAppId;
            var appSecret = initInfo.SundayAuthAppSecret;
            var timeStamp = DateTime.Now.ConvertDateTimeInt().ToString();
            // The sign is an uppercase hex MD5 of "&time=<timestamp>&appSecret=<secret>". Only the
            // app id, the sign and the timestamp go into the headers.
            var hashSign = Extensions.StaticExtensions.CreateMD5("&time=" + timeStamp + "&appSecret=" + appSecret);

            var headerKeyValues = new System.Collections.Generic.Dictionary<string, string>
            {
                {"x-auth-app", appId},
                {"x-auth-sign", hashSign},
                {"x-auth-time", timeStamp}
            };

            var keyValueString = JsonConvert.SerializeObject(reportData);
            // The report address is built from the app id.
            var reportRequest = new HttpCollectionRequest(ConfigManager.GetSundayReportAddress(appId), "application/json");
            var result = reportRequest.PostCommit(keyValueString, headerKeyValues);
            return result.IsSuccess;
        }
    }
}
