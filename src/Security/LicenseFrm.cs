/*
 * Modal license dialog. On load the agree button is disabled, and it is enabled only after the
 * agree radio is checked. Agree closes the form with OK and disagree closes it with Cancel, and
 * FirstRunRegister.show_license reads that result. Clicking the website link starts Internet
 * Explorer through RunProcessByNoVOS. That method puts its launch arguments in a RunProcess
 * environment variable, starts a helper on a named desktop through DesktopManager, and then
 * deletes the variable.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DravaRio.Logging;
using Dravario.Win32;

namespace Dravario.Security
{
    public class LicenseFrm : Form
    {
        private static readonly Logger log = new Logger();

        #region InitializeComponent

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RichTextBox richtxt_license;
        private System.Windows.Forms.Button btn_agree;
        private System.Windows.Forms.Button btn_disagree;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lbl_license;
        private System.Windows.Forms.PictureBox picBox_logo;
        private System.Windows.Forms.Label lbl_license_tip;
        private System.Windows.Forms.RadioButton radio_agree;
        private System.Windows.Forms.RadioButton radio_disagree;
        private System.Windows.Forms.Label lbl_line;
        private System.Windows.Forms.LinkLabel linklbl_website;

        #endregion

        public LicenseFrm()
        {
            InitializeComponent();
        }

        private void btn_agree_Click(object sender, EventArgs e)
        {
            // OK is the only result that show_license treats as acceptance.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btn_disagree_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void LicenseFrm_Load(object sender, EventArgs e)
        {
            // Disabled at load, so the user has to pick the agree radio before the form can return
            // OK.
            this.btn_agree.Enabled = false;
        }

        #region Radio

        private void radio_agree_CheckedChanged(object sender, EventArgs e)
        {
            // Only enables the button. The disagree handler disables it again, and because both
            // radios sit in the same container, checking one unchecks the other.
            if (this.radio_agree.Checked)
            {
                this.btn_agree.Enabled = true;
            }
        }

        private void radio_disagree_CheckedChanged(object sender, EventArgs e)
        {
            if (this.radio_disagree.Checked)
            {
                this.btn_agree.Enabled = false;
            }
        }

        #endregion

        private void go_to_web_site(object home_page)
        {
            // home_page must hold a string. The cast runs before the try, so only failures during
            // the launch itself are logged instead of thrown.
            string url = (string)home_page;

            try
            {
                RunProcessByNoVOS("Default", @"C:\Program Files\Internet Explorer\iexplore.exe",
                    url, "");                
            }
            catch (Exception e)
            {
                log.Error("Exception in go_to_web_site", e);
            }
        }

        public void RunProcessByNoVOS(string DesktopName, string ProcessName, string args, string workDir)
        {
            // A null or empty workDir falls back to the current directory. A directory that does
            // not exist is only logged, and the launch still goes ahead.
            if (workDir == null || workDir == "")
            {
                workDir = System.Environment.CurrentDirectory;
            }

            if (!Directory.Exists(workDir))
                log.Error("work directory is not exists!");

            // Packs the arguments as quoted process path, quoted args, then ";false;", workDir and
            // ";false". For example, P, x and D:\w give "\"P\" \"x\";false;D:\w;false". The :S
            // specifiers have no effect on strings.
            string strArgs = string.Format("\"{0:S}\" \"{1:S}\";false;{2:S};false", ProcessName, args, workDir);

            string procTemp = Path.Combine(DravaRioDir.GetDravaRioDir("vos"), "VosLocalPro.exe");

            string RunSuperFile = Path.Combine(System.Environment.CurrentDirectory, "RunProcess.exe");

            System.Environment.SetEnvironmentVariable("RunProcess", strArgs);

            // The command line is the helper in the DravaRio vos folder followed by the path of
            // RunProcess.exe in the current directory.
            Process process = DesktopManager.CreateProcess(procTemp + " " + RunSuperFile, DesktopName, true);

            // Waits at most one second and then goes on whether or not the child has ended. Close
            // only releases the Process handle.
            process.WaitForExit(1000);

            process.Close();

            // Setting null deletes the variable, so it exists only around the CreateProcess call.
            System.Environment.SetEnvironmentVariable("RunProcess", null); //清理环境变量
        }

        private void linklbl_website_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The link label's own text is used as the address, so its resource text must be the
            // full URL.
            string url = this.linklbl_website.Text;
            RunProcessByNoVOS("Default", @"C:\Program Files\Internet Explorer\iexplore.exe",
                       url, "");
        }

        #region Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseFrm));
            this.richtxt_license = new System.Windows.Forms.RichTextBox();
            this.btn_agree = new System.Windows.Forms.Button();
            this.btn_disagree = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.picBox_logo = new System.Windows.Forms.PictureBox();
            this.lbl_license_tip = new System.Windows.Forms.Label();
            this.lbl_license = new System.Windows.Forms.Label();
            this.radio_agree = new System.Windows.Forms.RadioButton();
            this.radio_disagree = new System.Windows.Forms.RadioButton();
            this.lbl_line = new System.Windows.Forms.Label();
            this.linklbl_website = new System.Windows.Forms.LinkLabel();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBox_logo)).BeginInit();
            this.SuspendLayout();
            // 
            // richtxt_license
            // 
            resources.ApplyResources(this.richtxt_license, "richtxt_license");
            this.richtxt_license.Name = "richtxt_license";
            this.richtxt_license.ReadOnly = true;
            // 
            // btn_agree
            // 
            resources.ApplyResources(this.btn_agree, "btn_agree");
            this.btn_agree.Name = "btn_agree";
            this.btn_agree.UseVisualStyleBackColor = true;
            this.btn_agree.Click += new System.EventHandler(this.btn_agree_Click);
            // 
            // btn_disagree
            // 
            resources.ApplyResources(this.btn_disagree, "btn_disagree");
            this.btn_disagree.Name = "btn_disagree";
            this.btn_disagree.UseVisualStyleBackColor = true;
            this.btn_disagree.Click += new System.EventHandler(this.btn_disagree_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Gainsboro;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.picBox_logo);
            this.panel1.Controls.Add(this.lbl_license_tip);
            this.panel1.Controls.Add(this.lbl_license);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // picBox_logo
            // 
            resources.ApplyResources(this.picBox_logo, "picBox_logo");
            this.picBox_logo.Name = "picBox_logo";
            this.picBox_logo.TabStop = false;
            // 
            // lbl_license_tip
            // 
            resources.ApplyResources(this.lbl_license_tip, "lbl_license_tip");
            this.lbl_license_tip.Name = "lbl_license_tip";
            // 
            // lbl_license
            // 
            resources.ApplyResources(this.lbl_license, "lbl_license");
            this.lbl_license.Name = "lbl_license";
            // 
            // radio_agree
            // 
            resources.ApplyResources(this.radio_agree, "radio_agree");
            this.radio_agree.Name = "radio_agree";
            this.radio_agree.TabStop = true;
            this.radio_agree.UseVisualStyleBackColor = true;
            this.radio_agree.CheckedChanged += new System.EventHandler(this.radio_agree_CheckedChanged);
            // 
            // radio_disagree
            // 
            resources.ApplyResources(this.radio_disagree, "radio_disagree");
            this.radio_disagree.Name = "radio_disagree";
            this.radio_disagree.TabStop = true;
            this.radio_disagree.UseVisualStyleBackColor = true;
            this.radio_disagree.CheckedChanged += new System.EventHandler(this.radio_disagree_CheckedChanged);
            // 
            // lbl_line
            // 
            resources.ApplyResources(this.lbl_line, "lbl_line");
            this.lbl_line.ForeColor = System.Drawing.SystemColors.ButtonShadow;
            this.lbl_line.Name = "lbl_line";
            // 
            // linklbl_website
            // 
            resources.ApplyResources(this.linklbl_website, "linklbl_website");
            this.linklbl_website.Name = "linklbl_website";
            this.linklbl_website.TabStop = true;
            this.linklbl_website.UseCompatibleTextRendering = true;
            this.linklbl_website.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linklbl_website_LinkClicked);
            // 
            // LicenseFrm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.linklbl_website);
            this.Controls.Add(this.lbl_line);
            this.Controls.Add(this.radio_disagree);
            this.Controls.Add(this.radio_agree);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btn_disagree);
            this.Controls.Add(this.btn_agree);
            this.Controls.Add(this.richtxt_license);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "LicenseFrm";
            this.Load += new System.EventHandler(this.LicenseFrm_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBox_logo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
