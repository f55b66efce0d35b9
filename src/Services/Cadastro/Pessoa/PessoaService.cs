/*
 * Keeps person records in the NHibernate database and the users on IdFace access devices in step
 * with each other, and also handles the vehicles, visitors and tag cards tied to a person. Each
 * write method opens a transaction on the shared _session, does its database work and device calls
 * inside it, then commits, or rolls back and rethrows on an exception. Device access goes through
 * an IdFaceProvider built fresh from an equipment's IP, user and password, so every device is
 * reached with its own credentials. Saving and editing push photo, name, document and tag card to
 * the devices; removal clears visitors, reservations, deliveries, vehicle tags and device users
 * before the person row goes. Read methods fetch vehicles and force other lazy associations to
 * load before returning.
 */
using FluentNHibernate.Utils;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Entities.DTO;
using BRAVITRA.Interfaces.Cadastro.Pessoa;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.Provider;
using NHibernate;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRAVITRA.Services.Cadastro.Pessoa
{
    using Entrega = BRAVITRA.Entities.Entrega;
    using Reserva = BRAVITRA.Entities.Reserva;
    using Veiculo = BRAVITRA.Entities.Veiculo;
    using Visitante = BRAVITRA.Entities.Visitante;

    /// <summary>
    /// Service for the person entity: the GestaoService base supplies the _session field that every
    /// method here queries and opens transactions on, and IPessoa is the contract callers use.
    /// </summary>
    public class PessoaService : GestaoService<Entities.Pessoa>, IPessoa
    {
        public PessoaService(ISession session) : base(session)
        {

        }
        /// <summary>
        /// Updates one vehicle of a person in its own transaction. The person is loaded by id and
        /// the vehicle is matched by Id inside that person's Veiculos, so an Id that belongs to
        /// another person's vehicle fails with the not-found message instead of being edited. Only
        /// Marca, Modelo, Cor and Placa are copied from veiculoAtualizado; other fields of the
        /// stored vehicle keep their values, and the new plate is not checked against other
        /// vehicles.
        /// </summary>
        public void EditarVeiculo(long pessoaId, Veiculo veiculoAtualizado)
        {
            using (var transaction = _session.BeginTransaction())
            {
                try
                {
                    var pessoa = _session.Get<Entities.Pessoa>(pessoaId);
                    if (pessoa == null)
                    {
                        throw new Exception("Pessoa não encontrada.");
                    }

                    var veiculo = pessoa.Veiculos.FirstOrDefault(v => v.Id == veiculoAtualizado.Id);
                    if (veiculo == null)
                    {
                        throw new Exception("Veículo não encontrado.");
                    }

                    veiculo.Marca = veiculoAtualizado.Marca;
                    veiculo.Modelo = veiculoAtualizado.Modelo;
                    veiculo.Cor = veiculoAtualizado.Cor;
                    veiculo.Placa = veiculoAtualizado.Placa;

                    // The vehicle came from the session, so its changes are tracked anyway; Commit
                    // flushes them to the database.
                    _session.Update(veiculo);
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // Any failure, including the two not-found exceptions above, undoes the
                    // transaction, and throw without an argument passes the original exception and
                    // stack trace up to the caller.
                    transaction.Rollback();
                    throw;
                }
            }
        }
        /// <summary>
        /// Stores a vehicle in its own transaction after checking that no stored vehicle already
        /// uses the same Placa.
        /// </summary>
        public void SalvarVeiculo(Veiculo veiculo)
        {
            using (var transaction = _session.BeginTransaction())
            {
                try
                {
                    // The comparison is an exact match in the database and does not look at Id, so
                    // a vehicle already stored with this plate, the passed one included, makes the
                    // call throw before anything is written.
                    var veiculoExiste = _session.Query<Veiculo>().Where(x => x.Placa == veiculo.Placa).FirstOrDefault();
                    if (veiculoExiste != null)
                    {
                        throw new Exception("Já existe um veículo com a mesma placa cadastrado na base de dados.");
                    }
                    else
                    {

                        // SaveOrUpdate inserts a vehicle with no identifier yet and updates one
                        // that has an identifier; nothing is written until Commit.
                        _session.SaveOrUpdate(veiculo);

                    }
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns every person with the Veiculos collection fetched in the same query, then loads
        /// Empresa and Equipamentos for each one so callers can read them without more lazy
        /// loading.
        /// </summary>
        public List<Entities.Pessoa> ObterPessoas()
        {
            // NHibernate returns each person once, even when several vehicles are fetched.
            var result = _session.Query<Entities.Pessoa>().Fetch(x => x.Veiculos).ToList();
            foreach(var item in result)
            {
                // Get returns the instance the session already holds for this Id, the same object
                // that sits in result, so Initialize fills the association on the returned person.
                // With 50 people the loop makes 100 Initialize calls.
                NHibernate.NHibernateUtil.Initialize(this._session.Get<Entities.Pessoa>(item.Id).Empresa);
                NHibernate.NHibernateUtil.Initialize(this._session.Get<Entities.Pessoa>(item.Id).Equipamentos);
            }
            return result;
        }
        public Entities.Pessoa ObterDocumento(string documento)
        {
            // Finds an active person whose CPF equals documento; ToList runs the query and
            // FirstOrDefault then takes the first match in memory, or null when there is none.
            var cpfCadastrado = _session.Query<Entities.Pessoa>().Fetch(x => x.Veiculos).Where(x => x.CPF == documento && x.Ativo).ToList().FirstOrDefault();
            if (cpfCadastrado == null)
            {
                // Only when no active CPF match exists is the same value tried against RG, so a
                // CPF match always wins. Example: documento "123" with one active person having
                // CPF "123" and another having RG "123" returns the first.
                cpfCadastrado = _session.Query<Entities.Pessoa>().Fetch(x => x.Veiculos).Where(x => x.RG == documento && x.Ativo).ToList().FirstOrDefault();
            }

            if (cpfCadastrado != null)
            {
                // Empresa and Equipamentos are loaded only for a found person; on no match the
                // method returns null with nothing else loaded.
                NHibernate.NHibernateUtil.Initialize(this._session.Get<Entities.Pessoa>(cpfCadastrado.Id).Empresa);
                NHibernate.NHibernateUtil.Initialize(this._session.Get<Entities.Pessoa>(cpfCadastrado.Id).Equipamentos);
            }
            return cpfCadastrado;
        }

        /// <summary>
        /// Builds a new IdFaceProvider for one device from its address and credentials; every
        /// caller passes an equipment's IP, Usuario and Senha, and nothing is cached, so each loop
        /// iteration below gets its own provider.
        /// </summary>
        private IdFaceProvider LogarIdFace(string url, string login, string password)
        {
            return new IdFaceProvider(url, login, password);
        }

        /// <summary>
        /// Inserts a new person and, when equipment is attached, registers the person on each
        /// device. Without equipment the person is only saved. With equipment, the tag number must
        /// be unused, the person is saved, and for each device an active person gets photo, user
        /// and group entry, and any person with a tag gets a card. On failure the last device where
        /// photo registration began is cleaned and the transaction rolled back.
        /// </summary>
        public void SalvarPessoa(Entities.Pessoa pessoa)
        {
            // Holds the provider of the most recent device whose registration started, so the
            // catch block knows where a device user may have been left behind.
            IdFaceProvider idfaceProviderSalvar = null;

            using (var transaction = _session.BeginTransaction())
            {
                try
                {
                    // The tag uniqueness check below sits inside this branch, so a person saved
                    // with no equipment goes straight to Save without it.
                    if (pessoa.Equipamentos.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(pessoa.NumeroTag))
                        {
                            // Any stored person with the same NumeroTag, active or not, blocks the
                            // insert.
                            var existeCartao = _session.Query<Entities.Pessoa>().Where(x => x.NumeroTag == pessoa.NumeroTag).FirstOrDefault();
                            if (existeCartao != null)
                                throw new Exception("Esse número de tag já está cadastrada no banco de dados!");
                        }
                        // Saving before the device calls gives pessoa its Id in the session, and
                        // that Id is what CadastrarFoto and CriarCartao send to each device.
                        _session.Save(pessoa);

                        foreach (Equipamento equipamento in pessoa.Equipamentos)
                        {
                            IdFaceProvider idfaceProvider = LogarIdFace
                            (
                                equipamento.IP,
                                equipamento.Usuario,
                                equipamento.Senha
                            );

                            if (idfaceProvider == null)
                            {
                                throw new Exception($"O Equipamento com IP: {equipamento.IP}, não foi encontrado. Entre em contato com o suporte técnico.");
                            }

                            // Only an active person gets a face record; the card step below runs
                            // for inactive people too.
                            if (idfaceProvider != null && pessoa != null && pessoa.Ativo)
                            {
                                // The provider is remembered before CadastrarFoto, so if that call
                                // throws partway the catch block can still remove what reached
                                // this device.
                                idfaceProviderSalvar = idfaceProvider;
                                CadastrarFoto(idfaceProvider, pessoa);
                            }

                            if (!string.IsNullOrEmpty(pessoa.NumeroTag))
                            {
                                // NumeroTag is read as "facility,card". Example: "12,3456" gives
                                // codFacilidade 12 and numeroCartao 3456; "12" alone gives
                                // numeroCartao 0. A part that is not an integer makes int.Parse
                                // throw, which rolls the whole save back.
                                string[] partesFacilidade = pessoa.NumeroTag.Split(',');
                                int codFacilidade = int.Parse(partesFacilidade[0]);
                                int numeroCartao = partesFacilidade.Length > 1 ? int.Parse(partesFacilidade[1]) : 0;
                                // CartaoConverter combines the two parts into one ulong, which
                                // becomes the card value sent to the device.
                                ulong cardValue = CartaoConverter.ConvertToApiValue(codFacilidade, numeroCartao);
                                // Formatting the ulong as text and parsing it back yields the same
                                // number, so finalRd equals cardValue.
                                ulong finalRd = ulong.Parse(cardValue.ToString());
                                idfaceProvider.CriarCartao(pessoa.Id, finalRd);
                            }

                        }
                    }
                    else
                        _session.Save(pessoa);

                    // Commit runs only after every device call succeeded, so a device failure
                    // leaves no person row behind.
                    transaction.Commit();
                }
                catch (System.Exception)
                {
                    // Rollback and device cleanup run only while the transaction is still active.
                    if (transaction.IsActive)
                    {

                        // verifica se idFaceProviderSalvar na idFace exista registrado nesse provider 
                        // pois chama o metodo para excluir no idFace 

                        if (idfaceProviderSalvar != null && idfaceProviderSalvar.ObterUsuario(pessoa.Id).users.Any())
                        {
                            // Only the device in idfaceProviderSalvar is cleaned, and only when it
                            // reports a user with this Id; RemoverFaceId deletes that user's
                            // cards, photo and user record there.
                            RemoverFaceId(pessoa.Id, idfaceProviderSalvar);
                        }
                        // Rollback comes after cleanup because RemoverFaceId reloads the person
                        // through the session, which still holds the saved person at this point.
                        transaction.Rollback();
                    }
                    throw;
                }
            }
        }
        /// <summary>
        /// Registers one person on one device, in this order: send the photo, create the device
        /// user with name and document, add the user to the group, then attach the image to the
        /// user. Only the last step reports failure through its return value; a false result
        /// throws, and the caller's catch handles removal.
        /// </summary>
        private static void CadastrarFoto(IdFaceProvider idfaceProvider, Entities.Pessoa _pessoa)
        {
            var imagem = _pessoa.Foto;
            var pessoaId = _pessoa.Id;
            // The image record is stamped with the current Unix time in seconds and posicao 0.
            var tempo = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            int posicao = 0;
            // RG is sent as the document when it is non-empty, otherwise CPF; a person with both
            // empty sends the CPF value as it stands.
            var idCard = !string.IsNullOrEmpty(_pessoa.RG) ? _pessoa.RG : _pessoa.CPF;

            idfaceProvider.EnviarImagem(_pessoa.Foto);
            idfaceProvider.CriarPessoa(pessoaId, _pessoa.Nome, idCard);
            idfaceProvider.CadastrarNoUserGroup(pessoaId);
            if (!idfaceProvider.CriarImagemUsuario(pessoaId, tempo, posicao, imagem))
            {
                throw new System.Exception("Problema ao inserir imagem!");
            }
        }

        public Entities.Pessoa ObterPorId(long id)
        {
            // Returns null when no person has this id.
            return _session.Query<Entities.Pessoa>().FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Applies the edited person in pessoa onto the stored person with the given id, merges its
        /// equipment and vehicles, updates every linked device to match, then copies the scalar
        /// fields and commits. The device work compares the incoming values with the stored ones,
        /// so it must run before the copy at the end. A failure anywhere rolls back the database
        /// work and rethrows.
        /// </summary>
        public void EditarPessoa(Entities.Pessoa pessoa, long id)
        {
            using (var transaction = _session.BeginTransaction())
            {
                try
                {
                    var pessoaObj = _session.Get<Entities.Pessoa>(id);

                    if (pessoaObj == null)
                    {
                        throw new Exception("Cadastro não encontrado");
                    }

                    // The uniqueness query runs only when the tag is set and differs from the
                    // stored one, so keeping one's own tag never trips it.
                    if (!string.IsNullOrEmpty(pessoa.NumeroTag) && pessoa.NumeroTag != pessoaObj.NumeroTag)
                    {
                        var existeCartao = _session.Query<Entities.Pessoa>().Where(x => x.NumeroTag == pessoa.NumeroTag).FirstOrDefault();
                        if (existeCartao != null)
                            throw new System.Exception("Esse número de tag já está cadastrada no banco de dados!");
                    }

                    // When the incoming equipment list is null or empty this merge is skipped and
                    // the stored list is what the device loop below walks.
                    if (pessoa.Equipamentos != null && pessoa.Equipamentos.Count() > 0)
                    {
                        // Stored equipment whose Id is absent from the incoming list is dropped;
                        // ToList copies the matches first, because removing from the collection
                        // while enumerating it would throw.
                        foreach (var e in pessoaObj.Equipamentos.Where(e => !pessoa.Equipamentos.Any(n => n.Id == e.Id)).ToList())
                        {
                            pessoaObj.Equipamentos.Remove(e);
                        }

                        foreach (var equipamento in pessoa.Equipamentos)
                        {
                            // An Id above zero names stored equipment, which is loaded and
                            // overwritten field by field; an Id of zero or less is treated as new
                            // and added as given. An Id above zero with no stored row is ignored.
                            if (equipamento.Id > 0)
                            {
                                var equipamentoDb = _session.Get<Equipamento>(equipamento.Id);

                                if (equipamentoDb != null)
                                {
                                    equipamentoDb.Descricao = equipamento.Descricao;
                                    equipamentoDb.IP = equipamento.IP;
                                    equipamentoDb.Porta = equipamento.Porta;
                                    equipamentoDb.Usuario = equipamento.Usuario;
                                    equipamentoDb.Senha = equipamento.Senha;
                                    equipamentoDb.Ativo = equipamento.Ativo;
                                    equipamentoDb.Facial = equipamento.Facial;

                                    // The Any check keeps an equipment from appearing twice in the
                                    // person's list.
                                    if (!pessoaObj.Equipamentos.Any(x => x.Id == equipamentoDb.Id))
                                    {
                                        pessoaObj.Equipamentos.Add(equipamentoDb);
                                    }
                                }
                            }
                            else
                            {
                                pessoaObj.Equipamentos.Add(equipamento);
                            }
                        }

                    }

                    // Vehicles merge the same way: stored ones missing from the incoming list are
                    // removed, matching Ids get Placa, Modelo, Cor and Marca copied, and the rest
                    // are added. An empty or null incoming list leaves the stored vehicles
                    // untouched.
                    if (pessoa.Veiculos != null && pessoa.Veiculos.Count() > 0)
                    {
                        foreach (Veiculo v in pessoaObj.Veiculos.Where(v => !pessoa.Veiculos.Any(n => n.Id == v.Id)).ToList())
                        {
                            pessoaObj.Veiculos.Remove(v);
                        }
                        foreach (Veiculo novo in pessoa.Veiculos)
                        {
                            // A vehicle whose Id matches no stored vehicle goes to the Add branch.
                            var existente = pessoaObj.Veiculos.FirstOrDefault(v => v.Id == novo.Id);
                            if (existente != null)
                            {
                                existente.Placa = novo.Placa;
                                existente.Modelo = novo.Modelo;
                                existente.Cor = novo.Cor;
                                existente.Marca = novo.Marca;
                            }
                            else
                            {
                                pessoaObj.Veiculos.Add(novo);
                            }
                        }
                    }
                    // Runs once per equipment in the merged list, iterating over a copy. At this
                    // point pessoaObj still holds the old Ativo, NumeroTag, Nome, RG, CPF and
                    // Foto, and each branch decides what to send by comparing them with pessoa.
                    foreach (var e in pessoaObj.Equipamentos.ToList())
                    {
                        IdFaceProvider idfaceProvider = LogarIdFace
                        (
                            e.IP,
                            e.Usuario,
                            e.Senha
                        );

                        if (idfaceProvider == null)
                        {
                            throw new Exception($"O Equipamento com IP: {e.IP} não foi encontrado.");
                        }

                        // The device's users for this person are read once, before the branches;
                        // they decide between creating and updating in the stay-active case and
                        // drive card removal on deactivation.
                        var usuarios = idfaceProvider.ObterUsuario(pessoaObj.Id).users;

                        // Four cases: inactive to active registers the person; active to inactive
                        // removes cards and the device user; active to active creates or updates;
                        // inactive to inactive sends nothing to the device.
                        if (pessoa.Ativo != pessoaObj.Ativo)
                        {
                            // Reactivation: the person is created on the device with the same four
                            // steps, in the same order, as in CadastrarFoto.
                            if (pessoa.Ativo && !pessoaObj.Ativo)
                            {
                                var imagem = pessoa.Foto;
                                var pessoaId = pessoa.Id;
                                var tempo = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                                int posicao = 0;

                                idfaceProvider.EnviarImagem(imagem);
                                idfaceProvider.CriarPessoa(pessoaId, pessoa.Nome, !string.IsNullOrEmpty(pessoa.RG) ? pessoa.RG : pessoa.CPF);

                                idfaceProvider.CadastrarNoUserGroup(pessoaId);

                                if (!idfaceProvider.CriarImagemUsuario(pessoaId, tempo, posicao, imagem))
                                {
                                    // When the image cannot be attached, the device user just
                                    // created is deleted before throwing, so the device is not
                                    // left with a user lacking a face image.
                                    idfaceProvider.DeletarPessoa(pessoaId);
                                    throw new System.Exception("Problema ao inserir imagem!");
                                }

                                // Cards are read after the user exists, so the count reflects
                                // cards already held for this Id on the device.
                                var listIdfaceCartaoPessoa = idfaceProvider.ObterCartao(pessoaId);

                                if (!string.IsNullOrEmpty(pessoa.NumeroTag))
                                {
                                    // A card is created only when the device holds none for this
                                    // person.
                                    if (listIdfaceCartaoPessoa.Count == 0)
                                    {
                                        string[] partesFacilidade = pessoa.NumeroTag.Split(',');
                                        int codFacilidade = int.Parse(partesFacilidade[0]);
                                        int numeroCartao = partesFacilidade.Length > 1 ? int.Parse(partesFacilidade[1]) : 0;

                                        ulong cardValue = CartaoConverter.ConvertToApiValue(codFacilidade, numeroCartao);
                                        ulong finalRd = ulong.Parse(cardValue.ToString());

                                        idfaceProvider.CriarCartao(pessoa.Id, finalRd);

                                    }
                                }
                                else
                                {
                                    // With no tag number set, every card the device holds for the
                                    // person is deleted.
                                    foreach (var cartao in listIdfaceCartaoPessoa)
                                    {
                                        if (cartao != null)
                                        {
                                            idfaceProvider.DeletarCartao(cartao.id);
                                        }
                                    }
                                }
                            }
                            else if (!pessoa.Ativo && pessoaObj.Ativo)
                            {
                                // Deactivation: when the device has a user,
                                // DeletarCartaoPorPessoaId is called with the database id once for
                                // each non-null card of the first device user; with two cards that
                                // is two calls with the same id.
                                if (usuarios.Count() > 0)
                                {
                                    foreach (var item in idfaceProvider.ObterCartao(usuarios.FirstOrDefault().id))
                                    {
                                        if (item != null)
                                        {
                                            idfaceProvider.DeletarCartaoPorPessoaId(id);
                                        }
                                    }
                                }

                                // RemoverFaceId then deletes remaining cards, the photo and the
                                // device user. It reloads the person by id, which exists here
                                // because pessoaObj was found above, so its not-found exception
                                // does not fire.
                                RemoverFaceId(id, idfaceProvider);
                            }
                        }
                        else if (pessoa.Ativo == true)
                        {
                            // Still active but absent from the device: the person is registered as
                            // on reactivation, provided the incoming request carries equipment.
                            if (usuarios == null || !usuarios.Any())
                            {
                                var imagem = pessoa.Foto;
                                var pessoaId = pessoa.Id;
                                var tempo = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                                int posicao = 0;

                                if (pessoa.Equipamentos != null && pessoa.Equipamentos.Count() > 0)
                                {
                                    idfaceProvider.EnviarImagem(imagem);
                                    idfaceProvider.CriarPessoa(pessoaId, pessoa.Nome, !string.IsNullOrEmpty(pessoa.RG) ? pessoa.RG : pessoa.CPF);
                                    idfaceProvider.CadastrarNoUserGroup(pessoaId);

                                    if (!idfaceProvider.CriarImagemUsuario(pessoaId, tempo, posicao, imagem))
                                    {
                                        idfaceProvider.DeletarPessoa(pessoaId);

                                        throw new System.Exception("Problema ao inserir imagem!");
                                    }

                                    var listIdfaceCartaoPessoa = idfaceProvider.ObterCartao(pessoaId);

                                    if (!string.IsNullOrEmpty(pessoa.NumeroTag))
                                    {
                                        if (listIdfaceCartaoPessoa.Count == 0)
                                        {
                                            string[] partesFacilidade = pessoa.NumeroTag.Split(',');
                                            int codFacilidade = int.Parse(partesFacilidade[0]);
                                            int numeroCartao = partesFacilidade.Length > 1 ? int.Parse(partesFacilidade[1]) : 0;

                                            ulong cardValue = CartaoConverter.ConvertToApiValue(codFacilidade, numeroCartao);
                                            ulong finalRd = ulong.Parse(cardValue.ToString());

                                            idfaceProvider.CriarCartao(pessoa.Id, finalRd);
                                        }
                                    }
                                    else
                                    {
                                        foreach (var cartao in listIdfaceCartaoPessoa)
                                        {
                                            if (cartao != null)
                                            {
                                                idfaceProvider.DeletarCartao(cartao.id);
                                            }
                                        }
                                    }
                                }

                            }
                            else
                            {
                                // Still active and present on the device: cards are read for the
                                // first device user and synced to the tag number, then name,
                                // document and photo are sent only where they differ.
                                var listIdfaceCartaoPessoa = idfaceProvider.ObterCartao(usuarios.FirstOrDefault().id);

                                if (!string.IsNullOrEmpty(pessoa.NumeroTag))
                                {
                                    // A changed tag number replaces the card, so the old tag stops
                                    // opening the gate. The new card is created first, so a card the
                                    // terminal refuses leaves the old one in place.
                                    if (listIdfaceCartaoPessoa.Count == 0 || pessoa.NumeroTag != pessoaObj.NumeroTag)
                                    {
                                        string[] partesFacilidade = pessoa.NumeroTag.Split(',');
                                        int codFacilidade = int.Parse(partesFacilidade[0]);
                                        int numeroCartao = partesFacilidade.Length > 1 ? int.Parse(partesFacilidade[1]) : 0;

                                        ulong cardValue = CartaoConverter.ConvertToApiValue(codFacilidade, numeroCartao);
                                        ulong finalRd = ulong.Parse(cardValue.ToString());

                                        idfaceProvider.CriarCartao(pessoa.Id, finalRd);
                                        foreach (var cartao in listIdfaceCartaoPessoa)
                                        {
                                            if (cartao != null)
                                            {
                                                idfaceProvider.DeletarCartao(cartao.id);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // An empty tag number removes every card from the device.
                                    foreach (var cartao in listIdfaceCartaoPessoa)
                                    {
                                        if (cartao != null)
                                        {
                                            idfaceProvider.DeletarCartao(cartao.id);
                                        }
                                    }
                                }

                                // A name change is sent with null as the third argument.
                                if (pessoa.Nome != pessoaObj.Nome)
                                {
                                    idfaceProvider.AlterarPessoa(pessoa.Nome, id, null);
                                }

                                // The device document is RG when set, otherwise CPF, on both
                                // sides. Example: stored RG empty and CPF "111", incoming RG "22":
                                // "22" differs from "111", so the new document is sent with an
                                // empty name.
                                var documentoNovo = !string.IsNullOrEmpty(pessoa.RG) ? pessoa.RG : pessoa.CPF;
                                var documentoAntigo = !string.IsNullOrEmpty(pessoaObj.RG) ? pessoaObj.RG : pessoaObj.CPF;
                                if (documentoNovo != documentoAntigo)
                                {
                                    idfaceProvider.AlterarPessoa("", id, documentoNovo);
                                }

                                // A first photo is attached directly, without deleting anything; a
                                // null incoming photo changes nothing on the device.
                                if (pessoaObj.Foto == null && pessoa.Foto != null)
                                {
                                    if (!idfaceProvider.CriarImagemUsuario(id, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 0, pessoa.Foto))
                                    {
                                        throw new System.Exception("Problema ao atualizar imagem!");
                                    }
                                }

                                else if (pessoa.Foto != null && !Enumerable.SequenceEqual(pessoa.Foto, pessoaObj.Foto))
                                {
                                    // pessoaObj.Foto is non-null in this branch, since the branch
                                    // above takes the null case, so SequenceEqual compares two
                                    // byte arrays. When they differ the old device photo is
                                    // deleted and the new one attached.
                                    idfaceProvider.DeletarFotoPessoa(id);
                                    if (!idfaceProvider.CriarImagemUsuario(id, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 0, pessoa.Foto))
                                    {
                                        throw new System.Exception("Problema ao atualizar imagem!");
                                    }
                                }
                            }
                        }
                    }

                    // The copy comes after the device loop: doing it earlier would make every
                    // old-versus-new comparison above see equal values and skip the device
                    // updates.
                    pessoaObj.Andar = pessoa.Andar;
                    pessoaObj.Ativo = pessoa.Ativo;
                    pessoaObj.Bloco = pessoa.Bloco;
                    pessoaObj.CPF = pessoa.CPF;
                    pessoaObj.DataAtualizacao = pessoa.DataAtualizacao;
                    pessoaObj.DataCadastro = pessoa.DataCadastro;
                    pessoaObj.Email = pessoa.Email;
                    pessoaObj.FimLiberacao = pessoa.FimLiberacao;
                    pessoaObj.Foto = pessoa.Foto;
                    pessoaObj.InicioLiberacao = pessoa.InicioLiberacao;
                    pessoaObj.Nome = pessoa.Nome;
                    pessoaObj.Numero = pessoa.Numero;
                    pessoaObj.NumeroTag = pessoa.NumeroTag;
                    pessoaObj.Observacoes = pessoa.Observacoes;
                    pessoaObj.RG = pessoa.RG;
                    pessoaObj.Telefone = pessoa.Telefone;
                    pessoaObj.Empresa = pessoa.Empresa;
                    // The stored equipment collection is replaced by the incoming one, after the
                    // device loop has already run over the merged list.
                    pessoaObj.Equipamentos = pessoa.Equipamentos;

                    // pessoaObj is attached, so Commit flushes all field, equipment and vehicle
                    // changes together.
                    _session.Update(pessoaObj);
                    transaction.Commit();
                }
                catch
                {
                    // Rollback undoes only the database work; calls already made to devices in the
                    // loop stay in effect.
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes a person from one device: every card the device lists for the person's Id, then
        /// the photo, then the user. The person must exist in the database; a missing id throws
        /// before any device call.
        /// </summary>
        public void RemoverFaceId(long id, IdFaceProvider idfaceProvider)
        {
            var pessoa = _session.Get<Entities.Pessoa>(id);
            if (pessoa != null)
            {
                var listIdfaceCartaoPessoa = idfaceProvider.ObterCartao(pessoa.Id);

                foreach (var cartao in listIdfaceCartaoPessoa)
                {
                    if (cartao != null)
                    {
                        idfaceProvider.DeletarCartao(cartao.id);
                    }
                }

                idfaceProvider.DeletarFotoPessoa(pessoa.Id);
                idfaceProvider.DeletarPessoa(pessoa.Id);
            }
            else
            {
                throw new System.Exception("Cadastro não encontrado.");
            }

        }
        /// <summary>
        /// Deletes a person and everything that depends on it in one transaction, in this order:
        /// visitors the person is responsible for, the person's users on the given devices,
        /// reservations, deliveries, vehicles and their tags, then the person. Dependents go first
        /// so no remaining row points at the deleted person.
        /// </summary>
        public void RemoverPessoa(long pessoaId, List<Entities.Configuracoes.Equipamento> equipamentos)
        {
            using (var transaction = _session.BeginTransaction())
            {
                try
                {
                    var pessoa = _session.Get<Entities.Pessoa>(pessoaId);

                    if (pessoa == null)
                    {
                        throw new System.Exception("Cadastro não encontrado.");
                    }

                    // An empty equipamentos list skips the person's device removal, while visitor
                    // removal then falls back to each visitor's own devices.
                    RemoverVisitantesAssociados(pessoaId, equipamentos);
                    RemoverPessoaNosEquipamentos(pessoa, equipamentos);
                    // Reservations and deliveries are loaded into memory and deleted one by one
                    // through the session.
                    var reservas = _session.Query<Reserva>().Where(x => x.Pessoa.Id == pessoaId).ToList();
                    foreach (var reserva in reservas)
                    {
                        _session.Delete(reserva);
                    }
                    var entregas = _session.Query<Entrega>().Where(x => x.Pessoa.Id == pessoaId).ToList();
                    foreach (var entrega in entregas)
                    {
                        _session.Delete(entrega);
                    }
                    RemoverTagCarrosPessoa(pessoa);
                    _session.Delete(pessoa);
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }
        /// <summary>
        /// Handles each vehicle of the person: a vehicle with a card has its tag removed from every
        /// device the card is linked to; a vehicle with no card is removed from the collection and
        /// deleted. A vehicle with a card but no device links is left untouched here.
        /// </summary>
        private void RemoverTagCarrosPessoa(Entities.Pessoa pessoa)
        {
            // ToList copies the collection, since the no-card branch removes from it inside the
            // loop.
            foreach (var veiculo in pessoa.Veiculos.ToList())
            {
                if (veiculo != null)
                {
                    if (veiculo?.Cartao != null)
                    {
                        // Distinct keeps each device once even when the card has several link rows
                        // for it.
                        var equipamentos = _session.Query<CartaoPessoaVisitanteEquipamento>().Where(x => x.Cartao == veiculo.Cartao).Select(x => x.Equipamento).Distinct().ToList();
                        if (equipamentos.Any())
                        {
                            foreach (var item in equipamentos)
                            {
                                RemoverTag(_session, veiculo.Cartao.Id, veiculo, item);
                            }
                        }
                    }
                    else
                    {
                        // Removal from the collection before Delete keeps the cascade from saving
                        // the vehicle again at the next flush.
                        pessoa.Veiculos.Remove(veiculo);
                        _session.Delete(veiculo);
                    }
                }


            }
        }

        /// <summary>
        /// Deletes each visitor whose Responsavel is this person: the visitor is detached and
        /// marked inactive, removed from devices, its reservations and first vehicle are deleted,
        /// its equipment links cleared, and then the visitor row is deleted.
        /// </summary>
        private void RemoverVisitantesAssociados(long pessoaId, List<Entities.Configuracoes.Equipamento> equipamentos)
        {
            foreach (var visitante in _session.Query<Visitante>().Where(v => v.Responsavel.Id == pessoaId).ToList())
            {
                visitante.Responsavel = null;
                visitante.DataAtualizacao = DateTime.Now;
                visitante.FimLiberacao = DateTime.Now;
                visitante.Ativo = false;

                // Reservations are read before any device call and deleted after the device
                // removal; a device failure throws before they are touched.
                var reservas = _session.Query<Reserva>().Where(x => x.Visitante.Id == visitante.Id).ToList();

                RemoverVisitanteNosEquipamentos(visitante, equipamentos);

                foreach (var reserva in reservas)
                {
                    _session.Delete(reserva);
                }
                RemoverVeiculoAssociado(visitante);
                visitante.Equipamentos.Clear();
                _session.Delete(visitante);
            }
        }

        /// <summary>
        /// Removes a visitor from devices. With an empty equipamentos list the visitor's own stored
        /// equipment is used instead; otherwise only the passed devices are touched. On each device
        /// the first user found for the visitor's database id has its photo deleted, then its
        /// record.
        /// </summary>
        private void RemoverVisitanteNosEquipamentos(Visitante visitante, List<Entities.Configuracoes.Equipamento> equipamentos)
        {
            // Copied before any change so the fallback list stays fixed while the caller works on
            // the visitor.
            var equipamentosNaoCadastrados = visitante.Equipamentos.ToList();
            if (equipamentos.Count == 0)
            {
                if (equipamentosNaoCadastrados.Count > 0)
                {
                    foreach (var e in equipamentosNaoCadastrados)
                    {
                        IdFaceProvider idfaceProvider = LogarIdFace
                            (
                                e.IP,
                                e.Usuario,
                                e.Senha
                            );

                        if (idfaceProvider == null)
                        {
                            throw new Exception($"O Equipamento com IP: {e.IP}, não foi encontrado. Entre em contato com o suporte técnico.");
                        }

                        // The lookup uses the database id, while the delete calls use the id the
                        // device returns.
                        var visitantesIdFaceResult = idfaceProvider.ObterVisitante(visitante.Id);
                        if (visitantesIdFaceResult.users.Count() > 0)
                        {
                            var visitanteIdFace = visitantesIdFaceResult.users.First().id;
                            idfaceProvider.DeletarFotoVisitante(visitanteIdFace);
                            idfaceProvider.DeletarVisitante(visitanteIdFace);
                        }
                    }
                }
            }
            else
            {
                foreach (var e in equipamentos)
                {
                    IdFaceProvider idfaceProvider = LogarIdFace
                            (
                                e.IP,
                                e.Usuario,
                                e.Senha
                            );

                    if (idfaceProvider == null)
                    {
                        throw new Exception($"O Equipamento com IP: {e.IP}, não foi encontrado. Entre em contato com o suporte técnico.");
                    }
                    var visitantesIdFaceResult = idfaceProvider.ObterVisitante(visitante.Id);
                    if (visitantesIdFaceResult.users.Count() > 0)
                    {
                        var visitanteIdFace = visitantesIdFaceResult.users.First().id;
                        idfaceProvider.DeletarFotoVisitante(visitanteIdFace);
                        idfaceProvider.DeletarVisitante(visitanteIdFace);
                    }
                }
            }
        }
        /// <summary>
        /// Handles only the visitor's first vehicle, reloaded through Get. With a card that has
        /// device links, the vehicle is removed and deleted and its tag removed from each linked
        /// device; with no card it is only removed and deleted; with a card but no links nothing
        /// happens.
        /// </summary>
        private void RemoverVeiculoAssociado(Visitante visitante)
        {
            if (visitante.Veiculos != null && visitante.Veiculos.Any())
            {
                var veiculo = _session.Get<Veiculo>(visitante.Veiculos.First().Id);

                if (veiculo?.Cartao != null)
                {
                    var equipamentos = _session.Query<CartaoPessoaVisitanteEquipamento>().Where(x => x.Cartao == veiculo.Cartao).Select(x => x.Equipamento).Distinct().ToList();
                    if (equipamentos.Any())
                    {
                        if (veiculo != null && visitante.Veiculos.Contains(veiculo))
                        {
                            visitante.Veiculos.Remove(veiculo);
                            _session.Delete(veiculo);
                        }

                        foreach (var item in equipamentos)
                        {
                            // veiculo is still in memory after Delete, so RemoverTag can read its
                            // Id and Pessoa.
                            RemoverTag(_session, veiculo.Cartao.Id, veiculo, item);
                        }

                    }
                }
                else
                {
                    if (veiculo != null && visitante.Veiculos.Contains(veiculo))
                    {
                        visitante.Veiculos.Remove(veiculo);
                        _session.Delete(veiculo);
                    }
                }

            }
        }

        /// <summary>
        /// Deletes the person's user, photo first, from each passed device where the device reports
        /// a user for the person's Id. Unlike the visitor version, an empty list means no device is
        /// touched.
        /// </summary>
        private void RemoverPessoaNosEquipamentos(Entities.Pessoa pessoa, List<Entities.Configuracoes.Equipamento> equipamentos)
        {
            if (equipamentos.Count() > 0)
            {
                foreach (var e in equipamentos)
                {
                    IdFaceProvider idfaceProvider = LogarIdFace
                    (
                        e.IP,
                        e.Usuario,
                        e.Senha
                    );

                    if (idfaceProvider == null)
                    {
                        throw new Exception($"O Equipamento com IP: {e.IP}, não foi encontrado. Entre em contato com o suporte técnico.");
                    }

                    var pessoaIdFaceResult = idfaceProvider.ObterUsuario(pessoa.Id);
                    if (pessoaIdFaceResult.users.Count() > 0)
                    {
                        var usuarioIdFace = pessoaIdFaceResult.users.First().id;
                        idfaceProvider.DeletarFotoPessoa(usuarioIdFace);
                        idfaceProvider.DeletarPessoa(usuarioIdFace);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the visitors whose Responsavel is this person, with Responsavel fetched in the
        /// same query; an empty list when there are none.
        /// </summary>
        public List<Visitante> ObterVisitantesComPessoaId(long pessoaId)
        {
            return _session.Query<Visitante>().Fetch(x => x.Responsavel).Where(x => x.Responsavel.Id == pessoaId).ToList();
        }
        /// <summary>
        /// Detaches a visitor from its responsible person and removes it from devices and its first
        /// vehicle. It acts only when the passed visitor has no Responsavel, which then becomes the
        /// stored value; with a Responsavel set the call does nothing. The stored visitor is marked
        /// inactive with FimLiberacao and DataAtualizacao set to now.
        /// </summary>
        public void DesvinculaVisitante(Visitante visitante, List<Entities.Configuracoes.Equipamento> equipamentos)
        {
            if (visitante.Responsavel == null)
            {
                using (var transaction = _session.BeginTransaction())
                {
                    try
                    {
                        var visitanteDb = _session.Get<Visitante>(visitante.Id);
                        // When no stored visitor has this id, the transaction is disposed without
                        // a commit and nothing changes.
                        if (visitanteDb != null)
                        {
                            // The equipment list is copied before Equipamentos is set to null
                            // below, because the device removal after it still needs those
                            // devices.
                            var equipamentosNaoCadastrados = visitanteDb.Equipamentos.ToList();
                            visitanteDb.DataAtualizacao = DateTime.Now;
                            visitanteDb.Responsavel = visitante.Responsavel;
                            visitanteDb.FimLiberacao = DateTime.Now;
                            visitanteDb.Ativo = false;
                            visitanteDb.Equipamentos = null;

                            // remove o visitante dos equipamentos, pois o mesmo está inativo no banco 
                            if (equipamentos.Count() == 0)
                            {
                                if (equipamentosNaoCadastrados.Count() > 0)
                                {
                                    foreach (var pessoaVisitanteEquipamento in equipamentosNaoCadastrados)
                                    {
                                        // Each stored equipment is read again by Id to get its
                                        // current IP and credentials for the connection.
                                        var result = _session.Query<Equipamento>().Where(x => x.Id == pessoaVisitanteEquipamento.Id).ToList();
                                        if (result.Count() > 0)
                                        {
                                            foreach (var e in result)
                                            {
                                                IdFaceProvider idfaceProvider = LogarIdFace
                                                    (
                                                        e.IP,
                                                        e.Usuario,
                                                        e.Senha
                                                    );

                                                if (idfaceProvider == null)
                                                {
                                                    throw new Exception($"O Equipamento com IP: {e.IP}, não foi encontrado. Entre em contato com o suporte técnico.");
                                                }

                                                // The visitant is looked up on the device as a
                                                // visitor, as it is deleted.
                                                var visitanteIdFaceResult = idfaceProvider.ObterVisitante(visitante.Id);

                                                if (visitanteIdFaceResult != null && visitanteIdFaceResult.users != null && visitanteIdFaceResult.users.Any())
                                                {
                                                    idfaceProvider.DeletarFotoVisitante(visitanteIdFaceResult.users.First().id);
                                                    idfaceProvider.DeletarVisitante(visitanteIdFaceResult.users.First().id);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With a non-empty list only the passed devices are used, whatever
                                // the visitor was linked to.
                                foreach (var e in equipamentos)
                                {
                                    IdFaceProvider idfaceProvider = LogarIdFace
                                       (
                                       e.IP,
                                        e.Usuario,
                                        e.Senha
                                       );

                                    if (idfaceProvider == null)
                                    {
                                        throw new Exception($"O Equipamento com IP: {e.IP}, não foi encontrado. Entre em contato com o suporte técnico.");
                                    }

                                    var visitanteIdFaceResult = idfaceProvider.ObterUsuario(visitante.Id);
                                    if (visitanteIdFaceResult != null && visitanteIdFaceResult.users != null && visitanteIdFaceResult.users.Any())
                                    {
                                        idfaceProvider.DeletarFotoVisitante(visitanteIdFaceResult.users.First().id);
                                        idfaceProvider.DeletarVisitante(visitanteIdFaceResult.users.First().id);
                                    }
                                }
                            }

                            // Only the first vehicle is handled, following the same card rules as
                            // RemoverVeiculoAssociado.
                            if (visitanteDb.Veiculos != null && visitanteDb.Veiculos.Count > 0)
                            {
                                var veiculo = _session.Get<Veiculo>(visitanteDb.Veiculos.First().Id);

                                if (veiculo?.Cartao != null)
                                {
                                    // pegando os equipamentos vinculados ao veiculo
                                    var equipamentosCartao = _session.Query<CartaoPessoaVisitanteEquipamento>().Where(x => x.Cartao == veiculo.Cartao).Select(x => x.Equipamento).Distinct().ToList();
                                    if (equipamentosCartao.Any())
                                    {
                                        if (visitanteDb.Veiculos.Contains(veiculo))
                                        {
                                            visitante.Veiculos.Remove(veiculo);
                                            _session.Delete(veiculo);
                                        }

                                        foreach (var item in equipamentosCartao)
                                        {
                                            RemoverTag(_session, veiculo.Cartao.Id, veiculo, item);
                                        }

                                    }
                                }
                                else
                                {
                                    if (visitanteDb.Veiculos.Contains(veiculo))
                                    {
                                        visitante.Veiculos.Remove(veiculo);
                                        _session.Delete(veiculo);
                                    }
                                }

                            }
                            // Commit writes the inactive state, the cleared equipment and any
                            // vehicle and tag deletions together.
                            _session.Update(visitanteDb);
                            transaction.Commit();
                        }
                    }
                    catch (Exception e)
                    {
                        transaction.Rollback();
                        throw;

                    }
                }
            }
        }
        /// <summary>
        /// Converte a senha informada em um objeto com o hash SHA-256 e o salt.
        /// </summary>
        /// <param name="password"></param>
        /// <returns>PasswordResponse</returns>
        public PasswordResponse ObterSenhaHashESalt(string password, IdFaceProvider idfaceProvider)
        {
            // No logic is added here; the passed provider computes the hash and salt for the
            // password.
            return idfaceProvider.ObterSenhaHashESalt(password);
        }

        public Veiculo ObterVeiculoPorPlaca(string placa)
        {
            // Exact plate match; null when no vehicle has it.
            return _session.Query<Veiculo>().FirstOrDefault(x => x.Placa == placa);
        }

        /// <summary>
        /// Deletes one vehicle of a person, and its card if it has one, in a single transaction.
        /// The vehicle must belong to the person's Veiculos. With a card, the tag is removed from
        /// every device the card is linked to, any link rows left are deleted, and the card row is
        /// deleted if it still exists.
        /// </summary>
        public void DeletarVeiculo(long pessoaId, Veiculo veiculo)
        {
            using (var transaction = _session.BeginTransaction())
            {
                try
                {
                    var pessoa = _session.Get<Entities.Pessoa>(pessoaId);
                    if (pessoa == null)
                    {
                        throw new Exception("Pessoa não encontrada.");
                    }

                    var veiculoExistente = pessoa.Veiculos.FirstOrDefault(v => v.Id == veiculo.Id);
                    if (veiculoExistente == null)
                    {
                        throw new Exception("Veículo não pertence à pessoa.");
                    }

                    if (veiculoExistente.Cartao != null)
                    {
                        var cartaoId = veiculoExistente.Cartao.Id;
                        // pegando os equipamentos vinculado ao veiculo 
                        var equipamentos = _session.Query<CartaoPessoaVisitanteEquipamento>().Where(x => x.Cartao.Id == cartaoId).Select(x => x.Equipamento).ToList();

                        // This query has no Distinct, so a device with several link rows for the
                        // card gets one RemoverTag call per row.
                        foreach (var equipamento in equipamentos)
                        {
                            RemoverTag(_session, cartaoId, veiculoExistente, equipamento);
                        }
                        // The HQL bulk delete runs straight against the database, clearing any
                        // link rows left for the card without loading them into the session.
                        _session.CreateQuery("DELETE FROM CartaoPessoaVisitanteEquipamento WHERE Cartao.Id = :cartaoId")
                            .SetParameter("cartaoId", cartaoId)
                            .ExecuteUpdate();

                        // The card is read again and deleted only if Get still finds it after the
                        // tag removals.
                        var cartao = _session.Get<Cartao>(cartaoId);
                        if (cartao != null)
                        {
                            _session.Delete(cartao);
                        }
                    }

                    // As in RemoverTagCarrosPessoa, removal from the collection precedes Delete.
                    pessoa.Veiculos.Remove(veiculoExistente);
                    _session.Delete(veiculoExistente);
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }


        /// <summary>
        /// Removes one card: deletes every link row for the card, removes the matching user from
        /// the given device, then deletes the card row. Callers pass the service's own session, so
        /// this runs inside their open transaction. A card id with no row throws before anything is
        /// deleted.
        /// </summary>
        private void RemoverTag(ISession _session, long cartaoId, Veiculo veiculo, Entities.Configuracoes.Equipamento equipamento)
        {
            var tagRemovida = _session.Get<Cartao>(cartaoId);
            if (tagRemovida == null)
            {
                throw new Exception("tag não encontrada.");
            }

            // Flush after each Delete sends it to the database immediately, inside the caller's
            // transaction, before the device call that follows.
            var veiculos = _session.Query<CartaoPessoaVisitanteEquipamento>().Where(x => x.Cartao.Id == cartaoId).ToList();
            foreach (var v in veiculos)
            {
                _session.Delete(v);
                _session.Flush();
            }
            var idfaceProvider = LogarIdFace
                (
                    equipamento.IP,
                    equipamento.Usuario,
                    equipamento.Senha
                );

            if (idfaceProvider == null)
            {
                throw new Exception($"O Equipamento com IP: {equipamento.IP}, não foi encontrado. Entre em contato com o suporte técnico.");
            }

            // A vehicle tied to a person has its device user deleted with DeletarPessoa; any other
            // vehicle goes through DeletarVisitante. Both look the device user up by the vehicle's
            // Id.
            if (veiculo.Pessoa != null)
            {

                var pessoa = idfaceProvider.ObterUsuario(veiculo.Id);
                if (pessoa.users.Count() > 0)
                {
                    var pessoaIdFace = pessoa.users.First().id;
                    idfaceProvider.DeletarPessoa(pessoaIdFace);
                }
            }
            else
            {
                var visitante = idfaceProvider.ObterUsuario(veiculo.Id);
                if (visitante.users.Count() > 0)
                {
                    var visitanteIdFace = visitante.users.First().id;
                    idfaceProvider.DeletarVisitante(visitanteIdFace);
                }
            }
            // The card row is deleted last, after its link rows and the device user.
            _session.Delete(tagRemovida);
        }
        public Entities.Empresa ObterDocumentoEmpresa(string nome)
        {
            // Returns the active company whose Nome matches exactly, or null.
            return _session.Query<Entities.Empresa>().Where(x => x.Ativo).FirstOrDefault(x => x.Nome == nome);
        }

        /// <summary>
        /// Builds one query from the filters that are set, skipping null or blank ones, orders by
        /// Nome, optionally limits the count, and loads each result's Veiculos before returning.
        /// </summary>
        public List<Entities.Pessoa> ObterPessoas(
        string nome = null,
        string cpf = null,
        string rg = null,
        string bloco = null,
        string numero = null,
        string status = null,
        int? qtdRegistros = null)
        {
            var query = _session.Query<Entities.Pessoa>();

            if (!string.IsNullOrWhiteSpace(nome))
            {
                // Each name part adds its own Contains filter, so all parts must appear in Nome,
                // in any order. Example: "Maria Silva" matches "Silva, Maria". Each iteration
                // captures its own parteNome, so the filters stay distinct.
                var partesNome = nome.Split(new[] { ' ', '\u0001' });
                foreach (var parteNome in partesNome)
                {
                    query = query.Where(x => x.Nome.Contains(parteNome));
                }
            }

            if (!string.IsNullOrWhiteSpace(cpf))
            {
                query = query.Where(x => x.CPF == cpf);
            }

            if (!string.IsNullOrWhiteSpace(rg))
            {
                query = query.Where(x => x.RG == rg);
            }

            if (!string.IsNullOrWhiteSpace(bloco))
            {
                query = query.Where(x => x.Bloco == bloco);
            }

            if (!string.IsNullOrWhiteSpace(numero))
            {
                query = query.Where(x => x.Numero == numero);
            }

            if (!string.IsNullOrWhiteSpace(status) && status != "Todos")
            {
                bool ativo = status == "Ativo";
                query = query.Where(x => x.Ativo == ativo);
            }

            query = query.OrderBy(x => x.Nome);

            // Take follows OrderBy, so the limit keeps the first names alphabetically; a null,
            // zero or negative count returns all matches. Example: qtdRegistros 10 returns the
            // first ten by Nome.
            if (qtdRegistros.HasValue && qtdRegistros.Value > 0)
            {
                query = query.Take(qtdRegistros.Value);
            }

            var result = query.ToList();

            // Each Initialize loads one person's vehicles, one load per person.
            foreach (var item in result)
            {
                NHibernate.NHibernateUtil.Initialize(item.Veiculos);
            }
            return result;
        }

        /// <summary>
        /// Obtém pessoas filtradas por documento (CPF/RG) ou nome.
        /// </summary>
        /// <param name="documento">CPF ou RG para busca exata.</param>
        /// <param name="nome">Nome (ou parte dele) para busca aproximada.</param>
        /// <returns>Lista de pessoas que correspondem aos critérios.</returns>
        public List<Entities.Pessoa> ObterPessoas(string documento, string nome)
        {
            // Starts empty, so with both arguments empty the method returns an empty list.
            List<Entities.Pessoa> pessoas = new List<Entities.Pessoa>();

            if (!string.IsNullOrEmpty(documento))
            {
                // Document search: active people whose CPF or RG equals documento, with vehicles
                // fetched in the same query.
                pessoas = _session.Query<Entities.Pessoa>()
                    .Where(x => x.Ativo && (x.CPF == documento || x.RG == documento))
                    .Fetch(x => x.Veiculos)
                    .ToList();

                // A document match returns at once and the name is ignored; with no match the name
                // search runs, if a name was given.
                if (pessoas.Any()) return pessoas;
            }

            if (!string.IsNullOrEmpty(nome))
            {
                // Divide o nome por espaços e filtra por cada parte (ordem não importa)
                var partesNome = nome.Split(' ');
                // Name search keeps only active people, like the document search.
                var query = _session.Query<Entities.Pessoa>().Where(x => x.Ativo);

                foreach (var parteNome in partesNome)
                {
                    query = query.Where(x => x.Nome.Contains(parteNome));
                }

                pessoas = query.ToList();
                foreach (var item in pessoas)
                {
                    // Vehicles are loaded per person here, since this query has no Fetch.
                    NHibernate.NHibernateUtil.Initialize(item.Veiculos);
                }
            }

            return pessoas;
        }
    }
}
