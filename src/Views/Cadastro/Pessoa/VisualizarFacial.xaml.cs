/*
 * Shows which facial-recognition terminals hold a face record for one person or visitor, and lets
 * the operator enrol or delete that record on a chosen terminal. The constructor picks the mode.
 * Given an entity, the window loads that entity's linked terminals, asks each one for the stored
 * user and photo, and fills the terminal grid. Given none, the operator picks someone through
 * PessoaFacialWindow, and PreencherGrid fills the grid from the returned view model. All terminal
 * calls go through the shared idfaceProvider field, which each load or button action reassigns
 * from a terminal's address and credentials before using it.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Entities;
using BRAVITRA.Infraestructure.Provider;
using BRAVITRA.Infraestructure.NHibernate;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BRAVITRA.Entities.DTO;
using BRAVITRA.Services.Cadastro.Pessoa;
using BRAVITRA.Services;
using BRAVITRA.Views.Cadastro.Pessoa.PessoaFacial;

namespace BRAVITRA.Views.Cadastro.Pessoa
{
    using Visitante = BRAVITRA.Entities.Visitante;

    /// <summary>
    /// Interação lógica para VisualizarFacial.xam
    /// </summary>
    public partial class VisualizarFacial : MetroWindow
    {
        /// <summary>
        /// Set only when the window is opened with a person entity. A non-null value blocks the
        /// listing dialog and the remove button, and makes the create button act on this entity.
        /// </summary>
        private Entities.Pessoa _pessoa;

        private Visitante _visitante;

        /// <summary>
        /// Filled from the listing dialog when the window is opened without an entity. The remove
        /// flow and ValidarEquipamentosTela read its Id and Equipamentos.
        /// </summary>
        private PessoaViewModel _pessoaViewModel;

        private VisitanteViewModel _visitanteViewModel;

        /// <summary>
        /// One entry per terminal that returned a stored user, each tagged with that single
        /// terminal. DataGridEquipamentos_SelectionChanged filters this list by terminal Id to fill
        /// DataGridPessoas.
        /// </summary>
        private List<PessoaViewModel> listPessoa = new List<PessoaViewModel>();

        private List<VisitanteViewModel> listVisitantes = new List<VisitanteViewModel>();

        /// <summary>
        /// Linked terminals that are still active. Once assigned, it is the combo's ItemsSource, so
        /// these objects carry the IP and credentials the buttons use.
        /// </summary>
        private List<Equipamento> _equipamentos = new List<Equipamento>();

        /// <summary>
        /// Shared by every terminal call. CadastrarFoto, ExcluirFoto and ExcluirFotoVisitante use
        /// whatever terminal it was last pointed at, so callers must assign it first.
        /// </summary>
        private IdFaceProvider idfaceProvider;

        /// <summary>
        /// Chooses the person or visitor branch in validation, listing, grid selection and removal.
        /// The create button instead checks which of _pessoa or _visitante is set.
        /// </summary>
        private bool _telaPessoa;

        /// <summary>
        /// _telaPessoa must be stored before Inicializar runs, because ValidarEquipamentos, reached
        /// from the load methods, branches on it.
        /// </summary>
        public VisualizarFacial(Entities.Pessoa pessoa = null, Visitante visitante = null, bool telaPessoa = false)
        {
            InitializeComponent();
            _telaPessoa = telaPessoa;

            Inicializar(pessoa, visitante);
        }

        /// <summary>
        /// Three modes: a person entity, a visitor with a Responsavel, or nothing. Each entity mode
        /// returns early, so only one of _pessoa and _visitante is ever set here.
        /// </summary>
        private void Inicializar(Entities.Pessoa pessoa, Visitante visitante)
        {
            if (pessoa != null)
            {
                _pessoa = pessoa;

                // Removal starts disabled in both entity modes. The remove handler also ignores
                // clicks while _pessoa or _visitante is set.
                btnRemoverFacial.IsEnabled = false;

                // The combo is filled with plain descriptions first. The load call that follows
                // replaces them with Equipamento objects when the entity has linked terminals.
                PreencherComboEquipamentos();
                CarregarFacialPessoa();

                return;
            }

            // A visitor without a Responsavel is not loaded and falls through to the disabled
            // state below.
            if (visitante != null && visitante.Responsavel != null)
            {
                _visitante = visitante;

                btnRemoverFacial.IsEnabled = false;

                PreencherComboEquipamentos();
                CarregarFacialVisitante();

                return;
            }

            // With no entity, only the listing button is useful. PreencherGrid later re-enables
            // the combo and removal once someone is picked.
            btnCriarFacial.IsEnabled = false;
            cbEquipamento.IsEnabled = false;
            btnRemoverFacial.IsEnabled = false;
        }

        /// <summary>
        /// Binds the combo to the Descricao strings of every active terminal. While it holds
        /// strings, the `is Equipamento` checks in the button handlers fail and they ask the user
        /// to select a terminal.
        /// </summary>
        private void PreencherComboEquipamentos()
        {
            using (var sessao = Config.OpenSession())
            {
                try
                {
                    var equipamentoService = new GestaoService<Equipamento>(sessao);

                    var equipamentos = equipamentoService.ObterTodos().Where(x => x.Ativo);

                    cbEquipamento.ItemsSource = equipamentos.Select(x => x.Descricao).ToList();
                }
                catch (Exception e)
                {
                    MessageBox.Show($"Ocorreu um erro inesperado: {e.Message}", "Erro", MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                }
                finally
                {
                    sessao.Close();
                }
            }
        }

        /// <summary>
        /// Constructs an IdFaceProvider for one terminal's address and credentials. Every caller
        /// stores the result in idfaceProvider before making terminal calls.
        /// </summary>
        private IdFaceProvider LogarIdFace(string url, string login, string password)
        {
            var provider = new IdFaceProvider(url, login, password);

            return provider;
        }


        /// <summary>
        /// Método que preenche o datagrid de equipamentos relativo a pessoa
        /// </summary>
        private void CarregarFacialPessoa()
        {
            try
            {
                // A null or empty terminal list skips everything, so the grid stays unbound and
                // the combo keeps the description strings.
                if (_pessoa.Equipamentos != null && _pessoa.Equipamentos.Count > 0)
                {
                    // Runs before the loop so the combo holds the active linked terminals even if
                    // a terminal call below throws.
                    ValidarEquipamentos();

                    // The loop reads the IP, Usuario and Senha of each linked terminal, so it
                    // works on these full entities rather than the grid copies.
                    var equipamentos = _pessoa.Equipamentos.ToList();

                    var equipamentosToAdd = new List<Equipamento>();

                    foreach (var equipamentoDTO in equipamentos)
                    {
                        equipamentosToAdd.Add(new Equipamento
                        {
                            Descricao = equipamentoDTO.Descricao,
                            Id = equipamentoDTO.Id,
                        });

                        // The provider field is reassigned for every terminal. After the loop it
                        // points at the last terminal in the list; btnCriarFacial_Click logs in to
                        // the one chosen in the combo.
                        idfaceProvider = LogarIdFace(equipamentoDTO.IP, equipamentoDTO.Usuario, equipamentoDTO.Senha);

                        if (idfaceProvider == null)
                        {
                            MessageBox.Show($"O Equipamento com IP: {equipamentoDTO.IP} não foi encontrado. Entre em contato com o suporte técnico.", "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                            continue;
                        }

                        // Looks the person up by _pessoa.Id, the same id CadastrarFoto enrols
                        // under. Only the first returned user is used.
                        var user = idfaceProvider.ObterUsuario(_pessoa.Id).users.FirstOrDefault();

                        if (user != null)
                        {
                            var image = idfaceProvider.ObterImagem(user.id);

                            // The terminal's user id and name are shown instead of the local
                            // record's. The name is upper-cased, so "ana" shows as "ANA".
                            listPessoa.Add(new PessoaViewModel
                            {
                                Id = user.id,
                                Nome = user.name.ToUpper(),
                                Foto = image,
                                // Each entry carries the terminal it was read from.
                                Equipamentos = new List<Equipamento> { equipamentoDTO },
                            });

                        }
                        else
                        {
                            // A terminal without the face still gets its row in the terminal grid;
                            // only listPessoa lacks an entry for it.
                            MessageBox.Show($"Facial da pessoa: {_pessoa.Nome} não foi encontrada.", "Erro", MessageBoxButton.OK,
                          MessageBoxImage.Hand);

                        }
                    }

                    // The grid rows are copies holding only Descricao and Id. That is enough
                    // because the selection handler matches the combo and listPessoa by Id alone.
                    // If any terminal call above throws, the catch runs and this assignment is
                    // skipped.
                    DataGridEquipamentos.ItemsSource = equipamentosToAdd;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ocorreu um erro, refaça a operação: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Método que preenche o datagrid de equipamentos relativo ao visitante
        /// </summary>
        private void CarregarFacialVisitante()
        {
            // Mirrors CarregarFacialPessoa for visitors, using ObterVisitante and listVisitantes.
            try
            {
                if (_visitante.Equipamentos != null)
                {
                    // ValidarEquipamentos reads _telaPessoa, so the visitor's list is used here
                    // only when the window was opened with telaPessoa false.
                    ValidarEquipamentos();
                }

                var equipamentos = _visitante.Equipamentos.ToList();

                var equipamentosToAdd = new List<Equipamento>();

                foreach (var equipamentoDTO in equipamentos)
                {
                    equipamentosToAdd.Add(new Equipamento
                    {
                        Descricao = equipamentoDTO.Descricao,
                        Id = equipamentoDTO.Id,
                    });

                    idfaceProvider = LogarIdFace(equipamentoDTO.IP, equipamentoDTO.Usuario, equipamentoDTO.Senha);

                    if (idfaceProvider == null)
                    {
                        MessageBox.Show($"O Equipamento com IP: {equipamentoDTO.IP} não foi encontrado. Entre em contato com o suporte técnico.", "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                        continue;
                    }

                    // Visitors are looked up by _visitante.Id, the id CriarVisitante receives in
                    // CadastrarFoto.
                    var user = idfaceProvider.ObterVisitante(_visitante.Id).users.FirstOrDefault();

                    if (user != null)
                    {
                        var image = idfaceProvider.ObterImagem(user.id);

                        listVisitantes.Add(new VisitanteViewModel
                        {
                            Id = user.id,
                            Nome = user.name.ToUpper(),
                            Foto = image,
                            Equipamentos = new List<Equipamento> { equipamentoDTO },
                        });
                    }
                    else
                    {
                        MessageBox.Show($"Facial do visitante: {_visitante.Nome} não foi encontrada.", "Erro", MessageBoxButton.OK,
                     MessageBoxImage.Hand);
                    }
                }

                // Grid rows are Id/Descricao copies, as in the person loader.
                DataGridEquipamentos.ItemsSource = equipamentosToAdd;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ocorreu um erro, refaça a operação: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Restricts the combo to the entity's linked terminals that are also active, comparing by
        /// Id. Example: linked Ids {1, 2, 3} and active Ids {2, 3, 5} leave terminals 2 and 3 in
        /// the combo, so an inactive terminal cannot be chosen for enrolment or removal.
        /// </summary>
        private void ValidarEquipamentos()
        {
            if (_telaPessoa)
            {
                using (var sessao = Config.OpenSession())
                {
                    try
                    {
                        var equipamentoService = new GestaoService<Equipamento>(sessao);

                        var equipamentosAtivos = equipamentoService.ObterTodos().Where(x => x.Ativo).ToList();

                        // Starts from the entity's own terminal objects rather than the active
                        // list, so the combo items keep the entity's IP and credential values.
                        _equipamentos = _pessoa.Equipamentos.ToList();

                        _equipamentos = _equipamentos.Where(e => equipamentosAtivos.Any(eAtivo => eAtivo.Id == e.Id)).ToList();

                        cbEquipamento.ItemsSource = _equipamentos;
                        // The items are now Equipamento objects, so DisplayMemberPath makes the
                        // combo show Descricao instead of the type name.
                        cbEquipamento.DisplayMemberPath = "Descricao";
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show($"Ocorreu um erro inesperado: {e.Message}", "Erro", MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                    }
                    finally
                    {
                        sessao.Close();
                    }
                }
            }
            else
            {
                using (var sessao = Config.OpenSession())
                {
                    try
                    {
                        var equipamentoService = new GestaoService<Equipamento>(sessao);

                        var equipamentosAtivos = equipamentoService.ObterTodos().Where(x => x.Ativo).ToList();

                        // Visitor branch: same intersection, applied to _visitante.Equipamentos.
                        _equipamentos = _visitante.Equipamentos.ToList();

                        _equipamentos = _equipamentos.Where(e => equipamentosAtivos.Any(eAtivo => eAtivo.Id == e.Id)).ToList();

                        cbEquipamento.ItemsSource = _equipamentos;
                        cbEquipamento.DisplayMemberPath = "Descricao";
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show($"Ocorreu um erro inesperado: {e.Message}", "Erro", MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                    }
                    finally
                    {
                        sessao.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Same active-terminal filter as ValidarEquipamentos, but sourced from the view model
        /// returned by the listing dialog. It is called from PreencherGrid after that view model is
        /// set.
        /// </summary>
        private void ValidarEquipamentosTela()
        {
            if (_telaPessoa)
            {
                using (var sessao = Config.OpenSession())
                {
                    try
                    {
                        var equipamentoService = new GestaoService<Equipamento>(sessao);

                        var equipamentosAtivos = equipamentoService.ObterTodos().Where(x => x.Ativo).ToList();

                        // The view model's terminals supply the IP and credentials that
                        // btnremover_Click later uses from the combo.
                        _equipamentos = _pessoaViewModel.Equipamentos.ToList();

                        _equipamentos = _equipamentos.Where(e => equipamentosAtivos.Any(eAtivo => eAtivo.Id == e.Id)).ToList();

                        cbEquipamento.ItemsSource = _equipamentos;
                        cbEquipamento.DisplayMemberPath = "Descricao";
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show($"Ocorreu um erro inesperado: {e.Message}", "Erro", MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                    }
                    finally
                    {
                        sessao.Close();
                    }
                }
            }
            else
            {
                using (var sessao = Config.OpenSession())
                {
                    try
                    {
                        var equipamentoService = new GestaoService<Equipamento>(sessao);

                        var equipamentosAtivos = equipamentoService.ObterTodos().Where(x => x.Ativo).ToList();

                        // Visitor branch: reads _visitanteViewModel.Equipamentos.
                        _equipamentos = _visitanteViewModel.Equipamentos.ToList();

                        _equipamentos = _equipamentos.Where(e => equipamentosAtivos.Any(eAtivo => eAtivo.Id == e.Id)).ToList();

                        cbEquipamento.ItemsSource = _equipamentos;
                        cbEquipamento.DisplayMemberPath = "Descricao";
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show($"Ocorreu um erro inesperado: {e.Message}", "Erro", MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                    }
                    finally
                    {
                        sessao.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Works only when the window was opened without an entity. PessoaFacialWindow(true) lists
        /// people and PessoaFacialWindow(false) lists visitors, and only a dialog result of true
        /// applies the selection.
        /// </summary>
        private void btnListarPessoa_Click(object sender, RoutedEventArgs e)
        {
            if (_telaPessoa)
            {
                if (_pessoa == null)
                {
                    var window = new PessoaFacialWindow(true);
                    if (window.ShowDialog() == true)
                    {
                        txtPessoa.Text = window.pessoaSelecionada.Nome;
                        // The view model must be stored before PreencherGrid, which reads it to
                        // fill the grid and the combo.
                        _pessoaViewModel = window.pessoaSelecionada;
                        PreencherGrid();
                    }
                }
                else
                {
                    MessageBox.Show("Você já tem uma pessoa selecionada, feche a tela e abra sem seleção.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                if (_visitante == null)
                {
                    var window = new PessoaFacialWindow(false);
                    if (window.ShowDialog() == true)
                    {
                        txtPessoa.Text = window.visitanteSelecionado.Nome;
                        _visitanteViewModel = window.visitanteSelecionado;
                        PreencherGrid();
                    }
                }
                else
                {
                    MessageBox.Show("Você já tem um visitante selecionado, feche a tela e abra sem seleção.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Refills the terminal grid from the selected view model and makes listPessoa or
        /// listVisitantes hold just that one entry. The entry lists all its terminals, so it
        /// appears under every terminal row.
        /// </summary>
        private void PreencherGrid()
        {
            if (_pessoaViewModel != null)
            {
                var equipamentos = _pessoaViewModel.Equipamentos?.ToList();

                // Without a terminal list, the combo and the remove button stay as Inicializar
                // left them.
                if (_pessoaViewModel.Equipamentos != null)
                {
                    ValidarEquipamentosTela();
                    cbEquipamento.IsEnabled = true;
                    btnRemoverFacial.IsEnabled = true;
                }

                // Clearing ItemsSource before reassigning forces the grid to rebind even when the
                // new list has the same contents.
                DataGridEquipamentos.ItemsSource = null;
                DataGridEquipamentos.ItemsSource = equipamentos;
                DataGridEquipamentos.Items.Refresh();

                // Replaced rather than appended, so a second pick from the dialog discards the
                // previous one.
                listPessoa = new List<PessoaViewModel>();

                listPessoa.Add(_pessoaViewModel);

                // Once a name is shown, creation stays disabled, so in this mode the window only
                // lists and removes.
                if (!string.IsNullOrEmpty(txtPessoa.Text))
                {
                    btnCriarFacial.IsEnabled = false;
                }
            }

            // The visitor block runs after the person block. Only one view model is set, because
            // the listing button picks a single kind based on _telaPessoa.
            if (_visitanteViewModel != null)
            {
                var equipamentos = _visitanteViewModel.Equipamentos?.ToList();

                if (_visitanteViewModel.Equipamentos != null)
                {
                    ValidarEquipamentosTela();
                    cbEquipamento.IsEnabled = true;
                    btnRemoverFacial.IsEnabled = true;
                }

                DataGridEquipamentos.ItemsSource = null;
                DataGridEquipamentos.ItemsSource = equipamentos;
                DataGridEquipamentos.Items.Refresh();

                listVisitantes = new List<VisitanteViewModel>();

                listVisitantes.Add(_visitanteViewModel);

                if (!string.IsNullOrEmpty(txtPessoa.Text))
                {
                    btnCriarFacial.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Cadastro de facial
        /// </summary>
        private void btnCriarFacial_Click(object sender, RoutedEventArgs e)
        {
            // Inactive people are not enrolled, and no message is shown for them.
            if (_pessoa != null && _pessoa.Ativo)
            {
                try
                {
                    // Requires an Equipamento in the combo. While the combo still holds
                    // description strings, this falls to the selection warning.
                    if (cbEquipamento.SelectedItem is Equipamento equipamentoSelecionado)
                    {
                        // The check and the enrolment go to the terminal chosen in the combo, as in
                        // btnremover_Click.
                        idfaceProvider = LogarIdFace(equipamentoSelecionado.IP, equipamentoSelecionado.Usuario, equipamentoSelecionado.Senha);

                        // A non-null user on the chosen terminal means the face is already there.
                        // This prevents a second enrolment under the same id.
                        var image = idfaceProvider.ObterUsuario(_pessoa.Id).users.FirstOrDefault();

                        if (image == null)
                        {
                            // Runs after idfaceProvider was pointed at the chosen terminal, so the
                            // person is created on that terminal.
                            CadastrarFoto(_pessoa);
                            MessageBox.Show("Pessoa salva no equipamento.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            MessageBox.Show("Pessoa já esta cadastrada no equipamento selecionado.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Por favor, selecione um equipamento.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                }
                catch (Exception ex)
                {
                    // Also shows the "Problema ao inserir imagem!" exception that CadastrarFoto
                    // throws after rolling back.
                    MessageBox.Show(ex.Message);
                }
            }

            // Separate check rather than else: the visitor branch runs only when the window was
            // opened with a visitor.
            if (_visitante != null && _visitante.Ativo)
            {
                try
                {
                    if (cbEquipamento.SelectedItem is Equipamento equipamentoSelecionado)
                    {
                        idfaceProvider = LogarIdFace(equipamentoSelecionado.IP, equipamentoSelecionado.Usuario, equipamentoSelecionado.Senha);

                        var image = idfaceProvider.ObterVisitante(_visitante.Id).users.FirstOrDefault();

                        if (image == null)
                        {
                            // The person argument is null, so only the visitor block of
                            // CadastrarFoto runs.
                            CadastrarFoto(null, _visitante);
                            MessageBox.Show("Visitante salvo no equipamento.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            MessageBox.Show("Visitante já esta cadastrada no equipamento selecionado.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Por favor, selecione um equipamento.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }


        /// <summary>
        /// Exactly one argument is non-null in every call here, so one block runs. Both blocks
        /// write through idfaceProvider, which the caller has already set to the target terminal.
        /// </summary>
        private void CadastrarFoto(Entities.Pessoa pessoa, Visitante visitante = null)
        {
            if (pessoa != null)
            {
                var images = pessoa.Foto;

                var id = pessoa.Id;

                // Current UTC time in Unix seconds. For example, 1970-01-01T00:01:40Z gives 100.
                var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                // The single photo is always sent with match 0.
                var match = 0;

                // RG is preferred and CPF is used only when RG is null or empty. With RG "" and
                // CPF set, the CPF is sent.
                var documento = !string.IsNullOrEmpty(pessoa.RG) ? pessoa.RG : pessoa.CPF;

                // The person record is created before the image. If the image upload then fails,
                // the person is deleted from the terminal again, so enrolment can be retried.
                idfaceProvider.CriarPessoa(id, pessoa.Nome, documento);

                if (!idfaceProvider.CriarImagemUsuario(id, timestamp, match, images))
                {
                    idfaceProvider.DeletarPessoa(id);
                    throw new Exception("Problema ao inserir imagem!");
                }
            }

            if (visitante != null)
            {
                var images = visitante.Foto;

                var id = visitante.Id;

                var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                var match = 0;

                var documento = !string.IsNullOrEmpty(visitante.RG) ? visitante.RG : visitante.CPF;

                // Visitor enrolment uses CriarVisitante and rolls back with DeletarVisitante when
                // the image upload fails, matching the person branch.
                idfaceProvider.CriarVisitante(id, visitante.Nome, documento, 1);

                if (!idfaceProvider.CriarImagemUsuario(id, timestamp, match, images))
                {
                    idfaceProvider.DeletarVisitante(id);
                    throw new Exception("Problema ao inserir imagem!");
                }

            }
           
        }


        /// <summary>
        /// Keeps the combo and the people grid in step with the chosen terminal row. Both lookups
        /// go by Id because the grid rows are copies.
        /// </summary>
        private void DataGridEquipamentos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_telaPessoa)
            {
                if (DataGridEquipamentos.SelectedItem is Equipamento equipamentoSelecionado)
                {
                    try
                    {
                        // While the combo still holds description strings, this check fails and
                        // the combo selection is left unchanged.
                        if (cbEquipamento.ItemsSource is List<Equipamento> equipamentosDisponiveis)
                        {
                            // If the row's terminal was filtered out as inactive, FirstOrDefault
                            // returns null and the combo selection is cleared.
                            cbEquipamento.SelectedItem = equipamentosDisponiveis
                                .FirstOrDefault(x => x.Id == equipamentoSelecionado.Id);
                        }

                        var pessoasFiltradas = listPessoa
                            .Where(pessoa => pessoa.Equipamentos.Any(j => j.Id == equipamentoSelecionado.Id))
                            .ToList();

                        DataGridPessoas.ItemsSource = pessoasFiltradas;

                        // The first record is selected so the photo area shows something at once.
                        // An empty filter leaves the people grid empty.
                        if (pessoasFiltradas.Any())
                        {
                            DataGridPessoas.SelectedItem = pessoasFiltradas.First();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Erro ao carregar as pessoas: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            else
            {
                if (DataGridEquipamentos.SelectedItem is Equipamento equipamentoSelecionado)
                {
                    try
                    {
                        if (cbEquipamento.ItemsSource is List<Equipamento> equipamentosDisponiveis)
                        {
                            cbEquipamento.SelectedItem = equipamentosDisponiveis
                                .FirstOrDefault(x => x.Id == equipamentoSelecionado.Id);
                        }

                        // Visitor branch: filters listVisitantes the same way.
                        var pessoasFiltradas = listVisitantes
                            .Where(pessoa => pessoa.Equipamentos.Any(j => j.Id == equipamentoSelecionado.Id))
                            .ToList();

                        DataGridPessoas.ItemsSource = pessoasFiltradas;

                        if (pessoasFiltradas.Any())
                        {
                            DataGridPessoas.SelectedItem = pessoasFiltradas.First();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Erro ao carregar os visitantes: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
        }


        /// <summary>
        /// Removal runs only in listing mode, where _pessoa or _visitante is null and the target
        /// comes from the listing dialog's view model. Clicks in entity mode do nothing.
        /// </summary>
        private void btnremover_Click(object sender, RoutedEventArgs e)
        {
            if (_telaPessoa)
            {
                if (_pessoa == null)
                {
                    try
                    {
                        if (cbEquipamento.SelectedItem is Equipamento equipamentoSelecionado)
                        {

                            // Points the shared provider at the chosen terminal, so ExcluirFoto
                            // deletes from that terminal.
                            idfaceProvider = LogarIdFace(equipamentoSelecionado.IP, equipamentoSelecionado.Usuario, equipamentoSelecionado.Senha);

                            var user = idfaceProvider.ObterUsuario(_pessoaViewModel.Id).users.FirstOrDefault();

                            // When the terminal has no user with that id, nothing is deleted and
                            // no message is shown.
                            if (user != null)
                            {
                                ExcluirFoto(user);
                            }

                        }
                        else
                        {
                            MessageBox.Show("Por favor, selecione um equipamento.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Problema ao excluir a facial: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            else
            {
                if (_visitante == null)
                {
                    try
                    {
                        if (cbEquipamento.SelectedItem is Equipamento equipamentoSelecionado)
                        {

                            idfaceProvider = LogarIdFace(equipamentoSelecionado.IP, equipamentoSelecionado.Usuario, equipamentoSelecionado.Senha);

                            var user = idfaceProvider.ObterVisitante(_visitanteViewModel.Id).users.FirstOrDefault();

                            if (user != null)
                            {
                                ExcluirFotoVisitante(user);
                            }

                        }
                        else
                        {
                            MessageBox.Show("Por favor, selecione um equipamento.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Problema ao excluir a facial: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes only when the local database has no active person with the terminal user's id.
        /// This works because enrolment uses the local Id as the terminal id. Errors are shown here
        /// and never reach btnremover_Click.
        /// </summary>
        private void ExcluirFoto(User user)
        {
            using (var sessao = Config.OpenSession())
            {
                try
                {
                    var pessoaService = new PessoaService(sessao);

                    var pessoaExiste = pessoaService.ObterPorId(user.id);

                    // A missing local record, or an inactive one, allows deletion. An active one
                    // raises an exception that the catch below turns into the error message.
                    if (pessoaExiste != null && pessoaExiste.Ativo)
                    {
                        throw new Exception("Não é possível excluir a facial de uma pessoa ativa no sistema.");
                    }

                    // The photo is deleted before the user record, using the provider the caller
                    // pointed at the chosen terminal.
                    idfaceProvider.DeletarFotoPessoa(user.id);
                    idfaceProvider.DeletarPessoa(user.id);

                    MessageBox.Show("Facial excluida com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Closes the window after a successful delete, so the grids are not refreshed
                    // here.
                    Close();

                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Problema ao excluir a facial: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                finally
                {
                    sessao.Close();
                }
            }
        }


        /// <summary>
        /// Visitor counterpart of ExcluirFoto. It checks the local Visitante by id and deletes the
        /// photo, then the visitor, from the chosen terminal.
        /// </summary>
        private void ExcluirFotoVisitante(User user)
        {
            using (var sessao = Config.OpenSession())
            {
                try
                {
                    var pessoaService = new GestaoService<Visitante>(sessao);

                    var visitanteExiste = pessoaService.GetById(user.id);

                    // Only an existing active visitor blocks deletion. A missing or inactive
                    // record lets it proceed.
                    if (visitanteExiste != null && visitanteExiste.Ativo)
                    {
                        throw new Exception("Não é possível excluir a facial de um visitante ativo no sistema.");
                    }

                    idfaceProvider.DeletarFotoVisitante(user.id);
                    idfaceProvider.DeletarVisitante(user.id);

                    MessageBox.Show("Facial excluida com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                    Close();

                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Problema ao excluir a facial: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                finally
                {
                    sessao.Close();
                }
            }
        }

        private void CbEquipamento_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
