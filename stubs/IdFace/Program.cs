// Stand-in for an iDFace face terminal, a device that can't be had here: a small HTTP server
// that answers the calls src/Infraestructure/Provider/IdFaceProvider.cs and the windows make
// (../shared/idface-api.md is that API as the code uses it). It keeps what it is sent in memory,
// one table per object type, and answers from it. The tables the program only reads (devices,
// portals, access_logs, the default group 1) come from seed.json beside it.
// Usage: dotnet IdFace.dll <prefix, e.g. http://127.0.0.1:8081/> [login] [password] [seed.json]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace IdFace
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefixo = args.Length > 0 ? args[0] : "http://127.0.0.1:8081/";
            var login = args.Length > 1 ? args[1] : "admin";
            var senha = args.Length > 2 ? args[2] : "admin";
            var semente = args.Length > 3 ? args[3] : Path.Combine(AppContext.BaseDirectory, "seed.json");

            var terminal = new Terminal(login, senha, JsonNode.Parse(File.ReadAllText(semente)).AsObject());
            var servidor = new HttpListener();
            servidor.Prefixes.Add(prefixo);
            servidor.Start();
            Console.WriteLine($"Terminal iDFace (stand-in) em {prefixo}");

            while (true)
            {
                var contexto = servidor.GetContext();
                byte[] corpo;
                using (var memoria = new MemoryStream())
                {
                    contexto.Request.InputStream.CopyTo(memoria);
                    corpo = memoria.ToArray();
                }

                var (status, tipo, resposta) = terminal.Atender(contexto.Request.HttpMethod, contexto.Request.Url, corpo);
                contexto.Response.StatusCode = status;
                contexto.Response.ContentType = tipo;
                contexto.Response.ContentLength64 = resposta.Length;
                contexto.Response.OutputStream.Write(resposta, 0, resposta.Length);
                contexto.Response.Close();
            }
        }
    }

    public class Terminal
    {
        // Tables related through link tables or a foreign key: rows of A relate to rows of B where
        // a row of Via has ColunaA = A.id and ColunaB = B.id.
        private static readonly (string A, string B, string Via, string ColunaA, string ColunaB)[] Ligacoes =
        {
            ("users", "groups", "user_groups", "user_id", "group_id"),
            ("access_rules", "time_zones", "access_rule_time_zones", "access_rule_id", "time_zone_id"),
            ("groups", "access_rules", "group_access_rules", "group_id", "access_rule_id"),
            ("users", "access_rules", "user_access_rules", "user_id", "access_rule_id"),
            ("portals", "access_rules", "portal_access_rules", "portal_id", "access_rule_id"),
            ("cards", "users", "cards", "id", "user_id"),
            ("portals", "devices", "portals", "id", "device_id"),
            ("time_spans", "time_zones", "time_spans", "id", "time_zone_id"),
        };

        private readonly string _login;
        private readonly string _senha;
        private readonly long _deviceId;
        private readonly HashSet<string> _sessoes = new HashSet<string>();
        private readonly Dictionary<string, List<JsonObject>> _tabelas = new Dictionary<string, List<JsonObject>>();
        private readonly Dictionary<string, long> _proximoId = new Dictionary<string, long>();
        private readonly Dictionary<long, byte[]> _imagens = new Dictionary<long, byte[]>();
        private byte[] _ultimaImagem;

        public Terminal(string login, string senha, JsonObject semente)
        {
            _login = login;
            _senha = senha;
            _deviceId = semente["device_id"]?.GetValue<long>() ?? 0;

            // "next_ids" lets a table's id counter start elsewhere, so ids of different tables differ.
            foreach (var item in semente["next_ids"]?.AsObject() ?? new JsonObject())
                _proximoId[item.Key] = item.Value.GetValue<long>();

            // An access log's negative "time" counts seconds back from the terminal's start, so the
            // seeded accesses are always recent.
            var agora = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            foreach (var item in semente["tables"]?.AsObject() ?? new JsonObject())
                foreach (var linha in item.Value.AsArray())
                {
                    var copia = linha.DeepClone().AsObject();
                    if (item.Key == "access_logs" && copia["time"]?.GetValue<long>() < 0)
                        copia["time"] = agora + copia["time"].GetValue<long>();
                    Inserir(item.Key, copia);
                }
        }

        public (int, string, byte[]) Atender(string metodo, Uri url, byte[] corpo)
        {
            var nome = url.AbsolutePath.Trim('/');
            nome = nome.EndsWith(".fcgi") ? nome.Substring(0, nome.Length - 5) : nome;
            var consulta = System.Web.HttpUtility.ParseQueryString(url.Query);

            if (nome == "login")
            {
                var pedido = Ler(corpo);
                if ((string)pedido?["login"] != _login || (string)pedido?["password"] != _senha)
                    return Erro(401, "Login ou senha inválidos.");

                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                _sessoes.Add(token);
                return Json(new JsonObject { ["session"] = token });
            }

            var sessaoValida = consulta["session"] != null && _sessoes.Contains(consulta["session"]);
            if (nome == "session_is_valid")
                return Json(new JsonObject { ["session_is_valid"] = sessaoValida });
            if (!sessaoValida)
                return Erro(401, "Sessão inválida.");

            try
            {
                switch (nome)
                {
                    case "create_objects": return Criar(Ler(corpo));
                    case "load_objects": return Carregar(Ler(corpo));
                    case "modify_objects": return Modificar(Ler(corpo));
                    case "destroy_objects": return Destruir(Ler(corpo));
                    case "user_set_image":
                        if (corpo.Length == 0)
                            return Erro(400, "Imagem vazia.");
                        _imagens[long.Parse(consulta["user_id"])] = corpo;
                        _ultimaImagem = corpo;
                        return Json(new JsonObject());
                    case "user_get_image":
                        return _imagens.TryGetValue(long.Parse(consulta["user_id"]), out var imagem)
                            ? (200, "image/jpeg", imagem)
                            : Erro(404, "Usuário sem imagem.");
                    case "user_destroy_image":
                        _imagens.Remove(Ler(corpo)["user_id"].GetValue<long>());
                        return Json(new JsonObject());
                    // In this stub the test only checks whether the bytes start with a JPEG or PNG
                    // signature. No face is looked for, unlike the device's own test, whose
                    // failure message is reused here.
                    case "user_test_image":
                        return EImagem(corpo)
                            ? Json(new JsonObject { ["success"] = true })
                            : Json(new JsonObject { ["success"] = false, ["errors"] = new JsonArray(new JsonObject { ["message"] = "Face não detectada." }) });
                    // Returns the last image sent to user_set_image, not a camera capture as the
                    // device takes.
                    case "save_screenshot":
                        return _ultimaImagem != null ? (200, "image/jpeg", _ultimaImagem) : Erro(404, "Sem imagem.");
                    case "user_hash_password":
                        var sal = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(sal + (string)Ler(corpo)["str"]));
                        return Json(new JsonObject { ["password"] = Convert.ToHexString(hash).ToLowerInvariant(), ["salt"] = sal });
                    case "system_information":
                        return Json(new JsonObject { ["device_id"] = _deviceId });
                    // Every requested module comes back as an empty object, carrying none of the
                    // device's settings.
                    case "get_configuration":
                        var configuracao = new JsonObject();
                        foreach (var modulo in Ler(corpo)?["module"]?.AsArray() ?? new JsonArray())
                            configuracao[(string)modulo] = new JsonObject();
                        return Json(configuracao);
                    // Accepted and ignored here: nothing restarts and no clock is set, unlike the
                    // device.
                    case "reboot":
                    case "set_system_time":
                        return Json(new JsonObject());
                    default:
                        return Erro(404, "Endpoint desconhecido: " + nome);
                }
            }
            catch (Exception e)
            {
                return Erro(400, e.Message);
            }
        }

        private (int, string, byte[]) Criar(JsonObject pedido)
        {
            var tabela = (string)pedido["object"];
            var ids = new JsonArray();
            foreach (var valor in pedido["values"].AsArray())
            {
                var linha = new JsonObject();
                foreach (var campo in valor.AsObject().Where(c => c.Value != null))
                    linha[campo.Key] = campo.Value.DeepClone();

                if (linha["id"] != null && Tabela(tabela).Any(x => Texto(x["id"]) == Texto(linha["id"])))
                    return Erro(400, $"Id {linha["id"]} já existe em {tabela}.");
                // As on the device, a card number belongs to one user only.
                if (tabela == "cards" && Tabela(tabela).Any(x => Texto(x["value"]) == Texto(linha["value"])))
                    return Erro(400, $"Cartão {linha["value"]} já cadastrado.");
                ids.Add(Inserir(tabela, linha));
            }
            return Json(new JsonObject { ["ids"] = ids });
        }

        private (int, string, byte[]) Modificar(JsonObject pedido)
        {
            var tabela = (string)pedido["object"];
            var linhas = Tabela(tabela).Where(x => Atende(tabela, x, pedido["where"])).ToList();
            foreach (var linha in linhas)
                foreach (var campo in pedido["values"].AsObject())
                    linha[campo.Key] = campo.Value?.DeepClone();
            return Json(new JsonObject { ["changes"] = linhas.Count });
        }

        private (int, string, byte[]) Destruir(JsonObject pedido)
        {
            var tabela = (string)pedido["object"];
            var linhas = Tabela(tabela).Where(x => Atende(tabela, x, pedido["where"])).ToList();
            Tabela(tabela).RemoveAll(linhas.Contains);

            // As on the device, a user's cards, links and photo go with the user.
            if (tabela == "users")
            {
                var ids = linhas.Select(x => Texto(x["id"])).ToHashSet();
                foreach (var dependente in new[] { "cards", "user_groups", "user_access_rules", "pins", "custom_thresholds" })
                    Tabela(dependente).RemoveAll(x => ids.Contains(Texto(x["user_id"])));
                foreach (var id in ids)
                    _imagens.Remove(long.Parse(id));
            }
            return Json(new JsonObject { ["changes"] = linhas.Count });
        }

        private (int, string, byte[]) Carregar(JsonObject pedido)
        {
            var tabela = (string)pedido["object"];
            IEnumerable<JsonObject> linhas = Tabela(tabela).Where(x => Atende(tabela, x, pedido["where"]));

            var campos = pedido["fields"]?.AsArray().Select(c => (string)c).ToList();
            var contar = campos != null && campos.Contains("COUNT(*)");
            var grupo = pedido["group"]?.AsArray().Select(g => (string)g["column"]).ToList();

            foreach (var coluna in (pedido["order"]?.AsArray().Select(o => (string)o) ?? Enumerable.Empty<string>()).Reverse())
                linhas = linhas.OrderBy(x => Texto(x[coluna]), Comparer<string>.Create(Comparar));

            List<JsonObject> resultado;
            if (grupo != null && grupo.Count > 0)
            {
                resultado = linhas.GroupBy(x => string.Join("|", grupo.Select(c => Texto(x[c]))))
                    .Select(g => contar ? new JsonObject { ["COUNT(*)"] = g.Count() } : g.First())
                    .ToList();
            }
            else
            {
                resultado = contar ? new List<JsonObject> { new JsonObject { ["COUNT(*)"] = linhas.Count() } } : linhas.ToList();
            }

            var inicio = pedido["offset"]?.GetValue<int>() ?? 0;
            resultado = resultado.Skip(inicio).ToList();
            if (pedido["limit"] != null && pedido["all"]?.GetValue<bool>() != true)
                resultado = resultado.Take(pedido["limit"].GetValue<int>()).ToList();

            var saida = new JsonArray();
            foreach (var linha in resultado)
            {
                var copia = new JsonObject();
                foreach (var campo in linha.Where(c => contar || campos == null || campos.Contains(c.Key)))
                    copia[campo.Key] = campo.Value?.DeepClone();
                saida.Add(copia);
            }
            return Json(new JsonObject { [tabela] = saida });
        }

        /// <summary>
        /// The where forms the code sends: an object {"table":{"column":value or [values]}}, or an
        /// array of {table, column, values, modifier} conditions, all of which must hold. A
        /// condition on another table holds when a related row of that table matches it.
        /// </summary>
        private bool Atende(string tabela, JsonObject linha, JsonNode onde)
        {
            if (onde is JsonObject objeto)
            {
                return objeto.All(t => t.Value.AsObject().All(c => Condicao(tabela, linha, t.Key, c.Key, c.Value, false)));
            }
            if (onde is JsonArray lista)
            {
                return lista.All(c => Condicao(tabela, linha, (string)c["table"] ?? tabela, (string)c["column"], c["values"],
                    string.Equals((string)c["modifier"], "NOT IN", StringComparison.OrdinalIgnoreCase)));
            }
            return true;
        }

        private bool Condicao(string tabela, JsonObject linha, string outraTabela, string coluna, JsonNode valores, bool negar)
        {
            var aceitos = (valores is JsonArray array ? array.Select(Texto) : new[] { Texto(valores) }).ToHashSet();

            bool confere;
            if (outraTabela == tabela)
            {
                confere = aceitos.Contains(Texto(linha[coluna]));
            }
            else
            {
                var relacionados = Relacionados(tabela, Texto(linha["id"]), outraTabela);
                confere = Tabela(outraTabela).Any(x => relacionados.Contains(Texto(x["id"])) && aceitos.Contains(Texto(x[coluna])));
            }
            return confere != negar;
        }

        /// <summary>
        /// The ids of the rows of tabela "alvo" related to one row, along the shortest chain of
        /// links between the two tables.
        /// </summary>
        private HashSet<string> Relacionados(string origem, string id, string alvo)
        {
            var caminhos = new Dictionary<string, HashSet<string>> { [origem] = new HashSet<string> { id } };
            var fila = new Queue<string>(new[] { origem });
            while (fila.Count > 0 && !caminhos.ContainsKey(alvo))
            {
                var atual = fila.Dequeue();
                foreach (var (a, b, via, colunaA, colunaB) in Ligacoes)
                {
                    var (proxima, de, para) = a == atual ? (b, colunaA, colunaB) : b == atual ? (a, colunaB, colunaA) : (null, null, null);
                    if (proxima == null || caminhos.ContainsKey(proxima))
                        continue;

                    caminhos[proxima] = Tabela(via).Where(x => caminhos[atual].Contains(Texto(x[de]))).Select(x => Texto(x[para])).ToHashSet();
                    fila.Enqueue(proxima);
                }
            }
            return caminhos.TryGetValue(alvo, out var ids) ? ids : new HashSet<string>();
        }

        private long Inserir(string tabela, JsonObject linha)
        {
            var proximo = _proximoId.TryGetValue(tabela, out var valor) ? valor : 1;
            long id = linha["id"] != null ? long.Parse(Texto(linha["id"])) : proximo;
            linha["id"] = id;
            _proximoId[tabela] = Math.Max(proximo, id + 1);
            Tabela(tabela).Add(linha);
            return id;
        }

        private List<JsonObject> Tabela(string nome)
        {
            if (!_tabelas.TryGetValue(nome, out var linhas))
                _tabelas[nome] = linhas = new List<JsonObject>();
            return linhas;
        }

        private static string Texto(JsonNode valor) => valor is JsonValue v && v.TryGetValue<string>(out var s) ? s : valor?.ToJsonString();

        private static int Comparar(string a, string b) =>
            decimal.TryParse(a, out var x) && decimal.TryParse(b, out var y) ? x.CompareTo(y) : string.CompareOrdinal(a, b);

        private static bool EImagem(byte[] bytes) =>
            (bytes.Length > 3 && bytes[0] == 0xFF && bytes[1] == 0xD8 && bytes[2] == 0xFF) ||
            (bytes.Length > 4 && bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47);

        private static JsonObject Ler(byte[] corpo) => corpo.Length == 0 ? null : JsonNode.Parse(corpo)?.AsObject();

        private static (int, string, byte[]) Json(JsonObject objeto) => (200, "application/json", Encoding.UTF8.GetBytes(objeto.ToJsonString()));

        private static (int, string, byte[]) Erro(int status, string mensagem) =>
            (status, "application/json", Encoding.UTF8.GetBytes(new JsonObject { ["error"] = mensagem }.ToJsonString()));
    }
}
