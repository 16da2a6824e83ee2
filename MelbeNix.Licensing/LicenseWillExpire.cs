namespace MelbeNix.Licensing
{
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Trial expiry warning. ShowDialog returns Yes when the user asks not to be warned again.
    /// </summary>
    public class LicenseWillExpire : Form
    {
        private readonly Label _message = new Label();
        private readonly LinkLabel _buy = new LinkLabel();
        private readonly CheckBox _dontWarn = new CheckBox();
        private string _buyUrl;

        public LicenseWillExpire()
        {
            Text = "License";
            Icon = Properties.ResourcesFl.MelbeNix;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 150);

            Controls.Add(new PictureBox { Image = Properties.ResourcesFl.MelbeNix_45, Location = new Point(10, 10), Size = new Size(45, 45) });
            _message.SetBounds(65, 10, 305, 45);
            _buy.Text = "Buy a license";
            _buy.SetBounds(65, 60, 200, 20);
            _buy.LinkClicked += (s, e) => Process.Start(_buyUrl);
            _dontWarn.Text = "Do not warn me again";
            _dontWarn.SetBounds(65, 85, 250, 20);
            Button ok = new Button { Text = "OK" };
            ok.SetBounds(290, 115, 80, 25);
            ok.Click += (s, e) => DialogResult = _dontWarn.Checked ? DialogResult.Yes : DialogResult.No;
            AcceptButton = ok;
            Controls.AddRange(new Control[] { _message, _buy, _dontWarn, ok });
        }

        public void SetData(string product, string buyUrl, int daysLeft, int ofDays)
        {
            _buyUrl = buyUrl;
            _message.Text = string.Format("Your {0} trial license expires in {1} days (of {2}).", product, daysLeft, ofDays);
        }
    }
}
