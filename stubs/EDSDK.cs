// Stand-in for Canon's EOS Digital SDK (EDSDK) and one EOS camera on USB, neither of which can be had here.
// It holds only the members that the plug-in calls, with codes of its own. Each camera keeps its properties,
// UI lock and shutter, writes each command and property set it receives as one line on standard output,
// and lets a test read its state through EDSDK.Cameras.
// Environment settings, read when the SDK is initialised:
//   EDSDK_STANDIN_CAMERAS=N           how many cameras are connected (default 1; 0: none)
//   EDSDK_STANDIN_NO_BULB=1           the body refuses BulbStart: bulb goes by the shutter-button commands
//   EDSDK_STANDIN_NO_MIRROR_LOCKUP=1  the body lacks custom function 0x60F (mirror lock-up)
using System;
using System.Collections.Generic;

namespace EDSDKLib
{
    public class EDSDK
    {
        public const uint EDS_ERR_OK = 0x0000;
        public const uint EDS_ERR_INVALID_PARAMETER = 0x0001;
        public const uint EDS_ERR_NOT_SUPPORTED = 0x0002;
        const uint EDS_ERR_INVALID_HANDLE = 0x0003;
        const uint EDS_ERR_NOT_INITIALIZED = 0x0004;
        const uint EDS_ERR_SESSION_NOT_OPEN = 0x0005;

        public const uint PropID_ProductName = 0x0101;
        public const uint PropID_ISOSpeed = 0x0102;
        public const uint PropID_Tv = 0x0103;
        public const uint PropID_Av = 0x0104;
        public const uint PropID_CFn = 0x0105;

        public const uint CameraState_UILock = 0x0201;
        public const uint CameraState_UIUnLock = 0x0202;

        public const uint CameraCommand_BulbStart = 0x0301;
        public const uint CameraCommand_BulbEnd = 0x0302;
        public const uint CameraCommand_PressShutterButton = 0x0303;
        public const uint CameraCommand_ExtendShutDownTimer = 0x0304;
        public const int CameraCommand_ShutterButton_OFF = 0x0401;
        public const int CameraCommand_ShutterButton_Completely_NonAF = 0x0402;

        public const uint StateEvent_All = 0x0500;
        public const uint StateEvent_WillSoonShutDown = 0x0501;

        const int MirrorLockUpFunction = 0x060F;

        static readonly Dictionary<uint, string> names = new Dictionary<uint, string>
        {
            { PropID_ISOSpeed, "ISOSpeed" }, { PropID_Tv, "Tv" }, { PropID_Av, "Av" }, { PropID_CFn, "CFn" },
            { CameraState_UILock, "UILock" }, { CameraState_UIUnLock, "UIUnLock" },
            { CameraCommand_BulbStart, "BulbStart" }, { CameraCommand_BulbEnd, "BulbEnd" },
            { CameraCommand_PressShutterButton, "PressShutterButton" }, { CameraCommand_ExtendShutDownTimer, "ExtendShutDownTimer" },
            { CameraCommand_ShutterButton_OFF, "ShutterButton_OFF" }, { CameraCommand_ShutterButton_Completely_NonAF, "ShutterButton_Completely_NonAF" }
        };

        static bool isInitialized = false;
        static List<Camera> cameras = new List<Camera>();
        static Dictionary<IntPtr, object> handles = new Dictionary<IntPtr, object>();
        static int lastHandle = 0;

        public delegate uint EdsStateEventHandler(uint inEvent, uint inParameter, IntPtr inContext);

        /// <summary>
        /// Holds only the element count and the list of values; the SDK's descriptor also has form
        /// and access fields, and its list is a fixed array of 128 entries.
        /// </summary>
        public struct EdsPropertyDesc
        {
            public int NumElements;
            public int[] PropDesc;
        }

        /// <summary>
        /// The cameras connected since the SDK was last initialised
        /// </summary>
        public static IList<Camera> Cameras
        {
            get { return cameras; }
        }

        /// <summary>
        /// One stand-in EOS camera on USB
        /// </summary>
        public class Camera
        {
            public readonly string Name;
            public readonly Dictionary<uint, int[]> Supported = new Dictionary<uint, int[]>();
            public readonly Dictionary<uint, int> Values = new Dictionary<uint, int>();
            public readonly List<string> Received = new List<string>();
            public bool IsSessionOpen = false;
            public bool IsUILocked = false;
            public bool IsShutterOpen = false;

            readonly bool hasBulb;
            internal EdsStateEventHandler handler;
            internal uint handlerEvent;
            internal IntPtr handlerContext;

            internal Camera(string name, bool hasBulb, bool hasMirrorLockUp)
            {
                Name = name;
                this.hasBulb = hasBulb;
                Supported.Add(PropID_ISOSpeed, new int[] { 0x48, 0x50, 0x58, 0x60, 0x68, 0x70, 0x78 });
                Supported.Add(PropID_Tv, new int[] { 0x0c, 0x10, 0x20, 0x38, 0x50, 0x68, 0x70, 0x80 });
                Supported.Add(PropID_Av, new int[] { 0x20, 0x28, 0x30, 0x38, 0x40, 0x48 });
                Values.Add(PropID_ISOSpeed, 0x48);
                Values.Add(PropID_Tv, 0x68);
                Values.Add(PropID_Av, 0x30);
                if (hasMirrorLockUp)
                {
                    Supported.Add(PropID_CFn, new int[] { 0, 1 });
                    Values.Add(PropID_CFn, 0);
                }
            }

            /// <summary>
            /// The camera announces that it will soon shut down
            /// </summary>
            public void AnnounceWillSoonShutDown()
            {
                if (handler != null && (handlerEvent == StateEvent_All || handlerEvent == StateEvent_WillSoonShutDown))
                {
                    handler(StateEvent_WillSoonShutDown, 0, handlerContext);
                }
            }

            internal uint Check(uint propertyId, int param)
            {
                if (propertyId == PropID_CFn && (param != MirrorLockUpFunction || !Supported.ContainsKey(PropID_CFn)))
                    return EDS_ERR_NOT_SUPPORTED;
                return Supported.ContainsKey(propertyId) ? EDS_ERR_OK : EDS_ERR_INVALID_PARAMETER;
            }

            internal uint Command(uint command, int param)
            {
                switch (command)
                {
                    case CameraCommand_BulbStart:
                        if (!hasBulb)
                            return EDS_ERR_INVALID_PARAMETER;
                        IsShutterOpen = true;
                        break;
                    case CameraCommand_BulbEnd:
                        IsShutterOpen = false;
                        break;
                    case CameraCommand_PressShutterButton:
                        // Only the full press without AF and OFF are accepted, and any other state
                        // gives INVALID_PARAMETER; the SDK also accepts the half press and the
                        // full press with AF.
                        if (param != CameraCommand_ShutterButton_Completely_NonAF && param != CameraCommand_ShutterButton_OFF)
                            return EDS_ERR_INVALID_PARAMETER;
                        IsShutterOpen = param == CameraCommand_ShutterButton_Completely_NonAF;
                        break;
                    case CameraCommand_ExtendShutDownTimer:
                        break;
                    // Any other command, such as taking a single picture, gives NOT_SUPPORTED
                    // here, while the SDK carries it out.
                    default:
                        return EDS_ERR_NOT_SUPPORTED;
                }
                return EDS_ERR_OK;
            }

            internal uint Take(string received, uint err)
            {
                string line = received + (err == EDS_ERR_OK ? "" : " refused 0x" + err.ToString("X"));
                Received.Add(line);
                Console.WriteLine("[EDSDK stand-in] " + Name + ": " + line);
                return err;
            }
        }

        static string NameOf(uint code)
        {
            string name;
            return names.TryGetValue(code, out name) ? name : "0x" + code.ToString("X");
        }

        static bool IsSet(string variable)
        {
            return Environment.GetEnvironmentVariable(variable) == "1";
        }

        static IntPtr NewHandle(object target)
        {
            lastHandle++;
            handles.Add(new IntPtr(lastHandle), target);
            return new IntPtr(lastHandle);
        }

        static uint Find<T>(IntPtr handle, out T target) where T : class
        {
            object found;
            target = handles.TryGetValue(handle, out found) ? found as T : null;
            return target == null ? EDS_ERR_INVALID_HANDLE : EDS_ERR_OK;
        }

        static uint FindOpen(IntPtr handle, out Camera camera)
        {
            uint err = Find(handle, out camera);
            if (err == EDS_ERR_OK && !camera.IsSessionOpen)
                err = EDS_ERR_SESSION_NOT_OPEN;
            return err;
        }

        public static uint EdsInitializeSDK()
        {
            if (!isInitialized)
            {
                string count = Environment.GetEnvironmentVariable("EDSDK_STANDIN_CAMERAS");
                cameras = new List<Camera>();
                for (int index = 0; index < (String.IsNullOrEmpty(count) ? 1 : Int32.Parse(count)); index++)
                {
                    cameras.Add(new Camera("Canon EOS stand-in " + (index + 1), !IsSet("EDSDK_STANDIN_NO_BULB"), !IsSet("EDSDK_STANDIN_NO_MIRROR_LOCKUP")));
                }
                isInitialized = true;
            }
            return EDS_ERR_OK;
        }

        public static uint EdsTerminateSDK()
        {
            if (!isInitialized)
                return EDS_ERR_NOT_INITIALIZED;
            foreach (Camera camera in cameras)
            {
                camera.IsSessionOpen = false;
                camera.handler = null;
            }
            handles.Clear();
            isInitialized = false;
            return EDS_ERR_OK;
        }

        public static uint EdsGetCameraList(ref IntPtr outCameraListRef)
        {
            if (!isInitialized)
                return EDS_ERR_NOT_INITIALIZED;
            outCameraListRef = NewHandle(new List<Camera>(cameras));
            return EDS_ERR_OK;
        }

        public static uint EdsGetChildCount(IntPtr inRef, ref int outCount)
        {
            List<Camera> list;
            uint err = Find(inRef, out list);
            if (err == EDS_ERR_OK)
                outCount = list.Count;
            return err;
        }

        public static uint EdsGetChildAtIndex(IntPtr inRef, int inIndex, ref IntPtr outRef)
        {
            List<Camera> list;
            uint err = Find(inRef, out list);
            if (err != EDS_ERR_OK)
                return err;
            if (inIndex < 0 || inIndex >= list.Count)
                return EDS_ERR_INVALID_PARAMETER;
            outRef = NewHandle(list[inIndex]);
            return EDS_ERR_OK;
        }

        /// <summary>
        /// One call drops the handle outright, with no reference counting, and returns an error
        /// code; the SDK's EdsRelease lowers a reference count and returns the count that is left.
        /// </summary>
        public static uint EdsRelease(IntPtr inRef)
        {
            return handles.Remove(inRef) ? EDS_ERR_OK : EDS_ERR_INVALID_HANDLE;
        }

        public static uint EdsOpenSession(IntPtr inCameraRef)
        {
            Camera camera;
            uint err = Find(inCameraRef, out camera);
            if (err == EDS_ERR_OK)
                camera.IsSessionOpen = true;
            return err;
        }

        public static uint EdsCloseSession(IntPtr inCameraRef)
        {
            Camera camera;
            uint err = FindOpen(inCameraRef, out camera);
            if (err == EDS_ERR_OK)
                camera.IsSessionOpen = false;
            return err;
        }

        public static uint EdsSendStatusCommand(IntPtr inCameraRef, uint inCameraState, int inParam)
        {
            Camera camera;
            uint err = FindOpen(inCameraRef, out camera);
            if (camera == null)
                return err;
            if (err == EDS_ERR_OK)
            {
                if (inCameraState == CameraState_UILock || inCameraState == CameraState_UIUnLock)
                    camera.IsUILocked = inCameraState == CameraState_UILock;
                else
                    err = EDS_ERR_INVALID_PARAMETER;
            }
            return camera.Take(NameOf(inCameraState), err);
        }

        public static uint EdsSendCommand(IntPtr inCameraRef, uint inCommand, int inParam)
        {
            Camera camera;
            uint err = FindOpen(inCameraRef, out camera);
            if (camera == null)
                return err;
            if (err == EDS_ERR_OK)
                err = camera.Command(inCommand, inParam);
            return camera.Take(NameOf(inCommand) + (inParam != 0 ? " " + NameOf((uint)inParam) : ""), err);
        }

        public static uint EdsSetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, int inPropertySize, object inPropertyData)
        {
            Camera camera;
            uint err = FindOpen(inRef, out camera);
            if (camera == null)
                return err;
            // inPropertySize is ignored, and the value comes from inPropertyData alone, converted
            // to a whole number; data that cannot be converted throws instead of returning an
            // error code, while the SDK copies that many bytes of the data.
            int value = unchecked((int)Convert.ToInt64(inPropertyData));
            if (err == EDS_ERR_OK)
                err = camera.Check(inPropertyID, inParam);
            if (err == EDS_ERR_OK && Array.IndexOf(camera.Supported[inPropertyID], value) < 0)
                err = EDS_ERR_INVALID_PARAMETER;
            if (err == EDS_ERR_OK)
                camera.Values[inPropertyID] = value;
            string property = NameOf(inPropertyID) + (inPropertyID == PropID_CFn ? " 0x" + inParam.ToString("X") : "");
            return camera.Take("set " + property + " = 0x" + value.ToString("X"), err);
        }

        public static uint EdsGetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, ref uint outPropertyData)
        {
            Camera camera;
            uint err = FindOpen(inRef, out camera);
            if (err == EDS_ERR_OK)
                err = camera.Check(inPropertyID, inParam);
            if (err == EDS_ERR_OK)
                outPropertyData = (uint)camera.Values[inPropertyID];
            return err;
        }

        public static uint EdsGetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, out string outPropertyData)
        {
            Camera camera;
            uint err = FindOpen(inRef, out camera);
            outPropertyData = "";
            // Only the product name is given as text, and any other property gives
            // INVALID_PARAMETER; the SDK also returns other text properties, such as the owner
            // name and the firmware version.
            if (err == EDS_ERR_OK && inPropertyID != PropID_ProductName)
                err = EDS_ERR_INVALID_PARAMETER;
            if (err == EDS_ERR_OK)
                outPropertyData = camera.Name;
            return err;
        }

        public static uint EdsGetPropertyDesc(IntPtr inRef, uint inPropertyID, out EdsPropertyDesc outPropertyDesc)
        {
            Camera camera;
            uint err = FindOpen(inRef, out camera);
            outPropertyDesc = new EdsPropertyDesc();
            if (err == EDS_ERR_OK)
                err = camera.Check(inPropertyID, MirrorLockUpFunction);
            if (err == EDS_ERR_OK)
            {
                outPropertyDesc.NumElements = camera.Supported[inPropertyID].Length;
                outPropertyDesc.PropDesc = (int[])camera.Supported[inPropertyID].Clone();
            }
            return err;
        }

        public static uint EdsSetCameraStateEventHandler(IntPtr inCameraRef, uint inEvent, EdsStateEventHandler inStateEventHandler, IntPtr inContext)
        {
            Camera camera;
            uint err = Find(inCameraRef, out camera);
            if (err == EDS_ERR_OK)
            {
                camera.handler = inStateEventHandler;
                camera.handlerEvent = inEvent;
                camera.handlerContext = inContext;
            }
            return err;
        }
    }
}
