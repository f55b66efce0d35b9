/*
 * Talks to a device over HTTP to create, read, change and delete its stored objects (users,
 * groups, time zones, time spans, access rules and their links, cards, pins) and to send and fetch
 * user images. Most calls build a fresh RestClient over _uri and POST an anonymous object as JSON
 * to an endpoint ending in .fcgi, with the token from _session in the query string. Send, which
 * uses HttpWebRequest, and IdFaceSession, which uses HttpClient, are the exceptions. The token
 * comes from the caller or from a login during construction, so every method can be called as soon
 * as the object exists. Compound operations chain simpler ones: CriarTimeSpans first creates a
 * time zone, and DeletarTimeSpans and DeletarHorarioDosUsuarios load a whole table through Send,
 * then delete the matching rows one request at a time.
 */
using BRAVITRA.Entities.DTO;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Windows.Media.Imaging;
using TimeSpan = BRAVITRA.Entities.DTO.TimeSpan;

namespace BRAVITRA.Infraestructure.Provider
{
    /// <summary>
    /// Both constructors leave _uri and _session set, and no method assigns them afterwards. Each
    /// call builds its own client, so calls share nothing but these two fields and can be made in
    /// any order once the object exists.
    /// </summary>
    public class IdFaceProvider : IIdFaceProvider
    {
        private Uri _uri;
        /// <summary>
        /// Token sent as the session query parameter on every device call. Only the constructors
        /// assign it, so once the device stops accepting it, later calls keep failing until a new
        /// provider is created.
        /// </summary>
        private string _session;

        /// <summary>
        /// Reuses a token obtained elsewhere. No login is made here and the token is not checked;
        /// ValidarSessao can test it against the device.
        /// </summary>
        public IdFaceProvider(string session)
        {
            // A missing key yields null and an empty value yields an empty string, and both reach
            // the throw below. Text that is not an absolute URI makes new Uri throw
            // UriFormatException before the session is stored.
            string idFaceUriFromConfig = ConfigurationManager.AppSettings["IdFaceUri"];

            if (!string.IsNullOrEmpty(idFaceUriFromConfig))
            {
                _uri = new Uri(idFaceUriFromConfig);
            }
            else
            {
                throw new Exception("Uri da IdFace não configurado");
            }

            _session = session;
        }

        /// <summary>
        /// Logs in while constructing, so a failed login leaves the caller with the exception from
        /// IdFaceSession and no provider.
        /// </summary>
        public IdFaceProvider(string url, string login, string password)
        {
            string httpUrl = "http://" + url;

            if (!string.IsNullOrEmpty(httpUrl))
            {
                _uri = new Uri(httpUrl);
            }
            else
            {
                throw new Exception("Uri da IdFace não configurado");
            }

            // Must come after _uri is assigned, because IdFaceSession uses _uri as the HttpClient
            // base address for the login request.
            _session = IdFaceSession(login, password);
        }

        /// <summary>
        /// Low-level POST of a JSON string the caller has already built. ObterUsuario,
        /// ObterVisitante, ObterTodosOsTimeZones, ObterTimeSpans, ObterUsuarios,
        /// DeletarHorarioDosUsuarios and DeletarTimeSpans all use it. The caller passes the
        /// endpoint URL without the .fcgi suffix. The method adds the suffix and the optional
        /// session, writes the body, and returns the raw reply text. Any failure is wrapped in a
        /// plain Exception whose InnerException holds the cause.
        /// </summary>
        public string Send(string uri, string data, string session = null)
        {
            // Adiciona a sessão à URL se fornecida
            if (session != null)
            {
                uri = $"{uri}.fcgi?session={session}";
            }
            else
            {
                uri += ".fcgi";
            }

            try
            {
                // WebRequest.Create throws for text that is not a valid absolute URI. That
                // exception does not match the specific catches and ends in the general one.
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";

                // Disposing the writer closes the request stream, which completes the body before
                // GetResponse is called. StreamWriter encodes as UTF-8 by default.
                using (StreamWriter writer = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    writer.Write(data);
                }

                // The response and its reader are both disposed on return, which releases the
                // connection. GetResponse throws WebException for HTTP error statuses, so a
                // non-success reply never reaches ReadToEnd.
                using (HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    // The body is returned unparsed. An empty reply gives an empty string, which
                    // the callers then pass to the JSON parser.
                    return streamReader.ReadToEnd();
                }
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                // Also covers HTTP error statuses from the device, because HttpWebRequest reports
                // those as WebException. The device's reply stays reachable through the inner
                // exception's Response property.
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                // Every exception that leaves Send is a plain Exception. Callers that wrap Send in
                // their own catch for WebException or JsonException never match those clauses;
                // only their general catch runs, and the original error ends up two InnerException
                // levels down.
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }

        }

        /// <summary>
        /// Sends through Send and maps the reply onto T with Json.NET. Members are matched by name
        /// without regard to case, and JSON members with no matching property are ignored. An empty
        /// reply gives null for a class T. Parse errors are not wrapped here, so a
        /// JsonReaderException reaches the caller directly.
        /// </summary>
        public T Send<T>(string uri, string data, string session = null) where T : new()
        {
            var response = Send(uri, data, session);

            // Desserializa o JSON para o tipo genérico T
            return JsonConvert.DeserializeObject<T>(response);
        }
        /// <summary>
        /// Creates one time zone named after horario.name through create_objects and returns the id
        /// the device assigned to it. Only the name is sent. The span fields of horario go in a
        /// separate request made by CriarTimeSpans, which calls this method first.
        /// </summary>
        public long CriarTimeZone(TimeSpan horario)
        {
            try
            {
                // A new RestClient over _uri on every call means no cookies or connection settings
                // carry over between methods.
                var client = new RestClient(_uri);
                // The resource given to the constructor is replaced further down by one that
                // carries the session. Either way the request goes to create_objects.fcgi relative
                // to _uri.
                var request = new RestRequest("create_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                // Criando o corpo da requisição
                var body = new
                {
                    @object = "time_zones",
                    values = new[]
                    {
                        new { name = horario.name }
                    }
                };

                // AddJsonBody serializes the anonymous object when the request executes. @object
                // is the C# escape for a reserved word and serializes as the member name "object".
                request.AddJsonBody(body);
                // The query string is built by concatenation, so the token is sent unencoded, the
                // same way as in every other method here.
                request.Resource = "create_objects.fcgi?session=" + _session;
                // Execute does not throw on network or HTTP errors. It records them on the
                // returned response, which is why IsSuccessful is checked next.
                var response = client.Execute(request);

                // IsSuccessful is false both for a non-2xx status and for a transport failure. In
                // the transport case StatusCode is 0 and ErrorMessage carries the reason.
                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }

                // The new zone's id comes from the reply, as another zone may have the same name.
                var retorno = JsonConvert.DeserializeObject<CreateObjectResponse>(response.Content);
                // A reply that parses to null, lacks ids, or has an empty ids array counts as
                // failure, so the caller never receives 0 in place of a real id.
                if (retorno?.ids == null || retorno.ids.Length == 0)
                {
                    throw new Exception("API não retornou o ID");
                }
                // The body creates a single object, so the first id is its id. Example: the reply
                // {"ids":[17]} returns 17.
                return retorno.ids[0];
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                // The plain Exceptions thrown inside the try, for a failed status or a missing id,
                // also land here. Their message is therefore one InnerException below this one.
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Creates a group with the given name and returns its new id. Besides values, the body
        /// carries type, fields, where and order keys shaped like a load_objects query, and they
        /// are sent as built. Names are not checked for duplicates here.
        /// </summary>
        public long CriarGroups(string name)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("create_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                // Criando o corpo da requisição
                var body = new
                {
                    type = "LEFT",
                    @object = "groups",
                    fields = new[] { "id", "name" },
                    where = new object[] { },
                    order = new[] { "name" },
                    values = new[]
                    {
                        new { name = name }
                    }
                };

                request.AddJsonBody(body);
                request.Resource = "create_objects.fcgi?session=" + _session;
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
                // The new group's id comes from the reply, as another group may have the same name.
                var retorno = JsonConvert.DeserializeObject<CreateObjectResponse>(response.Content);
                // Same rule as in CriarTimeZone: with no id in the reply, the group id cannot be
                // returned, so the call fails.
                if (retorno?.ids == null || retorno.ids.Length == 0)
                {
                    throw new Exception("API não retornou o ID");
                }
                return retorno.ids[0];
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Creates a time span for horario. It first creates a new time zone with CriarTimeZone,
        /// then links the span to that zone's id. Each call therefore adds a fresh time zone even
        /// when one with the same name exists. The method returns nothing, so a caller that needs
        /// the zone id must look it up, for example with ObterTimeZonesPorNome.
        /// </summary>
        public void CriarTimeSpans(TimeSpan horario)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("create_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                // Runs before the span request is sent. If the span request then fails, the zone
                // created here stays on the device. An error from CriarTimeZone arrives already
                // wrapped once and is wrapped again by the catches below.
                var tzId = CriarTimeZone(horario);
                var body = new
                {
                    @object = "time_spans",
                    values = new[]
                    {
                        new
                        {
                            // Links the span to the zone just created. The remaining fields copy
                            // horario as the TimeSpan DTO holds them: start and end, the seven day
                            // flags and the three holiday flags.
                            time_zone_id = tzId,
                            start = horario.start,
                            end = horario.end,
                            sun = horario.sun,
                            mon = horario.mon,
                            tue = horario.tue,
                            wed = horario.wed,
                            thu = horario.thu,
                            fri = horario.fri,
                            sat = horario.sat,
                            hol1 = horario.hol1,
                            hol2 = horario.hol2,
                            hol3 = horario.hol3
                        }
                    }
                };

                request.AddJsonBody(body);
                request.Resource = "create_objects.fcgi?session=" + _session;
                var response = client.Execute(request);

                // Only the status is checked. The reply body, which would carry the new span's id,
                // is not read.
                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Links an existing access rule to an existing time zone through access_rule_time_zones
        /// and returns the id the device gives the link. Neither id is checked here. An unknown id
        /// or an existing link produces whatever reply the device sends.
        /// </summary>
        public long CriarAccessRulesTimeZones(long accessRuleId, long timeZoneId)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("create_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");

                // Criando o corpo da requisição com os valores fornecidos
                var body = new
                {
                    @object = "access_rule_time_zones",
                    values = new[]
                    {
                        new
                        {
                            access_rule_id = accessRuleId,
                            time_zone_id = timeZoneId
                        }
                    }
                };
                request.AddJsonBody(body);
                request.Resource = "create_objects.fcgi?session=" + _session;
                var response = client.Execute(request);
                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
                var createObjectResponse = JsonConvert.DeserializeObject<CreateObjectResponse>(response.Content);
                if (createObjectResponse?.ids == null || createObjectResponse.ids.Length == 0)
                {
                    throw new Exception("API não retornou o ID");
                }
                // The length check above guarantees an element, so FirstOrDefault returns ids[0]
                // and never the default 0.
                return createObjectResponse.ids.FirstOrDefault();
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Creates an access rule for one user and returns its id. The user is not linked to the
        /// rule here; CriarUserAccessRules makes that link using the returned id.
        /// </summary>
        public long CriarAccesRules(long pessoaId)
        {
            try
            {
                var client = new RestClient(_uri);

                // Montar a requisição
                var request = new RestRequest("create_objects.fcgi", Method.Post);
                // Assigning Resource right after construction replaces the resource passed to
                // RestRequest with the same endpoint plus the session query.
                request.Resource = "create_objects.fcgi?session=" + _session;
                request.AddHeader("Content-Type", "application/json");

                // Montar o corpo da requisição
                var body = new
                {
                    @object = "access_rules",
                    values = new[]
                    {
                        new {
                            // Example: pessoaId 42 gives the name "(access_rules automatically
                            // created for users 42)". type 1 and priority 0 are sent as fixed
                            // literals on every call.
                            name = $"(access_rules automatically created for users {pessoaId})",
                            type = 1,
                            priority = 0
                        }
                    }
                };

                request.AddJsonBody(body);

                // Excecutar a requisição
                var response = client.Execute(request);

                // Verificar a resposta
                if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
                {
                    // An empty body also counts as failure here, because the id must be read from
                    // it.
                    throw new Exception("Erro ao criar access_rules");
                }

                // Desserializar resposta
                var createObjectResponse = JsonConvert.DeserializeObject<CreateObjectResponse>(response.Content);

                if (createObjectResponse?.ids == null || createObjectResponse.ids.Length == 0)
                {
                    throw new Exception("API não retornou o ID do access_rule");
                }
                // Retornar o ID
                return createObjectResponse.ids[0];
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }

        /// <summary>
        /// Creates an access rule whose name carries a group id and returns its id. Like
        /// CriarGroups, the body also sends the query-shaped keys type, fields, where and order.
        /// The link between the group and the rule is made separately by CriarGroupAccesRules.
        /// </summary>
        public long CriarAccesRulesPorGroup(long groupId)
        {
            try
            {
                var client = new RestClient(_uri);

                // Montar a requisição
                var request = new RestRequest("create_objects.fcgi", Method.Post);
                request.Resource = "create_objects.fcgi?session=" + _session;
                request.AddHeader("Content-Type", "application/json");

                // Montar o corpo da requisição
                var body = new
                {
                    type = "LEFT",
                    @object = "access_rules",
                    fields = new[] { "id", "name", "type", "priority" },
                    where = new object[] { },
                    order = new[] { "name" },

                    values =
                    new[]
                    {
                        new
                        {
                            // Example: groupId 3 gives "(access_rules automatically created for
                            // groups 3)". The rule is otherwise identical to the per-user one.
                            name = $"(access_rules automatically created for groups {groupId})",
                            type = 1,
                            priority = 0
                        }
                    }
                };

                request.AddJsonBody(body);

                // Excecutar a requisição
                var response = client.Execute(request);

                // Verificar a resposta
                if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
                {
                    throw new Exception("Erro ao criar access_rules");
                }

                // Desserializar resposta
                var createObjectResponse = JsonConvert.DeserializeObject<CreateObjectResponse>(response.Content);

                if (createObjectResponse?.ids == null || createObjectResponse.ids.Length == 0)
                {
                    throw new Exception("API não retornou o ID do access_rule");
                }
                // Retornar o ID
                return createObjectResponse.ids[0];
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }

        /// <summary>
        /// Links a user to an access rule through user_access_rules and returns the link's id.
        /// accessRulesId must name an existing rule, such as one returned by CriarAccesRules.
        /// </summary>
        public long CriarUserAccessRules(long pessoaId, long accessRulesId)
        {
            try
            {
                var client = new RestClient(_uri);

                // Montar a requisição
                var request = new RestRequest("create_objects.fcgi", Method.Post);
                request.Resource = "create_objects.fcgi?session=" + _session;
                request.AddHeader("Content-Type", "application/json");

                // Montar o corpo da requisição
                var body = new
                {
                    @object = "user_access_rules",
                    values = new[]
                    {
                        new{
                        // user_id is the device's own user id: the same value given as id to
                        // CriarPessoa or CriarVisitante.
                        user_id = pessoaId,
                        access_rule_id =accessRulesId
                        }
                    }
                };
                request.AddJsonBody(body);

                // Excecutar a requisição
                var response = client.Execute(request);

                // Verificar a resposta
                if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
                {
                    throw new Exception("Erro ao criar access_rules");
                }

                // Desserializar resposta
                var createObjectResponse = JsonConvert.DeserializeObject<CreateObjectResponse>(response.Content);

                if (createObjectResponse?.ids == null || createObjectResponse.ids.Length == 0)
                {
                    throw new Exception("API não retornou o ID do access_rule");
                }
                // Retornar o ID
                return createObjectResponse.ids[0];
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }

        /// <summary>
        /// Links a portal to an access rule and returns the link's id. A single catch wraps every
        /// failure in one message, including the status and id checks inside the try.
        /// </summary>
        public long CriarPortalAccesRules(long portalId, long accessRulesId)
        {
            try
            {
                var client = new RestClient(_uri);

                // Montar a requisição
                var request = new RestRequest("create_objects.fcgi", Method.Post);
                request.Resource = "create_objects.fcgi?session=" + _session;
                request.AddHeader("Content-Type", "application/json");

                // The body is passed inline instead of through a local variable. It serializes the
                // same way as the others.
                request.AddJsonBody(new
                {
                    @object = "portal_access_rules",
                    values = new[]
                    {
                new
                {
                    portal_id = portalId,
                    access_rule_id = accessRulesId
                }
            }
                });

                var response = client.Execute(request);

                if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
                {
                    throw new Exception("Erro ao criar portal_access_rules");
                }

                var json = JsonConvert.DeserializeObject<CreateObjectResponse>(response.Content);
                if (json?.ids == null || json.ids.Length == 0)
                {
                    throw new Exception("API não retornou o ID");
                }
                // The length check above guarantees an element, so this returns ids[0].
                return json.ids.FirstOrDefault();

            }
            catch (Exception ex)
            {
                // Network, HTTP and JSON errors are not told apart here. The specific cause stays
                // in InnerException.
                throw new Exception("Erro ao criar PortalAccessRules", ex);
            }
        }
        /// <summary>
        /// Links a group to an access rule through group_access_rules and returns the link id. It
        /// uses the same single-catch error handling as CriarPortalAccesRules.
        /// </summary>
        public long CriarGroupAccesRules(long groupId, long accessRulesId)
        {
            try
            {
                var client = new RestClient(_uri);

                // Montar a requisição
                var request = new RestRequest("create_objects.fcgi", Method.Post);
                request.Resource = "create_objects.fcgi?session=" + _session;
                request.AddHeader("Content-Type", "application/json");

                request.AddJsonBody(new
                {
                    @object = "group_access_rules",
                    values = new[]
                    {
                new
                {
                    group_id = groupId,
                    access_rule_id = accessRulesId
                }
            }
                });

                var response = client.Execute(request);

                if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
                {
                    throw new Exception("Erro ao criar portal_access_rules");
                }

                var json = JsonConvert.DeserializeObject<CreateObjectResponse>(response.Content);
                if (json?.ids == null || json.ids.Length == 0)
                {
                    throw new Exception("API não retornou o ID");
                }
                return json.ids.FirstOrDefault();

            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao criar PortalAccessRules", ex);
            }
        }

        /// <summary>
        /// Adds the user to a fixed group and does not read the reply id.
        /// CadastrarNoUserGroupComUserEGroupId does the same with the group passed in and returns
        /// the link id.
        /// </summary>
        public void CadastrarNoUserGroup(long userId)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("create_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");

                // Criando o corpo da requisição
                var body = new
                {
                    @object = "user_groups",
                    values = new[]
                    {
                        new
                        {
                          // group_id is always the literal 1, whatever groups exist on the device.
                          user_id=userId,
                          group_id=1
                        }
                    }
                };
                request.AddJsonBody(body);
                request.Resource = "create_objects.fcgi?session=" + _session;
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }

        /// <summary>
        /// Adds a user to a given group and returns the link id. The parameters come group first,
        /// then user, while the body lists user_id first, so swapped arguments still compile.
        /// </summary>
        public long CadastrarNoUserGroupComUserEGroupId(long groupId, long userId)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("create_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");

                // Criando o corpo da requisição
                var body = new
                {
                    @object = "user_groups",
                    values = new[]
                    {
                        new
                        {
                          user_id=userId,
                          group_id=groupId
                        }
                    }
                };
                request.AddJsonBody(body);
                request.Resource = "create_objects.fcgi?session=" + _session;
                var response = client.Execute(request);

                // The body must be present, because the link id is read from it.
                if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
                {
                    throw new Exception("Erro ao criar user_groups");
                }

                // Desserializar resposta
                var createObjectResponse = JsonConvert.DeserializeObject<CreateObjectResponse>(response.Content);

                if (createObjectResponse?.ids == null || createObjectResponse.ids.Length == 0)
                {
                    throw new Exception("API não retornou o ID");
                }
                // Retornar o ID
                return createObjectResponse.ids.FirstOrDefault();
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }

        /// <summary>
        /// Creates a user whose id is chosen by the caller rather than by the device. That same id
        /// can then be used for images, cards, groups and access rules without reading a reply. A
        /// duplicate id fails with whatever status the device returns.
        /// </summary>
        public void CriarPessoa(long userId, string userName, string userRegistration)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("create_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");

                var body = new
                {
                    @object = "users",
                    values = new[]
                    {
                        new
                        {
                            // Sent as the object's own id, which is why no id is read back from
                            // the reply.
                            id = userId,
                            name = userName,
                            registration = userRegistration
                        }
                    }
                };

                request.AddJsonBody(body);
                request.Resource = "create_objects.fcgi?session=" + _session;
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        // Método para criar um objeto de Visitante
        public void CriarVisitante(long userId, string userName, string userRegistration, int? user_type_id)
        {
            // Same request as CriarPessoa plus user_type_id. ObterVisitante and DeletarVisitante
            // both put user_type_id 1 in their where clause, so only users created with that value
            // match them.
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("create_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");

                var body = new
                {
                    @object = "users",
                    values = new[]
                    {
                        new
                        {
                            id = userId,
                            name = userName,
                            registration = userRegistration,
                            user_type_id = user_type_id
                        }
                    }
                };

                request.AddJsonBody(body);
                request.Resource = "create_objects.fcgi?session=" + _session;
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }

        /// <summary>
        /// Uploads raw image bytes for a user and returns whether the device accepted them. All
        /// parameters travel in the query string: userId 42, timestamp 5 and match 1 give
        /// ...user_set_image.fcgi?user_id=42&amp;timestamp=5&amp;match=1&amp;session=.... A failed
        /// status returns false instead of throwing. Exceptions raised while building or sending
        /// are still wrapped by the catches.
        /// </summary>
        public bool CriarImagemUsuario(long userId, long timestamp, int match, byte[] imageBytes)
        {
            try
            {
                // Cria um RestRequest
                string urlApi = $"{_uri}user_set_image.fcgi?user_id={userId}&timestamp={timestamp}&match={match}&session={_session}";
                RestClient client = new RestClient(urlApi);
                var request = new RestRequest(urlApi, Method.Post);
                request.AddHeader("Content-Type", "application/octet-stream");
                // The bytes go into the body unchanged, typed as application/octet-stream. Nothing
                // here checks that they form an image; EnviarImagem posts bytes to user_test_image
                // for that kind of check.
                request.AddBody(imageBytes, "application/octet-stream");

                // Envia a requisição e obtém a resposta
                var response = client.Execute(request);

                // Only the status decides the result. The reply body is not read.
                return response.IsSuccessful;
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Adds a card with the given value for a user. The value is an unsigned 64-bit number and
        /// can exceed long.MaxValue, which is why it is ulong rather than long.
        /// </summary>
        public void CriarCartao(long userId, ulong value)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("create_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");

                // One card per call, linked by user_id to a user that must already exist.
                var body = new
                {
                    @object = "cards",
                    values = new[] { new { user_id = userId, value = value, secret = "" } }
                };

                request.AddJsonBody(body);
                request.Resource = "create_objects.fcgi?session=" + _session;
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }

        /// <summary>
        /// Loads every group with id and name from load_objects, asking for order by name, offset 0
        /// and all = true, and returns the parsed ResultList.
        /// </summary>
        public ResultList ObterGroups()
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    type = "LEFT",
                    @object = "groups",
                    fields = new[] { "id", "name" },
                    match = new object[] { },
                    order = new[] { "name" },
                    offset = 0,
                    all = true
                };

                request.AddJsonBody(body);
                // Fazendo a requisição
                request.Resource = "load_objects.fcgi?session=" + _session;
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                // An empty body gives null, which is returned as it is.
                var content = JsonConvert.DeserializeObject<ResultList>(response.Content);

                return content;
            }
            catch (HttpRequestException e)
            {
                throw new Exception("Erro de comunicação com o servidor.", e);
            }
            catch (WebException e)
            {
                throw new Exception("Erro de rede ao conectar com o servidor.", e);
            }
            catch (JsonException e)
            {
                throw new Exception("Erro ao processar o JSON retornado.", e);
            }
            catch (Exception e)
            {
                throw new Exception("Erro inesperado ao obter grupos.", e);
            }
        }

        /// <summary>
        /// Asks load_objects for COUNT(*) over users, with a where entry on groups.id and grouping
        /// by users.id, and returns the Users list of UsersCountResponse. What each CountResult
        /// holds depends on that DTO and on the device's reply.
        /// </summary>
        public List<CountResult> ContarUsuariosPorGrupo(long groupId)
        {
            try
            {
                var client = new RestClient(_uri);
                // Montando a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    type = "LEFT",
                    @object = "users",
                    fields = new[] { "COUNT(*)" },
                    group = new[] {
                        new
                        {
                            table = "users",
                            column = "id"
                        }
                    },
                    where = new[] {
                        new
                        {
                            // Array-form where entry: table and column name the field, values
                            // holds the id, and extra is sent verbatim as the text ") AND (". The
                            // same shape appears in every joined query in this class.
                            table = "groups",
                            column = "id",
                            values = groupId,
                            extra = ") AND ("
                        }
                    },
                    order = new[] { "name" },
                    offset = 0
                };

                request.AddJsonBody(body);
                // Fazendo a requisição
                request.Resource = "load_objects.fcgi?session=" + _session;
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                // The counting reply has a different shape from ResultList, so it is read into
                // UsersCountResponse.
                var result = JsonConvert.DeserializeObject<UsersCountResponse>(response.Content);
                return result?.Users;
            }
            catch (HttpRequestException ex)
            {
                throw new Exception("Erro de comunicação com o servidor.", ex);
            }
            catch (WebException ex)
            {
                throw new Exception("Erro de rede ao conectar com o servidor.", ex);
            }
            catch (JsonException ex)
            {
                throw new Exception("Erro ao processar o JSON retornado.", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Erro inesperado ao contar usuários por grupo.", ex);
            }
        }
        /// <summary>
        /// Loads the users matched by a where entry on groups.id, with the listed user fields and
        /// order by name, and returns them as a new List. ObterUsersDisponivel does the opposite
        /// selection from a list of ids.
        /// </summary>
        public List<User> ObterUsersVinculados(long groupId)
        {
            try
            {
                var client = new RestClient(_uri);
                // Montando a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    type = "LEFT",
                    @object = "users",
                    fields = new[] { "id", "name", "registration", "password", "salt", "begin_time", "end_time", "user_type_id", "last_access" },
                    group = new[] {
                        new
                        {
                            table = "users",
                            column = "id"
                        }
                    },
                    where = new[] {
                        new
                        {
                            table = "groups",
                            column = "id",
                            values = groupId,
                            extra = ") AND ("
                        }
                    },
                    order = new[] { "name" },
                    offset = 0
                };

                request.AddJsonBody(body);
                request.AddJsonBody(body);
                // Fazendo a requisição
                request.Resource = "load_objects.fcgi?session=" + _session;
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                var result = JsonConvert.DeserializeObject<ResultList>(response.Content);
                // ToList copies the parsed users, so changes to the returned list do not touch the
                // ResultList.
                return result?.users.ToList();
            }
            catch (HttpRequestException ex)
            {
                throw new Exception("Erro de comunicação com o servidor.", ex);
            }
            catch (WebException ex)
            {
                throw new Exception("Erro de rede ao conectar com o servidor.", ex);
            }
            catch (JsonException ex)
            {
                throw new Exception("Erro ao processar o JSON retornado.", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Erro inesperado ao contar usuários por grupo.", ex);
            }

        }
        /// <summary>
        /// Loads all users with the same field list and grouping, but with no where clause. match
        /// is sent as an empty array.
        /// </summary>
        public List<User> ObterUsers()
        {
            try
            {
                var client = new RestClient(_uri);
                // Montando a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    type = "LEFT",
                    @object = "users",
                    fields = new[] { "id", "name", "registration", "password", "salt", "begin_time", "end_time", "user_type_id", "last_access" },
                    group = new[] {
                        new
                        {
                            table = "users",
                            column = "id"
                        }
                    },
                    order = new[] { "name" },
                    match = new object[] { },
                    offset = 0
                };

                request.AddJsonBody(body);
                request.AddJsonBody(body);
                // Fazendo a requisição
                request.Resource = "load_objects.fcgi?session=" + _session;
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                var result = JsonConvert.DeserializeObject<ResultList>(response.Content);
                return result?.users.ToList();
            }
            catch (HttpRequestException ex)
            {
                throw new Exception("Erro de comunicação com o servidor.", ex);
            }
            catch (WebException ex)
            {
                throw new Exception("Erro de rede ao conectar com o servidor.", ex);
            }
            catch (JsonException ex)
            {
                throw new Exception("Erro ao processar o JSON retornado.", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Erro inesperado ao contar usuários por grupo.", ex);
            }

        }
        /// <summary>
        /// Loads the users whose id is not in usuarioId, using the NOT IN modifier. Example: [3, 7]
        /// is sent as "values":[3,7], and every other user comes back. A null list throws
        /// ArgumentNullException at ToArray, which the last catch wraps.
        /// </summary>
        public List<User> ObterUsersDisponivel(List<long> usuarioId)
        {
            try
            {
                var client = new RestClient(_uri);
                // Montando a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    type = "LEFT",
                    @object = "users",
                    fields = new[] { "id", "name", "registration", "password", "salt", "begin_time", "end_time", "user_type_id", "last_access" },
                    group = new[] {
                        new
                        {
                            table = "users",
                            column = "id"
                        }
                    },
                    where = new[] {
                        new
                        {
                            // The filter is on users.id itself, not on a joined table as in
                            // ObterUsersVinculados.
                            table = "users",
                            column = "id",
                            values = usuarioId.ToArray(),
                            modifier ="NOT IN",
                            extra = ") AND ("
                        }
                    },
                    order = new[] { "name" },
                    offset = 0
                };

                request.AddJsonBody(body);
                // Fazendo a requisição
                request.Resource = "load_objects.fcgi?session=" + _session;
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                var result = JsonConvert.DeserializeObject<ResultList>(response.Content);
                return result?.users.ToList();
            }
            catch (HttpRequestException ex)
            {
                throw new Exception("Erro de comunicação com o servidor.", ex);
            }
            catch (WebException ex)
            {
                throw new Exception("Erro de rede ao conectar com o servidor.", ex);
            }
            catch (JsonException ex)
            {
                throw new Exception("Erro ao processar o JSON retornado.", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Erro inesperado ao contar usuários por grupo.", ex);
            }

        }
        /// <summary>
        /// Time zones whose id is not in timeZoneIds, built the same way as ObterUsersDisponivel.
        /// It returns the parsed timesZones list itself, not a copy.
        /// </summary>
        public List<TimesZones> ObterTimeZonesDisponiveisPorTimeZone(List<long> timeZoneIds)
        {
            try
            {
                var client = new RestClient(_uri);
                // Montando a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    type = "LEFT",
                    @object = "time_zones",
                    fields = new[] { "id","name"},
                    group = new[] {
                        new
                        {
                            table = "time_zones",
                            column = "id"
                        }
                    },
                    where = new[] {
                        new
                        {
                            table = "time_zones",
                            column = "id",
                            values = timeZoneIds.ToArray(),
                            modifier ="NOT IN",
                            extra = ") AND ("
                        }
                    },
                    order = new[] { "name" },
                    offset = 0
                };

                request.AddJsonBody(body);
                // Fazendo a requisição
                request.Resource = "load_objects.fcgi?session=" + _session;
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                var result = JsonConvert.DeserializeObject<ResultList>(response.Content);
                // Null when the reply parses to null. A reply without time zones gives whatever
                // ResultList leaves in timesZones.
                return result?.timesZones;
            }
            catch (HttpRequestException ex)
            {
                throw new Exception("Erro de comunicação com o servidor.", ex);
            }
            catch (WebException ex)
            {
                throw new Exception("Erro de rede ao conectar com o servidor.", ex);
            }
            catch (JsonException ex)
            {
                throw new Exception("Erro ao processar o JSON retornado.", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Erro inesperado ao contar time_zones por grupo.", ex);
            }

        }
        /// <summary>
        /// COUNT(*) over time_zones, filtered through groups.id and grouped by time_zones.id, read
        /// into TimeZonesCountResponse.
        /// </summary>
        public List<CountResult> ContarTimeZonesPorGrupo(long groupId)
        {
            try
            {
                var client = new RestClient(_uri);
                // Montando a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    type = "LEFT",
                    @object = "time_zones",
                    fields = new[] { "COUNT(*)" },
                    group = new[] {
                        new
                        {
                            table = "time_zones",
                            column = "id"
                        }
                    },
                    where = new[] {
                        new
                        {
                            table = "groups",
                            column = "id",
                            values = groupId,
                            extra = ") AND ("
                        }
                    },
                    order = new[] { "name" },
                    offset = 0
                };

                request.AddJsonBody(body);
                // Fazendo a requisição
                request.Resource = "load_objects.fcgi?session=" + _session;
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                // Parsed into TimeZonesCountResponse rather than ResultList, because the counting
                // reply has its own shape.
                var result = JsonConvert.DeserializeObject<TimeZonesCountResponse>(response.Content);
                return result?.TimeZones;
            }
            catch (HttpRequestException ex)
            {
                throw new Exception("Erro de comunicação com o servidor.", ex);
            }
            catch (WebException ex)
            {
                throw new Exception("Erro de rede ao conectar com o servidor.", ex);
            }
            catch (JsonException ex)
            {
                throw new Exception("Erro ao processar o JSON retornado.", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Erro inesperado ao contar time_zones por grupo.", ex);
            }
        }
        /// <summary>
        /// Time zones reached through groups.id, with only id and name requested.
        /// </summary>
        public List<TimesZones> ObterTimeZonesPorGrupoVinculados(long groupId)
        {
            try
            {
                var client = new RestClient(_uri);
                // Montando a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    type = "LEFT",
                    @object = "time_zones",
                    fields = new[] { "id", "name" },
                    group = new[] {
                        new
                        {
                            table = "time_zones",
                            column = "id"
                        }
                    },
                    where = new[] {
                        new
                        {
                            table = "groups",
                            column = "id",
                            values = groupId,
                            extra = ") AND ("
                        }
                    },
                    order = new[] { "name" },
                    offset = 0
                };

                request.AddJsonBody(body);
                // Fazendo a requisição
                request.Resource = "load_objects.fcgi?session=" + _session;
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                var result = JsonConvert.DeserializeObject<ResultList>(response.Content);
                return result?.timesZones;
            }
            catch (HttpRequestException ex)
            {
                throw new Exception("Erro de comunicação com o servidor.", ex);
            }
            catch (WebException ex)
            {
                throw new Exception("Erro de rede ao conectar com o servidor.", ex);
            }
            catch (JsonException ex)
            {
                throw new Exception("Erro ao processar o JSON retornado.", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Erro inesperado ao contar time_zones por grupo.", ex);
            }
        }

        // Método para obter um objeto de pessoa pelo ID
        public ResultList ObterUsuario(long usuarioId)
        {
            // Loads one user by id through Send with a hand-built JSON body. Example: usuarioId 42
            // gives {"object":"users","where":{"users":{"id":[42]}}}. The id is a long, so
            // concatenating it cannot break the JSON.
            try
            {
                // Montando a URL
                var url = new Uri(_uri, "load_objects").ToString();

                //Montando o corpo da requisição
                var body = "{\"object\":\"users\",\"where\":{\"users\":{\"id\":[" + usuarioId.ToString() + "]}}}";

                var response = this.Send<ResultList>(url, body, _session);
                return response;
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Same as ObterUsuario with user_type_id 1 added to the where object. Example: visitanteId
        /// 8 gives {"object":"users","where":{"users":{"id":[8], "user_type_id": 1}}}.
        /// </summary>
        public ResultList ObterVisitante(long visitanteId)
        {
            try
            {
                // Montando a URL
                var url = new Uri(_uri, "load_objects").ToString();

                //Montando o corpo da requisição
                var body = "{\"object\":\"users\",\"where\":{\"users\":{\"id\":[" + visitanteId.ToString() + "], \"user_type_id\": 1}}}";

                var response = this.Send<ResultList>(url, body, _session);
                return response;
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }

        /// <summary>
        /// Returns the first time zone whose name equals nome, or null when none matches. With
        /// duplicate names, which one comes first depends on the device's reply.
        /// </summary>
        public TimesZones ObterTimeZonesPorNome(string nome)
        {
            try
            {
                // A null, empty or whitespace-only name returns null without sending a request.
                if (string.IsNullOrWhiteSpace(nome))
                    return null;

                // Inicializando o cliente REST
                var client = new RestClient(_uri);

                // Criando a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");

                var body = new
                {
                    @object = "time_zones",
                    where = new
                    {
                        time_zones = new
                        {
                            name = nome
                        }
                    }
                };

                request.AddJsonBody(body);
                request.Resource = "load_objects.fcgi?session=" + _session;

                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                var content = JsonConvert.DeserializeObject<ResultList>(response.Content);
                return content?.timesZones?.FirstOrDefault();
            }
            catch (HttpRequestException e)
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e)
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Time zone by id through the keyed where form, {"time_zones":{"id":...}}. Returns the
        /// first match, or null.
        /// </summary>
        public TimesZones ObterTimeZonesPorId(long id)
        {
            try
            {
                // Inicializando o cliente REST
                var client = new RestClient(_uri);

                // Criando a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");

                var body = new
                {
                    @object = "time_zones",
                    where = new
                    {
                        time_zones = new
                        {
                            id = id
                        }
                    }
                };

                request.AddJsonBody(body);
                request.Resource = "load_objects.fcgi?session=" + _session;

                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                var content = JsonConvert.DeserializeObject<ResultList>(response.Content);
                return content?.timesZones?.FirstOrDefault();
            }
            catch (HttpRequestException e)
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e)
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Time zone reached through a where entry on users.id. Only the first row is returned even
        /// when several match; the body asks for order by name.
        /// </summary>
        public TimesZones ObterTimeZonesPorPessoa(long pessoaId)
        {
            try
            { 
                // Inicializando o cliente REST
                var client = new RestClient(_uri);
                // Criando a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");

                var body = new
                {
                    @object = "time_zones",
                    type = "LEFT",
                    fields = new[] { "id", "name" },
                    offset = 0,
                    order = new string[]
                    {
                        "name"
                    },
                    where = new[]
                    {
                        new {
                            // Filters through the joined users table, so pessoaId is a user id,
                            // not a time zone id.
                            table = "users",
                            column = "id",
                            values = pessoaId,  
                            extra = ") AND ("
                        }
                    }
                };
                request.AddJsonBody(body);
                request.Resource = "load_objects.fcgi?session=" + _session;

                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                var content = JsonConvert.DeserializeObject<ResultList>(response.Content);
                return content?.timesZones?.FirstOrDefault();
            }
            catch (HttpRequestException e)
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e)
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// All time zones, grouped by id and ordered by name. The empty where array means no
        /// filter.
        /// </summary>
        public List<TimesZones> ObterTimeZone()
        {
            try
            {
                var client = new RestClient(_uri);
                // Montando a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    type = "LEFT",
                    @object = "time_zones",
                    fields = new[] { "id", "name" },
                    group = new[] {
                        new
                        {
                            table = "time_zones",
                            column = "id"
                        }
                    },
                    where = new object[] { },
                    order = new[] { "name" },
                    offset = 0
                };

                request.AddJsonBody(body);
                // Fazendo a requisição
                request.Resource = "load_objects.fcgi?session=" + _session;
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                var content = JsonConvert.DeserializeObject<ResultList>(response.Content);
                return content?.timesZones;
            }
            catch (HttpRequestException ex)
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", ex);
            }
            catch (WebException ex)
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", ex);
            }
            catch (JsonException ex)
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", ex);
            }


        }
        /// <summary>
        /// Cards reached through users.id, with id, user_id and value requested. limit 10 and all
        /// true are both sent as written.
        /// </summary>
        public List<Cards> ObterCartao(long pessoaId)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");

                var body = new
                {
                    type = "LEFT",
                    @object = "cards",
                    fields = new[] { "id", "user_id", "value" },
                    where = new[] {
                        new {
                            table = "users",
                            column = "id",
                            values = pessoaId,
                            extra = ") AND ("
                        }
                    },
                    order = new[]
                    {
                        "id"
                    },
                    offset = 0,
                    limit = 10,
                    all = true
                };
                request.AddJsonBody(body);
                request.Resource = "load_objects.fcgi?session=" + _session;

                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                var content = JsonConvert.DeserializeObject<ResultList>(response.Content);
                // ToList copies the parsed cards into a new list.
                return content?.cards.ToList();
            }
            catch (HttpRequestException ex)
            {
                throw new Exception("Erro de comunicação com o servidor.", ex);
            }
            catch (WebException ex)
            {
                throw new Exception("Erro de rede ao conectar com o servidor.", ex);
            }
            catch (JsonException ex)
            {
                throw new Exception("Erro ao processar o JSON retornado.", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Erro inesperado ao contar usuários por grupo.", ex);
            }
        }
        /// <summary>
        /// Rows of access_rule_time_zones for one access rule, using the keyed where form
        /// {"access_rule_time_zones":{"access_rule_id":...}}. The parsed list is returned as it is.
        /// </summary>
        public List<AcessRulesTimeZones> ObterAccessRulesTimeZones(long access_rules_id)
        {
            try
            {
                var client = new RestClient(_uri);
                // Criar a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    @object = "access_rule_time_zones",
                    where = new
                    {
                        access_rule_time_zones = new
                        {
                            access_rule_id=access_rules_id
                        }
                    }
                };

                request.AddJsonBody(body);
                // Executar a requisição
                request.Resource = "load_objects.fcgi?session=" + _session;

                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                var content = JsonConvert.DeserializeObject<ResultList>(response.Content);
                return content?.access_rule_time_zones;
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Every time zone through Send. An absent timesZones list gives an empty array instead of
        /// null, so callers can iterate without a null check.
        /// </summary>
        public TimesZones[] ObterTodosOsTimeZones()
        {
            try
            {
                string url = _uri?.ToString() + "load_objects";
                string body = "{\"object\":\"time_zones\"}";

                var content = JsonConvert.DeserializeObject<ResultList>(Send(url, body, _session));
                // If the whole reply parses to null, content is null and reading timesZones
                // throws, which ends in the general catch.
                if (content.timesZones == null)
                {
                    return new TimesZones[0];
                }

                return content.timesZones.ToArray();
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// First user_access_rules row whose user_id equals id, or null. A user linked to several
        /// rules yields only the first.
        /// </summary>
        public UserAccessRules ObterUserAccessRulesPorId(long id)
        {
            try
            {
                var client = new RestClient(_uri);
                // Criar a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    @object = "user_access_rules",
                    where = new
                    {
                        user_access_rules = new
                        {
                            user_id=id
                        }
                    }
                };

                request.AddJsonBody(body);
                // Executar a requisição
                request.Resource = "load_objects.fcgi?session=" + _session;

                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                var content = JsonConvert.DeserializeObject<ResultList>(response.Content);
                return content?.user_access_rules?.FirstOrDefault();
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Access rule by its own id through the keyed where form; null when none matches.
        /// </summary>
        public AccessRules ObterAccessRulesPorId(long access_rules_id)
        {
            try
            {
                var client = new RestClient(_uri);
                // Criar a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    @object = "access_rules",
                    where = new
                    {
                        access_rules = new
                        {
                            id=access_rules_id
                        }
                    }
                };

                request.AddJsonBody(body);
                // Executar a requisição
                request.Resource = "load_objects.fcgi?session=" + _session;

                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                var content = JsonConvert.DeserializeObject<ResultList>(response.Content);
                return content?.access_rules?.FirstOrDefault();
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }

        /// <summary>
        /// First access rule reached through groups.id. The link is the one CriarGroupAccesRules
        /// makes.
        /// </summary>
        public AccessRules ObterAccessRulesPorGroupId(long groupId)
        {
            try
            {
                // Montando a url
                var client = new RestClient(_uri);
                // Montando a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    type = "LEFT",
                    @object = "access_rules",
                    fields = new[] { "id", "name", "type", "priority" },
                    offset = 0,
                    order = new[] { "name" },
                    where = new[] {
                        new
                        {
                            table = "groups",
                            column = "id",
                            values = groupId,
                            extra = ") AND ("
                        }
                    }
                };
                request.AddJsonBody(body);
                // Executar a requisição
                request.Resource = "load_objects.fcgi?session=" + _session;

                var response = client.Execute(request);
                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                var content = JsonConvert.DeserializeObject<ResultList>(response.Content);
                return content?.access_rules?.FirstOrDefault();
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// First access rule reached through users.id. There is no try and no status check: a
        /// failed request yields whatever Content holds, and parser exceptions reach the caller
        /// unwrapped.
        /// </summary>
        public AccessRules ObterAccesRulesPessoa(long pessoaId)
        {
            // Montando a url
            var client = new RestClient(_uri);

            // Montando a requisição
            var request = new RestRequest("load_objects.fcgi", Method.Post);
            // Setting Resource before adding the body is fine, because RestSharp reads both only
            // when Execute runs.
            request.Resource = "load_objects.fcgi?session=" + _session;
            request.AddJsonBody(new
            {
                @object = "access_rules",
                type = "LEFT",
                fields = new[] { "id", "name", "type", "priority" },
                where = new[] {
                    new
                    {
                        table = "users",
                        column = "id",
                        values = pessoaId,
                        extra = ") AND ("
                    }
                },
                order = new[] { "name" },
                offset = 0
            });

            // Executar a requisição
            var response = client.Execute(request);

            // Both a null parse result and a missing access_rules list lead to a null return.
            var content = JsonConvert.DeserializeObject<ResultList>(response.Content);
            if (content == null)
            {
                return null;
            }
            return content.access_rules == null ? null : content.access_rules.FirstOrDefault();

        }
        /// <summary>
        /// Device by id, with id, name, ip and public_key requested, using a where entry on
        /// devices.id itself.
        /// </summary>
        public Devices ObterDevices(long deviceId)
        {
            try
            {
                var client = new RestClient(_uri);
                // Criar a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    @object = "devices",
                    type = "LEFT",
                    fields = new[] { "id", "name", "ip", "public_key" },
                    where = new[] {
                        new
                        {
                            table = "devices",
                            column = "id",
                            values = deviceId,
                            extra = ") AND ("
                        }
                    },
                    order = new[] { "name" }
                };
                request.AddJsonBody(body);
                // Executar a requisição
                request.Resource = "load_objects.fcgi?session=" + _session;

                var response = client.Execute(request);
                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                var content = JsonConvert.DeserializeObject<ResultList>(response.Content);
                // First device row, or null when the list is empty.
                return content?.devices.FirstOrDefault();

            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// First portal reached through devices.id, grouped by portals.id so each portal appears
        /// once in the result.
        /// </summary>
        public Portals ObterPortalsPorDeviceId(long deviceId)
        {
            try
            {
                var client = new RestClient(_uri);
                // Criar a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    @object = "portals",
                    type = "LEFT",
                    fields = new[] { "id", "name", "area_to_id", "area_from_id" },
                    where = new[] {
                        new
                        {
                            table = "devices",
                            column = "id",
                            values = deviceId,
                            extra = ") AND ("
                        }
                    },
                    order = new[] { "name" },
                    group = new[] {
                        new
                        {
                            table = "portals",
                            column = "id"
                        }
                    },
                    offset = 0
                };
                request.AddJsonBody(body);
                // Executar a requisição
                request.Resource = "load_objects.fcgi?session=" + _session;

                var response = client.Execute(request);
                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                var content = JsonConvert.DeserializeObject<ResultList>(response.Content);
                return content?.portals.FirstOrDefault();

            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Every time span through Send. An absent timeSpans list gives an empty array instead of
        /// null.
        /// </summary>
        public TimeSpan[] ObterTimeSpans()
        {
            try
            {
                string url = _uri?.ToString() + "load_objects";
                string body = "{\"object\":\"time_spans\"}";

                var content = JsonConvert.DeserializeObject<ResultList>(Send(url, body, _session));
                if (content.timeSpans == null)
                {
                    return new TimeSpan[0];
                }

                return content.timeSpans.ToArray();
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// First time span of a time zone, matched on time_zone_id. timeZones must not be null,
        /// because its id is read while the body is built.
        /// </summary>
        public TimeSpan ObterTimeSpansPorTimeZones(TimesZones timeZones)
        {
            try
            {
                var client = new RestClient(_uri);
                // Criar a requisição
                var request = new RestRequest("load_objects.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    @object = "time_spans",
                    where = new
                    {
                        // Only the zone's id is used from the argument.
                        time_spans = new
                        {
                            time_zone_id=timeZones.id
                        }
                    }
                };

                request.AddJsonBody(body);
                // Executar a requisição
                request.Resource = "load_objects.fcgi?session=" + _session;

                var response = client.Execute(request);
                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                var content = JsonConvert.DeserializeObject<ResultList>(response.Content);
                return content?.timeSpans?.FirstOrDefault();
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }

        #region Atualização

        /// <summary>
        /// Overwrites the times and the day and holiday flags of the time span whose id is
        /// horario.id. Neither name nor time_zone_id is sent, so the span keeps its zone.
        /// </summary>
        public void AlterarHorario(TimeSpan horario)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("modify_objects.fcgi", Method.Post);
                // Adicionando o cabeçalho Content-Type
                request.AddHeader("Content-Type", "application/json");

                // Criando o corpo da solicitação
                var body = new
                {
                    @object = "time_spans",  // o tipo de objeto a ser modificado
                    values = new
                    {
                        start = horario.start,
                        end = horario.end,
                        sun = horario.sun,
                        mon = horario.mon,
                        tue = horario.tue,
                        wed = horario.wed,
                        thu = horario.thu,
                        fri = horario.fri,
                        sat = horario.sat,
                        hol1 = horario.hol1,
                        hol2 = horario.hol2,
                        hol3 = horario.hol3
                    },
                    where = new
                    {
                        // The where clause selects one span by id. An unknown id sends a request
                        // that matches no span.
                        time_spans = new
                        {
                            id = horario.id
                        }
                    }
                };

                // Serializando o corpo da solicitação e adicionando-o ao pedido
                request.AddJsonBody(body);
                // Construindo e adicionando a URL com a sessão
                request.Resource = "modify_objects.fcgi?session=" + _session;

                // Executando a solicitação e obtendo a resposta
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }

            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Renames group idGrupo. The where uses the array form with table, column and values, and
        /// fields and order are sent along too.
        /// </summary>
        public void AlterarGrupo(long idGrupo, string Nome)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("modify_objects.fcgi", Method.Post);

                // Adicionando o cabeçalho Content-Type
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    type = "LEFT",
                    @object = "groups",
                    fields = new[] { "id", "name" },
                    where = new[]
                    {
                        new
                        {
                            // There is no extra entry here, unlike in the load queries that use
                            // this shape.
                            table = "groups",
                            column = "id",
                            values = idGrupo

                        }
                    },
                    order = new[] { "name" },
                    values = new
                    {
                        name = Nome
                    }
                };
                // Serializando o corpo da solicitação e adicionando-o ao pedido
                request.AddJsonBody(body);
                request.AddJsonBody(body);
                // Construindo e adicionando a URL com a sessão
                request.Resource = "modify_objects.fcgi?session=" + _session;

                // Executando a solicitação e obtendo a resposta
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }

            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Renames the time zone with the given id through the keyed where form.
        /// </summary>
        public void AlterarTimeZone(string name, long time_zone_id)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("modify_objects.fcgi", Method.Post);

                // Adicionando o cabeçalho Content-Type
                request.AddHeader("Content-Type", "application/json");

                // Criando o corpo da solicitação
                var body = new
                {
                    @object = "time_zones",
                    values = new
                    {
                        name = name
                    },
                    where = new
                    {
                        time_zones = new
                        {
                            id = time_zone_id,
                        }
                    }
                };

                // Serializando o corpo da solicitação e adicionando-o ao pedido
                request.AddJsonBody(body);
                // Construindo e adicionando a URL com a sessão
                request.Resource = "modify_objects.fcgi?session=" + _session;

                // Executando a solicitação e obtendo a resposta
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }

            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Updates a user's name, registration or both. Examples: newName "N" with rgCPF "R" sends
        /// both; newName "" with rgCPF "R" sends only registration; rgCPF null sends only name,
        /// whatever newName holds.
        /// </summary>
        public void AlterarPessoa(string newName, long id, string rgCPF = null)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("modify_objects.fcgi", Method.Post);

                // Adicionando o cabeçalho Content-Type
                request.AddHeader("Content-Type", "application/json");

                // The two branches differ only in values. Each one builds and sends its own
                // request.
                if (rgCPF != null)
                {
                    // Criando o corpo da solicitação
                    // A name given with the document is sent with it; an empty name leaves the name.
                    var body = new
                    {
                        @object = "users",
                        values = string.IsNullOrEmpty(newName) ? (object)new
                        {
                            // The (object) cast gives both arms of the conditional a common type,
                            // because the two anonymous types differ.
                            registration = rgCPF
                        } : new { name = newName, registration = rgCPF },
                        where = new
                        {
                            users = new
                            {
                                id = id
                            }
                        }
                    };

                    // Serializando o corpo da solicitação e adicionando-o ao pedido
                    request.AddJsonBody(body);
                    // Construindo e adicionando a URL com a sessão
                    request.Resource = "modify_objects.fcgi?session=" + _session;

                    // Executando a solicitação e obtendo a resposta
                    var response = client.Execute(request);

                    if (!response.IsSuccessful)
                    {
                        throw new Exception($"Erro ao alterar Pessoa: {response.StatusCode} - {response.ErrorMessage}");
                    }
                }
                else
                {
                    // Criando o corpo da solicitação
                    var body = new
                    {
                        @object = "users",
                        values = new
                        {
                            name = newName
                        },
                        where = new
                        {
                            users = new
                            {
                                id = id
                            }
                        }
                    };

                    // Serializando o corpo da solicitação e adicionando-o ao pedido
                    request.AddJsonBody(body);
                    // Construindo e adicionando a URL com a sessão
                    request.Resource = "modify_objects.fcgi?session=" + _session;

                    // Executando a solicitação e obtendo a resposta
                    var response = client.Execute(request);

                    if (!response.IsSuccessful)
                    {
                        throw new Exception($"Erro ao alterar Pessoa: {response.StatusCode} - {response.ErrorMessage}");
                    }
                }
            }

            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        #endregion

        #region Deletar 
        /// <summary>
        /// Deletes one access rule by id. Its links to users, portals and time zones have their own
        /// delete methods in this class.
        /// </summary>
        public void DeletarAccessRules(long acessRulesId)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("destroy_objects.fcgi", Method.Post);

                // Adicionando o cabeçalho Content-Type
                request.AddHeader("Content-Type", "application/json");

                // Criando o corpo da solicitação
                var body = new
                {
                    @object = "access_rules",
                    where = new
                    {
                        access_rules = new
                        {
                            id=acessRulesId
                        }
                    }
                };

                request.AddJsonBody(body);
                // Construindo e adicionando a URL com a sessão
                request.Resource = "destroy_objects.fcgi?session=" + _session;

                // Executando a solicitação e obtendo a resposta
                var response = client.Execute(request);
                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }

            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Deletes one time span by id. DeletarTimeSpans calls it once per span.
        /// </summary>
        public void DeletarTimeSpansPorHorarioId(long horarioId)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("destroy_objects.fcgi", Method.Post);

                // Adicionando o cabeçalho Content-Type
                request.AddHeader("Content-Type", "application/json");

                // Criando o corpo da solicitação
                var body = new
                {
                    @object = "time_spans",
                    where = new
                    {
                        time_spans = new
                        {
                            id=horarioId
                        }
                    }
                };

                request.AddJsonBody(body);
                // Construindo e adicionando a URL com a sessão
                request.Resource = "destroy_objects.fcgi?session=" + _session;

                // Executando a solicitação e obtendo a resposta
                var response = client.Execute(request);
                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }

            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }

        /// <summary>
        /// Removes a user's stored image. The body carries only user_id.
        /// </summary>
        public void DeletarFotoPessoa(long pessoaId)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("user_destroy_image.fcgi", Method.Post);

                // Adicionando o cabeçalho Content-Type
                request.AddHeader("Content-Type", "application/json");

                // Criando o corpo da solicitação
                var body = new
                {
                    user_id = pessoaId
                };

                request.AddJsonBody(body);
                // Construindo e adicionando a URL com a sessão
                request.Resource = "user_destroy_image.fcgi?session=" + _session;

                // Executando a solicitação e obtendo a resposta
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }

            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Deletes a user by id. Cards, pins, thresholds, the image and group links each have their
        /// own delete method in this class.
        /// </summary>
        public void DeletarPessoa(long pessoaId)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("destroy_objects.fcgi", Method.Post);

                // Adicionando o cabeçalho Content-Type
                request.AddHeader("Content-Type", "application/json");

                // Criando o corpo da solicitação
                var body = new
                {
                    @object = "users",
                    where = new
                    {
                        users = new
                        {
                            id=pessoaId
                        }
                    }
                };

                request.AddJsonBody(body);
                // Construindo e adicionando a URL com a sessão
                request.Resource = "destroy_objects.fcgi?session=" + _session;

                // Executando a solicitação e obtendo a resposta
                var response = client.Execute(request);
                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }

            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Same request as DeletarFotoPessoa, named for visitors.
        /// </summary>
        public void DeletarFotoVisitante(long visitanteId)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("user_destroy_image.fcgi", Method.Post);

                // Adicionando o cabeçalho Content-Type
                request.AddHeader("Content-Type", "application/json");

                // Criando o corpo da solicitação
                var body = new
                {
                    user_id = visitanteId
                };

                request.AddJsonBody(body);
                // Construindo e adicionando a URL com a sessão
                request.Resource = "user_destroy_image.fcgi?session=" + _session;

                // Executando a solicitação e obtendo a resposta
                var response = client.Execute(request);
                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Deletes a user only through a where clause that holds both the id and user_type_id 1.
        /// </summary>
        public void DeletarVisitante(long visitanteId)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("destroy_objects.fcgi", Method.Post);

                // Adicionando o cabeçalho Content-Type
                request.AddHeader("Content-Type", "application/json");

                // Criando o corpo da solicitação
                var body = new
                {
                    @object = "users",
                    where = new
                    {
                        // Both conditions go in one keyed object, so the device receives them
                        // together.
                        users = new
                        {
                            id=visitanteId,
                            user_type_id=1
                        }
                    }
                };

                request.AddJsonBody(body);
                // Construindo e adicionando a URL com a sessão
                request.Resource = "destroy_objects.fcgi?session=" + _session;

                // Executando a solicitação e obtendo a resposta
                var response = client.Execute(request);
                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }

            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Deletes the cards whose user_id equals id, using the array where form with column and
        /// values but no table.
        /// </summary>
        public void DeletarCartaoPorPessoaId(long id)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("destroy_objects.fcgi", Method.Post);

                // Adicionando o cabeçalho Content-Type
                request.AddHeader("Content-Type", "application/json");

                // Criando o corpo da solicitação
                var body = new
                {
                    @object = "cards",
                    where = new[]
                    {
                        new
                        {
                            // The match is on the card's user_id, so every card of that user is
                            // targeted.
                            column = "user_id",
                            values = id
                        }
                    }
                };

                request.AddJsonBody(body);
                // Construindo e adicionando a URL com a sessão
                request.Resource = "destroy_objects.fcgi?session=" + _session;

                // Executando a solicitação e obtendo a resposta
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }

            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Deletes one card by its own id, in the same where form as DeletarCartaoPorPessoaId.
        /// </summary>
        public void DeletarCartao(long id)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("destroy_objects.fcgi", Method.Post);

                // Adicionando o cabeçalho Content-Type
                request.AddHeader("Content-Type", "application/json");

                // Criando o corpo da solicitação
                var body = new
                {
                    @object = "cards",
                    where = new[]
                    {
                        new
                        {
                            column = "id",
                            values = id
                        }
                    }
                };

                request.AddJsonBody(body);
                // Construindo e adicionando a URL com a sessão
                request.Resource = "destroy_objects.fcgi?session=" + _session;

                // Executando a solicitação e obtendo a resposta
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }

            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Removes every access-rule link to one time zone. It loads all access_rule_time_zones
        /// rows through Send, filters them in memory, and deletes each pair with
        /// DeletarAccessRuleTimeZone, one request per row. Example: rows (5,2), (6,2) and (7,3)
        /// with timeZoneId 2 delete (5,2) and (6,2). There is no try and no status check, and a
        /// reply without that list throws here.
        /// </summary>
        public void DeletarHorarioDosUsuarios(long timeZoneId)
        {
            string url = _uri?.ToString() + "load_objects";
            string body = "{\"object\":\"access_rule_time_zones\"}";

            var resposta = Newtonsoft.Json.JsonConvert.DeserializeObject<ResultList>(Send(url, body, _session));
            // ToList builds the list of matches before any delete is sent.
            var retorno = resposta.access_rule_time_zones.Where(x => x.time_zone_id == timeZoneId).ToList();
            foreach (var item in retorno)
            {
                // The private helper does not check the reply, so a failed delete is skipped
                // silently and the loop continues.
                DeletarAccessRuleTimeZone(item.access_rule_id, item.time_zone_id);
            }

        }
        /// <summary>
        /// Deletes a user's pins. The reply is neither checked nor wrapped.
        /// </summary>
        public void DeletarPins(long pessoaId)
        {
            var client = new RestClient(_uri);
            var request = new RestRequest("destroy_objects.fcgi", Method.Post);

            // Construindo e adicionando a URL com a sessão
            request.Resource = "destroy_objects.fcgi?session=" + _session;

            // Criando o corpo da solicitação
            request.AddJsonBody(new
            {
                @object = "pins",
                where = new
                {
                    pins = new
                    {
                        user_id=pessoaId
                    }
                }
            });

            // Executando a solicitação e obtendo a resposta
            var response = client.Execute(request);
        }
        /// <summary>
        /// Two deletes for one user, custom_thresholds first, then pins, on one client. Neither
        /// reply is read, so a failure in the first does not stop the second.
        /// </summary>
        public void DeletarCustomEPins(long pessoaId)
        {
            var client = new RestClient(_uri);
            var request = new RestRequest("destroy_objects.fcgi", Method.Post);

            // Construindo e adicionando a URL com a sessão
            request.Resource = "destroy_objects.fcgi?session=" + _session;

            // Criando o corpo da solicitação
            request.AddJsonBody(new
            {
                @object = "custom_thresholds",
                where = new
                {
                    custom_thresholds = new
                    {
                        user_id=pessoaId
                    }
                }
            });

            // The result is not inspected before the second request.
            var response = client.Execute(request);


            // A fresh request carries the second body and session.
            request = new RestRequest("destroy_objects.fcgi", Method.Post);
            // Construindo e adicionando a URL com a sessão
            request.Resource = "destroy_objects.fcgi?session=" + _session;

            request.AddJsonBody(new
            {
                @object = "pins",
                where = new
                {
                    pins = new
                    {
                        user_id=pessoaId
                    }
                }
            });

            var responsePin = client.Execute(request);
        }
        /// <summary>
        /// Removes one link between an access rule and a time zone, then every custom_thresholds
        /// row and every pin of pessoaId. That makes three unchecked requests on one client, always
        /// sent in this order.
        /// </summary>
        public void DeletarAccessRuleTimeZonePorId(long accessRuleId, long timeZoneId, long pessoaId)
        {
            var client = new RestClient(_uri);
            var request = new RestRequest("destroy_objects.fcgi", Method.Post)
            {
                Resource = "destroy_objects.fcgi?session=" + _session                
            };

            request.AddJsonBody(new
            {
                @object = "access_rule_time_zones",
                where = new
                {
                    access_rule_time_zones = new
                    {
                        access_rule_id = accessRuleId,
                        time_zone_id = timeZoneId
                    }
                }
            });

            // The reply is discarded. The next two requests go out whether or not this one
            // succeeded.
            client.Execute(request);


            // A new request for each object type, each with its own session query.
            request = new RestRequest("destroy_objects.fcgi", Method.Post)
            {
                Resource = "destroy_objects.fcgi?session=" + _session
            };

            request.AddJsonBody(new
            {
                @object = "custom_thresholds",
                where = new
                {
                    custom_thresholds = new
                    {
                        user_id = pessoaId
                    }
                }
            });

            var response = client.Execute(request);


            request = new RestRequest("destroy_objects.fcgi", Method.Post)
            {
                Resource = "destroy_objects.fcgi?session=" + _session,
            };
        
            request.AddJsonBody(new
            {
                @object = "pins",
                where = new
                {
                    pins = new
                    {
                        user_id = pessoaId
                    }
                }
            });

            var responsePin = client.Execute(request);
        }
        /// <summary>
        /// Deletes the time spans of one zone: it loads all spans through Send, keeps those with
        /// this time_zone_id, and deletes each by id. DeletarTimeSpansPorHorarioId throws on a
        /// failed status, so the loop stops at the first failure and later spans remain.
        /// </summary>
        public void DeletarTimeSpans(long timeZoneId)
        {
            // resposta de todos os time spans
            string url = _uri?.ToString() + "load_objects";
            string body = "{\"object\":\"time_spans\"}";

            var resposta = Newtonsoft.Json.JsonConvert.DeserializeObject<ResultList>(Send(url, body, _session));
            // The filter runs locally on the full table. A reply without timeSpans throws here.
            var retorno = resposta.timeSpans.Where(x => x.time_zone_id == timeZoneId).ToList();
            foreach (var item in retorno)
            {
                // One request per span.
                DeletarTimeSpansPorHorarioId(item.id);
            }
        }
        /// <summary>
        /// Deletes a time zone by id without checking the reply. Its spans and access-rule links
        /// are removed by DeletarTimeSpans and DeletarHorarioDosUsuarios, in whatever order the
        /// caller uses.
        /// </summary>
        public void DeletarTimeZone(long timeZoneId)
        {
            var client = new RestClient(_uri);
            var request = new RestRequest("destroy_objects.fcgi", Method.Post);

            // Criando o corpo da solicitação
            request.AddJsonBody(new
            {
                @object = "time_zones",
                where = new
                {
                    time_zones = new
                    {
                        id=timeZoneId
                    }
                }
            });


            // Construindo e adicionando a URL com a sessão
            request.Resource = "destroy_objects.fcgi?session=" + _session;

            // Executando a solicitação e obtendo a resposta
            var response = client.Execute(request);
        }
        /// <summary>
        /// Deletes every user_access_rules row with the given access_rule_id, which detaches all
        /// users from that rule at once.
        /// </summary>
        public void DeletarUserAccessRules(long accessRulesId)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("destroy_objects.fcgi", Method.Post);

                // Adicionando o cabeçalho Content-Type
                request.AddHeader("Content-Type", "application/json");

                // Criando o corpo da solicitação
                var body = new
                {
                    @object = "user_access_rules",
                    where = new
                    {
                        user_access_rules = new
                        {
                            access_rule_id=accessRulesId
                        }
                    }
                };

                request.AddJsonBody(body);
                // Construindo e adicionando a URL com a sessão
                request.Resource = "destroy_objects.fcgi?session=" + _session;

                // Executando a solicitação e obtendo a resposta
                var response = client.Execute(request);
                // Verificar a resposta
                if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
                {
                    // An empty body counts as failure here too, not only a failed status.
                    throw new Exception("Erro ao deletar access_rules");
                }
            }

            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Deletes the user_groups row that matches both group_id and userId, sent as two where
        /// entries.
        /// </summary>
        public void DeletarUserGroup(long groupId, long userId)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("destroy_objects.fcgi", Method.Post);

                // Adicionando o cabeçalho Content-Type
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    @object = "user_groups",
                    where = new[]
                    {
                        new
                        {
                            // Each entry names table, column and value; together they select a
                            // single membership.
                            table = "user_groups",
                            column = "group_id",
                            values = groupId
                        },
                        new
                        {
                            table = "user_groups",
                            column = "user_id",
                            values = userId
                        }
                    }

                };

                request.AddJsonBody(body);
                // Construindo e adicionando a URL com a sessão
                request.Resource = "destroy_objects.fcgi?session=" + _session;

                // Executando a solicitação e obtendo a resposta
                var response = client.Execute(request);
                // Verificar a resposta
                if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
                {
                    throw new Exception("Erro ao deletar access_rules");
                }
            }

            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Deletes a group by id through the array where form.
        /// </summary>
        public void DeletarGroup(long groupId)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("destroy_objects.fcgi", Method.Post);

                // Adicionando o cabeçalho Content-Type
                request.AddHeader("Content-Type", "application/json");

                // Criando o corpo da solicitação
                var body = new
                {
                    @object = "groups",
                    where = new[]
                    {
                        new
                        {
                            table = "groups",
                            column = "id",
                            values = groupId
                        }
                    }

                };

                request.AddJsonBody(body);
                // Construindo e adicionando a URL com a sessão
                request.Resource = "destroy_objects.fcgi?session=" + _session;

                // Executando a solicitação e obtendo a resposta
                var response = client.Execute(request);
                // Verificar a resposta
                if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
                {
                    throw new Exception("Erro ao deletar access_rules");
                }
            }

            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Deletes every time zone link of an access rule.
        /// </summary>
        public void DeletarAccessRulesTimeZones(long accessRuleId)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("destroy_objects.fcgi", Method.Post);

                // Adicionando o cabeçalho Content-Type
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    @object = "access_rule_time_zones",
                    where = new
                    {
                        access_rule_time_zones = new
                        {
                            access_rule_id=accessRuleId
                        }
                    }
                };

                request.AddJsonBody(body);
                // Construindo e adicionando a URL com a sessão
                request.Resource = "destroy_objects.fcgi?session=" + _session;

                // Executando a solicitação e obtendo a resposta
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }

            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Deletes one link between a rule and a time zone, described by two array-form where
        /// entries.
        /// </summary>
        public void DeletarAccessRulesTimeZonesPorAcessRulesETimezone(long accessRuleId, long timeZoneId)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("destroy_objects.fcgi", Method.Post);

                // Adicionando o cabeçalho Content-Type
                request.AddHeader("Content-Type", "application/json");
                var body = new
                {
                    @object = "access_rule_time_zones",
                    where = new object[]
                    {
                        new
                        {
                            // Typed object[] so that entries of different anonymous shapes could
                            // sit in the same array.
                            table = "access_rule_time_zones",
                            column = "access_rule_id",
                            values = accessRuleId
                        },
                        new
                        {
                            table = "access_rule_time_zones",
                            column = "time_zone_id",
                            values = timeZoneId
                        }
                    }

                };

                request.AddJsonBody(body);
                // Construindo e adicionando a URL com a sessão
                request.Resource = "destroy_objects.fcgi?session=" + _session;

                // Executando a solicitação e obtendo a resposta
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Error during request: {response.StatusCode} - {response.ErrorMessage}");
                }
            }

            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Removes every portal_access_rules row of an access rule. A single catch wraps all
        /// failures.
        /// </summary>
        public void DeletarPortalAccesRules(long accessRulesId)
        {
            try
            {
                var client = new RestClient(_uri);

                // Montar a requisição
                var request = new RestRequest("destroy_objects.fcgi", Method.Post);
                request.Resource = "destroy_objects.fcgi?session=" + _session;
                request.AddHeader("Content-Type", "application/json");

                // Montar o corpo da requisição
                var body = new
                {
                    @object = "portal_access_rules",
                    where = new
                    {
                        portal_access_rules = new
                        {
                            access_rule_id = accessRulesId
                        }
                    }
                };

                request.AddJsonBody(body);

                // Excecutar a requisição
                var response = client.Execute(request);

                // Verificar a resposta
                if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
                {
                    throw new Exception("Erro ao criar portal_access_rules");
                }

                // Desserializar resposta
                var createObjectResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<CreateObjectResponse>(response.Content);
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao criar PortalAccessRules", ex);
            }
        }
        /// <summary>
        /// Helper for DeletarHorarioDosUsuarios: deletes one link, matched on both ids in the keyed
        /// where form. The reply is not checked.
        /// </summary>
        private void DeletarAccessRuleTimeZone(long accessRuleId, long timeZoneId)
        {
            var client = new RestClient(_uri);
            var request = new RestRequest("destroy_objects.fcgi", Method.Post);

            // Criando o corpo da solicitação
            request.AddJsonBody(new
            {
                @object = "access_rule_time_zones",
                where = new
                {
                    access_rule_time_zones = new
                    {
                        access_rule_id=accessRuleId,
                        time_zone_id=timeZoneId
                    }
                }
            });


            // Construindo e adicionando a URL com a sessão
            request.Resource = "destroy_objects.fcgi?session=" + _session;

            // Executando a solicitação e obtendo a resposta
            var response = client.Execute(request);
        }
        #endregion

        #region uhf
        /// <summary>
        /// Asks get_configuration for the identification_bits module and returns the first element
        /// of an ids array, parsed as CreateObjectResponse. A reply without ids throws, and every
        /// failure is wrapped as "Erro ao buscar UHF.".
        /// </summary>
        public long ObterUhf()
        {
            try
            {
                var client = new RestClient(_uri);
                // Montar a requisição
                var request = new RestRequest("get_configuration.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");

                // Montar o corpo da requisição
                var body = new
                {
                    module = new[]
                    {
                        "identification_bits"
                    }
                };
                request.AddJsonBody(body);
                // Executar a requisição
                request.Resource = "get_configuration.fcgi?session=" + _session;

                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                // The configuration reply is read through the same DTO as the create calls, so
                // only an ids member is picked up.
                var createObjectResponse = JsonConvert.DeserializeObject<CreateObjectResponse>(response.Content);
                if (createObjectResponse?.ids == null || createObjectResponse.ids.Length == 0)
                {
                    throw new Exception("API não retornou o ID");
                }
                return createObjectResponse.ids.FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao buscar UHF.", ex);
            }
        }
        #endregion
        #region Operacional

        /// <summary>
        /// Asks system_information for device_id and returns DeviceResponse.DeviceId. Returns null
        /// when the body parses to null.
        /// </summary>
        public long? InformacaoDoSistema()
        {
            try
            {
                var client = new RestClient(_uri);
                // Montar a requisição
                var request = new RestRequest("system_information.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");

                // Montar o corpo da requisição
                var body = new
                {
                    show = new[]
                    {
                        "device_id"
                    }
                };
                request.AddJsonBody(body);
                // Executar a requisição
                request.Resource = "system_information.fcgi?session=" + _session;

                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    throw new Exception($"Erro: {response.StatusCode} - {response.ErrorMessage}");
                }

                // The specific catches used elsewhere are absent here; all failures become "Erro
                // ao buscar Device.".
                var createObjectResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceResponse>(response.Content);

                return createObjectResponse?.DeviceId;

            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao buscar Device.", ex);
            }
        }
        /// <summary>
        /// Checks a given token, not necessarily _session, by calling session_is_valid with it as a
        /// query parameter. It never throws: a failed status, a transport error, or a reply that
        /// parses to null all end in false, the last one through the NullReferenceException caught
        /// below.
        /// </summary>
        public bool ValidarSessao(string session)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("session_is_valid.fcgi", Method.Post);

                // Adicionar o parâmetro 'session' na query string
                request.AddParameter("session", session, ParameterType.QueryString);
                request.AddHeader("Content-Type", "application/json");

                var response = client.Execute(request);

                if (response.IsSuccessful)
                {
                    // Desserializa a resposta e acessa o valor de session_is_valid
                    var jsonResponse = JsonConvert.DeserializeObject<SessionValidationResponse>(response.Content);

                    // The validity flag comes from SessionValidationResponse.
                    return jsonResponse.SessionIsValid;
                }
                else
                {
                    // The failure is only written to the console, so the caller just sees false.
                    Console.WriteLine($"Erro ao verificar a sessão. Status: {response.StatusCode} - {response.ErrorMessage}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro ao verificar a sessão: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Posts raw image bytes to user_test_image and throws if the device rejects them. Example:
        /// the reply {"success":false,"errors":[{"message":"M"}]} throws "Imagem inválida, capture
        /// outra imagem: M". A reply with success true, or without a success member, returns
        /// normally.
        /// </summary>
        public void EnviarImagem(byte[] imagemBytes)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("user_test_image.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/octet-stream");
                // With ParameterType.RequestBody, the byte array is sent as the whole body under
                // application/octet-stream.
                request.AddParameter("application/octet-stream", imagemBytes, ParameterType.RequestBody);
                request.Resource = "user_test_image.fcgi?session=" + _session;
                var response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    var objResult = JsonConvert.DeserializeObject<dynamic>(response.Content);
                    // Members are read dynamically from the parsed JObject, so a missing success
                    // compares as null and does not equal false.
                    if (objResult.success == false)
                    {
                        throw new Exception($"Imagem inválida, capture outra imagem: {objResult.errors[0].message}");
                    }
                }
                else
                {
                    throw new Exception($"Imagem inválida, tente novamente: {response.StatusCode} - {response.ErrorMessage}");
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept. InnerException and the original stack are dropped, so
                // callers see the device's text directly.
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Turns image bytes into a WPF BitmapImage. Decoding errors from EndInit propagate to
        /// ObterImagem's catches.
        /// </summary>
        private BitmapImage ConvertBytesToBitmapImage(byte[] imageBytes)
        {
            using (var ms = new System.IO.MemoryStream(imageBytes))
            {
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad makes EndInit read the whole stream at once, so the MemoryStream can be
                // disposed when the using block ends.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = ms;
                bitmapImage.EndInit();
                // Freeze makes the image read-only and usable from threads other than the one that
                // created it.
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }
        /// <summary>
        /// Requests a screenshot of the rgb camera frame and returns the reply bytes as received.
        /// Nothing checks that they form an image.
        /// </summary>
        public byte[] ObterFotoPelaFacial()
        {
            try
            {
                // Configura o RestClient com o URI base do app
                var client = new RestClient(_uri);
                // Cria um RestRequest
                var request = new RestRequest("save_screenshot.fcgi", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                var body = new { frame_type = "camera", camera = "rgb" };
                request.AddJsonBody(body);
                request.Resource = "save_screenshot.fcgi?session=" + _session;

                // Envia a requisição e obtém a resposta
                var response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    // RawBytes keeps the binary body, which the string Content would not
                    // represent.
                    return response.RawBytes;
                }
                else
                {
                    throw new Exception($"Erro na requisição: {response.StatusCode} - {response.ErrorMessage}");
                }
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// GET to user_get_image with user_id, get_timestamp 0 and session in the query, turning
        /// the reply into a frozen BitmapImage. Each failure is written to the console first, then
        /// wrapped.
        /// </summary>
        public BitmapImage ObterImagem(long userId)
        {
            try
            {
                var client = new RestClient(_uri);
                var request = new RestRequest("user_get_image.fcgi", Method.Get);
                request.AddParameter("user_id", userId, ParameterType.QueryString);
                // Sent as the string "0".
                request.AddParameter("get_timestamp", "0", ParameterType.QueryString);
                request.AddParameter("session", _session, ParameterType.QueryString);
                var response = client.Execute(request);

                if (response.IsSuccessful)
                {
                    // Converte os bytes da resposta para uma imagem BitmapImage no WPF
                    return ConvertBytesToBitmapImage(response.RawBytes);
                }
                else
                {
                    throw new Exception($"Erro ao obter imagem. Status: {response.StatusCode} - {response.ErrorMessage}");
                }
            }
            catch (HttpRequestException e)
            {
                // Logged before wrapping, so the message appears even if the caller swallows the
                // exception.
                Console.WriteLine("Erro de comunicação HTTP: " + e.Message);
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)
            {
                Console.WriteLine("Erro de rede: " + e.Message);
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (Exception e)
            {
                Console.WriteLine("Erro inesperado: " + e.Message);
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        #endregion

        #region Metodo

        /// <summary>
        /// Raw JSON text of every user, fetched through Send and left to the caller to parse.
        /// </summary>
        public string ObterUsuarios()
        {

            // Montando a URL
            try
            {

                string url = _uri?.ToString() + "load_objects";
                string body = "{\"object\":\"users\"}";

                return Send(url, body, _session);
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (WebException e)  // Captura erros de rede
            {
                throw new Exception("Erro de rede ao tentar se conectar ao servidor.", e);
            }
            catch (JsonException e) // Captura erros de serialização/desserialização JSON
            {
                throw new Exception("Ocorreu um erro ao processar os dados JSON.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Ocorreu um erro inesperado durante a requisição.", e);
            }
        }
        /// <summary>
        /// Asks user_hash_password for a hash and salt of password. Returns a PasswordResponse, or
        /// null on any failure; request errors never surface as exceptions.
        /// </summary>
        public PasswordResponse ObterSenhaHashESalt(string password)
        {
            var client = new RestClient(_uri);
            // The session is built into the resource string, including a leading slash, rather
            // than set through Resource later.
            var request = new RestRequest("/user_hash_password.fcgi?session=" + _session, Method.Post);

            request.AddJsonBody(new { str = password });
            try
            {
                var response = client.Execute(request);
                // Only a successful response is parsed. A parse error is still caught below and
                // also yields null.
                if (response != null && response.IsSuccessful)
                {
                    var passwordResponse = JsonConvert.DeserializeObject<PasswordResponse>(response.Content);
                    return passwordResponse; // Retorna o PasswordResponse com password e salt
                }
                else
                {
                    return null; // Retorna null se o RestResponse for nulo ou falhar
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Exceção na requisição: " + ex.Message);
                return null; // Retorna null em caso de exceção
            }
        }
        /// <summary>
        /// Logs in at login.fcgi and extracts the token from the reply text. The blocking .Result
        /// calls raise AggregateException on failure, which skips the HttpRequestException catch
        /// and lands in the general one.
        /// </summary>
        private string IdFaceSession(string login, string password)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.BaseAddress = _uri;

                var loginInfo = new
                {
                    login = login,
                    password = password
                };

                var jsonContent = JsonConvert.SerializeObject(loginInfo);
                var httpContent = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                // The login body carries login and password as JSON, UTF-8 encoded.
                var response = client.PostAsync("login.fcgi", httpContent).Result;

                if (response.IsSuccessStatusCode)
                {
                    var responseData = response.Content.ReadAsStringAsync().Result;
                    // Example: {"session":"abc"} splits on double quotes into {, session, :, abc
                    // and }, so index 3 is abc. The token must be the first string value in the
                    // reply; a split with fewer than four pieces throws IndexOutOfRangeException,
                    // which is wrapped below.
                    var parts = responseData.Split('\"');
                    return parts[3];
                }
                else
                {
                    throw new Exception($"Erro na requisição com o Facial: {response.StatusCode} - {response.ReasonPhrase}");
                }
            }
            catch (HttpRequestException e)  // Captura erros de requisição específicos
            {
                throw new Exception("Ocorreu um erro de comunicação com o servidor.", e);
            }
            catch (Exception e)   // Captura erros gerais, incluindo os não previstos
            {
                throw new Exception("Erro inesperado com o Facial durante a requisição.", e);
            }
        }
        #endregion
    }
}
