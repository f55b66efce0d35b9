/*
 * Looks up face records on a chosen access device and hands one picked record back to the caller
 * through `DialogResult` and a public selection property. On initialization the window loads the
 * active equipment into a combo box. A search builds an `IdFaceProvider` from that device's IP and
 * credentials, reads its user list as JSON, narrows it by every word typed in the name box, and
 * fetches a photo for each match. The constructor flag decides whether rows become
 * `PessoaViewModel` or `VisitanteViewModel` items, and which property the select button fills.
 * Both kinds of row are shown in the same grid, `dgPessoas`.
 */
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Entities.DTO;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Infraestructure.Provider;
using BRAVITRA.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace BRAVITRA.Views.Cadastro.Pessoa.PessoaFacial
{
    /// <summary>
    /// Interação lógica para PessoaFacialWindow.xam
    /// </summary>
    public partial class PessoaFacialWindow : Window
    {
        /// <summary>
        /// Rebuilt on every search from the selected device, so the photo calls in the loop go to
        /// the same device the user list came from.
        /// </summary>
        private IdFaceProvider idfaceProvider;

        /// <summary>
        /// Filled only by the select button, just before the window closes with `DialogResult`
        /// true. In visitor mode it stays null.
        /// </summary>
        public PessoaViewModel pessoaSelecionada { get; private set; }
        /// <summary>
        /// The visitor-mode counterpart of `pessoaSelecionada`. In person mode it stays null.
        /// </summary>
        public VisitanteViewModel visitanteSelecionado { get; private set; }
        /// <summary>
        /// Cleared and refilled on each person-mode search, and bound to the grid as its item
        /// source.
        /// </summary>
        private List<PessoaViewModel> listPessoa = new List<PessoaViewModel>();
        private List<VisitanteViewModel> listVisitante = new List<VisitanteViewModel>();
        /// <summary>
        /// True puts the window in person mode and false in visitor mode. The mode chooses the row
        /// type, the extra filter, the messages and which selection property is set.
        /// </summary>
        private bool _pessoa;

        public PessoaFacialWindow(bool pessoa = false)
        {
            InitializeComponent();
            _pessoa = pessoa;
        }

        /// <summary>
        /// Lists every equipment, keeps only those with `Ativo` set, and shows their `Descricao` in
        /// the combo. A failure here is reported in a message box and leaves the combo empty.
        /// </summary>
        private void PreencherComboEquipamentos()
        {
            using (var session = Config.OpenSession())
            {
                try
                {
                    var equipamentoService = new GestaoService<Equipamento>(session);
                    var equipamentos = equipamentoService.ObterTodos().Where(x => x.Ativo);

                    cbEquipamento.ItemsSource = equipamentos;
                    cbEquipamento.DisplayMemberPath = "Descricao";
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                finally
                {
                    session.Close();
                }
            }
        }

        /// <summary>
        /// Accepts the current grid row only when one is selected. Otherwise it warns the user and
        /// keeps the window open.
        /// </summary>
        private void btnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            if (_pessoa)
            {
                if (dgPessoas.SelectedItem != null)
                {
                    pessoaSelecionada = dgPessoas.SelectedItem as PessoaViewModel;
                    this.DialogResult = true;
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Por favor, selecione uma pessoa.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                if(dgPessoas.SelectedItem != null)
                {
                    visitanteSelecionado = dgPessoas.SelectedItem as VisitanteViewModel;
                    this.DialogResult = true;
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Por favor, selecione um visitante.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private IdFaceProvider LogarIdFace(string url, string login, string password)
        {
            return new IdFaceProvider(url, login, password);
        }


        /// <summary>
        /// Needs a device first and then a name. The chosen device is wrapped in a one-item list
        /// that every result row shares as its `Equipamentos`.
        /// </summary>
        private void btnPesquisarPessoa_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedItem = cbEquipamento.SelectedItem as Equipamento;
                List<Equipamento> list = new List<Equipamento>();

                if (selectedItem != null)
                {
                    // Only an empty box is rejected. A box holding only spaces splits into empty
                    // parts, and `Contains("")` is true for every name, so every user on the
                    // device matches.
                    if(string.IsNullOrEmpty(txtNome.Text))
                    {
                        MessageBox.Show("Nome deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    list.Add(selectedItem);

                    idfaceProvider = LogarIdFace(selectedItem.IP, selectedItem.Usuario, selectedItem.Senha);

                    // Chamar o método no IdFaceProvider para obter usuários
                    var usersResponse = idfaceProvider.ObterUsuarios();

                    // An empty or null response ends the search silently, leaving the grid as it
                    // was.
                    if (!string.IsNullOrEmpty(usersResponse))
                    {                        
                        // The split is on single spaces, so "Ana  Silva" yields an empty middle
                        // part. That part matches every name, so the search acts like "Ana Silva".
                        var partesNome = txtNome.Text.Split(' ');

                        // The JSON is expected to have a `users` array. If it is missing,
                        // `users.users` is null, `ToList` throws, and the outer catch shows the
                        // error.
                        var users = JsonConvert.DeserializeObject<UsersResponse>(usersResponse);
                        var filteredUsers = users.users.ToList();

                        // Aplica os filtros por cada parte do nome
                        if (_pessoa)
                        {                               
                            // Cleared first so that rows from an earlier search do not pile up in
                            // the reused list.
                            listPessoa.Clear();

                            foreach (var parteNome in partesNome)
                            {
                                // Each part narrows the list further, so every part must appear,
                                // in any order and in any case, as the grid shows names
                                // upper-cased. For example, "Ana Silva" keeps names that contain
                                // both "ANA" and "SILVA".
                                filteredUsers = filteredUsers.Where(x => x.name.ToUpper().Contains(parteNome.ToUpper())).ToList();
                            }

                            if (filteredUsers.Any())
                            {                                
                                // Each match costs one more `ObterImagem` request to the device,
                                // so a broad name means many photo downloads.
                                foreach (var item in filteredUsers)
                                {
                                    // Chamar o método ObterImagem para obter a foto
                                    BitmapImage foto = idfaceProvider.ObterImagem(item.id);

                                    listPessoa.Add(new PessoaViewModel
                                    {
                                        Id = item.id,
                                        Nome = item.name.ToUpper(),
                                        Foto = foto,
                                        Equipamentos = list,
                                    });
                                }


                                // The same list instance is reused between searches. Setting the
                                // source to null and back forces the grid to rebind to the new
                                // contents.
                                dgPessoas.ItemsSource = null;
                                dgPessoas.ItemsSource = listPessoa;
                                dgPessoas.Items.Refresh();

                            }
                            else
                            {
                                MessageBox.Show("Nenhuma facial encontrada para a pessoa.", "Não encontrado", MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }
                        else
                        {
                            listVisitante.Clear();

                            foreach (var parteNome in partesNome)
                            {
                                // Narrows by name the same way as person mode, but also keeps only
                                // users whose `user_type_id` is 1. Repeating that check for each
                                // part gives the same result as applying it once.
                                filteredUsers = filteredUsers.Where(x => x.name.ToUpper().Contains(parteNome.ToUpper()) && x.user_type_id == 1).ToList();
                            }

                            if (filteredUsers.Any())
                            {
                                foreach (var item in filteredUsers)
                                {
                                    // Chamar o método ObterImagem para obter a foto
                                    BitmapImage foto = idfaceProvider.ObterImagem(item.id);

                                    listVisitante.Add(new VisitanteViewModel
                                    {
                                        Id = item.id,
                                        Nome = item.name.ToUpper(),
                                        Foto = foto,
                                        Equipamentos = list,
                                    });
                                }

                                // Rebinds the grid the same way as the person branch.
                                dgPessoas.ItemsSource = null;
                                dgPessoas.ItemsSource = listVisitante;
                                dgPessoas.Items.Refresh();
                            }
                            else
                            {
                                MessageBox.Show("Nenhuma facial encontrada para o visitante.", "Não encontrado", MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }                        
                    }
                }
                else
                {
                    MessageBox.Show("Por favor, selecione um equipamento.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the device calls, JSON parsing and photo loading, and
                // shows them as one generic error.
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Fills the equipment combo once, when the window is initialized, so a device can be
        /// chosen before the first search.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            PreencherComboEquipamentos();
        }
    }

    /// <summary>
    /// Root object for the JSON from `ObterUsuarios`. Newtonsoft maps the `users` array onto this
    /// property by its name.
    /// </summary>
    public class UsersResponse
    {
        public List<User> users { get; set; }
    }
}
