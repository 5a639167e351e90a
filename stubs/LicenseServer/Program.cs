/*
 * Stand-in for the licence server that "Ativar online" posts to, so that online activation runs on
 * this machine. It listens on the loopback prefix given as its argument and refuses every payload
 * with 403 and a JSON reply naming the license it was sent: it never grants a license.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LicenseServer;

public static class Program
{
    public static void Main(string[] args)
    {
        using var listener = new HttpListener();
        listener.Prefixes.Add(args.FirstOrDefault() ?? "http://127.0.0.1:5080/");
        listener.Start();
        Console.WriteLine("Servidor de licenças (stand-in) ouvindo em " + listener.Prefixes.First());
        while (true)
        {
            var context = listener.GetContext();
            string? license = null;
            // A payload that is no JSON object is refused all the same, naming no license.
            try { license = (string?)JObject.Parse(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd())["license"]; }
            catch (JsonException) { }
            byte[] reply = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { license, error = $"Licença '{license}' recusada: este servidor de testes não concede licenças." }));
            context.Response.StatusCode = 403;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }
    }
}
