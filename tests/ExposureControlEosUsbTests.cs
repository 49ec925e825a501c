/*
 * Tests that drive the plug-in through IExposureControlPlugin, the way its host does, with
 * TestHost recording every log line. Start sets three environment variables that shape the EDSDK
 * camera, then creates and initializes a new plug-in. The tests then check the last entry of
 * EDSDK.Cameras: its property values, its supported code lists, the command strings it received
 * and its shutter, session and UI-lock flags. ShowConfig operates the modal configuration dialog
 * from a timer tick, and the class's Dispose disposes whichever plug-in instance Start made last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using com.bridenia.iAG.IO;
using com.bridenia.iAG.PluginHost;
using EDSDKLib;
using Xunit;

// The plug-in keeps static state: its tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.bridenia.iAG.IO.ExposureControlEosUsb.Tests
{
    /// <summary>
    /// Does the host's part and keeps the log lines
    /// </summary>
    class TestHost : IiAGPluginHost
    {
        /// <summary>
        /// Each entry is the level name, a space and the message, for example "Warn
        /// [ExposureControl EOS-USB] Cannot detect any camera.", and the assertions match this
        /// exact form.
        /// </summary>
        public readonly List<string> Lines = new List<string>();

        public bool IsLoggingEnable
        {
            get { return true; }
        }

        public void Logging(Loglevel level, string message)
        {
            Lines.Add(level + " " + message);
        }
    }

    public class ExposureControlEosUsbTests : IDisposable
    {
        /// <summary>
        /// This is the Tv code the camera holds after "Bulb" is chosen in the dialog, as the
        /// configuration test checks.
        /// </summary>
        const int TV_BULB_VALUE = 0xc;
        readonly TestHost host = new TestHost();
        /// <summary>
        /// The field is typed as the interface so the tests call only what a host could call; Start
        /// casts it to reach the concrete properties.
        /// </summary>
        IExposureControlPlugin plugin;

        /// <summary>
        /// Connects the stand-in cameras as the environment settings say, and initializes the plug-in as the host does
        /// </summary>
        ExposureControlEosUsb Start(string cameras = null, string noBulb = null, string noMirrorLockUp = null)
        {
            // Passing null deletes the variable, so an argument left out gets the default
            // behaviour and no setting carries over from an earlier test.
            Environment.SetEnvironmentVariable("EDSDK_STANDIN_CAMERAS", cameras);
            Environment.SetEnvironmentVariable("EDSDK_STANDIN_NO_BULB", noBulb);
            Environment.SetEnvironmentVariable("EDSDK_STANDIN_NO_MIRROR_LOCKUP", noMirrorLockUp);
            plugin = new ExposureControlEosUsb();
            plugin.Initialize(host);
            return (ExposureControlEosUsb)plugin;
        }

        static EDSDK.Camera Camera
        {
            get { return EDSDK.Cameras.Last(); }
        }

        public void Dispose()
        {
            // Start reassigns the field, so a test that restarts the plug-in has its latest
            // instance disposed here.
            plugin.Dispose();
        }

        /// <summary>
        /// Shows the configuration dialog through the plug-in, while the user's part runs in it once it is open
        /// </summary>
        void ShowConfig(Action<FormConfig> user)
        {
            Exception failure = null;
            // plugin.ShowConfig blocks in the dialog's modal loop; a Windows Forms timer ticks on
            // that same UI thread, so about 100 ms after the call the user action runs inside the
            // open dialog.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Stopping first makes the action run only once.
                    timer.Stop();
                    // Single throws unless exactly one FormConfig is open.
                    FormConfig form = Application.OpenForms.OfType<FormConfig>().Single();
                    try
                    {
                        user(form);
                    }
                    catch (Exception ex)
                    {
                        // An exception raised in a tick handler would escape into the dialog's
                        // message loop, so it is kept and the form is closed to let
                        // plugin.ShowConfig return.
                        failure = ex;
                        form.Close();
                    }
                };
                timer.Start();
                plugin.ShowConfig();
            }
            // The failure is rethrown only after the dialog has closed, with the original kept as
            // the inner exception.
            if (failure != null)
                throw new Exception("In the dialog: " + failure.Message, failure);
        }

        /// <summary>
        /// One exposure, which the camera opens and closes by the commands given
        /// </summary>
        void Expose(string opening, string closing)
        {
            plugin.StartExposuring();
            Assert.True(Camera.IsShutterOpen);
            // Received.Last() is the most recent command string, for example "BulbStart" when the
            // shutter opens.
            Assert.Equal(opening, Camera.Received.Last());

            plugin.StopExposuring();
            Assert.False(Camera.IsShutterOpen);
            Assert.Equal(closing, Camera.Received.Last());
        }

        static T Control<T>(Form form, string name) where T : Control
        {
            // The search includes child controls, and Single requires exactly one control with
            // that Name.
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void InitializeTakesTheCamerasNameListsAndValues()
        {
            ExposureControlEosUsb eos = Start();

            Assert.True(plugin.CanUse);
            Assert.Equal(Camera.Name, eos.CameraName);
            Assert.Equal(Camera.Supported[EDSDK.PropID_ISOSpeed], eos.IsoList);
            Assert.Equal(Camera.Supported[EDSDK.PropID_Tv], eos.TvList);
            Assert.Equal(Camera.Supported[EDSDK.PropID_Av], eos.AvList);
            Assert.Equal(Camera.Values[EDSDK.PropID_ISOSpeed], eos.CurrentIso);
            Assert.Equal(Camera.Values[EDSDK.PropID_Tv], eos.CurrentTv);
            Assert.Equal(Camera.Values[EDSDK.PropID_Av], eos.CurrentAv);
            Assert.Contains(host.Lines, line => line.StartsWith("Info ") && line.EndsWith("is initialized to use " + Camera.Name + "."));
        }

        [Fact]
        public void InitializeWithoutCameraCannotUse()
        {
            // The value "0" gives Initialize no camera to find.
            Start(cameras: "0");

            Assert.False(plugin.CanUse);
            Assert.Contains("Warn [ExposureControl EOS-USB] Cannot detect any camera.", host.Lines);
        }

        [Fact]
        public void ActivateSetsThePluginsValuesOnTheCamera()
        {
            ExposureControlEosUsb eos = Start();
            // 0x68 and 0x38 are the codes the dialog test gets for "ISO 1600" and "8".
            eos.CurrentIso = 0x68;
            eos.CurrentTv = TV_BULB_VALUE;
            eos.CurrentAv = 0x38;
            eos.IsMirrorLockUpOn = true;

            plugin.Activate();

            Assert.Equal(0x68, Camera.Values[EDSDK.PropID_ISOSpeed]);
            Assert.Equal(TV_BULB_VALUE, Camera.Values[EDSDK.PropID_Tv]);
            Assert.Equal(0x38, Camera.Values[EDSDK.PropID_Av]);
            // CFn reads 1 with mirror lock-up on and 0 with it off, as the Cancel check in the
            // configuration test shows.
            Assert.Equal(1, Camera.Values[EDSDK.PropID_CFn]);
        }

        [Fact]
        public void ExposureOpensAndClosesTheShutterByBulbCommands()
        {
            Start();

            Expose("BulbStart", "BulbEnd");
        }

        [Fact]
        public void ExposureOnABodyWithoutBulbStartUsesTheShutterButtonForThisAndTheNextExposure()
        {
            Start(noBulb: "1");

            Expose("PressShutterButton ShutterButton_Completely_NonAF", "PressShutterButton ShutterButton_OFF");
            Expose("PressShutterButton ShutterButton_Completely_NonAF", "PressShutterButton ShutterButton_OFF");
            // Both exposures use the shutter button, yet BulbStart was sent just once, so the
            // first refusal decides the method for later exposures.
            Assert.Single(Camera.Received, line => line.StartsWith("BulbStart"));
        }

        [Fact]
        public void InactivateDuringAnExposureClosesTheShutter()
        {
            Start();
            plugin.StartExposuring();

            // Inactivate is called while the shutter is still open from StartExposuring.
            plugin.Inactivate();

            Assert.False(Camera.IsShutterOpen);
            Assert.Contains("Info iAG ExposureControl Plugin for EOS-USB is Inactivated.", host.Lines);
        }

        [Fact]
        public void ConfigurationListsTheCamerasCodesAndOkSetsTheChoiceCancelNot()
        {
            ExposureControlEosUsb eos = Start();
            eos.IsWarnIfNotBulb = true;

            ShowConfig(form =>
            {
                Control<ComboBox>(form, "comboBoxIso").SelectedItem = "ISO 1600";
                Control<CheckBox>(form, "checkBoxMirrorLockUp").Checked = true;
                Control<Button>(form, "buttonCancel").PerformClick();
            });
            // After Cancel the camera still holds its starting ISO code 0x48 and CFn 0, so nothing
            // was applied; the UI lock is back on once the dialog has closed.
            Assert.True(Camera.IsUILocked);
            Assert.Equal(0x48, Camera.Values[EDSDK.PropID_ISOSpeed]);
            Assert.Equal(0, Camera.Values[EDSDK.PropID_CFn]);

            ShowConfig(form =>
            {
                ComboBox iso = Control<ComboBox>(form, "comboBoxIso");
                ComboBox tv = Control<ComboBox>(form, "comboBoxTv");
                ComboBox av = Control<ComboBox>(form, "comboBoxAv");
                // The lock is off while the dialog is open, matching the StartUserOperation and
                // StopUserOperation pair.
                Assert.False(Camera.IsUILocked);
                // The items are the master names of the supported codes, in the camera's order.
                Assert.Equal(Camera.Supported[EDSDK.PropID_ISOSpeed].Select(code => eos.MasterIsoDictionary[code]), iso.Items.Cast<string>());
                Assert.Equal(Camera.Supported[EDSDK.PropID_Tv].Select(code => eos.MasterTvDictionary[code]), tv.Items.Cast<string>());
                Assert.Equal(Camera.Supported[EDSDK.PropID_Av].Select(code => eos.MasterAvDictionary[code]), av.Items.Cast<string>());
                Assert.Equal("ISO 100", iso.SelectedItem);
                Assert.Equal("1/60s", tv.SelectedItem);
                Assert.Equal("5.6", av.SelectedItem);
                Assert.True(Control<CheckBox>(form, "checkBoxWarnIfNotBulb").Checked);

                iso.SelectedItem = "ISO 1600";
                tv.SelectedItem = "Bulb";
                av.SelectedItem = "8";
                Control<CheckBox>(form, "checkBoxMirrorLockUp").Checked = true;
                Control<CheckBox>(form, "checkBoxWarnIfNotBulb").Checked = false;
                Control<Button>(form, "buttonOK").PerformClick();
            });
            Assert.Equal(0x68, Camera.Values[EDSDK.PropID_ISOSpeed]);
            Assert.Equal(TV_BULB_VALUE, Camera.Values[EDSDK.PropID_Tv]);
            Assert.Equal(0x38, Camera.Values[EDSDK.PropID_Av]);
            Assert.Equal(1, Camera.Values[EDSDK.PropID_CFn]);

            plugin.Dispose();
            Start();
            // A new instance reports the flag that was cleared in the dialog, so the OK choice
            // outlives the disposed instance.
            Assert.False(((ExposureControlEosUsb)plugin).IsWarnIfNotBulb);
        }

        [Fact]
        public void CameraAboutToShutDownIsKeptAwake()
        {
            Start();

            Camera.AnnounceWillSoonShutDown();

            Assert.Equal("ExtendShutDownTimer", Camera.Received.Last());
        }

        [Fact]
        public void DisposeClosesTheSessionAndTerminatesTheSdk()
        {
            Start();
            IntPtr cameraList = IntPtr.Zero;

            plugin.Dispose();

            Assert.False(Camera.IsSessionOpen);
            // A failing EdsGetCameraList shows that the SDK no longer answers after Dispose;
            // cameraList is only needed as the ref argument.
            Assert.NotEqual(EDSDK.EDS_ERR_OK, EDSDK.EdsGetCameraList(ref cameraList));
            Assert.False(plugin.CanUse);
        }

        [Fact]
        public void BodyWithoutMirrorLockUpIsWarnedOfAndLeftAlone()
        {
            ExposureControlEosUsb eos = Start(noMirrorLockUp: "1");
            eos.IsWarnIfNotBulb = false;
            eos.IsMirrorLockUpOn = true;

            plugin.Activate();

            Assert.Contains("Warn [ExposureControl EOS-USB] This camera do not have Mirror LockUp function.", host.Lines);
            Assert.DoesNotContain(host.Lines, line => line.StartsWith("Error "));
            // No "set CFn" command reached the camera, so the unsupported setting was skipped
            // instead of tried.
            Assert.DoesNotContain(Camera.Received, line => line.StartsWith("set CFn"));
        }

        [Fact]
        public void ValueTheCameraRefusesIsLoggedNotThrown()
        {
            ExposureControlEosUsb eos = Start();
            eos.IsWarnIfNotBulb = false;
            // 0x98 is a code this camera refuses, so Activate logs error 0x1 and the camera keeps
            // 0x48.
            eos.CurrentIso = 0x98;

            plugin.Activate();

            Assert.Contains("Error EDSDK Err in setting ISO value: 0x1", host.Lines);
            Assert.Equal(0x48, Camera.Values[EDSDK.PropID_ISOSpeed]);
        }
    }
}
