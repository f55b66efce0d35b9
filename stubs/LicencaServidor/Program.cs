// Stand-in for the licence server (src/licenca.json points at it): a small HTTP server that
// refuses every request with 403 and never issues or validates a licence.
// Usage: dotnet LicencaServidor.dll http://127.0.0.1:8090/
using System;
using System.Net;
using System.Text;

var prefixo = args.Length > 0 ? args[0] : "http://127.0.0.1:8090/";
var servidor = new HttpListener();
servidor.Prefixes.Add(prefixo);
servidor.Start();
Console.WriteLine($"Servidor de licenças (recusa tudo) em {prefixo}");

while (true)
{
    var contexto = servidor.GetContext();
    var corpo = Encoding.UTF8.GetBytes("{\"erro\":\"Licença recusada.\"}");
    contexto.Response.StatusCode = 403;
    contexto.Response.ContentType = "application/json";
    contexto.Response.ContentLength64 = corpo.Length;
    contexto.Response.OutputStream.Write(corpo, 0, corpo.Length);
    contexto.Response.Close();
}
