/*
 * Collects EventReports into one batch per CollectionInfoId and sends each batch as JSON to the
 * Friday report address. A flush swaps in an empty batch, then queues a work item that writes the
 * old batch to a .message file and posts it. The file is deleted only after a successful post.
 * FlushCacheData queues a resend for each .message file left in the cache folder, and CacheData
 * only writes the current batch to disk. ReportEvent, both flushes and CacheData return at once
 * while ConfigManager.GetCanReport() is false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SOLLEVO.InfoCollection.Environments;
using SOLLEVO.InfoCollection.Extensions;
using SOLLEVO.InfoCollection.Utils;
using Newtonsoft.Json;

namespace SOLLEVO.InfoCollection.DataPlatform
{
    /// <summary>
    /// Batches events per CollectionInfoId in memory and posts a batch once it reaches
    /// CommitThreshold. The dictionary is locked, as events may be reported from several threads.
    /// </summary>
    internal class FridayCollection : DataPlatformBase
    {
        private const string MessageFileExtension = ".message";
        /// <summary>
        /// Maps CollectionInfoId to the batch that new events go into; read and replaced only under
        /// a lock on itself.
        /// </summary>
        private readonly Dictionary<string, EventReportData> _reportDataDictionary;

        public FridayCollection()
        {
            _reportDataDictionary = new Dictionary<string, EventReportData>();
        }


        public override void ReportEvent(object report, CollectionInitInfo initInfo)
        {
            if (initInfo == null)
            {
                throw new ArgumentNullException(nameof(initInfo));
            }

            // A null report or one of any other type fails the cast and leads to the
            // ArgumentException below.
            var eventReport = report as EventReport;

            if (eventReport == null)
            {
                throw new ArgumentException(nameof(report));
            }

            if (!ConfigManager.GetCanReport())
            {
                return;
            }

            var eventReportData = GetCurrentEventReportData(initInfo);

            eventReportData.CacheReportEvent(eventReport);
            // CacheReportEvent only enqueues; the snapshot refreshes SpecialProperties so that
            // Count includes this event.
            eventReportData.UpdateSpecialProperties();

            // With CommitThreshold 10, events one to nine return here and the tenth flushes all
            // ten; a threshold of 0 or 1 flushes on every event.
            if (eventReportData.SpecialProperties.Count < initInfo.CommitThreshold)
            {
                return;
            }

            FlushReportEvent(initInfo);
        }

        public override void FlushReportEvent(CollectionInitInfo initInfo)
        {
            if (initInfo == null)
            {
                throw new ArgumentNullException(nameof(initInfo));
            }

            if (!ConfigManager.GetCanReport())
            {
                return;
            }

            var eventReportData = GetCurrentEventReportData(initInfo);

            // Takes a fresh snapshot, as events may have been queued since the last one; an empty
            // batch has nothing to post.
            eventReportData.UpdateSpecialProperties();
            if (eventReportData.SpecialProperties.Count < 1)
            {
                return;
            }

            // Replaces the batch before it is queued, so new events go into a fresh
            // EventReportData and a later flush cannot queue this batch again.
            ClearCurrentEventReportData(initInfo);

            // Runs later on the worker thread, using the captured batch object that is no longer
            // in the dictionary.
            Worker.InsertWorkItem(() =>
            {
                // Common properties are attached at send time on the worker thread, not when the
                // events were reported.
                eventReportData.CommonProperty = CommonProperty.GetInstance(initInfo);

                //save cache to disk
                var cacheFileBase = Path.Combine(GetCacheFolder(initInfo), Guid.NewGuid().ToString() + MessageFileExtension);
                Safety.TryExecute(() =>
                {
                    var json = JsonConvert.SerializeObject(eventReportData);
                    // The file is written before the network check, so an offline or failed post
                    // leaves it for a later FlushCacheData.
                    File.WriteAllText(cacheFileBase, json);
                });

                if (!InternetConnectedStateUtil.IsNetworkConnect())
                {
                    return;
                }

                // A failed post keeps the file on disk, so FlushCacheData can send it again.
                if (PostCommit(eventReportData, initInfo))
                {
                    File.Delete(cacheFileBase);
                }
            });

            // The directory scan may see the file just written before the first work item deletes
            // it; the second work item then finds it gone.
            if (initInfo.IsRefreshCacheWhenReport)
            {
                FlushCacheData(initInfo);
            }
        }

        /// <summary>
        /// Writes the current batch to disk on the caller's thread without posting it; a later
        /// FlushCacheData sends the file.
        /// </summary>
        public override void CacheData(CollectionInitInfo initInfo)
        {
            if (initInfo == null)
            {
                throw new ArgumentNullException(nameof(initInfo));
            }

            if (!ConfigManager.GetCanReport())
            {
                return;
            }

            var eventReportData = GetCurrentEventReportData(initInfo);

            eventReportData.UpdateSpecialProperties();
            if (eventReportData.SpecialProperties == null || eventReportData.SpecialProperties.Count == 0)
            {
                return;
            }

            // The batch is detached before it is written, so its events are not also posted by a
            // later flush.
            ClearCurrentEventReportData(initInfo);

            //save cache to disk
            var cacheFileBase = Path.Combine(GetCacheFolder(initInfo), Guid.NewGuid().ToString() + MessageFileExtension);
            eventReportData.CommonProperty = CommonProperty.GetInstance(initInfo);

            Safety.TryExecute(() =>
            {
                File.WriteAllText(cacheFileBase, JsonConvert.SerializeObject(eventReportData));
            });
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
            // Only files directly in the folder are matched, not those in subfolders.
            var files = Directory.GetFiles(cacheFolder, "*" + MessageFileExtension);
            foreach (var cacheFile in files)
            {
                // One work item per file, run after any work items queued earlier, such as the
                // post queued by FlushReportEvent.
                Worker.InsertWorkItem(() =>
                {
                    // Already posted and deleted by an earlier work item.
                    if (!File.Exists(cacheFile))
                    {
                        return;
                    }
                    // The cached batch already carries the CommonProperty that was set before it
                    // was written.
                    var cacheData = JsonConvert.DeserializeObject<EventReportData>(File.ReadAllText(cacheFile));
                    if (PostCommit(cacheData, initInfo))
                    {
                        File.Delete(cacheFile);
                    }
                });
            }
        }

        /// <summary>
        /// Posts the whole data object, including "$cp" and "$sp", with a time header and the
        /// Friday app id header; returns only whether the request succeeded.
        /// </summary>
        private bool PostCommit(ReportDataBase data, CollectionInitInfo initInfo)
        {
            var headerKeyValues = new Dictionary<string, string>
            {
                {"X-Friday-Time", DateTime.Now.ConvertDateTimeInt().ToString()},
                {"X-Friday-Appid", initInfo.FridayAppId}
            };
            var keyValueString = JsonConvert.SerializeObject(data);
            var reportRequest = new HttpCollectionRequest(ConfigManager.GetFridayReportAddress(), "application/json");
            var result = reportRequest.PostCommit(keyValueString, headerKeyValues);
            return result.IsSuccess;
        }

        public override string GetCacheFolder(CollectionInitInfo initInfo)
        {
            // Gives AppData\Myou\Cache\<process name>\<CollectionInfoId>\Friday; a null id becomes
            // an empty segment, which Path.Combine skips, giving ...\<process name>\Friday.
            var collectionCacheRootFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Myou",
                "Cache",
                System.Diagnostics.Process.GetCurrentProcess().ProcessName,
                initInfo.CollectionInfoId ?? "",
                "Friday");
            if (!Directory.Exists(collectionCacheRootFolder))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(collectionCacheRootFolder);
            }
            return collectionCacheRootFolder;
        }

        /// <summary>
        /// Creates the batch for an id on first use. CollectionInfoId must not be null here,
        /// because Dictionary rejects null keys.
        /// </summary>
        private EventReportData GetCurrentEventReportData(CollectionInitInfo collectionInitInfo)
        {
            lock (_reportDataDictionary)
            {
                if (!_reportDataDictionary.ContainsKey(collectionInitInfo.CollectionInfoId))
                {
                    _reportDataDictionary.Add(collectionInitInfo.CollectionInfoId, new EventReportData());
                }
                return _reportDataDictionary[collectionInitInfo.CollectionInfoId];
            }
        }

        /// <summary>
        /// Replaces the batch only if one exists; whoever still holds the old instance keeps its
        /// events.
        /// </summary>
        private void ClearCurrentEventReportData(CollectionInitInfo collectionInitInfo)
        {
            lock (_reportDataDictionary)
            {
                if (!_reportDataDictionary.ContainsKey(collectionInitInfo.CollectionInfoId))
                {
                    return;
                }
                _reportDataDictionary[collectionInitInfo.CollectionInfoId] = new EventReportData();
            }
        }
    }
}
