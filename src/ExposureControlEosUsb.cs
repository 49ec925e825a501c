/*
 * Controls an EOS camera over USB through the EDSDK wrapper, as an exposure-control plugin for the
 * host. Initialize loads the stored warning setting, starts the SDK, takes a camera, reads its
 * name, supported ISO/Tv/Av codes and current values, and registers a state-event callback.
 * Activate pushes the plugin's chosen values to the camera, and StartExposuring/StopExposuring
 * open and close a bulb exposure, falling back to a full shutter press when the camera rejects the
 * bulb command. Connection, session and exposure flags are static and shared by every instance,
 * and camera calls open a session first whenever isSessionOpen is false. Most methods log failures
 * to the host instead of throwing them; Dispose closes the session, releases the camera and
 * terminates the SDK.
 */
using System;
using System.Collections.Generic;
using com.bridenia.iAG.IO;
using com.bridenia.iAG.PluginHost;
using EDSDKLib;
using System.Threading;
using System.Windows.Forms;

namespace com.bridenia.iAG.IO.ExposureControlEosUsb
{
    /// <summary>
    /// Implements the host's IExposureControlPlugin contract. An instance holds one camera pointer,
    /// the value lists and the label tables, while the connection and exposure flags below are
    /// static.
    /// </summary>
    public class ExposureControlEosUsb : IExposureControlPlugin, IDisposable
    {
        /// <summary>
        /// Reported as Name and used as the first part of FullName.
        /// </summary>
        const string PLUGIN_NAME = "EOS-USB";
        /// <summary>
        /// Joined with PLUGIN_NAME in FullName, giving "EOS-USB 0.3.4", and written into the
        /// initialization log line.
        /// </summary>
        const string VERSION_STRING = "0.3.4";
        const string ISO_PREFIX_STRING = "ISO ";
        /// <summary>
        /// Tv code that Activate compares with currentTv to decide whether to show the not-bulb
        /// warning; the Tv table maps this same code, 0x0c, to "Bulb".
        /// </summary>
        const int TV_BULB_VALUE = 0xc;
        /// <summary>
        /// True only after GetCameraPtr has taken a camera; cleared by its failure paths and by
        /// ReleaseCameraPtr. Through CanUse it gates every camera command, so those methods simply
        /// return while it is false. Static volatile, so all instances and threads read the latest
        /// value.
        /// </summary>
        static volatile bool canUse = false;
        /// <summary>
        /// Set only after EdsInitializeSDK returns OK, so Dispose calls EdsTerminateSDK only when
        /// the SDK actually started.
        /// </summary>
        static volatile bool isSDKInitialized = false;
        /// <summary>
        /// Makes GetCameraPtr skip camera enumeration when a pointer is already held; cleared on
        /// failure and on release.
        /// </summary>
        static volatile bool isConnect = false;
        /// <summary>
        /// Lets each command method open the session lazily, once, before talking to the camera.
        /// GetCameraInfo resets it and opens a new session, and ReleaseCameraPtr closes the session
        /// and clears it.
        /// </summary>
        static volatile bool isSessionOpen = false;
        /// <summary>
        /// Makes StartExposuring do nothing while an exposure is running and StopExposuring do
        /// nothing when none is, so repeated calls from the host are harmless.
        /// </summary>
        static volatile bool isExposing = false;
        /// <summary>
        /// Copied from the host in Initialize; every log call in the class checks it first.
        /// </summary>
        static bool isLoggingEnable;

        /// <summary>
        /// Host given to Initialize; needed for all logging, so Initialize must run before any
        /// method that logs.
        /// </summary>
        static IiAGPluginHost pluginHost;

        /// <summary>
        /// Codes the camera reports as selectable, filled by GetCameraInfo. SetValueToCamera writes
        /// a property only when its list is non-empty.
        /// </summary>
        List<Int32> isoList = new List<Int32>();
        List<Int32> tvList = new List<Int32>();
        List<Int32> avList = new List<Int32>();

        /// <summary>
        /// Code-to-label tables built by the set*Dictionary methods during GetCameraInfo; each also
        /// carries a -1 key for an invalid value.
        /// </summary>
        Dictionary<Int32, String> masterIsoDictionary = new Dictionary<Int32, String>();
        Dictionary<Int32, String> masterTvDictionary = new Dictionary<Int32, String>();
        Dictionary<Int32, String> masterAvDictionary = new Dictionary<Int32, String>();

        /// <summary>
        /// Filled with the product name in GetCameraInfo and reset to empty by ReleaseCameraPtr.
        /// </summary>
        String cameraName = "";

        /// <summary>
        /// Passed as the inParam of the PropID_CFn get and set calls to select the mirror lockup
        /// custom function.
        /// </summary>
        Int32 mirrorUpCustomFunctionValue = 0x0000060F;
        /// <summary>
        /// Starts true; GetValueFromCamera turns it false when reading the custom function fails,
        /// and from then on both the read and the write of the mirror setting are skipped.
        /// </summary>
        Boolean isMirrorLockUpSupported = true;

        /// <summary>
        /// Loaded from and saved to the user settings; when true, Activate warns if Tv is not bulb.
        /// </summary>
        private bool isWarnIfNotBulb;

        /// <summary>
        /// Raw camera codes, not labels: GetValueFromCamera fills them from the camera and
        /// SetValueToCamera sends them back.
        /// </summary>
        int currentIso = 0;
        int currentTv = 0;
        int currentAv = 0;
        bool isMirrorLockUpOn = false;

        /// <summary>
        /// Set once the camera refuses BulbStart with EDS_ERR_INVALID_PARAMETER and the
        /// shutter-press fallback succeeds; from then on both start and stop use the shutter button
        /// commands. Nothing in this class sets it back to false.
        /// </summary>
        bool isBulbAnotherWay = false;

        /// <summary>
        /// Zero until GetCameraPtr takes a camera from the SDK's camera list.
        /// </summary>
        IntPtr cameraPtr = System.IntPtr.Zero;

        /// <summary>
        /// Kept in a field so the delegate handed to the native SDK stays referenced and is not
        /// garbage collected while the SDK can still call it.
        /// </summary>
        public EDSDK.EdsStateEventHandler cameraStateEventHandler;


        /// <summary>
        /// Raw ISO code; setting it changes nothing on the camera until SetValueToCamera runs, for
        /// example on Activate.
        /// </summary>
        public int CurrentIso
        {
            get { return currentIso; }
            set { currentIso = value; }
        }

        /// <summary>
        /// Raw aperture code; looked up in MasterAvDictionary for a label.
        /// </summary>
        public int CurrentAv
        {
            get { return currentAv; }
            set { currentAv = value; }
        }

        /// <summary>
        /// Raw Tv code; compared with TV_BULB_VALUE by Activate.
        /// </summary>
        public int CurrentTv
        {
            get { return currentTv; }
            set { currentTv = value; }
        }

        /// <summary>
        /// Desired mirror lockup state; SetValueToCamera writes it as 1 or 0 while the feature is
        /// considered supported.
        /// </summary>
        public bool IsMirrorLockUpOn
        {
            get { return isMirrorLockUpOn; }
            set { isMirrorLockUpOn = value; }
        }

        /// <summary>
        /// The setters of the list and table properties replace the stored reference, so
        /// ReleaseCameraPtr then clears whatever object was last assigned.
        /// </summary>
        public List<Int32> IsoList
        {
            get { return isoList; }
            set { isoList = value; }
        }

        public List<Int32> AvList
        {
            get { return avList; }
            set { avList = value; }
        }

        public List<Int32> TvList
        {
            get { return tvList; }
            set { tvList = value; }
        }

        public Dictionary<int, string> MasterIsoDictionary
        {
            get { return masterIsoDictionary; }
            set { masterIsoDictionary = value; }
        }

        public Dictionary<int, string> MasterAvDictionary
        {
            get { return masterAvDictionary; }
            set { masterAvDictionary = value; }
        }

        public Dictionary<int, string> MasterTvDictionary
        {
            get { return masterTvDictionary; }
            set { masterTvDictionary = value; }
        }

        /// <summary>
        /// Backing value for the not-bulb warning; persisted by saveConfig after the config dialog
        /// closes.
        /// </summary>
        public bool IsWarnIfNotBulb
        {
            get
            {
                return isWarnIfNotBulb;
            }
            set
            {
                isWarnIfNotBulb = value;
            }
        }

        /// <summary>
        /// Empty until GetCameraInfo has read the product name.
        /// </summary>
        public String CameraName
        {
            get
            {
                return cameraName;
            }
        }

        #region IExposureControlPlugin のメンバ

        /// <summary>
        /// Fixed short plugin name shown by the host.
        /// </summary>
        public string Name
        {
            get
            {
                return PLUGIN_NAME;
            }
        }

        // Plugin名 Version #.#形式で
        public string FullName
        {
            get
            {
                return PLUGIN_NAME + " " + VERSION_STRING;
            }
        }

        /// <summary>
        /// Always an empty string.
        /// </summary>
        public string SettingInfo
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Always reports interface version 1.
        /// </summary>
        public int InterfaceVersion
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Reads the static flag, so it reflects the camera state of any instance of this class.
        /// </summary>
        public bool CanUse
        {
            get
            {
                return canUse;
            }
        }

        public string Explanation
        {
            get
            {
                return "This plugin provides ExposureControl Function for EOS DSLR by USB.";
            }
        }

        /// <summary>
        /// Host entry point: migrates settings, starts the SDK, takes a camera, reads its
        /// capabilities and current values, and registers the state-event handler. Every failure is
        /// caught and logged; when no camera is found canUse stays false and the later camera
        /// methods become no-ops.
        /// </summary>
        public void Initialize(IiAGPluginHost _host)
        {
            UInt32 err = EDSDK.EDS_ERR_OK;
            pluginHost = _host;
            isLoggingEnable = pluginHost.IsLoggingEnable;

            // False on the first run with these settings: Upgrade copies user settings kept by an
            // earlier application version, loadConfig reads them, and saveConfig stores them back
            // with the flag set, so this branch runs only once.
            if (!Properties.Settings.Default.IsDoneUpdated)
            {
                Properties.Settings.Default.Upgrade();
                loadConfig();
                Properties.Settings.Default.IsDoneUpdated = true;
                saveConfig();
                Properties.Settings.Default.Save();
                if (isLoggingEnable)
                    pluginHost.Logging(Loglevel.Info, "iAG ExposureControl Plugin for EOS-USB:User config data is imported from previous version if exists.");

            }
            else
            {
                loadConfig();
            }


            try
            {
                // Cleared before the call so a failed start leaves Dispose from terminating an SDK
                // that never started.
                isSDKInitialized = false;
                err = EDSDK.EdsInitializeSDK();
                if (err != EDSDK.EDS_ERR_OK)
                {
                    throw new EdSdkException("EDSDK Err in initializing SDK: 0x" + err.ToString("X"));
                }
                isSDKInitialized = true;

                // Camera info is read and the handler registered only when a pointer was obtained;
                // the camera pointer doubles as the callback context.
                if (GetCameraPtr())
                {
                    GetCameraInfo();
                    cameraStateEventHandler = new EDSDK.EdsStateEventHandler(this.StateEventCallback);
                    err = EDSDK.EdsSetCameraStateEventHandler(this.cameraPtr, EDSDK.StateEvent_All, this.cameraStateEventHandler, cameraPtr);
                    if (err != EDSDK.EDS_ERR_OK)
                    {
                        throw new EdSdkException("EDSDK Err in setting event handler: 0x" + err.ToString("X"));
                    }
                }
                else
                {
                    // Thrown only so the catch below logs it along with the other failures.
                    throw new CameraNotFoundException("Any camera is not found.");
                }
            }
            catch (Exception ex)
            {
                if (isLoggingEnable)
                {
                    pluginHost.Logging(Loglevel.Error, "[ExposureControl EOS-USB] Error occured.");
                    pluginHost.Logging(Loglevel.Error, ex.Message);
                    pluginHost.Logging(Loglevel.Error, ex.StackTrace);
                }
            }

        }

        /// <summary>
        /// Reads the stored warning setting into the field; the settings key is IsWarnInNotBulb.
        /// </summary>
        private void loadConfig()
        {
            this.isWarnIfNotBulb = Properties.Settings.Default.IsWarnInNotBulb;
        }

        /// <summary>
        /// Writes the field back and saves the settings to disk.
        /// </summary>
        private void saveConfig()
        {
            Properties.Settings.Default.IsWarnInNotBulb = this.isWarnIfNotBulb;
            Properties.Settings.Default.Save();
        }


        /// <summary>
        /// Sends the stored values to the camera, logs the activation, then, if the warning is
        /// enabled and a camera is usable, shows a modal warning when Tv is not bulb. Example:
        /// currentTv 0x10 (listed as "30s") shows the box; 0x0c shows nothing.
        /// </summary>
        public void Activate()
        {
            SetValueToCamera();
            if (isLoggingEnable)
                pluginHost.Logging(Loglevel.Info, "iAG ExposureControl Plugin for EOS-USB (" + cameraName + ") is Activated.");
            if (isWarnIfNotBulb)
            {
                if (CanUse)
                {
                    if (currentTv != TV_BULB_VALUE)
                    {
                        MessageBox.Show("Tv is not set Bulb.", "Warning [EOS-USB]", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Ends any running exposure before logging; with no exposure running StopExposuring does
        /// nothing.
        /// </summary>
        public void Inactivate()
        {
            StopExposuring();
            if (isLoggingEnable)
                pluginHost.Logging(Loglevel.Info, "iAG ExposureControl Plugin for EOS-USB is Inactivated.");
        }

        /// <summary>
        /// Begins a bulb exposure only when a camera is usable and none is running. Opens the
        /// session if needed, locks the camera UI, then either sends BulbStart or, once the
        /// fallback is known, presses the shutter fully without AF. Errors are logged and leave
        /// isExposing false, so another start can be tried.
        /// </summary>
        public void StartExposuring()
        {
            UInt32 err = EDSDK.EDS_ERR_OK;
            if (CanUse)
            {
                if (!isExposing)
                {
                    try
                    {
                        if (!isSessionOpen)
                        {
                            err = EDSDK.EdsOpenSession(cameraPtr);
                            if (err != EDSDK.EDS_ERR_OK)
                            {
                                throw new EdSdkException("EDSDK Err in opening session: 0x" + err.ToString("X"));
                            }
                            isSessionOpen = true;
                        }
                        // Locks the camera's own controls and waits 50 ms before the shutter
                        // command; StartUserOperation is what unlocks them again.
                        err = EDSDK.EdsSendStatusCommand(cameraPtr, EDSDK.CameraState_UILock, 0);
                        Thread.Sleep(50);
                        // Until the fallback is known, BulbStart is tried first. If the camera
                        // answers EDS_ERR_INVALID_PARAMETER, the method presses the shutter button
                        // completely without AF instead and remembers the choice; any other error
                        // code is thrown and logged.
                        if (!isBulbAnotherWay)
                        {
                            err = EDSDK.EdsSendCommand(cameraPtr, EDSDK.CameraCommand_BulbStart, 0);
                            if (err != EDSDK.EDS_ERR_OK)
                            {
                                if (err == EDSDK.EDS_ERR_INVALID_PARAMETER)
                                {
                                    err = EDSDK.EdsSendCommand(cameraPtr, EDSDK.CameraCommand_PressShutterButton, EDSDK.CameraCommand_ShutterButton_Completely_NonAF);
                                    if (err != EDSDK.EDS_ERR_OK)
                                    {
                                        throw new EdSdkException("EDSDK Err in sending command BulbStart(press shutter): 0x" + err.ToString("X"));
                                    }
                                    // Set only after the fallback press succeeded, so a failed
                                    // press leaves the next attempt trying BulbStart again.
                                    isBulbAnotherWay = true;
                                    if (isLoggingEnable)
                                    {
                                        pluginHost.Logging(Loglevel.Verbose, "[ExposureControl EOS-USB] Using PressShutterButton command to Start/Stop bulb.");
                                        pluginHost.Logging(Loglevel.Verbose, "[ExposureControl EOS-USB] Start Exposure (PressShutterButton)");
                                    }
                                }
                                else
                                {
                                    throw new EdSdkException("EDSDK Err in sending command BulbStart: 0x" + err.ToString("X"));
                                }

                            }
                            else
                            {
                                if (isLoggingEnable)
                                    pluginHost.Logging(Loglevel.Verbose, "[ExposureControl EOS-USB] Start Exposure (BulbStart)");
                            }
                            // Reached only when one of the two commands succeeded; a thrown error
                            // skips it.
                            isExposing = true;
                        }
                        else
                        {
                            // Fallback path already known: a full shutter press without AF starts
                            // the exposure directly.
                            err = EDSDK.EdsSendCommand(cameraPtr, EDSDK.CameraCommand_PressShutterButton, EDSDK.CameraCommand_ShutterButton_Completely_NonAF);
                            if (err != EDSDK.EDS_ERR_OK)
                            {
                                throw new EdSdkException("EDSDK Err in sending command BulbStart(PressShutterButton): 0x" + err.ToString("X"));
                            }
                            isExposing = true;
                            if (isLoggingEnable)
                                pluginHost.Logging(Loglevel.Verbose, "[ExposureControl EOS-USB] Start Exposure (PressShutterButton)");
                        }
                    }
                    catch (Exception ex)
                    {
                        if (isLoggingEnable)
                        {
                            pluginHost.Logging(Loglevel.Error, "[ExposureControl EOS-USB] Error occured.");
                            pluginHost.Logging(Loglevel.Error, ex.Message);
                            pluginHost.Logging(Loglevel.Error, ex.StackTrace);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends a running bulb exposure. It must use the mechanism chosen by StartExposuring:
        /// BulbEnd after BulbStart, ShutterButton_OFF after a shutter press. On error isExposing
        /// stays true, so a later call retries the stop.
        /// </summary>
        public void StopExposuring()
        {
            UInt32 err = EDSDK.EDS_ERR_OK;
            if (CanUse)
            {
                if (isExposing)
                {
                    try
                    {
                        if (!isSessionOpen)
                        {
                            err = EDSDK.EdsOpenSession(cameraPtr);
                            if (err != EDSDK.EDS_ERR_OK)
                            {
                                throw new EdSdkException("EDSDK Err in opening session: 0x" + err.ToString("X"));
                            }
                            isSessionOpen = true;
                        }
                        if (!isBulbAnotherWay)
                        {
                            err = EDSDK.EdsSendCommand(cameraPtr, EDSDK.CameraCommand_BulbEnd, 0);
                            if (err != EDSDK.EDS_ERR_OK)
                            {
                                throw new EdSdkException("EDSDK Err in send command BulbEnd: 0x" + err.ToString("X"));
                            }
                            // Cleared only after the camera accepted the stop command.
                            isExposing = false;
                            if (isLoggingEnable)
                                pluginHost.Logging(Loglevel.Verbose, "[ExposureControl EOS-USB] Stop Exposure (BulbEnd)");
                        }
                        else
                        {
                            err = EDSDK.EdsSendCommand(cameraPtr, EDSDK.CameraCommand_PressShutterButton, EDSDK.CameraCommand_ShutterButton_OFF);
                            if (err != EDSDK.EDS_ERR_OK)
                            {
                                throw new EdSdkException("EDSDK Err in send command BulbEnd (press shutter): 0x" + err.ToString("X"));
                            }
                            isExposing = false;
                            if (isLoggingEnable)
                                pluginHost.Logging(Loglevel.Verbose, "[ExposureControl EOS-USB] Stop Exposure (PressShutterButton)");
                        }
                        // Waits 100 ms after the stop before returning to the caller.
                        Thread.Sleep(100);
                    }
                    catch (Exception ex)
                    {
                        if (isLoggingEnable)
                        {
                            pluginHost.Logging(Loglevel.Error, "[ExposureControl EOS-USB] Error occured.");
                            pluginHost.Logging(Loglevel.Error, ex.Message);
                            pluginHost.Logging(Loglevel.Error, ex.StackTrace);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the current camera values first so the dialog opens with the camera's state, shows
        /// the modal form bound to this instance, then saves the warning setting. It does not send
        /// values to the camera; that happens in SetValueToCamera, for example on Activate.
        /// </summary>
        public void ShowConfig()
        {
            GetValueFromCamera();
            FormConfig form = new FormConfig(this);
            form.ShowDialog();
            saveConfig();
        }

        /// <summary>
        /// Releases the session and camera reference before terminating the SDK, and terminates it
        /// only if initialization had succeeded.
        /// </summary>
        public void Dispose()
        {
            ReleaseCameraPtr();
            if (isSDKInitialized)
                EDSDK.EdsTerminateSDK();
        }

        #endregion

        /// <summary>
        /// Set Value stored in plugin to camera
        /// </summary>
        public void SetValueToCamera()
        {
            // Writes ISO, Tv and Av as 4-byte values in that order, each only if the camera
            // reported a non-empty list for it, then the mirror lockup custom function as 1 or 0.
            // The first failing property write throws, skipping the rest, and is logged.
            UInt32 err = EDSDK.EDS_ERR_OK;
            if (CanUse)
            {
                try
                {
                    if (isLoggingEnable)
                        pluginHost.Logging(Loglevel.Verbose, "[ExposureControl EOS-USB] Start setting values...");
                    if (!isSessionOpen)
                    {
                        err = EDSDK.EdsOpenSession(cameraPtr);
                        if (err != EDSDK.EDS_ERR_OK)
                        {
                            throw new EdSdkException("EDSDK Err in opening session: 0x" + err.ToString("X"));
                        }
                        isSessionOpen = true;
                    }
                    // An empty list means GetCameraInfo did not get that property's options, so
                    // the write is skipped rather than sent.
                    if (isoList.Count > 0)
                    {
                        err = EDSDK.EdsSetPropertyData(cameraPtr, EDSDK.PropID_ISOSpeed, 0, 4, currentIso);
                        if (err != EDSDK.EDS_ERR_OK)
                        {
                            throw new EdSdkException("EDSDK Err in setting ISO value: 0x" + err.ToString("X"));
                        }
                    }
                    if (tvList.Count > 0)
                    {
                        err = EDSDK.EdsSetPropertyData(cameraPtr, EDSDK.PropID_Tv, 0, 4, currentTv);
                        if (err != EDSDK.EDS_ERR_OK)
                        {
                            throw new EdSdkException("EDSDK Err in setting Tv: 0x" + err.ToString("X"));
                        }
                    }
                    if (avList.Count > 0)
                    {
                        err = EDSDK.EdsSetPropertyData(cameraPtr, EDSDK.PropID_Av, 0, 4, currentAv);
                        if (err != EDSDK.EDS_ERR_OK)
                        {
                            throw new EdSdkException("EDSDK Err: 0x in setting Av" + err.ToString("X"));
                        }
                    }
                    // Mirror errors are logged as warnings without stopping anything. Unlike
                    // GetValueFromCamera, a NOT_SUPPORTED answer here does not clear
                    // isMirrorLockUpSupported.
                    if (isMirrorLockUpSupported)
                    {
                        UInt32 mirrorLockUpValue = 0;
                        if (isMirrorLockUpOn)
                            mirrorLockUpValue = 1;
                        else
                            mirrorLockUpValue = 0;

                        err = EDSDK.EdsSetPropertyData(cameraPtr, EDSDK.PropID_CFn, mirrorUpCustomFunctionValue, 4, mirrorLockUpValue);
                        if (err != EDSDK.EDS_ERR_OK)
                        {
                            if (err == EDSDK.EDS_ERR_NOT_SUPPORTED)
                            {
                                if (isLoggingEnable)
                                {
                                    pluginHost.Logging(Loglevel.Warn, "[ExposureControl EOS-USB] This camera do not have Mirror LockUp function.");
                                }
                            }
                            else
                            {
                                if (isLoggingEnable)
                                    pluginHost.Logging(Loglevel.Warn, "[ExposureControl EOS-USB] EDSDK Err in setting mirror mode: 0x" + err.ToString("X"));
                            }

                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    if (isLoggingEnable)
                    {
                        pluginHost.Logging(Loglevel.Error, "[ExposureControl EOS-USB] Error occured.");
                        pluginHost.Logging(Loglevel.Error, ex.Message);
                        pluginHost.Logging(Loglevel.Error, ex.StackTrace);
                    }
                }
            }

        }

        /// <summary>
        /// Get current settings from camera and plugins show
        /// </summary>
        public void GetValueFromCamera()
        {
            // Reads ISO, Av and Tv in that order into the current fields, then the mirror lockup
            // state. A failed read throws and leaves the later fields at their old values; the
            // error is logged.
            UInt32 err = EDSDK.EDS_ERR_OK;
            if (CanUse)
            {
                try
                {
                    if (isLoggingEnable)
                        pluginHost.Logging(Loglevel.Verbose, "[ExposureControl EOS-USB] Start getting values...");
                    if (!isSessionOpen)
                    {
                        err = EDSDK.EdsOpenSession(cameraPtr);
                        if (err != EDSDK.EDS_ERR_OK)
                        {
                            throw new EdSdkException("EDSDK Err in opening session: 0x" + err.ToString("X"));
                        }
                        if (isLoggingEnable)
                            pluginHost.Logging(Loglevel.Verbose, "[ExposureControl EOS-USB] Session is opened.");
                        isSessionOpen = true;
                    }
                    UInt32 tempValue = new UInt32();
                    err = EDSDK.EdsGetPropertyData(cameraPtr, EDSDK.PropID_ISOSpeed, 0, ref tempValue);
                    if (err != EDSDK.EDS_ERR_OK)
                    {
                        throw new EdSdkException("EDSDK Err in getting ISO Value: 0x" + err.ToString("X"));
                    }
                    // The camera returns an unsigned code; it is stored as int to match the lists
                    // and dictionary keys.
                    currentIso = (int)tempValue;

                    tempValue = new UInt32();
                    err = EDSDK.EdsGetPropertyData(cameraPtr, EDSDK.PropID_Av, 0, ref tempValue);
                    if (err != EDSDK.EDS_ERR_OK)
                    {
                        throw new EdSdkException("EDSDK Err in getting Av: 0x" + err.ToString("X"));
                    }
                    currentAv = (int)tempValue;

                    tempValue = new UInt32();
                    err = EDSDK.EdsGetPropertyData(cameraPtr, EDSDK.PropID_Tv, 0, ref tempValue);
                    if (err != EDSDK.EDS_ERR_OK)
                    {
                        throw new EdSdkException("EDSDK Err in getting Tv: 0x" + err.ToString("X"));
                    }
                    currentTv = (int)tempValue;

                    // NOT_SUPPORTED turns the mirror feature off for good with a warning; any
                    // other error also turns it off and is then thrown so it is logged as an
                    // error.
                    if (isMirrorLockUpSupported)
                    {
                        tempValue = new UInt32();
                        err = EDSDK.EdsGetPropertyData(cameraPtr, EDSDK.PropID_CFn, mirrorUpCustomFunctionValue, ref tempValue);
                        if (err != EDSDK.EDS_ERR_OK)
                        {
                            if (err == EDSDK.EDS_ERR_NOT_SUPPORTED)
                            {
                                if (isLoggingEnable)
                                {
                                    pluginHost.Logging(Loglevel.Warn, "[ExposureControl EOS-USB] This camera do not have Mirror LockUp function.");
                                }
                                isMirrorLockUpOn = false;
                                isMirrorLockUpSupported = false;

                            }
                            else
                            {
                                isMirrorLockUpOn = false;
                                isMirrorLockUpSupported = false;
                                throw new EdSdkException("EDSDK Err in chekcing mirror up mode: 0x" + err.ToString("X"));
                            }

                        }
                        else
                        {
                            // Only the exact value 1 counts as on; any other value is treated as
                            // off.
                            if (tempValue == 1)
                            {
                                isMirrorLockUpOn = true;
                            }
                            else
                            {
                                isMirrorLockUpOn = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (isLoggingEnable)
                    {
                        pluginHost.Logging(Loglevel.Error, "[ExposureControl EOS-USB] Error occured.");
                        pluginHost.Logging(Loglevel.Error, ex.Message);
                        pluginHost.Logging(Loglevel.Error, ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Get camera list and get last one
        /// </summary>
        public Boolean GetCameraPtr()
        {
            // Enumerates connected cameras and keeps the last one, index childCount - 1; with two
            // cameras that is index 1. If a pointer is already held it skips enumeration and just
            // re-sends the UI lock. Returns true on success, and false with canUse and isConnect
            // cleared on any failure.
            UInt32 err = EDSDK.EDS_ERR_OK;
            IntPtr cameraList = System.IntPtr.Zero;
            Int32 childCount = 0;
            try
            {
                if (!isConnect)
                {
                    err = EDSDK.EdsGetCameraList(ref cameraList);
                    if (err != EDSDK.EDS_ERR_OK)
                    {
                        throw new EdSdkException("EDSDK Err in getting camera list: 0x" + err.ToString("X"));
                    }

                    err = EDSDK.EdsGetChildCount(cameraList, ref childCount);
                    if (err != EDSDK.EDS_ERR_OK)
                    {
                        throw new EdSdkException("EDSDK Err in getting child count: 0x" + err.ToString("X"));
                    }
                    if (isLoggingEnable)
                        pluginHost.Logging(Loglevel.Verbose, "[ExposureControl EOS-USB] " + childCount.ToString() + " cameras are found.");
                    // Zero cameras raise CameraNotFoundException, which the first catch turns into
                    // a false result.
                    if (childCount < 1)
                    {
                        canUse = false;
                        if (isLoggingEnable)
                            pluginHost.Logging(Loglevel.Warn, "[ExposureControl EOS-USB] Cannot detect any camera.");
                        throw new CameraNotFoundException("Cannot detect any camera.");
                    }
                    err = EDSDK.EdsGetChildAtIndex(cameraList, childCount - 1, ref cameraPtr);
                    if (err != EDSDK.EDS_ERR_OK)
                    {
                        throw new EdSdkException("EDSDK Err in getting child at index: 0x" + err.ToString("X"));
                    }
                    // The usable and connected flags are set only after the camera pointer was
                    // obtained.
                    canUse = true;
                    isConnect = true;
                }
                else
                {
                    if (isLoggingEnable)
                        pluginHost.Logging(Loglevel.Warn, "[ExposureControl EOS-USB] Camera Ptr is already exist.");
                }
                // The UI lock is sent on both the new-camera and already-connected paths before
                // returning true.
                err = EDSDK.EdsSendStatusCommand(cameraPtr, EDSDK.CameraState_UILock, 0);
                return true;
            }
            catch (CameraNotFoundException cnfEx)
            {
                // A missing camera is logged as a warning, every other failure as an error with
                // its stack trace.
                if (isLoggingEnable)
                    pluginHost.Logging(Loglevel.Warn, "[ExposureControl EOS-USB] " + cnfEx.Message);
                canUse = false;
                isConnect = false;
                return false;
            }
            catch (Exception ex)
            {
                if (isLoggingEnable)
                {
                    pluginHost.Logging(Loglevel.Error, "[ExposureControl EOS-USB] Error occured.");
                    pluginHost.Logging(Loglevel.Error, ex.Message);
                    pluginHost.Logging(Loglevel.Error, ex.StackTrace);
                }
                canUse = false;
                isConnect = false;
                return false;
            }

        }
        /// <summary>
        /// Get basic information about camera
        /// </summary>
        public void GetCameraInfo()
        {
            // Opens a new session, reads the product name, builds the three label tables, copies
            // the selectable ISO, Tv and Av codes into the lists, and finally loads the current
            // values. A failure skips every later step and is logged. The lists are only appended
            // to here and emptied by ReleaseCameraPtr, so one call per acquired camera keeps them
            // free of repeats.
            UInt32 err = EDSDK.EDS_ERR_OK;
            // Cleared first so a failed open leaves no session recorded as open.
            isSessionOpen = false;
            EDSDK.EdsPropertyDesc propDesc = new EDSDK.EdsPropertyDesc();
            try
            {
                err = EDSDK.EdsOpenSession(cameraPtr);
                if (err != EDSDK.EDS_ERR_OK)
                {
                    throw new EdSdkException("EDSDK Err in opening session: 0x" + err.ToString("X"));
                }
                isSessionOpen = true;

                err = EDSDK.EdsGetPropertyData(cameraPtr, EDSDK.PropID_ProductName, 0, out cameraName);
                if (err != EDSDK.EDS_ERR_OK)
                {
                    throw new EdSdkException("EDSDK Err in getting camera name: 0x" + err.ToString("X"));
                }

                // The tables are rebuilt from scratch each time, since each builder clears its
                // dictionary before adding.
                setMasterIsoDictionary();
                this.setMasterTvDictionary();
                this.setMasterApertureDictionary();

                err = EDSDK.EdsGetPropertyDesc(cameraPtr, EDSDK.PropID_ISOSpeed, out propDesc);
                if (err != EDSDK.EDS_ERR_OK)
                {
                    throw new EdSdkException("EDSDK Err in getting Available ISO List: 0x" + err.ToString("X"));
                }
                // Only the first NumElements entries of PropDesc are copied into the list.
                Int32 count = propDesc.NumElements;
                Int32[] tempList = propDesc.PropDesc;
                for (Int32 index = 0; index < count; index++)
                {
                    isoList.Add(tempList[index]);
                }


                err = EDSDK.EdsGetPropertyDesc(cameraPtr, EDSDK.PropID_Tv, out propDesc);
                if (err != EDSDK.EDS_ERR_OK)
                {
                    throw new EdSdkException("EDSDK Err in getting Available Tv List: 0x" + err.ToString("X"));
                }
                count = propDesc.NumElements;
                tempList = propDesc.PropDesc;

                for (Int32 index = 0; index < count; index++)
                {
                    tvList.Add(tempList[index]);
                }

                err = EDSDK.EdsGetPropertyDesc(cameraPtr, EDSDK.PropID_Av, out propDesc);
                if (err != EDSDK.EDS_ERR_OK)
                {
                    throw new EdSdkException("EDSDK Err in getting Available Av List: 0x" + err.ToString("X"));
                }
                count = propDesc.NumElements;
                tempList = propDesc.PropDesc;
                for (Int32 index = 0; index < count; index++)
                {
                    avList.Add(tempList[index]);
                }
                if (isLoggingEnable)
                    pluginHost.Logging(Loglevel.Info, "iAG ExposureControl Plugin for EOS-USB " + VERSION_STRING + " is initialized to use " + cameraName + ".");

                // Loads the camera's current codes into currentIso, currentAv and currentTv; the
                // session opened above is reused.
                GetValueFromCamera();

            }
            catch (Exception ex)
            {
                if (isLoggingEnable)
                {
                    pluginHost.Logging(Loglevel.Error, "[ExposureControl EOS-USB] Error occured.");
                    pluginHost.Logging(Loglevel.Error, ex.Message);
                    pluginHost.Logging(Loglevel.Error, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Release camera resources;
        /// </summary>
        public void ReleaseCameraPtr()
        {
            // Closes the session if open, releases the camera reference, then clears the flags,
            // tables, lists and name. Afterwards CanUse is false, so the camera methods return at
            // once until a camera is taken again.
            if (isSessionOpen)
            {
                EDSDK.EdsCloseSession(cameraPtr);
                isSessionOpen = false;
            }
            EDSDK.EdsRelease(cameraPtr);
            if (isLoggingEnable)
            {
                pluginHost.Logging(Loglevel.Verbose, "[ExposureControl EOS-USB] Camera Ptr is released.");
            }
            isConnect = false;
            canUse = false;
            masterAvDictionary.Clear();
            masterIsoDictionary.Clear();
            masterTvDictionary.Clear();
            avList.Clear();
            tvList.Clear();
            isoList.Clear();
            cameraName = "";
        }

        /// <summary>
        /// Start user operation
        /// </summary>
        public void StartUserOperation()
        {
            // Unlocks the camera's own controls so the user can operate it directly, opening a
            // session first if needed; StopUserOperation locks them again.
            if (CanUse)
            {
                try
                {
                    UInt32 err = EDSDK.EDS_ERR_OK;
                    if (!isSessionOpen)
                    {
                        err = EDSDK.EdsOpenSession(cameraPtr);
                        if (err != EDSDK.EDS_ERR_OK)
                        {
                            throw new EdSdkException("EDSDK Err: 0x" + err.ToString("X"));
                        }
                        isSessionOpen = true;
                    }
                    err = EDSDK.EdsSendStatusCommand(cameraPtr, EDSDK.CameraState_UIUnLock, 0);
                }
                catch (Exception ex)
                {
                    if (isLoggingEnable)
                    {
                        pluginHost.Logging(Loglevel.Error, "[ExposureControl EOS-USB] Error occured.");
                        pluginHost.Logging(Loglevel.Error, ex.Message);
                        pluginHost.Logging(Loglevel.Error, ex.StackTrace);
                    }
                }

            }
        }

        /// <summary>
        /// Finish user operation
        /// </summary>
        public void StopUserOperation()
        {
            // Locks the camera UI again, but only when a session is open; it never opens one
            // itself.
            if (CanUse)
            {
                if (isSessionOpen)
                {
                    EDSDK.EdsSendStatusCommand(cameraPtr, EDSDK.CameraState_UILock, 0);
                }
            }
        }

        #region Dictionary
        /// <summary>
        /// Clears and refills the ISO code-to-label table. Dictionary.Add throws on a repeated key,
        /// so each code may appear only once; -1 stands for an invalid value.
        /// </summary>
        private void setMasterIsoDictionary()
        {
            masterIsoDictionary.Clear();
            masterIsoDictionary.Add(0x00000000, "AUTO");
            masterIsoDictionary.Add(0x00000028, "ISO 6");
            masterIsoDictionary.Add(0x00000030, "ISO 12");
            masterIsoDictionary.Add(0x00000038, "ISO 25");
            masterIsoDictionary.Add(0x00000040, "ISO 50");
            masterIsoDictionary.Add(0x00000048, "ISO 100");
            masterIsoDictionary.Add(0x0000004b, "ISO 125");
            masterIsoDictionary.Add(0x0000004d, "ISO 160");
            masterIsoDictionary.Add(0x00000050, "ISO 200");
            masterIsoDictionary.Add(0x00000053, "ISO 250");
            masterIsoDictionary.Add(0x00000055, "ISO 320");
            masterIsoDictionary.Add(0x00000058, "ISO 400");
            masterIsoDictionary.Add(0x0000005b, "ISO 500");
            masterIsoDictionary.Add(0x0000005d, "ISO 640");
            masterIsoDictionary.Add(0x00000060, "ISO 800");
            masterIsoDictionary.Add(0x00000063, "ISO 1000");
            masterIsoDictionary.Add(0x00000065, "ISO 1250");
            masterIsoDictionary.Add(0x00000068, "ISO 1600");
            masterIsoDictionary.Add(0x00000070, "ISO 3200");
            masterIsoDictionary.Add(0x00000078, "ISO 6400");
            masterIsoDictionary.Add(0x00000080, "ISO 12800");
            masterIsoDictionary.Add(0x00000088, "ISO 25600");
            masterIsoDictionary.Add(0x00000090, "ISO 51200");
            masterIsoDictionary.Add(0x00000098, "ISO 102400");
            masterIsoDictionary.Add(-1, "ISO NotValid");
        }

        /// <summary>
        /// Clears and refills the Tv table. Keys are unique but labels can repeat: 0x14 and 0x15
        /// both read "20s", and 0x0c is the "Bulb" entry that TV_BULB_VALUE matches.
        /// </summary>
        private void setMasterTvDictionary()
        {
            masterTvDictionary.Clear();
            masterTvDictionary.Add(0x0000000c, "Bulb");
            masterTvDictionary.Add(0x00000010, "30s");
            masterTvDictionary.Add(0x00000013, "25s");
            masterTvDictionary.Add(0x00000014, "20s");
            masterTvDictionary.Add(0x00000015, "20s");
            masterTvDictionary.Add(0x00000018, "15s");
            masterTvDictionary.Add(0x0000001b, "13s");
            masterTvDictionary.Add(0x0000001c, "10s");
            masterTvDictionary.Add(0x0000001d, "10s");
            masterTvDictionary.Add(0x00000020, "8s");
            masterTvDictionary.Add(0x00000023, "6s");
            masterTvDictionary.Add(0x00000024, "6s");
            masterTvDictionary.Add(0x00000025, "5s");
            masterTvDictionary.Add(0x00000028, "4s");
            masterTvDictionary.Add(0x0000002b, "3.2s");
            masterTvDictionary.Add(0x0000002c, "3s");
            masterTvDictionary.Add(0x0000002d, "2.5s");
            masterTvDictionary.Add(0x00000030, "2s");
            masterTvDictionary.Add(0x00000033, "1.6s");
            masterTvDictionary.Add(0x00000034, "1.5s");
            masterTvDictionary.Add(0x00000035, "1.3s");
            masterTvDictionary.Add(0x00000038, "1s");
            masterTvDictionary.Add(0x0000003b, "0.8s");
            masterTvDictionary.Add(0x0000003c, "0.7s");
            masterTvDictionary.Add(0x0000003d, "0.6s");
            masterTvDictionary.Add(0x00000040, "0.5s");
            masterTvDictionary.Add(0x00000043, "0.4s");
            masterTvDictionary.Add(0x00000044, "0.3s");
            masterTvDictionary.Add(0x00000045, "0.3s");
            masterTvDictionary.Add(0x00000048, "1/4s");
            masterTvDictionary.Add(0x0000004b, "1/5s");
            masterTvDictionary.Add(0x0000004c, "1/6s");
            masterTvDictionary.Add(0x0000004d, "1/6s");
            masterTvDictionary.Add(0x00000050, "1/8s");
            masterTvDictionary.Add(0x00000053, "1/10s");
            masterTvDictionary.Add(0x00000054, "1/10s");
            masterTvDictionary.Add(0x00000055, "1/13s");
            masterTvDictionary.Add(0x00000058, "1/15s");
            masterTvDictionary.Add(0x0000005b, "1/20s");
            masterTvDictionary.Add(0x0000005c, "1/20s");
            masterTvDictionary.Add(0x0000005d, "1/25s");
            masterTvDictionary.Add(0x00000060, "1/30s");
            masterTvDictionary.Add(0x00000063, "1/40s");
            masterTvDictionary.Add(0x00000064, "1/45s");
            masterTvDictionary.Add(0x00000065, "1/50s");
            masterTvDictionary.Add(0x00000068, "1/60s");
            masterTvDictionary.Add(0x0000006b, "1/80s");
            masterTvDictionary.Add(0x0000006c, "1/90s");
            masterTvDictionary.Add(0x0000006d, "1/100s");
            masterTvDictionary.Add(0x00000070, "1/125s");
            masterTvDictionary.Add(0x00000073, "1/160s");
            masterTvDictionary.Add(0x00000074, "1/180s");
            masterTvDictionary.Add(0x00000075, "1/200s");
            masterTvDictionary.Add(0x00000078, "1/250s");
            masterTvDictionary.Add(0x0000007b, "1/320s");
            masterTvDictionary.Add(0x0000007c, "1/350s");
            masterTvDictionary.Add(0x0000007d, "1/400s");
            masterTvDictionary.Add(0x00000080, "1/500s");
            masterTvDictionary.Add(0x00000083, "1/640s");
            masterTvDictionary.Add(0x00000084, "1/750s");
            masterTvDictionary.Add(0x00000085, "1/800s");
            masterTvDictionary.Add(0x00000088, "1/1000s");
            masterTvDictionary.Add(0x0000008b, "1/1250s");
            masterTvDictionary.Add(0x0000008c, "1/1500s");
            masterTvDictionary.Add(0x0000008d, "1/1600s");
            masterTvDictionary.Add(0x00000090, "1/2000s");
            masterTvDictionary.Add(0x00000093, "1/2500s");
            masterTvDictionary.Add(0x00000094, "1/3000s");
            masterTvDictionary.Add(0x00000095, "1/3200s");
            masterTvDictionary.Add(0x00000098, "1/4000s");
            masterTvDictionary.Add(0x0000009b, "1/5000s");
            masterTvDictionary.Add(0x0000009c, "1/6000s");
            masterTvDictionary.Add(0x0000009d, "1/6400s");
            masterTvDictionary.Add(0x000000a0, "1/8000s");
            masterTvDictionary.Add(-1, "NotValid");
        }

        /// <summary>
        /// Clears and refills the aperture table, whose labels are f-numbers as text: 0x30 reads
        /// "5.6", and both 0x0c and 0x0d read "1.2".
        /// </summary>
        private void setMasterApertureDictionary()
        {
            masterAvDictionary.Clear();
            masterAvDictionary.Add(0x00000008, "1");
            masterAvDictionary.Add(0x0000000b, "1.1");
            masterAvDictionary.Add(0x0000000c, "1.2");
            masterAvDictionary.Add(0x0000000d, "1.2");
            masterAvDictionary.Add(0x00000010, "1.4");
            masterAvDictionary.Add(0x00000013, "1.6");
            masterAvDictionary.Add(0x00000014, "1.8");
            masterAvDictionary.Add(0x00000015, "1.8");
            masterAvDictionary.Add(0x00000018, "2");
            masterAvDictionary.Add(0x0000001b, "2.2");
            masterAvDictionary.Add(0x0000001c, "2.5");
            masterAvDictionary.Add(0x0000001d, "2.5");
            masterAvDictionary.Add(0x00000020, "2.8");
            masterAvDictionary.Add(0x00000023, "3.2");
            masterAvDictionary.Add(0x00000024, "3.5");
            masterAvDictionary.Add(0x00000025, "3.5");
            masterAvDictionary.Add(0x00000028, "4");
            masterAvDictionary.Add(0x0000002b, "4.5");
            masterAvDictionary.Add(0x0000002c, "4.5");
            masterAvDictionary.Add(0x0000002d, "5.0");
            masterAvDictionary.Add(0x00000030, "5.6");
            masterAvDictionary.Add(0x00000033, "6.3");
            masterAvDictionary.Add(0x00000034, "6.7");
            masterAvDictionary.Add(0x00000035, "7.1");
            masterAvDictionary.Add(0x00000038, "8");
            masterAvDictionary.Add(0x0000003b, "9");
            masterAvDictionary.Add(0x0000003c, "9.5");
            masterAvDictionary.Add(0x0000003d, "10");
            masterAvDictionary.Add(0x00000040, "11");
            masterAvDictionary.Add(0x00000043, "13");
            masterAvDictionary.Add(0x00000044, "13");
            masterAvDictionary.Add(0x00000045, "14");
            masterAvDictionary.Add(0x00000048, "16");
            masterAvDictionary.Add(0x0000004b, "18");
            masterAvDictionary.Add(0x0000004c, "19");
            masterAvDictionary.Add(0x0000004d, "20");
            masterAvDictionary.Add(0x00000050, "22");
            masterAvDictionary.Add(0x00000053, "25");
            masterAvDictionary.Add(0x00000054, "27");
            masterAvDictionary.Add(0x00000055, "29");
            masterAvDictionary.Add(0x00000058, "32");
            masterAvDictionary.Add(0x0000005b, "36");
            masterAvDictionary.Add(0x0000005c, "38");
            masterAvDictionary.Add(0x0000005d, "40");
            masterAvDictionary.Add(0x00000060, "45");
            masterAvDictionary.Add(0x00000063, "51");
            masterAvDictionary.Add(0x00000064, "54");
            masterAvDictionary.Add(0x00000065, "57");
            masterAvDictionary.Add(0x00000068, "64");
            masterAvDictionary.Add(0x0000006b, "72");
            masterAvDictionary.Add(0x0000006c, "76");
            masterAvDictionary.Add(0x0000006d, "80");
            masterAvDictionary.Add(0x00000070, "91");
            masterAvDictionary.Add(-1, "NotValid");
        }

        #endregion

        /// <summary>
        /// Registered in Initialize for all state events. Only WillSoonShutDown is acted on, by
        /// asking the camera to extend its shutdown timer; a failure is only logged. It always
        /// returns EDS_ERR_OK to the SDK.
        /// </summary>
        public UInt32 StateEventCallback(UInt32 inEvent, UInt32 inParameter, IntPtr inContext)
        {
            UInt32 err = EDSDK.EDS_ERR_OK;
            switch (inEvent)
            {
                case EDSDK.StateEvent_WillSoonShutDown:
                    err = EDSDK.EdsSendCommand(cameraPtr, EDSDK.CameraCommand_ExtendShutDownTimer, 0);
                    if (err != EDSDK.EDS_ERR_OK)
                    {
                        if (isLoggingEnable)
                        {
                            pluginHost.Logging(Loglevel.Warn, "[EOS-USB] EDSDK err in event callback: 0x" + err.ToString("X"));
                        }
                    }
                    else
                    {
                        if (isLoggingEnable)
                            pluginHost.Logging(Loglevel.Verbose, "[EOS-USB] Extending shutdown timer");
                    }
                    break;
                // Every other state event is ignored.
                default:
                    break;
            }
            return EDSDK.EDS_ERR_OK;
        }
    }
}
