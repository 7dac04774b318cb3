/*
 * Lets the user pick areas, blocks and sub-blocks for the current site, then syncs the device with
 * a remote sync service on a worker thread. The sync first uploads a copy of the local database
 * and waits for the server to process it. It then asks the server to compile a new database for
 * the chosen blocks, waits for that, downloads it, checks its MD5 and replaces the local file. The
 * UI thread, the worker thread and a timeout timer share the sync client, the session id, the
 * message text and the syncProcessing, syncError and isSyncing flags. Each outcome ends in a
 * dialog that shows syncMessage and leads to the next screen.
 */
namespace Garlezo.Inspections.Device.UI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Web.Services.Protocols;
    using Android.App;
    using Android.Content;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Net;
    using Android.OS;
    using Android.Preferences;
    using Android.Util;
    using Android.Views;
    using Android.Widget;
    using Garlezo.Inspections.Device.Business.Interfaces;
    using Garlezo.Inspections.Device.Business.Providers;
    using Garlezo.Inspections.Device.UI.Adapters;
    using Garlezo.Inspections.Device.UI.Helpers;
    using Garlezo.Inspections.Device.UI.Helpers.Interfaces;
    using SecureWebSyncService;
    using System.IO;

    [Activity(Theme = "@style/Theme.Generic", ScreenOrientation = Android.Content.PM.ScreenOrientation.SensorLandscape)]
    public class SyncSelection : Activity
    {
        /// <summary>
        /// Polling timeout in milliseconds: 90000 ms is 90 seconds. It is used as both the due time
        /// and the period when the timer is armed.
        /// </summary>
        private const int TimeoutValue = 90000;
        /// <summary>
        /// Poll result that the upload and download loops treat as a server-side failure. Any other
        /// non-zero result counts as finished.
        /// </summary>
        private const int Failure = -1;
        private const string DotLiteral = " . . . . . . . . .";
        private readonly IConfigurationProvider configurationProvider;
        private readonly ISiteProvider siteProvider;
        private readonly ISyncUrl syncUrl;
        /// <summary>
        /// Serial number of the device, sent with every service call that identifies the device.
        /// </summary>
        private readonly string deviceId = Build.Serial;
        private string deviceName;
        /// <summary>
        /// Text for the next result dialog. It is written by the worker thread and by the out
        /// parameters of the start-session calls, then read by ShowDialog on the UI thread.
        /// </summary>
        private string syncMessage;
        /// <summary>
        /// Session id returned by the most recent successful start-session call. Polling and
        /// EndSession use it.
        /// </summary>
        private int? sessionId;
        private SecureWebSyncService.Sync sync;
        private Thread syncThread;
        /// <summary>
        /// True only while a poll loop waits on the server. The timeout callback sets syncError
        /// only when this is true.
        /// </summary>
        private bool syncProcessing;
        /// <summary>
        /// Set by the timeout callback, which ends the current poll loop as a timeout.
        /// </summary>
        private bool syncError;
        private Timer syncProcessTimer;
        /// <summary>
        /// Cleared by the cancel dialog, so any running poll loop exits at its next check.
        /// </summary>
        private bool isSyncing;
        /// <summary>
        /// Current number of dot pairs shown after a progress label. It is reset before each poll
        /// loop.
        /// </summary>
        private int dotCount;
        private TextView statusLabel;
        private TextView siteText;
        private TextView syncAllText;
        private TextView syncSelectiveText;
        private TextView nameDeviceDialogOkText;
        private TextView nameDeviceDialogCancelText;
        private TextView noNameEnteredTextView;
        private TextView syncDialogOkText;
        private TextView syncDialogMessageText;
        private TextView cancelDialogYesText;
        private TextView cancelDialogNoText;
        private TextView errorDialogOkText;
        private EditText nameDeviceEditText;
        private ListView areaList;
        private ListView blockList;
        private ListView subBlockList;
        private LinearLayout syncLayout;
        private AreaListAdapter areaListAdapter;
        private BlockListAdapter blockListAdapter;
        private BlockListAdapter subBlockListAdapter;
        private Dialog syncDialog;
        private Dialog nameDeviceDialog;
        private Dialog cancelSyncDialog;
        private Dialog errorDialog;

        /// <summary>
        /// The providers and the URL helper are built here rather than passed in, so every instance
        /// uses these concrete types.
        /// </summary>
        public SyncSelection()
        {
            this.configurationProvider = new ConfigurationProvider();
            this.siteProvider = new SiteProvider();
            this.syncUrl = new SyncUrl();
        }

        /// <summary>
        /// Back does not leave the screen directly. It asks for confirmation through the cancel
        /// dialog, which can also stop a running sync.
        /// </summary>
        public override void OnBackPressed()
        {
            this.ShowCancelSyncDialog();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The device name comes from the starting intent and is sent to the service when a
            // session starts. Sync reads it again just before starting.
            this.deviceName = this.Intent.GetStringExtra("deviceName");
            this.SetContentView(Resource.Layout.SyncPage);

            this.siteText = this.FindViewById<TextView>(Resource.Id.SiteText);
            this.syncAllText = this.FindViewById<TextView>(Resource.Id.btnSyncAll);
            this.syncSelectiveText = this.FindViewById<TextView>(Resource.Id.btnSyncSelective);
            this.areaList = this.FindViewById<ListView>(Resource.Id.AreaList);
            this.blockList = this.FindViewById<ListView>(Resource.Id.BlocksList);
            this.subBlockList = this.FindViewById<ListView>(Resource.Id.SubBlocksList);
            this.syncLayout = this.FindViewById<LinearLayout>(Resource.Id.SyncLayout);

            // The site from the site provider decides which areas the area list offers.
            var site = this.siteProvider.Get();
            this.siteText.Text = site.Name.ToUpper();

            this.PopulateAreaList(site.Id);

            this.syncAllText.Click += this.SyncAllTextClick;
            this.syncSelectiveText.Click += this.SyncSelectiveTextClick;
            // The sync layout starts hidden.
            this.syncLayout.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Forces each list that has been built to redraw from its adapter. The null checks are
        /// needed because the block and sub-block adapters exist only after a selection has been
        /// made.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (this.areaListAdapter != null)
            {
                this.areaListAdapter.NotifyDataSetInvalidated();
                this.areaListAdapter.NotifyDataSetChanged();
            }

            if (this.blockListAdapter != null)
            {
                this.blockListAdapter.NotifyDataSetInvalidated();
                this.blockListAdapter.NotifyDataSetChanged();
            }

            if (this.subBlockListAdapter != null)
            {
                this.subBlockListAdapter.NotifyDataSetInvalidated();
                this.subBlockListAdapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Builds the upload payload. It copies Inspections.s3db to InspectionsForSync.s3db, calls
        /// StripDataForSync, then reads the copy. It returns the copy as Base64 and puts the MD5 of
        /// the raw bytes in databaseHash. If the local file is missing or the copy is empty, it
        /// returns an empty string with an empty hash, and the caller treats that as nothing to
        /// upload.
        /// </summary>
        private static string PrepareDatabase(out byte[] databaseHash)
        {
            try
            {
                var localPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Inspections.s3db");
                var databasePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "InspectionsForSync.s3db");
                var converted = string.Empty;
                if (System.IO.File.Exists(localPath))
                {
                    // The copy overwrites any earlier sync copy, so the local database file itself
                    // is never opened for the upload.
                    System.IO.File.Copy(localPath, databasePath, true);
                    new DatabaseProvider().StripDataForSync();
                    var syncFile = new System.IO.FileStream(databasePath, System.IO.FileMode.Open);
                    // An empty copy ends the method early, before a zero-length buffer is encoded
                    // or hashed.
                    if (syncFile.Length == 0)
                    {
                        syncFile.Close();
                        Log.Info("Session", "Upload Completed");
                        databaseHash = new byte[0];
                        return string.Empty;
                    }

                    var buffer = new byte[syncFile.Length];
                    syncFile.Read(buffer, 0, Convert.ToInt32(syncFile.Length));
                    syncFile.Close();
                    converted = Convert.ToBase64String(buffer);

                    // The hash is taken over the raw bytes, not the Base64 text. The same hash is
                    // passed to both StartSession_Upload and StartReceive_ASync.
                    var md5 = MD5.Create();
                    databaseHash = md5.ComputeHash(buffer);
                }
                else
                {
                    databaseHash = new byte[0];
                }

                return converted;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sub-block selections are gathered first and block selections after them, in one list. If
        /// neither list has a selection, the error dialog opens and no sync starts.
        /// </summary>
        private void SyncSelectiveTextClick(object sender, EventArgs e)
        {
            try
            {
                var blockIds = new List<int>();
                if (this.subBlockListAdapter != null)
                {
                    blockIds.AddRange(this.subBlockListAdapter.SelectedBlocks());
                }

                if (this.blockListAdapter != null)
                {
                    blockIds.AddRange(this.blockListAdapter.SelectedBlocks());
                }

                if (blockIds.Count > 0)
                {
                    this.Sync(blockIds);
                }
                else
                {
                    this.ShowErrorDialog();
                }
            }
            catch (Exception exception)
            {
                // No separator is inserted, so the exception text follows the fixed sentence
                // directly.
                this.syncMessage = "There has been an error syncing this device." + exception.Message;
                this.RunOnUiThread(this.ShowDialog);
            }
        }

        /// <summary>
        /// Sync-all passes an empty block list. The same empty array then reaches
        /// CompileNewDatabase_Async.
        /// </summary>
        private void SyncAllTextClick(object sender, EventArgs e)
        {
            try
            {
                var blockIds = new List<int>();
                this.Sync(blockIds);
            }
            catch (Exception exception)
            {
                this.syncMessage = "There has been an error syncing this device." + exception.Message;
                this.RunOnUiThread(this.ShowDialog);
            }
        }

        /// <summary>
        /// With exactly one area, that area is selected at once and the block list is filled, and
        /// no area click handler is attached. Otherwise the user picks areas by tapping.
        /// </summary>
        private void PopulateAreaList(int siteId)
        {
            this.areaListAdapter = new AreaListAdapter(this, siteId);
            this.areaList.Adapter = this.areaListAdapter;
            if (this.areaListAdapter.Count == 1)
            {
                this.areaListAdapter.ToggleSelected(0);
                var areasSelected = this.areaListAdapter.SelectedAreas();
                // A one-element list holding 0 is passed as the block selection whenever the block
                // list is rebuilt from the area selection.
                var blocksSelected = new List<int> { 0 };
                this.PopulateBlockList(areasSelected, blocksSelected, false);
            }
            else
            {
                this.areaList.ItemClick += this.AreaListItemClick;
            }
        }

        /// <summary>
        /// The checkbox in the row and the adapter's selection are flipped together, so the row and
        /// SelectedAreas stay in step. Each tap rebuilds the block list from the full current area
        /// selection.
        /// </summary>
        private void AreaListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var checkBox = e.View.FindViewById<CheckBox>(Resource.Id.ItemCheckBoxList);

            checkBox.Checked = !checkBox.Checked;

            this.areaListAdapter.ToggleSelected(e.Position);
            
            var areasSelected = this.areaListAdapter.SelectedAreas();
            var blocksSelected = new List<int> { 0 };

            this.PopulateBlockList(areasSelected, blocksSelected, false);
        }

        /// <summary>
        /// Replaces the block adapter each time. With more than one block the user chooses by
        /// tapping. With one block or fewer, item 0 is toggled and the sub-block list is filled at
        /// once with auto-selection on.
        /// </summary>
        private void PopulateBlockList(List<int> areasSelected, List<int> blocksSelected, bool autoSelect)
        {
            this.blockListAdapter = new BlockListAdapter(this, areasSelected, blocksSelected, autoSelect);
            this.blockList.Adapter = this.blockListAdapter;
            if (this.blockListAdapter.Count > 1)
            {
                // The block ListView outlives its adapters. Removing the handler before adding it
                // keeps it attached exactly once however often the list is rebuilt.
                this.blockList.ItemClick -= this.BlockListItemClick;
                this.blockList.ItemClick += this.BlockListItemClick;
            }
            else
            {
                this.blockListAdapter.ToggleSelected(0);
                this.PopulateSubBlockList(this.areaListAdapter.SelectedAreas(), this.blockListAdapter.SelectedBlocks(), true);
            }
        }

        /// <summary>
        /// Each tap rebuilds the sub-block list from the current area and block selections, so
        /// sub-block choices made before are lost.
        /// </summary>
        private void BlockListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var checkBox = e.View.FindViewById<CheckBox>(Resource.Id.ItemCheckBoxList);

            checkBox.Checked = !checkBox.Checked;

            this.blockListAdapter.ToggleSelected(e.Position);

            this.PopulateSubBlockList(this.areaListAdapter.SelectedAreas(), this.blockListAdapter.SelectedBlocks(), true);
        }

        /// <summary>
        /// Uses the same adapter type as the block list but holds its own selection, which
        /// SyncSelectiveTextClick reads separately. The handler is re-attached the same
        /// remove-then-add way.
        /// </summary>
        private void PopulateSubBlockList(List<int> areasSelected, List<int> blocksSelected, bool autoSelect)
        {
            this.subBlockListAdapter = new BlockListAdapter(this, areasSelected, blocksSelected, autoSelect);
            this.subBlockList.Adapter = this.subBlockListAdapter;
            this.subBlockList.ItemClick -= this.SubBlockListItemClick;
            this.subBlockList.ItemClick += this.SubBlockListItemClick;
        }

        private void SubBlockListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var checkBox = e.View.FindViewById<CheckBox>(Resource.Id.ItemCheckBoxList);
            checkBox.Checked = !checkBox.Checked;
            this.subBlockListAdapter.ToggleSelected(e.Position);
        }

        /// <summary>
        /// Switches the screen to the status layout and starts the worker thread. Sync is called
        /// from click handlers on the UI thread, so RunOnUiThread runs the layout change at once
        /// and statusLabel is set before the worker posts text to it.
        /// </summary>
        protected void Sync(List<int> blocks)
        {
            try
            {
                this.deviceName = this.Intent.GetStringExtra("deviceName");

                this.RunOnUiThread(
                    () =>
                    {
                        this.SetContentView(Resource.Layout.SyncStatus);
                        this.statusLabel = this.FindViewById<TextView>(Resource.Id.statusLabel);
                    });

                // A Timer made with only a callback does not fire until Change arms it. The poll
                // loops arm it and stop it.
                this.syncProcessTimer = new Timer(this.SyncProcessingTimeOut);
                this.syncError = false;
                this.isSyncing = true;
                // GetSyncUrl is evaluated inside the lambda, so the URL is read on the worker
                // thread when it starts.
                this.syncThread = new Thread(() => this.SyncDevice(this.GetSyncUrl(), blocks));
                this.syncThread.Start();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Runs on a timer thread. It stops further ticks first, then flags a timeout only if a
        /// poll loop is still waiting. A tick that arrives after polling has finished is ignored.
        /// </summary>
        private void SyncProcessingTimeOut(object state)
        {
            this.syncProcessTimer.Change(Timeout.Infinite, Timeout.Infinite);

            if (!this.syncProcessing)
            {
                return; // Don't flag an error
            }

            this.syncError = true;
        }

        /// <summary>
        /// Runs on the worker thread. The order is fixed: network check, client creation, upload,
        /// then download. The device name is stored only after both succeed. Each failure sets
        /// syncMessage and posts ShowDialog; the upload and download steps post their own dialogs
        /// before returning false.
        /// </summary>
        private void SyncDevice(string syncUrl, List<int> blocks)
        {
            System.GC.Collect();

            // ActiveNetworkInfo is null when there is no default network, which CheckNetworkState
            // treats as not connected.
            if (!this.CheckNetworkState())
            {
                this.syncMessage = "You are not connected to a network.";
                this.RunOnUiThread(this.ShowDialog);
                return;
            }

            this.sync = new SecureWebSyncService.Sync { Url = syncUrl };

            if (this.sync == null)
            {
                this.syncMessage = "The device has failed to establish a connection.";
                this.RunOnUiThread(this.ShowDialog);
                return;
            }

            try
            {
                if (!this.ProcessDatabaseUpload())
                {
                    return;
                }

                if (!this.ProcessDatabaseDownload(blocks))
                {
                    return;
                }

                // The name saved under DeviceName is the one the server returns for this device
                // id, not the one entered locally.
                this.configurationProvider.InsertConfigurationValue("DeviceName", this.GetDeviceName());

                this.syncMessage = "Sync Successful";
                this.RunOnUiThread(this.ShowDialog);
            }
            catch (SoapException exception)
            {
                this.syncMessage = "There has been an error syncing this device." + exception.Message;
                this.RunOnUiThread(this.ShowDialog);
                return;
            }
            catch (Exception exception)
            {
                this.syncMessage = "There has been an error syncing this device." + exception.Message;
                this.RunOnUiThread(this.ShowDialog);
                return;
            }
        }

        /// <summary>
        /// Starts a download session, asks the server to compile a database for the given block
        /// ids, and polls IsNewDatabasePrepared until it returns a non-zero value, the timer flags
        /// a timeout, or the user cancels. It returns true only after the file has been written and
        /// the session ended.
        /// </summary>
        private bool ProcessDatabaseDownload(List<int> blocks)
        {
            try
            {
                this.RunOnUiThread(() =>
                    {
                        statusLabel.Text = "Starting download session...";
                    });

                const int NoTaskFinished = 0;
                var result = NoTaskFinished;

                Log.Info("Sync", "Download starting");
                // A negative return is a status code, and the out parameter carries the server's
                // message for the dialog. A value of zero or more becomes the session id.
                var download = this.sync.StartSession_Download(this.deviceId, this.deviceName, out this.syncMessage);

                if (download < 0)
                {
                    // ShowErrorMessage opens the name-device dialog for DeviceNotNamed (-8) and
                    // the message dialog for any other negative code.
                    this.ShowErrorMessage((SyncStatus)download);
                    return false;
                }

                Log.Info("Sync", "Download session started");
                this.sessionId = download;

                // These flags are reset before the timer is armed, so a timeout left over from the
                // upload stage cannot end this loop at once.
                this.syncProcessing = true;
                this.syncError = false;

                // 1m 30s timeout
                this.syncProcessTimer.Change(TimeoutValue, TimeoutValue);

                this.RunOnUiThread(() =>
                    {
                        statusLabel.Text = "Compiling new database";
                    });

                this.sync.CompileNewDatabase_Async(this.sessionId.Value, this.deviceId, blocks.ToArray());
                Log.Info("Sync", "New Database compile started");

                this.dotCount = 0;
                var dotIteration = 0;
                // Each pass asks the server for the state and posts a label update. The captured
                // dotIteration is advanced by each posted update on the UI thread, so every tenth
                // update adds a dot pair.
                while (this.syncProcessing && !this.syncError && isSyncing)
                {
                    result = this.sync.IsNewDatabasePrepared(this.sessionId.Value);
                    this.RunOnUiThread(() =>
                        {
                            statusLabel.Text = "Compiling new database" + this.GetDots(dotIteration++);
                        });

                    // Any non-zero result, success or Failure, stops the timer and ends the loop.
                    // The checks after the loop tell the outcomes apart.
                    if (result != NoTaskFinished)
                    {
                        this.syncProcessTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        this.syncProcessing = false;
                    }
                }

                // Cancellation is checked before timeout and failure, so a cancel always shows the
                // cancel message.
                if (!isSyncing)
                {
                    Log.Info("Sync", "Sync cancelled by user");
                    this.syncMessage = "Sync cancelled by user.";
                    RunOnUiThread(this.ShowDialog);
                    return false;
                }
                else if (this.syncError)
                {
                    Log.Info("Sync", "New Database compile timed out");
                    this.syncMessage = "The Sync timed out.";
                    this.RunOnUiThread(this.ShowDialog);
                    return false;
                }
                else if (result == Failure)
                {
                    Log.Info("Sync", "New Database compile timed out");
                    this.syncMessage = "The server failed to process the uploaded database.";
                    this.RunOnUiThread(this.ShowDialog);
                    return false;
                }
                else
                {
                    Log.Info("Sync", "New Database downloading");
                    // DownloadDatabase returns false on a hash mismatch or when the old file
                    // cannot be deleted. In that case the session is not ended here.
                    if (!this.DownloadDatabase())
                    {
                        this.syncMessage = "The new database download failed.";
                        this.RunOnUiThread(this.ShowDialog);
                        return false;
                    }

                    this.RunOnUiThread(() =>
                        {
                            statusLabel.Text = "Download complete...";
                        });

                    this.sync.EndSession(this.sessionId.Value);
                    Log.Info("Sync", "New Database downloaded");

                    return true;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Mirrors the download stage: it prepares the payload, starts an upload session, sends the
        /// data, and polls IsDatabaseProcessed under the same timeout and cancel checks. An empty
        /// payload, or a start result of 0, returns true without polling, so the download still
        /// runs.
        /// </summary>
        private bool ProcessDatabaseUpload()
        {
            try
            {
                this.RunOnUiThread(() =>
                    {
                        statusLabel.Text = "Preparing database for upload...";
                    });

                const int NoTaskFinished = 0;
                var result = NoTaskFinished;
                Log.Info("Sync", "Upload starting");
                byte[] hash;
                // The hash is filled even when the payload is empty; it is then an empty array.
                var databaseString = PrepareDatabase(out hash);

                if (string.IsNullOrEmpty(databaseString))
                {
                    Log.Info("Sync", "Nothing to upload");
                    this.RunOnUiThread(() =>
                        {
                            statusLabel.Text = "Nothing to upload...";
                        });
                    return true;
                }

                this.RunOnUiThread(() =>
                    {
                        statusLabel.Text = "Starting upload session...";
                    });

                var upload = this.sync.StartSession_Upload(this.deviceId, this.deviceName, hash, out this.syncMessage);

                // Zero from StartSession_Upload is taken as the upload being complete already, so
                // no session id is stored and no data is sent.
                if (upload == 0)
                {
                    this.RunOnUiThread(() =>
                        {
                            statusLabel.Text = "Upload session complete...";
                        });
                    return true;
                }

                if (upload < 0)
                {
                    this.ShowErrorMessage((SyncStatus)upload);
                    return false;
                }

                Log.Info("Sync", "Upload session started");
                this.sessionId = upload;

                this.syncProcessing = true;
                this.syncError = false;

                // 1m 30s timeout
                this.syncProcessTimer.Change(TimeoutValue, TimeoutValue);

                this.RunOnUiThread(() =>
                    {
                        statusLabel.Text = "Uploading and processing database";
                    });

                // The whole database goes as one Base64 string, together with the session id and
                // the hash of the raw bytes.
                this.sync.StartReceive_ASync(databaseString, this.deviceId, this.sessionId.Value, hash);
                Log.Info("Sync", "Upload and process of database started");

                this.dotCount = 0;
                var dotIteration = 0;
                // Same loop rule as the download stage: it ends on any non-zero result, a timeout
                // flag, or a cancel.
                while (this.syncProcessing && !this.syncError && isSyncing)
                {
                    result = this.sync.IsDatabaseProcessed(this.sessionId.Value);
                    this.RunOnUiThread(() =>
                        {
                            statusLabel.Text = "Uploading and processing database" + this.GetDots(dotIteration++);
                        });

                    if (result != NoTaskFinished)
                    {
                        this.syncProcessTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        this.syncProcessing = false;
                    }
                }

                if (!isSyncing)
                {
                    Log.Info("Sync", "Sync cancelled by user");
                    this.syncMessage = "Sync cancelled by user.";
                    RunOnUiThread(this.ShowDialog);
                    return false;
                }
                else if (this.syncError)
                {
                    Log.Info("Sync", "Upload and process timed out");
                    this.syncMessage = "Database upload timed out.";
                    this.RunOnUiThread(this.ShowDialog);
                    return false;
                }
                else if (result == Failure)
                {
                    Log.Info("Sync", "Upload and process failed");
                    this.syncMessage = "Database upload failed.";
                    this.RunOnUiThread(this.ShowDialog);
                    return false;
                }

                // The session is ended only after a non-failure result. On cancel, timeout or
                // failure the method returns before this call.
                this.sync.EndSession(this.sessionId.Value);
                Log.Info("Sync", "Upload and process completed");

                this.RunOnUiThread(() =>
                {
                    statusLabel.Text = "Upload session complete...";
                });

                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// The helper builds the URL from the app resources and the configuration provider.
        /// </summary>
        private string GetSyncUrl()
        {
            return this.syncUrl.GetSyncUrl(this.Resources, this.configurationProvider);
        }

        /// <summary>
        /// Fetches the compiled database for the current session as Base64 with the server's MD5 in
        /// the out parameter. It decodes the data and, only when its MD5 matches, replaces
        /// Inspections.s3db with the new bytes.
        /// </summary>
        private bool DownloadDatabase()
        {
            this.RunOnUiThread(() =>
                {
                    statusLabel.Text = "Downloading new database...";
                });

            Log.Info("Session", "Download started");

            byte[] hash;
            var ok = false;
            var localPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Inspections.s3db");

            // A malformed Base64 string throws here, before any file is touched. The exception
            // reaches the general handler in SyncDevice.
            var databaseBytes = Convert.FromBase64String(this.sync.StartSendNewDatabase(this.sessionId.Value, this.deviceId, out hash));

            var md5 = MD5.Create();
            var databaseHash = md5.ComputeHash(databaseBytes);
            // The file is written only when the MD5 of the decoded bytes matches the hash the
            // server sent; on a mismatch nothing is written, the local database is kept and false
            // is returned.
            if (databaseHash.SequenceEqual(hash))
            {
                if (System.IO.File.Exists(localPath))
                {
                    try
                    {
                        // The old local database is deleted only once the new one has been
                        // fetched and checked.
                        System.IO.File.Delete(localPath);
                    }
                    catch (Exception exception)
                    {
                        // A failed delete is reported to the service with the device id before
                        // returning false.
                        this.sync.WriteSyncError(this.deviceId, exception.Message);
                        return false;
                    }
                }

                // The decoded length is also used as the stream buffer size, and the whole array
                // is written in one call.
                var fileStream = System.IO.File.Create(localPath, databaseBytes.Length);
                fileStream.Write(databaseBytes, 0, databaseBytes.Length);
                fileStream.Close();
                ok = true;
            }

            return ok;
        }

        private string GetDeviceName()
        {
            return this.sync.GetDeviceName(this.deviceId);
        }

        private bool CheckNetworkState()
        {
            var connectivityManager = (ConnectivityManager)this.GetSystemService(Context.ConnectivityService);
            var activeNetworkInfo = connectivityManager.ActiveNetworkInfo;
            return activeNetworkInfo != null && activeNetworkInfo.IsConnected;
        }

        /// <summary>
        /// Shown when the server reports that the device has no name. It hides the no-name warning
        /// until an empty submit.
        /// </summary>
        private void NameDeviceDialog()
        {
            this.nameDeviceDialog = new Dialog(this);
            this.nameDeviceDialog.Window.RequestFeature(WindowFeatures.NoTitle);
            this.nameDeviceDialog.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            this.nameDeviceDialog.SetContentView(Resource.Layout.NameDeviceDialog);
            this.nameDeviceDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            this.nameDeviceDialogOkText = (TextView)this.nameDeviceDialog.FindViewById(Resource.Id.ContinueButton);
            this.nameDeviceDialogOkText.Click += this.NameDeviceDialogOkTextClick;

            this.nameDeviceDialogCancelText = (TextView)this.nameDeviceDialog.FindViewById(Resource.Id.NameDeviceDialogCancelText);
            this.nameDeviceDialogCancelText.Click += this.NameDeviceDialogCancelTextClick;

            this.nameDeviceEditText = (EditText)this.nameDeviceDialog.FindViewById(Resource.Id.NameDeviceEditText);
            this.noNameEnteredTextView = (TextView)this.nameDeviceDialog.FindViewById(Resource.Id.NoNameEnteredTextView);
            this.noNameEnteredTextView.Visibility = ViewStates.Invisible;
            this.nameDeviceDialog.Show();
        }

        private void NameDeviceDialogCancelTextClick(object sender, EventArgs e)
        {
            this.nameDeviceDialog.Dismiss();
            // Cancelling the name dialog goes to UserSelection without saving anything.
            this.StartActivity(typeof(UserSelection));
        }

        private void NameDeviceDialogOkTextClick(object sender, EventArgs e)
        {
            // An empty entry only reveals the warning and keeps the dialog open.
            if (string.IsNullOrEmpty(this.nameDeviceEditText.Text))
            {
                this.noNameEnteredTextView.Visibility = ViewStates.Visible;
            }
            else
            {
                // The entered name travels as the deviceName extra, the same key this class reads
                // in OnCreate and Sync. The NewTask flag is set on the intent for the Sync
                // activity type.
                var intent = new Intent();
                intent.PutExtra("deviceName", this.nameDeviceEditText.Text);
                intent.SetFlags(ActivityFlags.NewTask);
                intent.SetClass(this, typeof(Sync));
                this.nameDeviceDialog.Dismiss();
                this.StartActivity(intent);
            }
        }

        /// <summary>
        /// Builds a new result dialog on each call and shows whatever syncMessage holds at that
        /// moment. Callers on the worker thread reach it through RunOnUiThread.
        /// </summary>
        private void ShowDialog()
        {
            this.syncDialog = new Dialog(this);
            this.syncDialog.Window.RequestFeature(WindowFeatures.NoTitle);
            this.syncDialog.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            this.syncDialog.SetContentView(Resource.Layout.SyncPopup);
            this.syncDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            this.syncDialogOkText = (TextView)this.syncDialog.FindViewById(Resource.Id.ContinueButton);
            this.syncDialogOkText.Click += this.SyncPopupOkTextClick;

            this.syncDialogMessageText = (TextView)this.syncDialog.FindViewById(Resource.Id.SyncDialogMessageText);
            this.syncDialogMessageText.Text = this.syncMessage;

            this.syncDialog.Show();
        }

        /// <summary>
        /// Shown when selective sync is pressed with nothing selected.
        /// </summary>
        private void ShowErrorDialog()
        {
            this.errorDialog = new Dialog(this);
            this.errorDialog.Window.RequestFeature(WindowFeatures.NoTitle);
            this.errorDialog.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            this.errorDialog.SetContentView(Resource.Layout.ErrorDialog);
            this.errorDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            this.errorDialogOkText = (TextView)this.errorDialog.FindViewById(Resource.Id.OkButton);
            this.errorDialogOkText.Click += this.ErrorDialogOkTextClick;

            this.errorDialog.Show();
        }

        private void ErrorDialogOkTextClick(object sender, EventArgs e)
        {
            this.errorDialog.Dismiss();
            // Starting a fresh SyncSelection gives the user a new selection screen.
            this.StartActivity(typeof(SyncSelection));
        }

        /// <summary>
        /// After any result, the user goes to Main if a UserId is stored in the default shared
        /// preferences, otherwise to Splash.
        /// </summary>
        private void SyncPopupOkTextClick(object sender, EventArgs e)
        {
            this.syncDialog.Dismiss();

            var userId = PreferenceManager.GetDefaultSharedPreferences(this.ApplicationContext).GetString("UserId", null);

            this.StartActivity(!string.IsNullOrEmpty(userId) ? typeof(Main) : typeof(Splash));
        }

        private void ShowCancelSyncDialog()
        {
            this.cancelSyncDialog = new Dialog(this);
            this.cancelSyncDialog.Window.RequestFeature(WindowFeatures.NoTitle);
            this.cancelSyncDialog.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            this.cancelSyncDialog.SetContentView(Resource.Layout.CancelSyncDialog);
            this.cancelSyncDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            this.cancelDialogYesText = (TextView)this.cancelSyncDialog.FindViewById(Resource.Id.YesButton);
            this.cancelDialogYesText.Click += this.CancelDialogYesTextClick;

            this.cancelDialogNoText = (TextView)this.cancelSyncDialog.FindViewById(Resource.Id.NoButton);
            this.cancelDialogNoText.Click += this.CancelDialogNoTextClick;

            this.cancelSyncDialog.Show();
        }

        private void CancelDialogNoTextClick(object sender, EventArgs e)
        {
            this.cancelSyncDialog.Dismiss();
        }

        /// <summary>
        /// Clearing isSyncing ends any poll loop at its next check. The worker then posts its own
        /// cancel dialog. Navigation follows the same UserId rule as the result dialog.
        /// </summary>
        private void CancelDialogYesTextClick(object sender, EventArgs e)
        {
            this.cancelSyncDialog.Dismiss();

            // Flag to stop any threads and timers
            this.isSyncing = false;

            var userId = PreferenceManager.GetDefaultSharedPreferences(this.ApplicationContext).GetString("UserId", null);

            this.StartActivity(!string.IsNullOrEmpty(userId) ? typeof(Main) : typeof(Splash));
            this.RunOnUiThread(() =>
            {
                this.OverridePendingTransition(Resource.Animation.activity_slide_in, Resource.Animation.activity_slide_out);
            });
        }

        /// <summary>
        /// The status is cast from a raw negative service result, so codes with no enum member
        /// still reach the else branch and show the service message.
        /// </summary>
        private void ShowErrorMessage(SyncStatus status)
        {
            if (status == SyncStatus.DeviceNotNamed)
            {
                this.RunOnUiThread(this.NameDeviceDialog);
            }
            else
            {
                this.RunOnUiThread(this.ShowDialog);
            }
        }

        /// <summary>
        /// Returns a growing run of dots for the progress label. Every tenth call, dotCount steps
        /// through 1 to 7 and then wraps to 0; for example, dotCount 3 gives 6 characters, " . . .".
        /// </summary>
        private string GetDots(int dotIteration)
        {
            // dotIteration 0 also meets this test, so the first update already shows one dot pair.
            if (dotIteration % 10 == 0)
            {
                this.dotCount = ++this.dotCount % 8;
            }

            // DotLiteral holds nine space-dot pairs (18 characters). The largest dotCount, 7,
            // takes 14 of them, so the substring always fits.
            return DotLiteral.Substring(0, this.dotCount * 2);
        }

        /// <summary>
        /// Negative status codes that StartSession_Upload and StartSession_Download can return.
        /// Only DeviceNotNamed (-8) gets its own handling, the name-device dialog.
        /// </summary>
        private enum SyncStatus
        {
            DeviceNotNamed = -8,
        }
    }
}
