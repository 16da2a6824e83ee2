namespace MelbeNix.Licensing
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Licence dialog: collects the user data and serial, and runs activation and deactivation
    /// through a Worker, showing its Status text.
    /// </summary>
    public class LicenseForm : Form
    {
        private readonly Worker _worker;
        private readonly string _buyUrl;
        private readonly TextBox _name = new TextBox();
        private readonly TextBox _company = new TextBox();
        private readonly TextBox _email = new TextBox();
        private readonly TextBox _serial = new TextBox();
        private readonly TextBox _machineCode = new TextBox();
        private readonly Label _status = new Label();
        private readonly Button _activate = new Button();
        private readonly Button _deactivate = new Button();
        private readonly LinkLabel _buy = new LinkLabel();

        public LicenseForm(int app, string validationKey, string demoKey, string url, string path, string buyUrl)
        {
            _buyUrl = buyUrl;
            _worker = new Worker(validationKey, demoKey, url, path, app);
            _worker.ActivationCompleted += Worker_ActivationCompleted;

            Text = "License";
            Icon = Properties.ResourcesFl.MelbeNix;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 250);

            Controls.Add(new PictureBox { Image = Properties.ResourcesFl.MelbeNix_55, Location = new Point(350, 10), Size = new Size(55, 55) });
            int y = 10;
            AddField("Name:", _name, ref y);
            AddField("Company:", _company, ref y);
            AddField("Email:", _email, ref y);
            AddField("Serial:", _serial, ref y);
            AddField("Machine code:", _machineCode, ref y);
            _machineCode.ReadOnly = true;

            _status.SetBounds(10, y, 400, 40);
            Controls.Add(_status);
            y += 45;

            _activate.Text = "Activate";
            _activate.SetBounds(10, y, 100, 25);
            _activate.Click += Activate_Click;
            _deactivate.Text = "Deactivate";
            _deactivate.SetBounds(120, y, 100, 25);
            _deactivate.Click += Deactivate_Click;
            Button close = new Button { Text = "Close", DialogResult = DialogResult.Cancel };
            close.SetBounds(310, y, 100, 25);
            CancelButton = close;
            Controls.AddRange(new Control[] { _activate, _deactivate, close });

            _buy.Text = "Buy a license";
            _buy.SetBounds(10, y + 35, 200, 20);
            _buy.LinkClicked += (s, e) => Process.Start(_buyUrl);
            Controls.Add(_buy);

            _name.Text = _worker.Name;
            _company.Text = _worker.Company;
            _email.Text = _worker.Email;
            _serial.Text = _worker.Serial;
            _machineCode.Text = _worker.MachineCode;
            _status.Text = _worker.Status;
        }

        private void AddField(string caption, TextBox box, ref int y)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(10, y + 3), AutoSize = true });
            box.SetBounds(110, y, 230, 20);
            Controls.Add(box);
            y += 28;
        }

        public void SetSerial(string serial)
        {
            _serial.Text = serial;
        }

        public void SetInfo(string name, string email, string company)
        {
            _name.Text = name;
            _email.Text = email;
            _company.Text = company;
        }

        private void Activate_Click(object sender, EventArgs e)
        {
            _worker.Name = _name.Text;
            _worker.Company = _company.Text;
            _worker.Email = _email.Text;
            _worker.Serial = _serial.Text;
            _worker.Activate(true);
            // Invalid data sets Status at once and starts no background work.
            _status.Text = _worker._bw.IsBusy ? "Activating..." : _worker.Status;
        }

        private void Worker_ActivationCompleted(object sender, EventArgs e)
        {
            _status.Text = _worker.Status;
        }

        private void Deactivate_Click(object sender, EventArgs e)
        {
            _worker.Serial = _serial.Text;
            if (!_worker.RemoveLicense(true) && !string.IsNullOrEmpty(_worker.Message))
            {
                _status.Text = _worker.Message;
            }
            else
            {
                _status.Text = _worker.Status;
            }
        }
    }
}
