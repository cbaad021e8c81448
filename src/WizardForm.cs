// The interactive install: enrolls as the silent path does, then installs, showing each step.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Lormedor.AgentSetup
{
    class WizardForm : Form
    {
        TextBox api, user, password, customer, dir;
        TextBox log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Bottom, Height = 120 };
        CheckBox daily, logon, run;
        /// <summary>
        /// Top of the next row; each Add call moves it down 28 pixels.
        /// </summary>
        int y = 12;

        /// <summary>
        /// A TextBox gets a separate Label on the left, while a CheckBox or Button shows the label
        /// as its own Text; every control sits at x 135, 300 wide.
        /// </summary>
        T Add<T>(T c, string label) where T : Control
        {
            if (c is TextBox) Controls.Add(new Label { Text = label, Left = 12, Top = y + 3, Width = 120 });
            else c.Text = label;
            c.SetBounds(135, y, 300, 26);
            Controls.Add(c); y += 28;
            return c;
        }

        public WizardForm()
        {
            // Only used for defaults, so the wizard starts with the same API base and folder as
            // the switch-driven path.
            var d = new Options();
            Text = "LORMEDOR IT Asset Agent";
            api = Add(new TextBox { Text = d.ApiBase }, "ที่อยู่ API");
            user = Add(new TextBox(), "อีเมล");
            password = Add(new TextBox { UseSystemPasswordChar = true }, "รหัสผ่าน");
            customer = Add(new TextBox(), "รหัสลูกค้า");
            dir = Add(new TextBox { Text = d.InstallDir }, "ติดตั้งที่");
            daily = Add(new CheckBox { Checked = true }, "รันทุกวัน");
            logon = Add(new CheckBox { Checked = true }, "รันเมื่อเข้าระบบ");
            run = Add(new CheckBox { Checked = true }, "รันทันที");
            // Making the button AcceptButton lets Enter start Install from any field.
            AcceptButton = Add(new Button(), "ติดตั้ง");
            ((Button)AcceptButton).Click += Install;
            Controls.Add(log);
            // Nine rows end at y = 12 + 9 × 28 = 264, and 130 more leaves room for the 120-high
            // log docked at the bottom, giving 394.
            ClientSize = new Size(450, y + 130);
        }

        void Install(object sender, EventArgs e)
        {
            // Email and password are required; an empty customer ID is allowed and is sent as null
            // below.
            if (user.Text == "" || password.Text == "") { MessageBox.Show("กรอกอีเมลและรหัสผ่าน", Text); return; }
            try
            {
                // Runs on the UI thread, so the form stays blocked during the request and the
                // install; log.Update repaints the log so each step still appears.
                var er = Api.Enroll(api.Text, user.Text, password.Text, customer.Text == "" ? null : customer.Text);
                // No token means enrollment needs a customer ID, so the code stops before anything
                // is installed.
                if (string.IsNullOrEmpty(er.Token)) { MessageBox.Show("บัญชีพนักงาน: ใส่รหัสลูกค้า", Text); return; }
                Installer.Install(new Options { ApiBase = api.Text, Token = er.Token, CustomerId = er.CustomerId,
                    CustomerName = er.CustomerName, InstallDir = dir.Text, Daily = daily.Checked, AtLogon = logon.Checked,
                    RunNow = run.Checked }, s => { log.AppendText(s + Environment.NewLine); log.Update(); });
                MessageBox.Show("ติดตั้งเรียบร้อย", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, Text); }
        }
    }
}
