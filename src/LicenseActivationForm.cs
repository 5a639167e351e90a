/*
 * Collects a license key and hands it, with the server address, to LicenseManager, showing results
 * in a status label and a multiline output box. The two paths that finish activation, online
 * activation and pasting a server token, set DialogResult to OK and close. The Close button
 * returns Cancel instead, so a caller using ShowDialog can tell success from giving up. The
 * devMode argument, fixed at construction, makes the server box editable, enlarges the window and
 * output box, and adds a button that clears the stored license. Every control is positioned with
 * absolute pixel coordinates.
 */
namespace JokerDarkBotAutoClick;

public sealed class LicenseActivationForm : Form
{
    private readonly bool devMode;
    private readonly TextBox txtLicense = new();
    private readonly TextBox txtServer = new();
    private readonly TextBox txtHwid = new();
    private readonly TextBox txtPayload = new();
    private readonly Label lblStatus = new();

    public LicenseActivationForm(bool devMode, string? reason)
    {
        this.devMode = devMode;
        Text = "Joker PvP - Ativação";
        Width = 640;
        // The extra 110 pixels in dev mode hold the taller output box (242 + 190 = 432) and the
        // clear button at 448–482; otherwise the box ends at 362 inside a 430 window.
        Height = devMode ? 540 : 430;
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        BackColor = Color.FromArgb(9, 12, 18);
        ForeColor = Color.White;
        Font = new Font("Segoe UI", 9f);

        Controls.Add(new Label { Text = "Joker PvP - Licença", Left = 16, Top = 14, Width = 400, Height = 28, ForeColor = Color.Lime, Font = new Font("Segoe UI Black", 14f, FontStyle.Bold) });
        // A null or blank reason leaves the status empty; any other text is shown with a "Status:
        // " prefix.
        lblStatus.Text = string.IsNullOrWhiteSpace(reason) ? "" : "Status: " + reason;
        lblStatus.Left = 16; lblStatus.Top = 50; lblStatus.Width = 590; lblStatus.Height = 26; lblStatus.ForeColor = Color.Gainsboro;
        Controls.Add(lblStatus);

        Controls.Add(MakeLabel("Licença:", 16, 88, 80));
        txtLicense.Left = 96; txtLicense.Top = 84; txtLicense.Width = 500; txtLicense.Height = 26;
        txtLicense.BackColor = Color.FromArgb(2,5,10); txtLicense.ForeColor = Color.LightGreen;
        txtLicense.PlaceholderText = "JOKER-XXXX-XXXX-XXXX";
        Controls.Add(txtLicense);

        Controls.Add(MakeLabel(devMode ? "Servidor:" : "API:", 16, 124, 80));
        txtServer.Left = 96; txtServer.Top = 120; txtServer.Width = 500; txtServer.Height = 26;
        txtServer.BackColor = Color.FromArgb(2,5,10); txtServer.ForeColor = Color.LightGreen;
        txtServer.Text = "https://api.licensing.example/activate";
        // Outside dev mode the box is read-only, so online activation always uses the preset
        // address.
        txtServer.ReadOnly = !devMode;
        Controls.Add(txtServer);

        Controls.Add(MakeLabel("HWID:", 16, 160, 80));
        txtHwid.Left = 96; txtHwid.Top = 156; txtHwid.Width = 500; txtHwid.Height = 26;
        txtHwid.BackColor = Color.FromArgb(2,5,10); txtHwid.ForeColor = Color.LightGreen;
        txtHwid.ReadOnly = true;
        // The hardware ID is read once here, and the copy button copies this captured text rather
        // than asking LicenseManager again.
        txtHwid.Text = LicenseManager.GetHwid();
        Controls.Add(txtHwid);

        var copy = MakeButton("Copiar HWID", 96, 192, 105, 32);
        copy.Click += (_, _) => { Clipboard.SetText(txtHwid.Text); lblStatus.Text = "HWID copiado."; };
        Controls.Add(copy);

        var gen = MakeButton("Payload", 208, 192, 85, 32);
        gen.Click += (_, _) =>
        {
            // The license box text is passed exactly as typed, with no trimming or format check.
            txtPayload.Text = LicenseManager.BuildActivationPayload(txtLicense.Text);
            // A clipboard failure only changes the status message, because the payload is already
            // visible in the output box for manual copying.
            try { Clipboard.SetText(txtPayload.Text); lblStatus.Text = "Payload gerado e copiado."; }
            catch { lblStatus.Text = "Payload gerado."; }
        };
        Controls.Add(gen);

        var online = MakeButton("Ativar online", 300, 192, 115, 32);
        online.BackColor = Color.FromArgb(32, 124, 70);
        online.Click += async (_, _) =>
        {
            try
            {
                // Disabling the button blocks a second request while the first is awaited; the
                // finally block re-enables it on both success and failure.
                online.Enabled = false;
                lblStatus.Text = "Ativando online...";
                // The await resumes on the Windows Forms UI thread, so the following lines can
                // update controls directly.
                string payload = await LicenseManager.ActivateOnlineAsync(txtServer.Text, txtLicense.Text);
                txtPayload.Text = payload;
                lblStatus.Text = "Licença ativada.";
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // On failure the status label still reads "Ativando online...", the explanation
                // goes to the output box, and the dialog stays open for another try.
                string details = LicenseManager.ExplainActivationError(ex);
                txtPayload.Text = "Falha na ativação online:\r\n" + details + "\r\n\r\nVerifique se a licença existe, está ativa e se a API api.licensing.example está online.";
            }
            finally { online.Enabled = true; }
        };
        Controls.Add(online);

        var paste = MakeButton("Colar JSON", 422, 192, 85, 32);
        paste.Click += (_, _) =>
        {
            try
            {
                // The whole clipboard text is treated as the token, and any exception from saving
                // it goes to the catch, so the dialog closes only after a successful save.
                LicenseManager.SaveServerToken(Clipboard.GetText());
                lblStatus.Text = "Token salvo. Validando...";
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // The exception message is shown as is, with the usual-path hint placed in the
                // output box.
                lblStatus.Text = "Token inválido: " + ex.Message;
                txtPayload.Text = "Colar JSON espera o token assinado que o servidor retorna. Normalmente use Ativar online.";
            }
        };
        Controls.Add(paste);

        var close = MakeButton("Fechar", 514, 192, 82, 32);
        // Cancel tells the caller that no license was obtained here.
        close.Click += (_, _) => { DialogResult = DialogResult.Cancel; Close(); };
        Controls.Add(close);

        // The output box sits below the button row, which ends at 224.
        txtPayload.Left = 16; txtPayload.Top = 242; txtPayload.Width = 590; txtPayload.Height = devMode ? 190 : 120;
        txtPayload.Multiline = true;
        txtPayload.ScrollBars = ScrollBars.Vertical;
        txtPayload.BackColor = Color.FromArgb(2,5,10); txtPayload.ForeColor = Color.LightGreen;
        txtPayload.Font = new Font("Consolas", 8.5f);
        txtPayload.Text = "";
        Controls.Add(txtPayload);

        if (devMode)
        {
            var clear = MakeButton("Limpar licença local", 16, 448, 180, 34);
            clear.BackColor = Color.FromArgb(110, 45, 45);
            // Only the stored license is removed; nothing here re-runs validation, which is why
            // the message asks for a restart.
            clear.Click += (_, _) => { LicenseManager.ClearLocalLicense(); txtPayload.Text = "Licença local apagada. Feche e abra novamente para testar ativação online."; };
            Controls.Add(clear);
        }
    }

    private static Label MakeLabel(string text, int x, int y, int w) =>
        new() { Text = text, Left = x, Top = y, Width = w, Height = 24, ForeColor = Color.Gainsboro };

    /// <summary>
    /// Every button gets the same flat style with a cyan border; callers override BackColor to mark
    /// the online (green) and clear (red) actions.
    /// </summary>
    private static Button MakeButton(string text, int x, int y, int w, int h) =>
        new()
        {
            Text = text,
            Left = x,
            Top = y,
            Width = w,
            Height = h,
            ForeColor = Color.White,
            BackColor = Color.FromArgb(35, 48, 62),
            FlatStyle = FlatStyle.Flat,
            FlatAppearance = { BorderColor = Color.FromArgb(0, 210, 255) }
        };
}
