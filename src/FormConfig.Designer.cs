namespace com.bridenia.iAG.IO.ExposureControlEosUsb
{
    partial class FormConfig
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.labelCameraName = new System.Windows.Forms.Label();
            this.labelIso = new System.Windows.Forms.Label();
            this.comboBoxIso = new System.Windows.Forms.ComboBox();
            this.labelTv = new System.Windows.Forms.Label();
            this.comboBoxTv = new System.Windows.Forms.ComboBox();
            this.labelAv = new System.Windows.Forms.Label();
            this.comboBoxAv = new System.Windows.Forms.ComboBox();
            this.checkBoxMirrorLockUp = new System.Windows.Forms.CheckBox();
            this.checkBoxWarnIfNotBulb = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelCameraName
            // 
            this.labelCameraName.AutoSize = true;
            this.labelCameraName.Location = new System.Drawing.Point(12, 12);
            this.labelCameraName.Name = "labelCameraName";
            this.labelCameraName.Size = new System.Drawing.Size(0, 12);
            this.labelCameraName.TabIndex = 10;
            // 
            // labelIso
            // 
            this.labelIso.AutoSize = true;
            this.labelIso.Location = new System.Drawing.Point(12, 39);
            this.labelIso.Name = "labelIso";
            this.labelIso.Size = new System.Drawing.Size(25, 12);
            this.labelIso.TabIndex = 0;
            this.labelIso.Text = "ISO";
            // 
            // comboBoxIso
            // 
            this.comboBoxIso.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxIso.FormattingEnabled = true;
            this.comboBoxIso.Location = new System.Drawing.Point(80, 36);
            this.comboBoxIso.Name = "comboBoxIso";
            this.comboBoxIso.Size = new System.Drawing.Size(180, 20);
            this.comboBoxIso.TabIndex = 1;
            // 
            // labelTv
            // 
            this.labelTv.AutoSize = true;
            this.labelTv.Location = new System.Drawing.Point(12, 65);
            this.labelTv.Name = "labelTv";
            this.labelTv.Size = new System.Drawing.Size(17, 12);
            this.labelTv.TabIndex = 2;
            this.labelTv.Text = "Tv";
            // 
            // comboBoxTv
            // 
            this.comboBoxTv.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTv.FormattingEnabled = true;
            this.comboBoxTv.Location = new System.Drawing.Point(80, 62);
            this.comboBoxTv.Name = "comboBoxTv";
            this.comboBoxTv.Size = new System.Drawing.Size(180, 20);
            this.comboBoxTv.TabIndex = 3;
            // 
            // labelAv
            // 
            this.labelAv.AutoSize = true;
            this.labelAv.Location = new System.Drawing.Point(12, 91);
            this.labelAv.Name = "labelAv";
            this.labelAv.Size = new System.Drawing.Size(18, 12);
            this.labelAv.TabIndex = 4;
            this.labelAv.Text = "Av";
            // 
            // comboBoxAv
            // 
            this.comboBoxAv.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAv.FormattingEnabled = true;
            this.comboBoxAv.Location = new System.Drawing.Point(80, 88);
            this.comboBoxAv.Name = "comboBoxAv";
            this.comboBoxAv.Size = new System.Drawing.Size(180, 20);
            this.comboBoxAv.TabIndex = 5;
            // 
            // checkBoxMirrorLockUp
            // 
            this.checkBoxMirrorLockUp.AutoSize = true;
            this.checkBoxMirrorLockUp.Location = new System.Drawing.Point(14, 120);
            this.checkBoxMirrorLockUp.Name = "checkBoxMirrorLockUp";
            this.checkBoxMirrorLockUp.Size = new System.Drawing.Size(97, 16);
            this.checkBoxMirrorLockUp.TabIndex = 6;
            this.checkBoxMirrorLockUp.Text = "Mirror lock-up";
            this.checkBoxMirrorLockUp.UseVisualStyleBackColor = true;
            // 
            // checkBoxWarnIfNotBulb
            // 
            this.checkBoxWarnIfNotBulb.AutoSize = true;
            this.checkBoxWarnIfNotBulb.Location = new System.Drawing.Point(14, 143);
            this.checkBoxWarnIfNotBulb.Name = "checkBoxWarnIfNotBulb";
            this.checkBoxWarnIfNotBulb.Size = new System.Drawing.Size(147, 16);
            this.checkBoxWarnIfNotBulb.TabIndex = 7;
            this.checkBoxWarnIfNotBulb.Text = "Warn if Tv is not Bulb";
            this.checkBoxWarnIfNotBulb.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(104, 174);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 8;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(185, 174);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 9;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // FormConfig
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(272, 209);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.checkBoxWarnIfNotBulb);
            this.Controls.Add(this.checkBoxMirrorLockUp);
            this.Controls.Add(this.comboBoxAv);
            this.Controls.Add(this.labelAv);
            this.Controls.Add(this.comboBoxTv);
            this.Controls.Add(this.labelTv);
            this.Controls.Add(this.comboBoxIso);
            this.Controls.Add(this.labelIso);
            this.Controls.Add(this.labelCameraName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormConfig";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EOS-USB Config";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormConfig_FormClosed);
            this.Load += new System.EventHandler(this.FormConfig_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelCameraName;
        private System.Windows.Forms.Label labelIso;
        private System.Windows.Forms.ComboBox comboBoxIso;
        private System.Windows.Forms.Label labelTv;
        private System.Windows.Forms.ComboBox comboBoxTv;
        private System.Windows.Forms.Label labelAv;
        private System.Windows.Forms.ComboBox comboBoxAv;
        private System.Windows.Forms.CheckBox checkBoxMirrorLockUp;
        private System.Windows.Forms.CheckBox checkBoxWarnIfNotBulb;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
    }
}
