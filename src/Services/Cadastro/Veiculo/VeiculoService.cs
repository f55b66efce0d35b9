/*
 * Stores and looks up vehicle records through an NHibernate session, and mirrors each tagged
 * vehicle as a user with a card on an access terminal reached through IdFaceProvider. The lookups
 * load the owning Pessoa or Visitante together with the vehicles. SalvarVeiculo and RemoverTag put
 * the database changes and the terminal calls in one transaction and commit only after the
 * terminal calls return, so a failure rolls back the database. The vehicle's own Id is used as the
 * terminal user id. Whether the vehicle has a Pessoa decides between the person calls and the
 * visitor calls.
 */
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.Provider;
using BRAVITRA.Interfaces.Cadastro.Veiculo;
using NHibernate;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using BRAVITRA.Entities.DTO;

namespace BRAVITRA.Services.Cadastro.Veiculo
{
    using Pessoa = BRAVITRA.Entities.Pessoa;
    using Visitante = BRAVITRA.Entities.Visitante;

    /// <summary>
    /// The _session used throughout comes from the GestaoService base class.
    /// </summary>
    public class VeiculoService : GestaoService<Entities.Veiculo>, IVeiculo
    {
        public VeiculoService(ISession session) : base(session)
        {
        }

        /// <summary>
        /// Fetches the owner in the same query and returns the first vehicle with the plate in list
        /// order, since no ordering is applied, or null when none matches.
        /// </summary>
        public Entities.Veiculo ObterVeiculo(string placa)
        {
            var result = _session.Query<Entities.Veiculo>()
                          .Where(x => x.Placa == placa)
                          .Fetch(x => x.Pessoa).ToList();

            if (result == null || result.Count == 0)
            {
                return null;
            }

            foreach (var veiculo in result)
            {
                if (veiculo.Visitante != null)
                {
                    var visitante = _session.Get<Visitante>(veiculo.Visitante.Id);
                    // Forces the visitor's lazy Veiculos collection to load while the session is
                    // open, so it can be read from the returned vehicle later.
                    NHibernateUtil.Initialize(visitante.Veiculos);
                }
            }

            return result.First();
        }
        /// <summary>
        /// The five queries are NHibernate futures, sent together in one round trip when
        /// veiculoFuture is enumerated. Only the first gives the result. The other four fill the
        /// owners' Veiculos and Equipamentos collections in the session, and fetching one
        /// collection per query avoids a cartesian join.
        /// </summary>
        public List<Entities.Veiculo> ObterVeiculos()
        {
            var queryable = _session.Query<Entities.Veiculo>();

            var veiculoFuture = queryable
                .Fetch(x => x.Pessoa)
                .Fetch(x => x.Visitante)
                .ToFuture();

            queryable.Fetch(x => x.Pessoa)
                .ThenFetchMany(x => x.Veiculos)
                .ToFuture();

            queryable.Fetch(x => x.Pessoa)
                .ThenFetchMany(x => x.Equipamentos)
                .ToFuture();

            queryable.Fetch(x => x.Visitante)
                .ThenFetchMany(x => x.Veiculos)
                .ToFuture();

            queryable.Fetch(x => x.Visitante)
                .ThenFetchMany(x => x.Equipamentos)
                .ToFuture();

            return veiculoFuture.ToList();
        }

        /// <summary>
        /// Returns the first vehicle with that plate owned by that person, or null. The Pessoa null
        /// test excludes visitor vehicles.
        /// </summary>
        public Entities.Veiculo ValidarVeiculoExistentePessoa(string placaVeiculo, long pessoaId)
        {
            var result = _session.Query<Entities.Veiculo>()
                                 .FirstOrDefault(x => x.Placa == placaVeiculo && x.Pessoa != null && x.Pessoa.Id == pessoaId);

            return result;
        }

        public Entities.Veiculo ValidarVeiculoExistenteVisitante(string placaVeiculo, long visitanteId)
        {
            var result = _session.Query<Entities.Veiculo>()
                                 .FirstOrDefault(x => x.Placa == placaVeiculo && x.Visitante != null && x.Visitante.Id == visitanteId);
            return result;
        }

        /// <summary>
        /// True when at least one vehicle belongs to the visitor with this id. The fetch has no
        /// effect on the boolean result.
        /// </summary>
        public bool ObterVeiculoVisitante(long id)
        {
            var result = _session.Query<Entities.Veiculo>()
                                 .Fetch(x => x.Visitante)
                                 .FirstOrDefault(x => x.Visitante.Id == id);

            return result != null;
        }
        /// <summary>
        /// Only constructs a provider for one terminal from its address and credentials.
        /// </summary>
        private IdFaceProvider LogarIdFace(string url, string login, string password)
        {
            return new IdFaceProvider(url, login, password);
        }

        /// <summary>
        /// Deletes the card, its link rows and the vehicle's terminal user in one transaction. Any
        /// exception rolls back the database and is rethrown. Terminal deletions already made stay
        /// in place.
        /// </summary>
        public void RemoverTag(long cartaoId, Entities.Veiculo veiculo, Equipamento equipamento)
        {
            using (var transaction = _session.BeginTransaction())
            {
                try
                {
                    var cartao = _session.Get<Cartao>(cartaoId);
                    // A missing card stops the call before anything is deleted.
                    if (cartao == null)
                    {
                        throw new Exception("tag não encontrada.");
                    }

                    var cartoesPessoaVisitanteEquipamentos = _session.Query<CartaoPessoaVisitanteEquipamento>()
                       .Where(x => x.Cartao.Id == cartaoId).ToList();

                    // Link rows point at the card, so they are deleted and flushed before the card
                    // itself.
                    foreach (var item in cartoesPessoaVisitanteEquipamentos)
                    {
                        _session.Delete(item);
                        _session.Flush();
                    }

                    var idFaceProvider = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);

                    if (idFaceProvider == null)
                    {
                        throw new Exception($"O Equipamento com IP: {equipamento.IP}, não foi encontrado. Entre em contato com o suporte técnico.");
                    }

                    if (veiculo.Pessoa != null)
                    {
                        // The terminal user is looked up by vehicle Id, for example
                        // ObterUsuario(42) for vehicle 42. Only the first match is deleted, as a
                        // person here and as a visitor below.
                        var userList = idFaceProvider.ObterUsuario(veiculo.Id);
                        if (userList.users.Count() > 0)
                        {
                            var usuario = userList.users.First();
                            long userId = usuario.id;
                            idFaceProvider.DeletarPessoa(userId);
                        }
                    }
                    else
                    {
                        var userList = idFaceProvider.ObterUsuario(veiculo.Id);
                        if (userList.users.Count() > 0)
                        {
                            var usuario = userList.users.First();
                            long userId = usuario.id;
                            idFaceProvider.DeletarVisitante(userId);
                        }
                    }

                    // The card row goes last, so a failure in the terminal step keeps it.
                    _session.Delete(cartao);

                    _session.Flush();
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }
        /// <summary>
        /// Saves a vehicle and, when a card and a terminal are given, registers it on the terminal.
        /// Callers pass both or neither, because the tagged branch dereferences both.
        /// </summary>
        public void SalvarVeiculo(Entities.Veiculo veiculo, Cartao cartao, Equipamento equipamento, bool isUpdate = false)
        {
            // Declared outside the try so the catch can undo a terminal user created before the
            // failure.
            IdFaceProvider idfaceProvider = null;
            using (var tx = _session.BeginTransaction())
            {
                try
                {
                    if (cartao == null && equipamento == null)
                    {
                        SalvarVeiculoSemTag(tx, veiculo, isUpdate);
                    }
                    else
                    {
                        // NumeroCartao is "facility,number". For example "12,3456" gives 12 and
                        // 3456, and "12" alone gives number 0. Text that is not numeric makes
                        // int.Parse throw, which rolls the transaction back.
                        var values = cartao.NumeroCartao.Split(',');
                        int codFacilidade = int.Parse(values[0]);
                        int numeroCartao = values.Length > 1 ? int.Parse(values[1]) : 0;
                        ulong apiValue = CartaoConverter.ConvertToApiValue(codFacilidade, numeroCartao);
                        cartao.Codigo = apiValue.ToString();

                        // Built every time but saved only with a new card, so on an edit the
                        // existing card keeps its existing link.
                        var cartaoPessoaVisitanteEquipamento = new CartaoPessoaVisitanteEquipamento
                        {
                            Visitante = veiculo.Visitante,
                            Cartao = cartao,
                            Equipamento = equipamento,
                            Pessoa = veiculo.Pessoa,
                        };

                        // A card already stored (the vehicle's own, on an edit) keeps its row
                        // and its link.
                        if (cartao.Id == 0)
                        {
                            _session.SaveOrUpdate(cartao);
                            _session.SaveOrUpdate(cartaoPessoaVisitanteEquipamento);
                        }

                        veiculo.Cartao = cartao;

                        // A new vehicle is saved first because its Id becomes the terminal user
                        // id.
                        if (!isUpdate)
                        {
                            _session.SaveOrUpdate(veiculo);
                            var idFaceProvider = idfaceProvider = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);

                            if (idFaceProvider == null)
                            {
                                throw new Exception($"O Equipamento com IP: {equipamento.IP}, não foi encontrado. Entre em contato com o suporte técnico.");
                            }
                            else
                            {
                                if (veiculo.Pessoa != null)
                                {
                                    // Re-reads the just-saved vehicle by Id to take its Id, plate
                                    // and model for the terminal user.
                                    var veiculoExistente = _session.Query<Entities.Veiculo>().Where(x => x.Id == veiculo.Id).FirstOrDefault();
                                    long id = veiculoExistente.Id;
                                    string descricao = veiculoExistente.Placa;
                                    idFaceProvider.CriarPessoa(id, veiculoExistente.Modelo, descricao);
                                    idFaceProvider.CadastrarNoUserGroup(id);
                                    // Codigo was set just above from apiValue, so this parse gets
                                    // that same number back.
                                    ulong tag = ulong.Parse(cartao.Codigo);
                                    idFaceProvider.CriarCartao(id, tag);
                                }
                                else
                                {
                                    var visitanteExistente = _session.Query<Entities.Veiculo>().Where(x => x.Id == veiculo.Id).FirstOrDefault();
                                    long id = veiculo.Id;
                                    string descricao = veiculo.Placa;
                                    idFaceProvider.CriarVisitante(id, veiculo.Modelo, descricao, 1);
                                    idFaceProvider.CadastrarNoUserGroup(id);
                                    ulong tag = ulong.Parse(cartao.Codigo);
                                    idFaceProvider.CriarCartao(id, tag);
                                }
                            }
                        }
                        else
                        {
                            var idFaceProvider = idfaceProvider = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);

                            if (idFaceProvider == null)
                            {
                                throw new Exception($"O Equipamento com IP: {equipamento.IP}, não foi encontrado. Entre em contato com o suporte técnico.");
                            }
                            else
                            {
                                // On an update the terminal user is deleted and created again.
                                // This replaces its name, description, group membership and card
                                // with the current values.
                                if (veiculo.Pessoa != null)
                                {
                                    var id = veiculo.Id;
                                    var descricao = veiculo.Placa;
                                    idFaceProvider.DeletarPessoa(id);
                                    idFaceProvider.CriarPessoa(id, veiculo.Modelo, descricao);
                                    idFaceProvider.CadastrarNoUserGroup(id);
                                    ulong tag = ulong.Parse(cartao.Codigo);
                                    idFaceProvider.CriarCartao(id, tag);
                                }
                                else
                                {
                                    var id = veiculo.Id;
                                    var descricao = veiculo.Placa;
                                    idFaceProvider.DeletarVisitante(id);
                                    idFaceProvider.CriarVisitante(id, veiculo.Modelo, descricao, 1);
                                    idFaceProvider.CadastrarNoUserGroup(id);
                                    ulong tag = ulong.Parse(cartao.Codigo);
                                    idFaceProvider.CriarCartao(id, tag);
                                }
                            }
                        }

                        // The commit comes only after every device call succeeds. A device failure
                        // rolls back the database, and the catch removes the terminal user already
                        // made for the vehicle.
                        tx.Commit();
                    }
                }
                catch (Exception ex)
                {
                    // Cleanup runs only while the transaction is still open. After a commit,
                    // including the one in SalvarVeiculoSemTag, nothing is undone.
                    if (tx.IsActive)
                    {
                        if (idfaceProvider != null)
                        {
                            // The terminal user was created under the vehicle's Id.
                            if (veiculo.Pessoa != null)
                            {
                                if (idfaceProvider.ObterUsuario(veiculo.Id).users.Any())
                                {
                                    idfaceProvider.DeletarPessoa(veiculo.Id);
                                }
                            }
                            else
                            {
                                // Visitors are checked with ObterVisitante, while persons are
                                // checked with ObterUsuario.
                                if (idfaceProvider.ObterVisitante(veiculo.Id).users.Any())
                                {
                                    idfaceProvider.DeletarVisitante(veiculo.Id);
                                }
                            }
                        }

                        tx.Rollback();
                    }

                    throw;
                }
            }
        }
        /// <summary>
        /// A new vehicle is saved and then committed. On an update only the commit runs, so the
        /// changes are written only if the instance is attached to this session.
        /// </summary>
        private void SalvarVeiculoSemTag(NHibernate.ITransaction tx, Entities.Veiculo veiculo, bool isUpdate)
        {
            if (!isUpdate)
            {
                _session.SaveOrUpdate(veiculo);
            }
            tx.Commit();
        }
        /// <summary>
        /// Checks that the visitor exists in the database, then removes the terminal visitor with
        /// the same id. No transaction is involved.
        /// </summary>
        public void RemoverFaceIdVisitante(long id, IdFaceProvider idfaceProvider)
        {
            var visitante = _session.Get<Visitante>(id);
            if (visitante != null)
            {
                idfaceProvider.DeletarVisitante(visitante.Id);
            }
            else
            {
                throw new Exception("Cadastro não encontrado.");
            }
        }

        /// <summary>
        /// FirstOrDefault runs in memory on the future's results. Every vehicle, with its owner, is
        /// loaded before the Id match is made.
        /// </summary>
        public Entities.Veiculo ObterVeiculoPorId(long id)
        {
            var veiculo = _session.Query<Entities.Veiculo>()
                .Fetch(x => x.Pessoa)
                .Fetch(x => x.Visitante)
                .ToFuture().FirstOrDefault(x => x.Id == id);
            return veiculo;

        }
        /// <summary>
        /// Same as RemoverFaceIdVisitante, but for a Pessoa and the terminal's person record.
        /// </summary>
        public void RemoverFaceIdPessoa(long id, IdFaceProvider idfaceProvider)
        {
            var pessoa = _session.Get<Pessoa>(id);
            if (pessoa != null)
            {
                idfaceProvider.DeletarPessoa(pessoa.Id);
            }
            else
            {
                throw new Exception("Cadastro não encontrado.");
            }
        }

        /// <summary>
        /// The filters combine with AND, and each is skipped when its argument is blank.
        /// </summary>
        public List<Entities.Veiculo> ObterVeiculos(string placa = null, string proprietario = null, string tipo = null, int? qtdRegistros = null)
        {
            var query = _session.Query<Entities.Veiculo>();

            if (!string.IsNullOrWhiteSpace(placa))
            {
                query = query.Where(x => x.Placa.Contains(placa));
            }

            if (!string.IsNullOrWhiteSpace(proprietario))
            {
                // Each part of the name must appear in the owner's or the visitor's Nome. For
                // example "Ana Souza" needs both "Ana" and "Souza". Repeated spaces produce empty
                // parts, and an empty part matches every name.
                var partesNome = proprietario.Split(new[] { ' ', '\u0001' });
                foreach (var parteNome in partesNome)
                {
                    query = query.Where(x =>
                        (x.Pessoa != null && x.Pessoa.Nome.Contains(parteNome)) ||
                        (x.Visitante != null && x.Visitante.Nome.Contains(parteNome)));
                }
            }

            if (!string.IsNullOrWhiteSpace(tipo) && tipo != "Todos")
            {
                if (tipo == "Pessoa")
                {
                    query = query.Where(x => x.Pessoa != null);
                }
                else if (tipo == "Visitante")
                {
                    query = query.Where(x => x.Visitante != null);
                }
            }

            // Ordering comes before Take, so a limit keeps the first plates in alphabetical order.
            query = query.OrderBy(x => x.Placa);

            // A null, zero or negative count means no limit.
            if (qtdRegistros.HasValue && qtdRegistros.Value > 0)
            {
                query = query.Take(qtdRegistros.Value);
            }

            return query
                .Fetch(x => x.Pessoa)
                .Fetch(x => x.Visitante)
                .ToFuture().ToList();
        }


    }
}
