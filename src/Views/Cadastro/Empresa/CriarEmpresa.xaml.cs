/*
 * Creates or edits one company in a window whose form fields, active flag and two grids (people
 * and visitors) mirror a single company entity. Without an argument it starts a new entity; with
 * one it reloads the company by Id and fills the form. Saving copies the form into the entity
 * inside a fresh session. A new company is checked for a duplicate name and stored with its linked
 * people and visitors. An update is stored and then unlinks people and visitors according to the
 * active flag and the grids. A successful save raises OnEmpresaSalva and closes the window.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using BRAVITRA.Infraestructure;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Cadastro.Empresa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BRAVITRA.Views.Cadastro.Empresa
{
    using Visitante = BRAVITRA.Entities.Visitante;
    using Pessoa = BRAVITRA.Entities.Pessoa;

    /// <summary>
    /// Interaction logic for CriarEmpresa.xaml
    /// </summary>
    public partial class CriarEmpresa : MetroWindow
    {
        /// <summary>
        /// Window-side copies of the company's people and visitors, bound to the grids; removing a
        /// row changes only these lists until the save compares them with the database.
        /// </summary>
        private List<Pessoa> _pessoas = new List<Pessoa>();
        private List<Visitante> _visitantes = new List<Visitante>();
        private BRAVITRA.Entities.Empresa _empresa;
        /// <summary>
        /// True when the window was opened with an existing company; it picks the update path in
        /// btnSalvar_Click and turns on the inactive-company confirmation.
        /// </summary>
        private bool _isUpdate;
        /// <summary>
        /// Raised only after a successful save, just before the window closes; the list window uses
        /// it to reload its grid.
        /// </summary>
        public event Action OnEmpresaSalva;
        public CriarEmpresa(BRAVITRA.Entities.Empresa empresa = null)
        {
            InitializeComponent();

            if (empresa != null)
            {
                using (var session = Config.OpenSession())
                {
                    var empresaService = new EmpresaService(session);
                    // The passed company is used only for its Id; a record missing from the
                    // database throws from the constructor, so no window is created.
                    var existingEmpresa = empresaService.GetById(empresa.Id) ?? throw new Exception("Empresa não encontrada na base de dados.");
                    _empresa = existingEmpresa;
                    _isUpdate = true;
                    PreencherCampos();
                }
            }
            else
            {
                _empresa = new BRAVITRA.Entities.Empresa();
                _isUpdate = false;
            }
        }

        private void PreencherCampos()
        {
            // The people and visitor tabs are enabled only on this edit path; a new company never
            // calls this method.
            visitanteaba.IsEnabled = true;
            pesssoaaba.IsEnabled = true;
            txtNomeEmpresa.Text = _empresa.Nome;
            txtObservacoes.Text = _empresa.Observacoes;
            txtCNPJ.Text = _empresa.CNPJ;
            txtEmail.Text = _empresa.Email;
            txtTelefone.Text = _empresa.Telefone;
            isActiveCheckBox.IsChecked = _empresa.Ativo;
            // ToList makes a separate list, so grid removals do not touch the entity's own
            // collection until the save; a null collection becomes an empty list.
            _pessoas = _empresa.Pessoas?.ToList() ?? new List<Pessoa>();
            AtualizarGridPessoas();
            _visitantes = _empresa.Visitantes?.ToList() ?? new List<Visitante>();
            AtualizarGridVisitantes();
        }
        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            // Only the name is required, and a name of spaces passes because only null and empty
            // are rejected.
            if (string.IsNullOrEmpty(txtNomeEmpresa.Text))
            {
                MessageBox.Show("Nome da empresa deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // An inactive company is saved only when the user accepts what happens to its
            // visitors; on No nothing is saved.
            if (_isUpdate && !isActiveCheckBox.IsChecked.GetValueOrDefault() && ValidarRemoverVisitante() != MessageBoxResult.Yes)
            {
                return;
            }
            try
            {
                using (var session = Config.OpenSession())
                {
                    var empresaService = new EmpresaService(session);
                    _empresa.Nome = txtNomeEmpresa.Text;
                    _empresa.CNPJ = txtCNPJ.Text;
                    _empresa.Email = txtEmail.Text;
                    _empresa.Telefone = txtTelefone.Text;
                    _empresa.Observacoes = txtObservacoes.Text;
                    _empresa.Ativo = isActiveCheckBox.IsChecked.GetValueOrDefault();

                    if (_isUpdate)
                    {
                        AtualizaEmpresa(empresaService);
                        DesvincularPessoasVisitantes(empresaService);
                    }
                    else
                    {
                        // Duplicate names are checked only when creating; an update can keep or
                        // change the name without this check.
                        if (empresaService.ObterPorNome(txtNomeEmpresa.Text) != null)
                        {
                            MessageBox.Show("Já existe uma empresa com o mesmo nome cadastrada na base de dados.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                            // Returning here leaves the window open with nothing saved and the
                            // event not raised.
                            return;
                        }
                        SalvarEmpresa(empresaService);
                    }

                    MessageBox.Show(_isUpdate ? "Empresa atualizada com sucesso." : "Empresa salva com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                    OnEmpresaSalva?.Invoke();
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure keeps the window open with the typed values, so the user can try
                // again.
                MessageBox.Show(string.Concat("Ocorreu um erro inesperado: ", ex.Message), "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void AtualizaEmpresa(EmpresaService empresaService)
        {
            // Only updates stamp DataAtualizacao; DataCadastro is set solely in SalvarEmpresa.
            _empresa.DataAtualizacao = DateTime.Now;
            empresaService.EditarEmpresa(_empresa, _empresa.Id);
        }
        private MessageBoxResult ValidarRemoverVisitante()
        {
            return MessageBox.Show("Atenção: Ao desativar uma empresa, TODOS os visitantes associados a ela serão desativados e todos os carros associados a visitantes serão deletados da base de dados. Deseja continuar?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }
        private void DesvincularPessoasVisitantes(EmpresaService empresaService)
        {
            // Both lists come from the database by company Id, so they reflect the stored links
            // rather than the grids.
            var pessoasExistentes = empresaService.ObterPessoasPorEmpresa(_empresa.Id);
            var visitantesExistentes = empresaService.ObterVisitantesPorEmpresa(_empresa.Id);
            // An inactive company (the user said Yes before the save) unlinks everyone, its
            // visitors deactivated and their cars deleted. An active company unlinks only those
            // removed from the grids.
            if (!_empresa.Ativo)
            {
                DesvincularTodasPessoas(pessoasExistentes, empresaService);
                // Called before DesvincularTodosVisitantes, while the visitors still reference the
                // company.
                empresaService.DesativarVisitantes(_empresa.Id);
                DesvincularTodosVisitantes(visitantesExistentes, empresaService);
            }
            else
            {
                // Example: stored people 1, 2 and 3 with the grid holding 1 and 3 leaves person 2
                // with no company; nothing is ever linked here, only unlinked.
                DesvincularPessoasNaoIncluidas(pessoasExistentes, _pessoas, empresaService);
                DesvincularVisitantesNaoIncluidos(visitantesExistentes, _visitantes, empresaService);
            }
        }
        private void DesvincularTodasPessoas(IEnumerable<Pessoa> pessoasExistentes, EmpresaService empresaService)
        {
            foreach (var pessoa in pessoasExistentes)
            {
                pessoa.Empresa = null;
                empresaService.EditarPessoa(_empresa.Id, pessoa);
            }
        }
        private void DesvincularTodosVisitantes(IEnumerable<Visitante> visitantesExistentes, EmpresaService empresaService)
        {
            foreach (var visitante in visitantesExistentes)
            {
                visitante.Empresa = null;
                empresaService.EditarVisitante(_empresa.Id, visitante);
            }
        }
        private void DesvincularPessoasNaoIncluidas(IEnumerable<Pessoa> pessoasExistentes, IEnumerable<Pessoa> pessoasAtivas, EmpresaService empresaService)
        {
            foreach (var pessoa in pessoasExistentes)
            {
                // Matching is by Id, so a grid item and the queried row for the same record count
                // as one even as separate objects; an empty grid list unlinks every stored person.
                if (!pessoasAtivas.Any(p => p.Id == pessoa.Id))
                {
                    pessoa.Empresa = null;
                    empresaService.EditarPessoa(_empresa.Id, pessoa);
                }
            }
        }
        private void DesvincularVisitantesNaoIncluidos(IEnumerable<Visitante> visitantesExistentes, IEnumerable<Visitante> visitantesAtivos, EmpresaService empresaService)
        {
            foreach (var visitante in visitantesExistentes)
            {
                if (!visitantesAtivos.Any(v => v.Id == visitante.Id))
                {
                    visitante.Empresa = null;
                    empresaService.EditarVisitante(_empresa.Id, visitante);
                }
            }
        }
        /// <summary>
        /// Used only on create: stamps DataCadastro and links both sides of each association before
        /// the single Salvar call.
        /// </summary>
        private void SalvarEmpresa(EmpresaService empresaService)
        {
            _empresa.DataCadastro = DateTime.Now;

            if (_pessoas.Any())
            {
                // The entity gets the window's list itself, not a copy; with an empty list the
                // entity's collection is left as it was.
                _empresa.Pessoas = _pessoas;

                foreach (var pessoa in _pessoas)
                {
                    pessoa.Empresa = _empresa;
                }
            }
            if (_visitantes.Any())
            {
                _empresa.Visitantes = _visitantes;

                foreach (var visitante in _visitantes)
                {
                    visitante.Empresa = _empresa;
                }
            }
            empresaService.Salvar(_empresa);
        }

        private void delete_Click(object sender, RoutedEventArgs e)
        {
            // The row's DataContext decides which list loses the item; List.Remove uses the type's
            // equality and does nothing if the item is absent.
            if (sender is Button button)
            {
                if (button.DataContext is Pessoa pessoa)
                {
                    _pessoas.Remove(pessoa);
                    AtualizarGridPessoas();
                }
                if (button.DataContext is Visitante visitante)
                {
                    _visitantes.Remove(visitante);
                    AtualizarGridVisitantes();
                }
            }
        }
        private void AtualizarGridPessoas()
        {
            // Clearing first makes the grid rebind, since assigning the same List instance again
            // would not count as a change.
            dgPessoas.ItemsSource = null;
            dgPessoas.ItemsSource = _pessoas;
        }
        private void AtualizarGridVisitantes()
        {
            dgVisitantes.ItemsSource = null;
            dgVisitantes.ItemsSource = _visitantes;
        }
    }
}
