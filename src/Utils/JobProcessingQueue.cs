/*
 * Imports estimate files one at a time and uploads each as an available job. Enqueue adds a file
 * to a shared queue, skips paths already queued, and starts one thread-pool worker if none is
 * active. The worker peeks the head item and refreshes the CIECA op codes for the shop region. It
 * then decodes the file as a Mitchell estimate and upserts it through GraphQL. The item leaves the
 * queue only after processing ends, so a file being processed still counts as queued.
 */
using BodyshopPartner.Utils.Queries;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static BodyshopPartner.Utils.Decoder.EstimateDecoder;
using GraphQL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BodyshopPartner.Models;
using BodyshopPartner.Utils.Growls;
using BodyshopPartner.Properties;
using ToastNotifications.Messages;

namespace BodyshopPartner.Utils
{
    public static class JobProcessingQueue
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Pending items, with the head being the one in progress; the queue also serves as the
        /// lock for itself and the running flag.
        /// </summary>
        static Queue<DTO_QueueItem> _jobs = new Queue<DTO_QueueItem>();
        /// <summary>
        /// True from the moment a worker is scheduled until a worker finds the queue empty, so at
        /// most one worker drains the queue at a time.
        /// </summary>
        static bool _delegateQueuedOrRunning = false;
        static GrowlNotification Growler;
        public static void SetGrowler(GrowlNotification g)
        {
            Growler = g;
        }

        public static void Enqueue(DTO_QueueItem item)
        {
            lock (_jobs)
            {
                // Duplicates are matched on FilePath only, and the in-progress head item is
                // included because it is dequeued last.
                if (!_jobs.Any(e => e.FilePath == item.FilePath))
                {
                    logger.Debug("Adding job to the queue. | {0}", item.FilePath);
                    _jobs.Enqueue(item);
                    if (!_delegateQueuedOrRunning)
                    {
                        _delegateQueuedOrRunning = true;
                        ThreadPool.UnsafeQueueUserWorkItem(ProcessQueuedItems, null);
                    }
                }
                else
                {
                    logger.Debug("Ignoring job {0}, it's already in the queue.", item.FilePath);
                }
            }
        }

        /// <summary>
        /// Runs on the thread pool as async void, so its exceptions must be handled inside the
        /// loop.
        /// </summary>
        static async void ProcessQueuedItems(object ignored)
        {
            while (true)
            {
                DTO_QueueItem item;
                lock (_jobs)
                {
                    if (_jobs.Count == 0)
                    {
                        _delegateQueuedOrRunning = false;
                        break;
                    }
                    // Peek rather than Dequeue keeps the item visible to Enqueue's duplicate
                    // check, and UpsertQueueItem removes it once the upsert ends.
                    item = _jobs.Peek();
                }
                try
                {
                    Thread.Sleep(1000);

                    await GetOpCodes();

                    DecodeQueueItemJob(item);

                    await UpsertQueueItem(item);

                }
                catch (Exception ex)
                {
                    // Failures here come from the op-code fetch, the decode or the lookups before
                    // the insert. The failed head is dropped and a fresh worker is scheduled,
                    // leaving the running flag true so the remaining items continue.
                    lock (_jobs)
                    {
                        _jobs.Dequeue();
                    }
                    ThreadPool.UnsafeQueueUserWorkItem(ProcessQueuedItems, null);
                    logger.Error(ex, "Error processing job queue item. ");
                    break;
                }
            }
        }

        static async Task GetOpCodes()
        {
            // Looks up the masterdata row keyed by region plus "_ciecaopcodes" and parses the
            // first row's value string as JSON. This runs before the decode of every item, so
            // AppMetaData.CiecaOpCodes is set before decoding starts.
            var opCodes = await GraphQL.ExecuteQuery(new GraphQLRequest()
            {
                Query = @"query MyQuery($key: String!) {
                            masterdata(where: {key: {_eq: $key}}) {
                            value
                            key
                            }
                            }",
                Variables = new { key = $"{AppMetaData.ShopRegion}_ciecaopcodes" }
            });
            AppMetaData.CiecaOpCodes = JObject.Parse(opCodes.masterdata[0].value.Value);
        }

        static void DecodeQueueItemJob(DTO_QueueItem item)
        {
            item.Job = CIECAEstimateImport.DecodeEstimate(item.FilePath, SourceSystem.Mitchell);
        }

        static async Task UpsertQueueItem(DTO_QueueItem item)
        {
            // Removes string properties whose value is null or empty from the decoded job before
            // it is sent.
            JsonExtensions.RemovePropertiesByValue((JObject)item.Job, v => v.Type == JTokenType.String && string.IsNullOrEmpty((string)v.Value));

            dynamic newJob = new JObject();
            newJob.uploaded_by = Auth.authlink.User.Email;
            newJob.bodyshopid = AppMetaData.ActiveShopId;
            newJob.cieca_id = item.Job.ciecaid;
            newJob.est_data = item.Job;
            // Missing parts still leave their separators, so an owner with only a first name "A"
            // becomes "A ".
            newJob.ownr_name = item.Job.ownr_fn?.Value + " " + item.Job.ownr_ln?.Value;
            newJob.ins_co_nm = item.Job.ins_co_nm?.Value;
            newJob.vehicle_info = item.Job.vehicle?.data?.v_model_yr?.Value + " " + item.Job.vehicle?.data?.v_make_desc?.Value + " " + item.Job.vehicle?.data?.v_model_desc?.Value;
            newJob.clm_no = item.Job.clm_no?.Value;
            newJob.clm_amt = item.Job.clm_total?.Value;

            var vin = await VehicleQueries.GetVehicleUuidByVin(item?.Job?.vehicle?.data?.v_vin?.Value ?? "");
            if (!string.IsNullOrEmpty(vin))
            {
                // When the VIN matches a stored vehicle, the embedded vehicle data is replaced by
                // a reference to that vehicle's id.
                newJob.est_data.vehicle = null;
                newJob.est_data.vehicleid = vin;
            }

            // A claim number that matches an existing job marks this upload as a supplement to
            // that job.
            string supplementJobId = await JobsQueries.CheckSupplementByClaimNo(item.Job.clm_no?.Value ?? "");
            if (!string.IsNullOrEmpty(supplementJobId))
            {
                newJob.issupplement = true;
                newJob.jobid = supplementJobId;
            }

            var addJobRequest = new GraphQLRequest
            {
                Query = @"
mutation INSERT_AVAILABLE_JOB($jobInput: [available_jobs_insert_input!]!) {
  insert_available_jobs(objects: $jobInput, on_conflict: {constraint: available_jobs_clm_no_bodyshopid_key, update_columns: [clm_amt, cieca_id, est_data, issupplement, ownr_name, source_system, supplement_number, vehicle_info]}) {
    returning {
      id
    }
  }
}

",
                Variables = new { jobInput = newJob }
            };
            try
            {
                await GraphQL.ExecuteQuery(addJobRequest);
                logger.Trace("Job insert succesful. Show notification");
                // Notifications are shown through the UI dispatcher because this code runs on a
                // pool thread.
                Application.Current.Dispatcher.Invoke(delegate {

                    string s = Resources.Msg_NewJobUploaded + " " + item.Job?.ownr_fn?.Value + " " + item.Job?.ownr_ln?.Value + " | " + item.Job?.clm_no?.Value;
                    Notifications.notifier.ShowSuccess(s);
                });
            }
            catch (Exception Ex)
            {
                logger.Error("Job insert failed. Show notification");
                Application.Current.Dispatcher.Invoke(delegate {
                    string s = Resources.Msg_NewJobUploadError + " " + item.Job?.ownr_fn?.Value + " " + item.Job?.ownr_ln?.Value + Ex.Message;
                    Notifications.notifier.ShowError(s);
                });
            }

            lock (_jobs)
            {
                // Runs whether the insert succeeded or failed. With one worker, the head is still
                // the item peeked for this call.
                _jobs.Dequeue();
            }
        }
    }
}
