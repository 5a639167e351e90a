/*
 * One test a job of the license dialog, through the form as Program builds and shows it: each test
 * finds its button by text and clicks it, then reads the boxes, the status, the clipboard and the
 * license file. The online tests post to a closed loopback port and to the licence-server stand-in.
 */
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JokerDarkBotAutoClick.Tests;

public class LicenseActivationFormTests
{
    // A test run must not touch a real user's license: Mono takes ApplicationData from here.
    static LicenseActivationFormTests() =>
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "license-tests-" + Guid.NewGuid()));

    /// <summary>
    /// Matches LicenseManager's private path. It is resolved on each use, after the static
    /// constructor, so it points into the temporary folder.
    /// </summary>
    private static string LicenseFile =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JokerDarkBotAutoClick", "license.json");

    private static LicenseActivationForm Show(bool devMode)
    {
        var form = new LicenseActivationForm(devMode, null);
        form.Show();
        return form;
    }

    /// <summary>
    /// Single throws when no button, or more than one, carries the text, so a missing or duplicated
    /// button fails here.
    /// </summary>
    private static Button ButtonOf(Form form, string text) => form.Controls.OfType<Button>().Single(b => b.Text == text);
    // The boxes in the order the form adds them: license, server, HWID, output.
    private static TextBox BoxOf(Form form, int index) => form.Controls.OfType<TextBox>().ElementAt(index);
    /// <summary>
    /// Assumes the status label is the form's second control.
    /// </summary>
    private static string StatusOf(Form form) => form.Controls[1].Text;

    private static int FreeLoopbackPort()
    {
        // Port 0 lets the system pick an unused port. Stopping the probe frees it, so nothing
        // should be listening when the test connects.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    // The click handler is async: pump the message loop until it has re-enabled the button.
    private static string ActivateOnline(LicenseActivationForm form, string server, string license)
    {
        BoxOf(form, 0).Text = license;
        BoxOf(form, 1).Text = server;
        var online = ButtonOf(form, "Ativar online");
        online.PerformClick();
        var deadline = DateTime.Now.AddSeconds(30);
        // DoEvents lets the handler's awaits resume on this UI thread. The 30-second deadline
        // keeps a hung request from stalling the run, and the assert below reports it.
        while (!online.Enabled && DateTime.Now < deadline) { Application.DoEvents(); Thread.Sleep(10); }
        Assert.True(online.Enabled);
        return BoxOf(form, 3).Text;
    }

    [Fact]
    public void PayloadCarriesTheLicenseAsTypedAndTheHwid()
    {
        using var form = Show(false);
        // The spaces check that the payload keeps the license exactly as typed.
        BoxOf(form, 0).Text = " JOKER-1234-abcd ";
        ButtonOf(form, "Payload").PerformClick();
        var payload = JObject.Parse(BoxOf(form, 3).Text);
        Assert.Equal(" JOKER-1234-abcd ", (string?)payload["license"]);
        Assert.Equal(BoxOf(form, 2).Text, (string?)payload["hwid"]);
        Assert.Equal("Payload gerado e copiado.", StatusOf(form));
    }

    [Fact]
    public void CopyHwidPutsItOnTheClipboard()
    {
        using var form = Show(false);
        ButtonOf(form, "Copiar HWID").PerformClick();
        Assert.Equal("HWID copiado.", StatusOf(form));
        Assert.Equal(BoxOf(form, 2).Text, Clipboard.GetText());
    }

    [Fact]
    public void PastingASignedTokenSavesItAndClosesWithOk()
    {
        // SaveServerToken only checks that a signature is present, so any value passes.
        const string token = "{\"license\":\"JOKER-1\",\"signature\":\"c2ln\"}";
        using var form = Show(false);
        Clipboard.SetText(token);
        ButtonOf(form, "Colar JSON").PerformClick();
        Assert.Equal(DialogResult.OK, form.DialogResult);
        Assert.Equal(token, File.ReadAllText(LicenseFile));
    }

    /// <summary>
    /// One case fails JSON parsing and the other lacks a signature, covering both ways
    /// SaveServerToken rejects a token.
    /// </summary>
    [Theory]
    [InlineData("não é JSON")]
    [InlineData("{\"license\":\"JOKER-1\"}")]
    public void PastingAnythingElseKeepsTheDialogOpen(string clipboard)
    {
        using var form = Show(false);
        Clipboard.SetText(clipboard);
        ButtonOf(form, "Colar JSON").PerformClick();
        Assert.Equal(DialogResult.None, form.DialogResult);
        Assert.StartsWith("Token inválido:", StatusOf(form));
    }

    [Fact]
    public void ClearRemovesTheLocalLicenseInDevModeOnly()
    {
        // Writes a license first, so the clear button has a file to delete.
        LicenseManager.SaveServerToken("{\"signature\":\"c2ln\"}");
        using var form = Show(true);
        ButtonOf(form, "Limpar licença local").PerformClick();
        Assert.False(File.Exists(LicenseFile));
        using var plain = Show(false);
        Assert.DoesNotContain(plain.Controls.OfType<Button>(), b => b.Text == "Limpar licença local");
    }

    [Fact]
    public void CloseGivesCancel()
    {
        using var form = Show(false);
        ButtonOf(form, "Fechar").PerformClick();
        Assert.Equal(DialogResult.Cancel, form.DialogResult);
    }

    [Fact]
    public void OnlineActivationToAClosedPortExplainsTheCause()
    {
        using var form = Show(true);
        // The word "refused" comes from an inner exception, which ExplainActivationError includes
        // by walking the exception chain.
        string output = ActivateOnline(form, $"http://127.0.0.1:{FreeLoopbackPort()}/activate", "JOKER-1");
        Assert.StartsWith("Falha na ativação online:", output);
        Assert.Contains("refused", output);
        Assert.Equal(DialogResult.None, form.DialogResult);
    }

    [Fact]
    public void OnlineActivationShowsTheStandInsRefusal()
    {
        string prefix = $"http://127.0.0.1:{FreeLoopbackPort()}/";
        // A background thread keeps the server's endless loop from holding the test process open.
        // The sleep gives the listener time to start.
        new Thread(() => LicenseServer.Program.Main(new[] { prefix })) { IsBackground = true }.Start();
        Thread.Sleep(500);
        using var form = Show(true);
        string output = ActivateOnline(form, prefix + "activate", "JOKER-STUB-42");
        Assert.StartsWith("Falha na ativação online:", output);
        // "403" comes from the status code in the thrown message, and the refusal text comes from
        // the reply body.
        Assert.Contains("403", output);
        Assert.Contains("Licença 'JOKER-STUB-42' recusada", output);
        Assert.Equal(DialogResult.None, form.DialogResult);
    }

    /// <summary>
    /// No network is needed, since the explanation depends only on the exception's type.
    /// </summary>
    [Fact]
    public void ATimeoutReadsAsATimeout() =>
        Assert.StartsWith("Tempo esgotado", LicenseManager.ExplainActivationError(new TaskCanceledException()));
}
