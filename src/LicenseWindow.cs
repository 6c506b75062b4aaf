/*
 * Shows a fixed-size dialog that asks for the licence e-mail and key and pre-fills both from the
 * saved user settings. A click on OK, or Enter, checks the trimmed pair with KeyEncryption. On a
 * refusal the reason appears in red and the dialog stays open. On success the pair is saved, the
 * dialog closes and the component opens its optimization window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Opossum2_0_Proto_A
{
    /// <summary>
    /// Asks for the licence e-mail and key; a key that KeyEncryption accepts is saved and the
    /// optimization window opens.
    /// </summary>
    internal class LicenseWindow : Form
    {
        private readonly OptimizationComponent _component;
        private readonly TextBox _email;
        private readonly TextBox _key;
        private readonly Label _message;

        public LicenseWindow(OptimizationComponent component)
        {
            _component = component;
            Text = "Opossum licence";
            ClientSize = new Size(360, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Controls.Add(new Label { Text = "E-mail", Location = new Point(10, 14), AutoSize = true });
            Controls.Add(new Label { Text = "Key", Location = new Point(10, 44), AutoSize = true });
            _email = new TextBox { Name = "email", Location = new Point(70, 10), Width = 280, Text = Properties.Settings.Default.user_email };
            _key = new TextBox { Name = "key", Location = new Point(70, 40), Width = 280, Text = Properties.Settings.Default.user_key };
            _message = new Label { Name = "message", Location = new Point(10, 75), Size = new Size(340, 30), ForeColor = Color.DarkRed };
            Button ok = new Button { Name = "ok", Text = "OK", Location = new Point(275, 112) };
            ok.Click += Ok_Click;
            // Makes Enter in either text box run Ok_Click.
            AcceptButton = ok;
            Controls.AddRange(new Control[] { _email, _key, _message, ok });
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            // Trimming first means stray spaces around a pasted key do not change the signed data
            // or break the Base64.
            string email = _email.Text.Trim();
            string key = _key.Text.Trim();
            if (email.Length == 0 || key.Length == 0)
            {
                _message.Text = "Please enter your e-mail and licence key.";
                return;
            }
            if (!KeyEncryption.CheckKey(email, key))
            {
                _message.Text = "This licence key is not valid for this e-mail.";
                return;
            }
            // Settings are written only after the key passes, so a refused key never replaces a
            // saved one.
            Properties.Settings.Default.user_email = email;
            Properties.Settings.Default.user_key = key;
            Properties.Settings.Default.Save();
            // The dialog closes before the optimization window opens, so the two never show
            // together.
            Close();
            _component.ShowOptimizationWindow();
        }
    }
}
