/*
 * What the license dialog asks of the license itself: this machine's hardware ID, the activation
 * payload and its online request, a readable explanation of a failed activation, and the local
 * license file, which holds the signed token that the server returns.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JokerDarkBotAutoClick;

public static class LicenseManager
{
    // Under the user's application data, so each user of the machine keeps a license of their own.
    private static string LicensePath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JokerDarkBotAutoClick", "license.json");

    public static string GetHwid()
    {
        // Only values that stay the same across runs go in, so the server sees one ID per machine.
        string identity = string.Join("|", Environment.MachineName, Environment.ProcessorCount, Environment.OSVersion.VersionString);
        using var sha = SHA256.Create();
        return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(identity))).Replace("-", "");
    }

    public static string BuildActivationPayload(string license) =>
        JsonConvert.SerializeObject(new { license, hwid = GetHwid() }, Formatting.Indented);

    public static async Task<string> ActivateOnlineAsync(string serverUrl, string license)
    {
        using var http = new HttpClient();
        using var content = new StringContent(BuildActivationPayload(license), Encoding.UTF8, "application/json");
        using var response = await http.PostAsync(serverUrl, content);
        string body = await response.Content.ReadAsStringAsync();
        // The reply body holds the server's reason for a refusal, so it goes into the message.
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"O servidor respondeu {(int)response.StatusCode} ({response.StatusCode}): {body}");
        SaveServerToken(body);
        return body;
    }

    public static string ExplainActivationError(Exception ex)
    {
        // HttpClient reports its timeout as a cancellation, whose own message does not say so.
        if (ex is TaskCanceledException) return "Tempo esgotado: o servidor não respondeu a tempo.";
        // A refused connection names its cause only in the inner exceptions.
        var lines = new List<string>();
        for (Exception? e = ex; e != null; e = e.InnerException) lines.Add(e.Message);
        return string.Join("\r\n", lines);
    }

    public static void SaveServerToken(string token)
    {
        // The parser's exception tells what is wrong with text that is not a JSON object.
        var json = JObject.Parse(token);
        // The signature is not verified here, as this project holds no key of the server's; a token
        // without one is not what the server returns.
        if (json["signature"] == null) throw new InvalidDataException("o token não tem assinatura (signature).");
        Directory.CreateDirectory(Path.GetDirectoryName(LicensePath));
        File.WriteAllText(LicensePath, token);
    }

    public static void ClearLocalLicense()
    {
        if (File.Exists(LicensePath)) File.Delete(LicensePath);
    }
}
