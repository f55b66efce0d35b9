/*
 * Keeps visitor records in the database through an NHibernate session and copies them to access
 * terminals, each reached through an IdFaceProvider built from an Equipamento's IP and
 * credentials. Write operations check the database first, then send users, photos and cards to
 * each terminal in the list they are given, and commit after those calls succeed. On an exception
 * they roll back and rethrow. A rollback does not undo calls already made to terminals, except for
 * the cleanup in SalvarVisitante. Read methods query visitors and force lazy collections to load
 * before returning them.
 */
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Entities.DTO;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.Provider;
using BRAVITRA.Interfaces.Cadastro.Visitante;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace BRAVITRA.Services.Cadastro.Visitante
{
    using Empresa = BRAVITRA.Entities.Empresa;
    using Reserva = BRAVITRA.Entities.Reserva;
    using Veiculo = BRAVITRA.Entities.Veiculo;
    using Pessoa = BRAVITRA.Entities.Pessoa;

    /// <summary>
    /// SalvarVisitante, EditarVisitante, EditarVeiculo, SalvarVeiculo and RemoverVisitante each
    /// open their own transaction. The other methods that change data run inside whatever
    /// transaction the caller holds.
    /// </summary>
    public class VisitanteService : GestaoService<Entities.Visitante>, IVisitante
    {
        /// <summary>
        /// The session goes to GestaoService, and it is used here as _session by every query and
        /// transaction.
        /// </summary>
        public VisitanteService(ISession session) : base(session)
        {
        }

        /// <summary>
        /// Only the plate of veiculoAtualizado is read. The stored vehicle with that plate is
        /// detached and deleted only when the visitor is inactive and owns it.
        /// </summary>
        public void EditarVeiculo(long visitanteId, Veiculo veiculoAtualizado)
        {
            using (var transacao = _session.BeginTransaction())
            {
                try
                {
                    var visitanteEntidade = _session.Get<Entities.Visitante>(visitanteId);

                    if (visitanteEntidade == null)
                    {
                        throw new Exception("Visitante não encontrado.");
                    }

                    Veiculo veiculoExistente = ObterVeiculoPorPlaca(veiculoAtualizado.Placa);
                    // When no stored vehicle has this plate, the method reaches return without
                    // calling Commit.
                    if (veiculoExistente != null)
                    {
                        if (!visitanteEntidade.Ativo && visitanteEntidade.Veiculos.Contains(veiculoExistente))
                        {
                            // Only this vehicle's tag: the visitor's other vehicles keep theirs.
                            RemoverTagCarrosVisitante(new List<Veiculo> { veiculoExistente });
                            visitanteEntidade.Veiculos.Remove(veiculoExistente);
                            _session.Delete(veiculoExistente);
                        }

                        // Commit runs whenever the plate exists, even when the visitor is active
                        // or does not own the vehicle and nothing was changed.
                        transacao.Commit();
                    }

                    return;
                }
                catch (Exception ex)
                {
                    transacao.Rollback();
                    // throw; keeps the original exception and stack trace for the caller after the
                    // rollback.
                    throw;
                }
            }

        }
        public Entities.Visitante ObterDocumento(string documento)
        {
            Entities.Visitante v = null;
            // CPF is tried first, and RG only when no visitor has that CPF. So if one visitor's
            // CPF equals another visitor's RG, the CPF owner is returned. Unlike
            // ObterDocumentoPessoa, there is no Ativo filter.
            v = _session.Query<Entities.Visitante>().Fetch(x => x.Responsavel).FirstOrDefault(x => x.CPF == documento);

            if (v != null)
            {
                ObterEmpresa(v);
                // Forces the lazy Equipamentos collection to load while the session is open, so
                // callers can read it after this method returns.
                NHibernateUtil.Initialize(this._session.Get<Entities.Visitante>(v.Id).Equipamentos);
            }
            if (v == null)
            {
                v = _session.Query<Entities.Visitante>().Fetch(x => x.Responsavel).FirstOrDefault(x => x.RG == documento);
                if (v != null)
                {
                    ObterEmpresa(v);
                    NHibernateUtil.Initialize(this._session.Get<Entities.Visitante>(v.Id).Equipamentos);
                }
            }
            // Vehicles are loaded for a match by either CPF or RG.
            if (v != null)
                NHibernateUtil.Initialize(v.Veiculos);

            return v;
        }

        /// <summary>
        /// Initializes the visitor's Empresa association. Nothing is returned; callers rely only on
        /// the loaded state.
        /// </summary>
        private void ObterEmpresa(Entities.Visitante visitante)
        {
            NHibernateUtil.Initialize(this._session.Get<Entities.Visitante>(visitante.Id).Empresa);
        }

        public Empresa ObterDocumentoEmpresa(string nome)
        {
            Empresa v = null;
            // Only an active company whose name matches exactly is returned, otherwise null.
            v = _session.Query<Empresa>().Where(x => x.Ativo).FirstOrDefault(x => x.Nome == nome);

            return v;
        }
        public Pessoa ObterDocumentoPessoa(string documento)
        {
            Pessoa v = null;
            // Only active persons are returned, matched by CPF first and then RG. A caller that
            // checks Ativo on the result therefore sees an inactive person the same way as a
            // missing one: null.
            v = _session.Query<Pessoa>().Where(x => x.Ativo).FirstOrDefault(x => x.CPF == documento);
            if (v == null)
                v = _session.Query<Pessoa>().Where(x => x.Ativo).FirstOrDefault(x => x.RG == documento);

            return v;
        }
        /// <summary>
        /// Builds a new provider for one terminal from its address and credentials. Each loop in
        /// this class builds a fresh one for each terminal on each pass.
        /// </summary>
        private IdFaceProvider LogarIdFace(string url, string login, string password)
        {
            return new IdFaceProvider(url, login, password);
        }

        /// <summary>
        /// Validation comes before Save, terminal registration comes after Save, and Commit comes
        /// last. A failure at any step therefore leaves no visitor row behind.
        /// </summary>
        public void SalvarVisitante(Entities.Visitante visitante, List<Equipamento> equipamentos)
        {
            IdFaceProvider api = null;
            using (var transacao = _session.BeginTransaction())
            {
                try
                {

                    // Tag uniqueness is checked against all visitors, active or not. An empty tag
                    // skips the check, so any number of visitors can have no tag.
                    if (!string.IsNullOrEmpty(visitante.NumeroTag))
                    {                      
                        var cartaoExistente = _session.Query<Entities.Visitante>().Where(x => x.NumeroTag == visitante.NumeroTag).FirstOrDefault();
                        if (cartaoExistente != null)
                        {
                            throw new Exception("Esse número de tag já está cadastrada no banco de dados!");
                        }
                    }
                    if(visitante.Responsavel != null)
                    {
                        // The responsible person is resolved by CPF, or by RG when CPF is empty.
                        // Because ObterDocumentoPessoa filters on Ativo, an inactive person comes
                        // back as null and is rejected.
                        var documento = !string.IsNullOrEmpty(visitante.Responsavel.CPF) ? visitante.Responsavel.CPF : visitante.Responsavel.RG;
                        var responsavel = ObterDocumentoPessoa(documento);
                        if(responsavel == null || !responsavel.Ativo)
                        {
                            throw new Exception("Não é possível salvar um Visitante com uma Pessoa Inativa!");
                        }
                    }

                    // Save must come before the terminal loop because visitante.Id, which Save
                    // assigns, is the user and card id sent to every terminal.
                    _session.Save(visitante);
                    // A visitor linked to a person or to a company goes to the terminals.
                    if (visitante.Ativo == true && (visitante.Responsavel != null || visitante.Empresa != null) && equipamentos.Count()>0)
                    {
                        foreach (var equipamento in equipamentos)
                        {
                            var idfaceProvider = this.LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);
                            if (idfaceProvider == null)
                            {
                                throw new Exception("O Equipamento com IP: " + equipamento.IP + ", não foi encontrado. Entre em contato com o suporte técnico.");
                            }

                            // api keeps the provider from the latest pass so the catch block can
                            // undo the registration on that terminal.
                            api = idfaceProvider;
                            this.CadastrarFoto(idfaceProvider, visitante);

                            if (!string.IsNullOrEmpty(visitante.NumeroTag))
                            {
                                // NumeroTag is either "major,minor" or just "major". For example,
                                // "12,3456" gives 12 and 3456, and "12" gives 12 and 0. A
                                // non-numeric part makes int.Parse throw, and the whole save rolls
                                // back.
                                var numerodecartao = visitante.NumeroTag.Split(',');
                                var cardMajor = int.Parse(numerodecartao[0]);
                                var cardMinor = numerodecartao.Length > 1 ? int.Parse(numerodecartao[1]) : 0;
                                var cartao = CartaoConverter.ConvertToApiValue(cardMajor, cardMinor);
                                // The converted value is turned into a string and parsed into the
                                // ulong that CriarCartao receives.
                                var cartaoDecimal = ulong.Parse(cartao.ToString());
                                idfaceProvider.CriarCartao(visitante.Id, cartaoDecimal);
                            }
                        }
                    }

                    transacao.Commit();
                    return;

                }
                catch (Exception ex)
                {
                    // Cleanup and rollback run only while the transaction is still open.
                    if (transacao.IsActive)
                    {
                        if (api != null)
                        {
                            // Only the terminal held in api is checked. If it reports a user with
                            // this visitor's id, RemoverFaceId deletes that user's cards, photo
                            // and user. RemoverFaceId can still find the visitor in the session
                            // because the rollback comes after it.
                            User[] users = api?.ObterVisitante(visitante.Id).users;
                            if (users != null && users.Count() > 0)
                            {
                                this.RemoverFaceId(visitante.Id, api);
                            }
                        }
                        transacao.Rollback();
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Registers the visitor on one terminal in four steps: upload the image, create the user,
        /// add the user to the group, then attach the user image stamped with the current Unix time
        /// in seconds. The user is created with the RG, or the CPF when RG is empty. Only the last
        /// step's result is checked, and false throws.
        /// </summary>
        private void CadastrarFoto(IdFaceProvider idfaceProvider, Entities.Visitante _visitante)
        {
            var foto = _visitante.Foto;
            long id = _visitante.Id;
            long epoch = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            int match = 0;

            idfaceProvider.EnviarImagem(_visitante.Foto);

            idfaceProvider.CriarVisitante(id, _visitante.Nome, !string.IsNullOrEmpty(_visitante.RG) ? _visitante.RG : _visitante.CPF, 1);
            idfaceProvider.CadastrarNoUserGroup(id);
            var retorno = idfaceProvider.CriarImagemUsuario(id, epoch, match, foto);
            if (!retorno)
                throw new Exception("Problema ao inserir imagem!");

        }

        /// <summary>
        /// The terminal work depends on how Ativo changes between the stored and incoming records.
        /// It must run before AtualizarPropriedades, because AtualizarVisitante compares the stored
        /// photo, tag, name and document with the incoming ones.
        /// </summary>
        public void EditarVisitante(Entities.Visitante visitante, long id, List<Equipamento> equipamentos)
        {
            using (var transacao = _session.BeginTransaction())
            {
                try
                {
                    var entidadeExistente = _session.Get<Entities.Visitante>(id);
                    if (entidadeExistente == null)
                    {
                        throw new Exception("Cadastro não encontrado");
                    }

                    // An unchanged tag skips the uniqueness query. Otherwise that query would find
                    // this same visitor and reject the edit.
                    if (!string.IsNullOrEmpty(visitante.NumeroTag) && visitante.NumeroTag != entidadeExistente.NumeroTag)
                    {
                        var cartaoExistente = _session.Query<Entities.Visitante>().Where(x => x.NumeroTag == visitante.NumeroTag).FirstOrDefault();
                        if (cartaoExistente != null)
                        {
                            throw new Exception("Esse número de tag já está cadastrada no banco de dados!");
                        }
                    }

                    ValidarAssociados(visitante);
                    ValidarEmpresa(visitante);

                    // Stored false and incoming true means full registration. Stored true and
                    // incoming false means removal from every terminal. An unchanged flag means an
                    // incremental update.
                    if (visitante.Ativo != entidadeExistente.Ativo)
                    {
                        if (visitante.Ativo == true)
                        {
                            this.AtivarVisitante(visitante, entidadeExistente, equipamentos);
                        }
                        else
                        {
                            this.DesativarVisitante(id, equipamentos);
                        }
                    }
                    else
                    {
                        // A visitor who stays inactive is kept off the terminals.
                        this.AtualizarVisitante(visitante, entidadeExistente, visitante.Ativo ? equipamentos : new List<Equipamento>());
                    }


                    // Copying happens after the terminal calls so that those calls still see the
                    // stored values. The incoming object then overwrites the stored entity, which
                    // SaveOrUpdate persists.
                    AtualizarPropriedades(visitante, entidadeExistente);

                    _session.SaveOrUpdate(entidadeExistente);
                    transacao.Commit();
                    return;
                }
                catch (Exception ex)
                {
                    transacao.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Checks only the person link, using the same rule as SalvarVisitante.
        /// </summary>
        private void ValidarAssociados(Entities.Visitante visitante)
        {
            if (visitante.Responsavel != null)
            {
                var documento = !string.IsNullOrEmpty(visitante.Responsavel.CPF) ? visitante.Responsavel.CPF : visitante.Responsavel.RG;
                var responsavel = ObterDocumentoPessoa(documento);
                // ObterDocumentoPessoa returns only active persons, so an inactive person arrives
                // here as null and fails the same way as an unknown document.
                if (responsavel == null || !responsavel.Ativo)
                {
                    throw new Exception("Não é possível vincular uma Pessoa Inativa!");
                }
            }
               
            
        }

        /// <summary>
        /// Looks the company up by name with no Ativo filter, unlike ObterDocumentoEmpresa, so an
        /// inactive company is found and then rejected here.
        /// </summary>
        private void ValidarEmpresa(Entities.Visitante visitante)
        {
            if (visitante.Empresa != null)
            {
                var empresa = ObterEmpresa(visitante.Empresa.Nome);
                if (!empresa.Ativo)
                {
                    throw new Exception("Não é possível vincular uma Empresa Inativa!");
                }
            }
        }
        /// <summary>
        /// Reactivation repeats, on every terminal, the full registration that SalvarVisitante
        /// performs, using the incoming photo, name, document and tag. The ids sent come from
        /// visitante.Id on the incoming object, not from the id parameter of EditarVisitante.
        /// </summary>
        private void AtivarVisitante(Entities.Visitante visitante, Entities.Visitante entidadeExistente, List<Equipamento> equipamentos)
        {
            // Before any terminal call, the incoming record must be linked to a person or a
            // company.
            ValidarVinculacao(visitante, entidadeExistente);

            if (equipamentos.Count > 0)
            {
                foreach (var equipamento in equipamentos)
                {
                    var idfaceProvider = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);
                    if (idfaceProvider == null)
                        throw new Exception("O Equipamento com IP: " + equipamento.IP + ", não foi encontrado. Entre em contato com o suporte técnico.");
                    this.CadastrarFoto(idfaceProvider, visitante);

                    if (!string.IsNullOrEmpty(visitante.NumeroTag))
                    {
                        var numerodecartao = visitante.NumeroTag.Split(',');
                        var cardMajor = int.Parse(numerodecartao[0]);
                        var cardMinor = numerodecartao.Length > 1 ? int.Parse(numerodecartao[1]) : 0;
                        var cartao = CartaoConverter.ConvertToApiValue(cardMajor, cardMinor);
                        var cartaoDecimal = ulong.Parse(cartao.ToString());
                        idfaceProvider.CriarCartao(visitante.Id, cartaoDecimal);
                    }
                }
            }

        }
        /// <summary>
        /// Deactivation removes cards, photo and user from each terminal. The database row stays,
        /// and its Ativo flag is updated later by the caller's property copy (or by EmpresaService).
        /// </summary>
        public void DesativarVisitante(long id, List<Equipamento> equipamentos)
        {
            if (equipamentos.Count > 0)
            {
                foreach (var equipamento in equipamentos)
                {
                    var idfaceProvider = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);
                    if (idfaceProvider == null)
                        throw new Exception("O Equipamento com IP: " + equipamento.IP + ", não foi encontrado. Entre em contato com o suporte técnico.");
                    // RemoverFaceId reads the visitor from the session by id and throws before
                    // touching the terminal if no such visitor is stored.
                    this.RemoverFaceId(id, idfaceProvider);
                }
            }
        }
        /// <summary>
        /// Runs three passes over the terminals: photo, then card, then name and document. An empty
        /// list, which EditarVisitante passes for an inactive visitor, skips every terminal call
        /// but still enforces ValidarVinculacao.
        /// </summary>
        private void AtualizarVisitante(Entities.Visitante visitante, Entities.Visitante entidadeExistente, List<Equipamento> equipamentos)
        {
            ValidarVinculacao(visitante, entidadeExistente);

            // An active visitor's first photo triggers full registration, which also creates the
            // terminal user.
            if (entidadeExistente.Foto == null && visitante.Foto != null && visitante.Ativo == true)
            {
                if (equipamentos.Count > 0)
                {
                    foreach (var equipamento in equipamentos)
                    {
                        var idfaceProvider = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);
                        if (idfaceProvider == null)
                            throw new Exception("O Equipamento com IP: " + equipamento.IP + ", não foi encontrado. Entre em contato com o suporte técnico.");
                        CadastrarFoto(idfaceProvider, visitante);
                    }
                }
            }
            else
            {
                if (equipamentos.Count > 0)
                {
                    foreach (var equipamento in equipamentos)
                    {
                        var idfaceProvider = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);
                        if (idfaceProvider == null)
                            throw new Exception("O Equipamento com IP: " + equipamento.IP + ", não foi encontrado. Entre em contato com o suporte técnico.");

                        // A terminal that lacks this user gets full registration. A terminal that
                        // has the user gets its photo deleted and uploaded again, even when the
                        // picture has not changed.
                        var foto = idfaceProvider.ObterUsuario(visitante.Id);
                        if (foto.users.Count() == 0)
                        {
                            CadastrarFoto(idfaceProvider, visitante);
                        }
                        else
                        {
                            idfaceProvider.DeletarFotoVisitante(visitante.Id);
                            var epoch = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                            var retorno = idfaceProvider.CriarImagemUsuario(visitante.Id, epoch, 0, visitante.Foto);
                            if (!retorno)
                                throw new Exception("Problema ao inserir imagem!");
                        }
                    }
                }
            }
            // On every edit that carries a tag, each terminal's card for this user is deleted and
            // created again, whether or not the tag changed. The tag text is parsed with the same
            // "major,minor" rule as SalvarVisitante.
            if (!string.IsNullOrEmpty(visitante.NumeroTag))
            {
                foreach (var equipamento in equipamentos)
                {
                    var idfaceProvider = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);
                    if (idfaceProvider == null)
                        throw new Exception("O Equipamento com IP: " + equipamento.IP + ", não foi encontrado. Entre em contato com o suporte técnico.");

                    var numerodecartao = visitante.NumeroTag.Split(',');
                    var cardMajor = int.Parse(numerodecartao[0]);
                    var cardMinor = numerodecartao.Length > 1 ? int.Parse(numerodecartao[1]) : 0;
                    var cartao = CartaoConverter.ConvertToApiValue(cardMajor, cardMinor);
                    var cartaoDecimal = ulong.Parse(cartao.ToString());
                    idfaceProvider.DeletarCartaoPorPessoaId(visitante.Id);
                    idfaceProvider.CriarCartao(visitante.Id, cartaoDecimal);

                }
            }

            // True only when the incoming tag is empty and there are terminals to update.
            var removerCartao = string.IsNullOrEmpty(visitante.NumeroTag) && equipamentos.Count() > 0 ? true : false;

            //VERIFICO SE ALGUM DADO DO VISITANTE FOI MUDADO
            var nomeAlterado = visitante.Nome != entidadeExistente.Nome;
            // Documents are compared using RG when it is present, else CPF, which is the same
            // value CadastrarFoto sends. Example: stored RG empty and CPF "111", incoming RG "222"
            // compares "222" with "111", so docAlterado is true even though the CPF is unchanged.
            var novoDocumento = !string.IsNullOrEmpty(visitante.RG) ? visitante.RG : visitante.CPF;
            var docAntigo = !string.IsNullOrEmpty(entidadeExistente.RG) ? entidadeExistente.RG : entidadeExistente.CPF;

            var docAlterado = novoDocumento != docAntigo;

            var dadosAlterados = (nomeAlterado || docAlterado);

            if ((removerCartao || dadosAlterados) && equipamentos.Count() > 0)
            {
                foreach (var equipamento in equipamentos)
                {
                    var api = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);
                    if (api == null)
                        throw new Exception("O Equipamento com IP: " + equipamento.IP + ", não foi encontrado. Entre em contato com o suporte técnico.");

                    //CASO O USUARIO TENHA REMOVIDO A TAG, VAMOS REMOVE-LA DA API
                    if (removerCartao && !string.IsNullOrEmpty(entidadeExistente.NumeroTag))
                        api.DeletarCartaoPorPessoaId(entidadeExistente.Id);


                    //VERIFICO SE ALGUM DADO DO VISITANTE FOI MUDADO, CASO TENHA, FAÇO O UPDATE
                    if (dadosAlterados)
                    {
                        // Name and document go out in separate AlterarPessoa calls: first the name
                        // with a null document, then an empty name with the new document.
                        if (nomeAlterado)
                        {
                            api.AlterarPessoa(visitante.Nome, visitante.Id, null);
                        }

                        if (docAlterado)
                        {
                            api.AlterarPessoa("", visitante.Id, novoDocumento);
                        }
                    }

                }
            }

        }

        /// <summary>
        /// Reflection copies every public property of Visitante, including Id and the collections,
        /// from the incoming object onto the stored one. A null or empty incoming value therefore
        /// replaces the stored value.
        /// </summary>
        private void AtualizarPropriedades(Entities.Visitante visitante, Entities.Visitante entidadeExistente)
        {
            var propriedades = typeof(Entities.Visitante).GetProperties();

            foreach (var propriedade in propriedades)
            {
                var valor = propriedade.GetValue(visitante);
                propriedade.SetValue(entidadeExistente, valor);  //aqui está setando na entidade existente
            }
        }

        private Empresa ObterEmpresa(string nome)
        {
            // Returns the first company with exactly this name, whether active or not, or null.
            var empresa = _session.Query<Empresa>().FirstOrDefault(x => x.Nome == nome);
            return empresa;
        }
        /// <summary>
        /// Only the incoming object's links decide the outcome: it must carry a responsible person,
        /// a company, or both.
        /// </summary>
        private void ValidarVinculacao(Entities.Visitante visitante, Entities.Visitante entidadeExistente)
        {
            var vinculado = entidadeExistente.Responsavel;
            var vinculadoEmpresa = entidadeExistente.Empresa;

            var novoVinculado = visitante.Responsavel != null ? true : false;
            var novoVinculadoEmpresa = visitante.Empresa != null ? true : false;

            if (!novoVinculado && !novoVinculadoEmpresa)
            {
                throw new Exception("Visitante precisa estar vinculado a uma pessoa ou empresa.");
            }
        }
        /// <summary>
        /// On the terminal, this deletes each card listed for the id, then the photo, then the
        /// user. The visitor must exist in the session; otherwise "Cadastro não encontrado" is
        /// thrown before any terminal call.
        /// </summary>
        public void RemoverFaceId(long id, IdFaceProvider idfaceProvider)
        {
            var pessoa = _session.Get<Entities.Visitante>(id);
            if (pessoa != null)
            {
                var cartoes = idfaceProvider.ObterCartao(pessoa.Id);
                foreach (var cartao in cartoes)
                {
                    if (cartao != null)
                    {
                        idfaceProvider.DeletarCartao(cartao.id);
                    }
                }

                idfaceProvider.DeletarFotoVisitante(pessoa.Id);
                idfaceProvider.DeletarVisitante(pessoa.Id);

                return;
            }
            throw new Exception("Cadastro não encontrado.");
        }

        /// <summary>
        /// The check reads the first stored vehicle linked to the same visitor and rejects the save
        /// if that vehicle also has a Pessoa. veiculo.Visitante must be set, because its Id drives
        /// the query. SaveOrUpdate then inserts or updates the vehicle depending on whether it is
        /// already persisted.
        /// </summary>
        public void SalvarVeiculo(Veiculo veiculo)
        {
            using (var transacao = _session.BeginTransaction())
            {
                try
                {
                    var veiculoExistente = _session.Query<Veiculo>().Where(x => x.Visitante.Id == veiculo.Visitante.Id).FirstOrDefault();
                    if (veiculoExistente != null)
                    {
                        if (veiculoExistente.Pessoa != null)
                            throw new Exception("Veículo está Vinculado a uma Pessoa!");
                    }

                    _session.SaveOrUpdate(veiculo);
                    transacao.Commit();
                    return;
                }
                catch (Exception ex)
                {
                    transacao.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Loads every visitor with its responsible person and then filters in memory. All filters
        /// combine with AND, and an empty or whitespace argument skips its filter.
        /// </summary>
        public List<Entities.Visitante> ObterVisitantes
            (string nome = null,
             string cpf = null,
             string rg = null,
             string status = null,
             string pessoa = null,
             int? qtdRegistros = default)
        {
            var visitante = _session.Query<Entities.Visitante>().Fetch(x => x.Responsavel).ToList();

            if (!string.IsNullOrWhiteSpace(nome))
            {
                // Each part of the name must appear in Nome, ignoring case. For example, "ana
                // silva" keeps "Ana Maria Silva" and drops "Ana Souza". Repeated separators
                // produce empty parts, and those match every name.
                var nomesParaBuscar = nome.Split(' ', '\u0001');
                foreach (var parteNome in nomesParaBuscar)
                {
                    visitante = visitante.Where(x => x.Nome.ToUpper().Contains(parteNome.ToUpper())).ToList();
                }
            }

            if (!string.IsNullOrWhiteSpace(cpf))
                visitante = visitante.Where(x => x.CPF == cpf).ToList();

            if (!string.IsNullOrWhiteSpace(rg))
                visitante = visitante.Where(x => x.RG == rg).ToList();

            if (!string.IsNullOrWhiteSpace(pessoa))
            {
                var nomesParaBuscar = pessoa.Split(' ', '\u0001');
                foreach (var parteNome in nomesParaBuscar)
                {
                    // Visitors without a responsible person are dropped whenever this filter is
                    // used.
                    visitante = visitante.Where(x => x.Responsavel != null && x.Responsavel.Nome.ToUpper().Contains(parteNome.ToUpper())).ToList();
                }
            }

            if (!string.IsNullOrWhiteSpace(status) && status != "Todos")
            {
                bool ativo = status == "Ativo";
                visitante = visitante.Where(x => x.Ativo == ativo).ToList();
            }

            visitante = visitante.OrderBy(x => x.Nome).ToList();

            // Sorting by Nome comes before Take, so qtdRegistros = 10 returns the first ten names
            // in alphabetical order. Null or 0 returns all.
            if (qtdRegistros != null && qtdRegistros.Value > 0)
                visitante = visitante.Take(qtdRegistros.Value).ToList();

            var retorno = visitante.ToList();

            foreach (var visitanteItem in retorno)
            {
                // Vehicles are loaded only for the visitors that survive the filters.
                NHibernateUtil.Initialize(visitanteItem.Veiculos);
            }
            return retorno;
        }

        //Obtem todos os registros do banco na tela de gestão
        public List<Entities.Visitante> ObterVisitantes()
        {
            // Eager fetches fill vehicles, person and company in a single query. Equipamentos is
            // then loaded separately, with one extra load per visitor.
            var retorno = _session.Query<Entities.Visitante>()
                            .Fetch(x => x.Veiculos)
                            .Fetch(x => x.Responsavel)
                            .Fetch(x => x.Empresa)
                            .ToList();


            foreach (var item in retorno)
            {
                NHibernateUtil.Initialize(this._session.Get<Entities.Visitante>(item.Id).Equipamentos);
            }
            return retorno;
        }

        /// <summary>
        /// Terminals are cleared first. Then database rows are deleted in order: reservations,
        /// equipment links, vehicle tags, the Equipamentos collection, and finally the visitor. A
        /// rollback of the database steps does not restore the terminal deletions.
        /// </summary>
        public void RemoverVisitante(long id, List<Equipamento> equipamentos)
        {
            var pessoa = _session.Get<Entities.Visitante>(id);
            if (pessoa == null)
            {
                throw new Exception("Cadastro não encontrado.");
            }

            long idFace = pessoa.Id;
            using (var transacao = _session.BeginTransaction())
            {
                try
                {
                    var pessoasVisitanteEquipamento = _session.Query<PessoaVisitanteEquipamento>()
                        .Where(x => x.Visitante.Id == id)
                        .ToList();

                    foreach (var equipamento in equipamentos)
                    {
                        var api = this.LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);
                        if (api == null)
                        {
                            throw new Exception("O Equipamento com IP: " + equipamento.IP + " não foi encontrado. Entre em contato com o suporte técnico.");
                        }

                        // Only the first user id the terminal returns for this visitor is deleted,
                        // photo first and then the user. Cards are not deleted in this loop,
                        // unlike in RemoverFaceId.
                        var visitante = api.ObterVisitante(idFace);
                        if (visitante.users.Count() > 0)
                        {
                            var retorno = visitante.users.Select(x => x.id).First();
                            api.DeletarFotoVisitante(retorno);
                            api.DeletarVisitante(retorno);
                        }
                    }



                    var reservas = _session.Query<Reserva>()
                        .Where(x => x.Visitante.Id == id)
                        .ToList();

                    foreach (var reserva in reservas)
                    {
                        _session.Delete(reserva);
                    }

                    foreach (var pessoaVisitanteEquipamento in pessoasVisitanteEquipamento)
                    {
                        _session.Delete(pessoaVisitanteEquipamento);
                        // Flush sends each link deletion to the database right away, before the
                        // later steps of the transaction.
                        _session.Flush();
                    }
                    // Each of the visitor's vehicles that has a card is removed from the terminals
                    // where that card is linked, and its Cartao row is deleted.
                    RemoverTagCarrosVisitante(pessoa.Veiculos);

                    pessoa.Equipamentos.Clear();
                    _session.Delete(pessoa);
                    transacao.Commit();

                    return;
                }
                catch (Exception ex)
                {
                    transacao.Rollback();
                    throw;
                }
            }
        }

        public Veiculo ObterVeiculoPorPlaca(string placa)
        {
            // Returns the first vehicle whose plate equals the argument, or null.
            var placaExiste = _session.Query<Veiculo>().FirstOrDefault(x => x.Placa == placa);
            return placaExiste;
        }

        public PasswordResponse ObterSenhaHashESalt(string password, IdFaceProvider idfaceProvider)
        {
            // Passes the password straight to the given terminal provider and returns its answer.
            var hash = idfaceProvider.ObterSenhaHashESalt(password);
            return hash;
        }
        /// <summary>
        /// For each non-null vehicle with a card, finds the distinct terminals where that card is
        /// linked and calls RemoverTag once per terminal. A card linked to no terminal is left
        /// alone, including its database row.
        /// </summary>
        private void RemoverTagCarrosVisitante(IEnumerable<Veiculo> veiculos)
        {
            foreach (var veiculo in veiculos)
            {
                if (veiculo != null)
                {
                    if (veiculo?.Cartao != null)
                    {
                        //Obter os equipamentos relacionados ao cartão
                        var equipamentos = _session.Query<CartaoPessoaVisitanteEquipamento>()
                            .Where(x => x.Cartao == veiculo.Cartao)
                            .Select(x => x.Equipamento)
                            .Distinct()
                            .ToList();

                        if (equipamentos.Any())
                        {
                            //Remover o cartão em todos os equipamentos
                            foreach (var equipamento in equipamentos)
                            {
                                RemoverTag(_session, veiculo.Cartao.Id, veiculo, equipamento);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Deletes every link row of the card, for all terminals and not just this one. Then, on
        /// the given terminal, deletes the user whose id equals the vehicle's Id: as a person when
        /// the vehicle has a Pessoa, as a visitor otherwise. Finally it deletes the Cartao row. A
        /// missing card throws before anything is changed.
        /// </summary>
        private void RemoverTag(ISession _session, long cartaoId, Veiculo  veiculo, Equipamento equipamento)
        {
            var cartao = _session.Get<Cartao>(cartaoId);
            if (cartao == null)
            {
                throw new Exception("tag não encontrada.");
            }

            var pessoasVisitanteEquipamento = _session.Query<CartaoPessoaVisitanteEquipamento>()
                .Where(x => x.Cartao.Id == cartaoId)
                .ToList();

            foreach (var pessoaVisitanteEquipamento in pessoasVisitanteEquipamento)
            {
                _session.Delete(pessoaVisitanteEquipamento);
            }

            var api = this.LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);
            if (api == null)
            {
                throw new Exception("O Equipamento com IP: " + equipamento.IP + ", não foi encontrado. Entre em contato com o suporte técnico.");
            }

            if (veiculo.Pessoa != null)
            {
                var pessoa = api.ObterUsuario(veiculo.Id);
                if (pessoa.users.Count() > 0)
                {
                    var id = pessoa.users.First().id;
                    api.DeletarPessoa(id);
                }
            }
            else
            {
                var visitante = api.ObterUsuario(veiculo.Id);
                if (visitante.users.Count() > 0)
                {
                    var id = visitante.users.First().id;
                    api.DeletarVisitante(id);
                }
            }



            _session.Delete(cartao);
        }

        /// <summary>
        /// Only active visitors are searched. A document match on CPF or RG wins and returns at
        /// once; the name search runs only when the document finds nothing. If both arguments are
        /// empty, the result is an empty list.
        /// </summary>
        public List<Entities.Visitante> ObterVisitantes(string documento, string nome)
        {
            var retorno = new List<Entities.Visitante>();
            
            if(!string.IsNullOrEmpty(documento))
            {
                retorno = _session.Query<Entities.Visitante>().Where(x => x.Ativo && (x.CPF == documento || x.RG == documento)).Fetch(x => x.Responsavel).ToList();
                foreach(var item in retorno)
                {
                    ObterEmpresa(item);
                }
                if (retorno.Any())
                    return retorno;
            }

            if (!string.IsNullOrEmpty(nome))
            {
                // Splits on spaces only. Each part adds a Contains condition to the database
                // query, so every part must appear somewhere in Nome.
                string[] nomesParaBuscar = nome.Split(' ');
                var query = _session.Query<Entities.Visitante>().Where(x => x.Ativo);
                foreach (var parteNome in nomesParaBuscar)
                {
                    query = query.Where(x => x.Nome.Contains(parteNome));
                }

                retorno = query.ToList();
                foreach (var item in retorno)
                {
                    ObterEmpresa(item);
                }
           }
            return retorno;
        }

        public List<Entities.Visitante> ObterVisitantePorResponsavel(long id)
        {
            // Returns every visitor whose responsible person has this id, with vehicles, person
            // and company fetched eagerly, and with Equipamentos loaded per visitor afterwards.
            var retorno = _session.Query<Entities.Visitante>()
                            .Fetch(x => x.Veiculos)
                            .Fetch(x => x.Responsavel)
                            .Fetch(x => x.Empresa)
                            .Where(x => x.Responsavel.Id == id)
                            .ToList();

            foreach (var item in retorno)
            {
                NHibernateUtil.Initialize(this._session.Get<Entities.Visitante>(item.Id).Equipamentos);
            }
            return retorno;
        }

        public Entities.Visitante ObterVisitantePorId(long id)
        {
            // Fetches a single visitor with its vehicles, person and company. Its Equipamentos
            // collection is then loaded through the session before it is returned.
            var retorno = _session.Query<Entities.Visitante>()
                                        .Fetch(x => x.Veiculos)
                                        .Fetch(x => x.Responsavel)
                                        .Fetch(x => x.Empresa)
                                        .Where(x => x.Id == id)
                                        .FirstOrDefault();

            NHibernateUtil.Initialize(this._session.Get<Entities.Visitante>(retorno.Id).Equipamentos);
            return retorno;
        }

    }
}
