/*
 * Starts the license dialog: "--dev" turns on dev mode and the other arguments, joined by spaces,
 * are the status reason. The exit code is 0 when a license was obtained (OK) and 1 otherwise.
 */
namespace JokerDarkBotAutoClick;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        using var form = new LicenseActivationForm(args.Contains("--dev"), string.Join(" ", args.Where(a => a != "--dev")));
        return form.ShowDialog() == DialogResult.OK ? 0 : 1;
    }
}
