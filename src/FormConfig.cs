/*
 * Shows the plug-in's camera name, ISO, Tv and Av choices and two option flags in a modal dialog,
 * and writes the user's choices back to the plug-in. The constructor fills each drop-down from the
 * plug-in's list of supported codes, using its master dictionary for display names, so item index
 * i always stands for list element i; getSelected relies on that to turn a selection back into a
 * code. Loading calls StartUserOperation and closing calls StopUserOperation, whether OK or Cancel
 * closed it. Only OK copies the values back and then calls SetValueToCamera.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace com.bridenia.iAG.IO.ExposureControlEosUsb
{
    public partial class FormConfig : Form
    {
        ExposureControlEosUsb plugin;

        public FormConfig(ExposureControlEosUsb plugin)
        {
            InitializeComponent();
            this.plugin = plugin;
            labelCameraName.Text = plugin.CameraName;
            setItems(comboBoxIso, plugin.IsoList, plugin.MasterIsoDictionary, plugin.CurrentIso);
            setItems(comboBoxTv, plugin.TvList, plugin.MasterTvDictionary, plugin.CurrentTv);
            setItems(comboBoxAv, plugin.AvList, plugin.MasterAvDictionary, plugin.CurrentAv);
            checkBoxMirrorLockUp.Checked = plugin.IsMirrorLockUpOn;
            checkBoxWarnIfNotBulb.Checked = plugin.IsWarnIfNotBulb;
        }

        /// <summary>
        /// List the codes by their names in the master dictionary and select the current one
        /// </summary>
        private void setItems(ComboBox comboBox, List<Int32> list, Dictionary<Int32, String> dictionary, Int32 current)
        {
            foreach (Int32 code in list)
            {
                // A code with no name in the dictionary is shown with the name under key -1, so
                // each code still gets exactly one item and positions stay aligned with the list;
                // if key -1 is also absent, the dictionary lookup throws.
                comboBox.Items.Add(dictionary.ContainsKey(code) ? dictionary[code] : dictionary[-1]);
            }
            // IndexOf returns -1 when the current code is not in the list, which leaves the
            // drop-down with no selection.
            comboBox.SelectedIndex = list.IndexOf(current);
        }

        private Int32 getSelected(ComboBox comboBox, List<Int32> list, Int32 current)
        {
            // With no selection, the plug-in's existing value is kept instead of indexing the list
            // with -1.
            if (comboBox.SelectedIndex < 0)
                return current;
            return list[comboBox.SelectedIndex];
        }

        private void FormConfig_Load(object sender, EventArgs e)
        {
            plugin.StartUserOperation();
        }

        private void FormConfig_FormClosed(object sender, FormClosedEventArgs e)
        {
            plugin.StopUserOperation();
        }

        /// <summary>
        /// buttonOK has DialogResult OK, so the dialog closes after this handler; Cancel skips all
        /// of it.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            plugin.CurrentIso = getSelected(comboBoxIso, plugin.IsoList, plugin.CurrentIso);
            plugin.CurrentTv = getSelected(comboBoxTv, plugin.TvList, plugin.CurrentTv);
            plugin.CurrentAv = getSelected(comboBoxAv, plugin.AvList, plugin.CurrentAv);
            plugin.IsMirrorLockUpOn = checkBoxMirrorLockUp.Checked;
            plugin.IsWarnIfNotBulb = checkBoxWarnIfNotBulb.Checked;
            plugin.SetValueToCamera();
        }
    }
}
