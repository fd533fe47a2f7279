/*
 * Registration dialog that takes a code typed into four five-character boxes. Typing is
 * upper-cased, and focus moves on once a box is full. On OK the user first confirms the prompt.
 * The code then checks each box, joins the boxes into the static reg_code, deletes SDW.dll from
 * the current directory if present, and passes the code to SecurityManager.Register. Results 1 and
 * 2 close the form with DialogResult.OK, which FirstRunRegister reads. Every other result shows a
 * message and leaves the dialog open for another try.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using System.ServiceModel;
using System.Management;

namespace Dravario.Security
{
    public class RegistFrm : Form
    {
        /// <summary>
        /// Static, so the last code entered is shared by all instances and stays readable after the
        /// dialog closes.
        /// </summary>
        public static string reg_code = "";

        public RegistFrm()
        {
            InitializeComponent();
            // Set after InitializeComponent, so it wins over anything the resources applied.
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        private void btn_ok_reg_Click(object sender, EventArgs e)
        {
            string tips = Resource.GetString("msg_Activate_BindingDriver");
            DialogResult dr = MessageBox.Show(tips, "DravaRio",
                MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            // Answering No returns without checking or registering anything.
            if (dr == DialogResult.Yes)
            {
                // Lengths are checked before Trim. For example, a box holding " AB  " passes this
                // check but adds only "AB" to the code.
                if (txt_reg1.Text.Length != 5 || txt_reg2.Text.Length != 5 || txt_reg3.Text.Length != 5 || txt_reg4.Text.Length != 5)
                {
                    MessageBox.Show(Resource.GetString("init_msg_input_entire_regcode"));
                    return;
                }

                string usercode = txt_reg1.Text.Trim() + txt_reg2.Text.Trim() + txt_reg3.Text.Trim() + txt_reg4.Text.Trim();
                reg_code = usercode;

                // The relative path resolves against the current working directory, and the file
                // is removed before Register runs.
                if (File.Exists("SDW.dll"))
                {
                    File.Delete("SDW.dll");
                }

                SecurityManager sm = SecurityManager.UniqueInstance;
                DravaRio.Logging.Logger log = new DravaRio.Logging.Logger();

                // The switch maps each result to a message: 0 bad serial, 1 and 2 success, 3 used
                // by others, 4 too many activations, 5 unknown error, 6 expired. Any other value
                // is reported as no server response.
                int result = sm.Register(reg_code);
                switch (result)
                {
                    case 0:
                        log.Error("Register Fail @ Bad Serial Number");
                        MessageBox.Show(this, Resource.GetString("init_msg_register_bad_sn"), Resource.GetString("DravaRio"), MessageBoxButtons.OK);
                        return;
                    case 1:
                        log.Debug("Register Success @ Firstly OK");
                        MessageBox.Show(this, Resource.GetString("init_msg_register_firstly_ok"), Resource.GetString("DravaRio"), MessageBoxButtons.OK);
                        // DialogResult is set before Close so that ShowDialog returns OK to
                        // check_register.
                        this.DialogResult = DialogResult.OK;
                        this.Close();
                        return;
                    case 2:
                        log.Debug("Register Success @ Again OK");
                        MessageBox.Show(this, Resource.GetString("init_msg_register_again_ok"), Resource.GetString("DravaRio"), MessageBoxButtons.OK);
                        this.DialogResult = DialogResult.OK;
                        this.Close();
                        return;
                    case 3:
                        log.Debug("Register Fail @ Already Used By Others");
                        MessageBox.Show(this, Resource.GetString("init_msg_register_used_by_others"), Resource.GetString("DravaRio"), MessageBoxButtons.OK);
                        return;
                    case 4:
                        log.Error("Register Fail @ Activate too many times");
                        MessageBox.Show(Resource.GetString("init_msg_register_too_many_times"), "DravaRio");
                        return;
                    case 5:
                        log.Error("Register Fail @ Unknown Exception！");
                        MessageBox.Show(Resource.GetString("init_msg_register_unknown_exception"), "DravaRio");
                        return;
                    case 6:
                        log.Error("Register Fail @ SerialNum has been expried!");
                        MessageBox.Show(Resource.GetString("init_msg_register_serialnum_expried"), "DravaRio");
                        return;
                    default:
                        log.Error("Register Fail @ The Server has no response!");
                        MessageBox.Show(Resource.GetString("init_msg_register_server_noresponse"), "DravaRio");
                        break;
                }
            }
        }

        /// <summary>
        /// The designer also gives this button DialogResult.Cancel, so closing through it returns
        /// Cancel.
        /// </summary>
        private void btn_cancel_reg_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void txt_reg1_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyUp fires after each key, so focus moves as soon as the fifth character is in.
            // txt_reg4 has no handler because it is the last box.
            if (txt_reg1.Text.Length == 5)
            {
                txt_reg2.Focus();
            }
        }

        private void txt_reg2_KeyUp(object sender, KeyEventArgs e)
        {
            if (txt_reg2.Text.Length == 5)
            {
                txt_reg3.Focus();
            }
        }

        private void txt_reg3_KeyUp(object sender, KeyEventArgs e)
        {
            if (txt_reg3.Text.Length == 5)
            {
                txt_reg4.Focus();
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Same five-character check as the OK button. This handler then stores reg_code and
            // closes without registering or setting DialogResult.
            if (txt_reg1.Text.Length != 5 || txt_reg2.Text.Length != 5 || txt_reg3.Text.Length != 5 || txt_reg4.Text.Length != 5)
            {
                MessageBox.Show(Resource.GetString("init_msg_input_entire_regcode"));
                return;
            }

            string usercode = txt_reg1.Text.Trim() + txt_reg2.Text.Trim() + txt_reg3.Text.Trim() + txt_reg4.Text.Trim();
            reg_code = usercode;
            this.Close();
        }

        private void RegistFrm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        #region Designer

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btn_ok_reg;
        private System.Windows.Forms.Button btn_cancel_reg;
        private System.Windows.Forms.TextBox txt_reg1;
        private System.Windows.Forms.TextBox txt_reg2;
        private System.Windows.Forms.TextBox txt_reg3;
        private System.Windows.Forms.TextBox txt_reg4;
        private System.Windows.Forms.Label mid1;
        private System.Windows.Forms.Label mid2;
        private System.Windows.Forms.Label mid3;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AcceptButton makes Enter run the registration path, and CancelButton makes Esc close
        /// with Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegistFrm));
            this.label1 = new System.Windows.Forms.Label();
            this.btn_ok_reg = new System.Windows.Forms.Button();
            this.btn_cancel_reg = new System.Windows.Forms.Button();
            this.txt_reg1 = new System.Windows.Forms.TextBox();
            this.txt_reg2 = new System.Windows.Forms.TextBox();
            this.txt_reg3 = new System.Windows.Forms.TextBox();
            this.txt_reg4 = new System.Windows.Forms.TextBox();
            this.mid1 = new System.Windows.Forms.Label();
            this.mid2 = new System.Windows.Forms.Label();
            this.mid3 = new System.Windows.Forms.Label();

            this.SuspendLayout();

            // label1
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";

            // btn_ok_reg
            resources.ApplyResources(this.btn_ok_reg, "btn_ok_reg");
            this.btn_ok_reg.Name = "btn_ok_reg";
            this.btn_ok_reg.UseVisualStyleBackColor = true;
            this.btn_ok_reg.Click += new System.EventHandler(this.btn_ok_reg_Click);

            // btn_cancel_reg
            resources.ApplyResources(this.btn_cancel_reg, "btn_cancel_reg");
            this.btn_cancel_reg.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_cancel_reg.Name = "btn_cancel_reg";
            this.btn_cancel_reg.UseVisualStyleBackColor = true;
            this.btn_cancel_reg.Click += new System.EventHandler(this.btn_cancel_reg_Click);

            // txt_reg1
            resources.ApplyResources(this.txt_reg1, "txt_reg1");
            this.txt_reg1.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txt_reg1.Name = "txt_reg1";
            this.txt_reg1.KeyUp += new KeyEventHandler(txt_reg1_KeyUp);

            // txt_reg2
            resources.ApplyResources(this.txt_reg2, "txt_reg2");
            this.txt_reg2.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txt_reg2.Name = "txt_reg2";
            this.txt_reg2.KeyUp += new KeyEventHandler(txt_reg2_KeyUp);

            // txt_reg3
            resources.ApplyResources(this.txt_reg3, "txt_reg3");
            this.txt_reg3.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txt_reg3.Name = "txt_reg3";
            this.txt_reg3.KeyUp += new KeyEventHandler(txt_reg3_KeyUp);

            // txt_reg4
            resources.ApplyResources(this.txt_reg4, "txt_reg4");
            this.txt_reg4.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txt_reg4.Name = "txt_reg4";

            // mid1
            resources.ApplyResources(this.mid1, "mid1");
            this.mid1.BackColor = SystemColors.Control;
            this.mid1.Name = "mid1";

            // mid2
            resources.ApplyResources(this.mid2, "mid2");
            this.mid2.BackColor = SystemColors.Control;
            this.mid2.Name = "mid2";

            // mid3
            resources.ApplyResources(this.mid3, "mid3");
            this.mid3.BackColor = SystemColors.Control;
            this.mid3.Name = "mid3";

            // RegistFrm
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.btn_ok_reg;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_cancel_reg;
            this.Controls.Add(this.mid3);
            this.Controls.Add(this.mid2);
            this.Controls.Add(this.mid1);
            this.Controls.Add(this.txt_reg4);
            this.Controls.Add(this.txt_reg3);
            this.Controls.Add(this.txt_reg2);
            this.Controls.Add(this.txt_reg1);
            this.Controls.Add(this.btn_cancel_reg);
            this.Controls.Add(this.btn_ok_reg);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RegistFrm";
            this.FormClosed += new FormClosedEventHandler(RegistFrm_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
