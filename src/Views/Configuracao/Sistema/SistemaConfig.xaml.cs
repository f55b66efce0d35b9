/*
 * Manages the facial-recognition terminals (Equipamento) stored in the database: it lists them in
 * a grid and lets the user create, edit and delete them through GestaoService. Before a create or
 * an edit is saved, a URL is built from the IP and port and a login request is sent through
 * IdFaceProvider. Saving goes ahead only if the reply text contains "session". Selecting a grid
 * row copies that terminal into the form fields, and Editar writes the form back under the
 * selected row's Id. Each change ends with ListarEquipamentos, which reloads both the grid and the
 * cached list used for the duplicate-IP check.
 */
using MahApps.Metro.Controls;
using System.Windows.Controls;
using System.Windows;
using System.Net.Http;
using System.Text.Json;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Views.Cadastro.Cliente;
using System;
using System.Linq;
using System.Collections.Generic;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Entities;
using NHibernate.Linq;
using System.Data;
using BRAVITRA.Services;
using RestSharp;
using Method = RestSharp.Method;
using BRAVITRA.Enums;
using Newtonsoft.Json;
using System.Security.Cryptography;
using AForge.Video.DirectShow;
using System.Drawing.Imaging;
using BRAVITRA.Infraestructure.Provider;
using System.ComponentModel;
using BRAVITRA.Services.Administracao;
using NHibernate;

namespace BRAVITRA.Views.Configuracao.Sistema
{
    public partial class SistemaConfig : MetroWindow
    {
        /// <summary>
        /// Holds the list from the last database load. It is replaced on every ListarEquipamentos
        /// call and is only read by the duplicate-IP check when creating.
        /// </summary>
        private List<Equipamento> Equipamentos;
        private string urlDevice;
        private string session;
        /// <summary>
        /// This is created once, from the IdFace session held in SessionContext when the window
        /// opens. It is used only for the connection test before saving.
        /// </summary>
        private readonly IdFaceProvider _faceProvider;
        public SistemaConfig()
        {
            InitializeComponent();
            Equipamentos = new List<Equipamento>();
            _faceProvider = new IdFaceProvider(SessionContext.IdFaceSession);
            PreencherComboMarca();
            ListarEquipamentos();
        }

        /// <summary>
        /// The combo holds description strings, not enum values. Those strings are what gets stored
        /// in Equipamento.Facial and matched when a row is selected. Index 0 preselects the first
        /// enum member.
        /// </summary>
        private void PreencherComboMarca()
        {
            var enumValues = Enum.GetValues(typeof(Faciais))
                                  .Cast<Enum>()
                                  .Select(value => GetEnumDescription(value))
                                  .ToList();

            cbMarca.ItemsSource = enumValues;
            cbMarca.SelectedIndex = 0;
        }

        /// <summary>
        /// Returns the first DescriptionAttribute text on the enum member, or the member's name
        /// when it has none.
        /// </summary>
        private string GetEnumDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes != null && attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }

        /// <summary>
        /// If loading fails, the error is shown and the grid keeps its previous rows. Clearing
        /// ItemsSource before assigning the new list, then calling Refresh, makes the grid rebuild
        /// its rows from scratch.
        /// </summary>
        private void ListarEquipamentos()
        {
            using (var session = Config.OpenSession())
            {
                try
                {
                    var equipamentoService = new GestaoService<Equipamento>(session);

                    Equipamentos = equipamentoService.ObterTodos();
                    DataGridEquipamentos.ItemsSource = null;
                    DataGridEquipamentos.ItemsSource = Equipamentos;
                    DataGridEquipamentos.Items.Refresh();
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Ocorreu um erro inesperado: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // The session is closed here on every path, and the using block then disposes
                    // it.
                    session.Close();
                }
            }
        }

        /// <summary>
        /// Steps run in this order: required fields, connection test against the device,
        /// duplicate-IP check against the cached list, save, then reload. Any step that fails shows
        /// a message and returns before anything is saved.
        /// </summary>
        private void btnCriarEquipamento_Click(object sender, RoutedEventArgs e)
        {
            using (var session = Config.OpenSession())
            {
                try
                {
                    #region VERIFICAÇÕES DE CAMPOS
                    if (string.IsNullOrEmpty(txtDescricao.Text))
                    {
                        MessageBox.Show($"Descrição deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    if (string.IsNullOrEmpty(txtIP.Text))
                    {
                        MessageBox.Show($"IP deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    if (string.IsNullOrEmpty(txtPorta.Text))
                    {
                        MessageBox.Show($"Porta deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    if (string.IsNullOrEmpty(txtUser.Text))
                    {
                        MessageBox.Show($"User deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    if (string.IsNullOrEmpty(txtSenha.Text))
                    {
                        MessageBox.Show($"Password deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    if (string.IsNullOrEmpty(cbMarca.SelectedItem.ToString()))
                    {
                        MessageBox.Show($"Facial deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    #endregion

                    #region VERIFICA SE CONSIGO CONECTAR
                    // The trimmed IP is written back to the box. This means the value used in the
                    // URL, the duplicate check and the saved record has no surrounding spaces.
                    txtIP.Text = txtIP.Text.Trim();
                    urlDevice = "http://" + txtIP.Text;

                    if (long.Parse(txtPorta.Text) != 80)
                    {
                        urlDevice += $":{long.Parse(txtPorta.Text)}";
                    }
                    urlDevice += "/";
                    // Sends the JSON {"login":user,"password":password} to "<url>login". The reply
                    // is treated as a plain string, and any reply without the substring "session"
                    // blocks the save.
                    var teste = _faceProvider.Send($"{urlDevice}login", JsonConvert.SerializeObject(new { login = txtUser.Text, password = txtSenha.Text }), null);
                    if (!teste.Contains("session"))
                    {
                        MessageBox.Show("Equipamento com essa configuração não existe.", "Erro", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    #endregion

                    var equipamentoService = new GestaoService<Equipamento>(session);
                    // The port is saved as the text typed, not the parsed number, so "080" is
                    // stored as "080" even though the URL treats it as 80.
                    var equipamento = new Equipamento()
                    {
                        Ativo = isActiveCheckBox.IsChecked.GetValueOrDefault(),
                        Descricao = txtDescricao.Text,
                        IP = txtIP.Text,
                        Porta = txtPorta.Text,
                        Senha = txtSenha.Text,
                        Usuario = txtUser.Text,
                        Facial = cbMarca.SelectedItem.ToString()
                    };

                    // Duplicates are checked by exact IP string against the list from the last
                    // load. The port is ignored, so a second terminal on the same IP but a
                    // different port is refused.
                    if (Equipamentos != null && Equipamentos.Count > 0)
                    {
                        if (Equipamentos.Any(x => x.IP == equipamento.IP))
                        {
                            MessageBox.Show("Já existe um equipamento configurado para este IP.", "Erro", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;

                        }
                    }
                    equipamentoService.Salvar(equipamento);

                    MessageBox.Show("Equipamento salvo com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);

                    // Reloading refreshes the cached list so that the next duplicate check sees
                    // the terminal just saved.
                    ListarEquipamentos();
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Ocorreu um erro inesperado: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    session.Close();
                }
            }
        }

        /// <summary>
        /// A null selection, as happens when the grid's ItemsSource is reset, leaves the form
        /// fields unchanged.
        /// </summary>
        private void DataGridEquipamentos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedEquipamento = DataGridEquipamentos.SelectedItem as Equipamento;
            if (selectedEquipamento != null)
            {
                isActiveCheckBox.IsChecked = selectedEquipamento.Ativo;
                // Every field follows the selection, so Editar saves the selected terminal's own
                // values unless they are changed.
                cbMarca.SelectedItem = selectedEquipamento.Facial;
                txtDescricao.Text = selectedEquipamento.Descricao;
                txtIP.Text = selectedEquipamento.IP;
                txtPorta.Text = selectedEquipamento.Porta;
                txtUser.Text = selectedEquipamento.Usuario;
                txtSenha.Text = selectedEquipamento.Senha;
            }
        }
        /// <summary>
        /// Validation runs here before a session is opened. Unlike creating, editing has no
        /// duplicate-IP check, so an edit can give a terminal the same IP as another one.
        /// </summary>
        private void Editar_Click(object sender, RoutedEventArgs e)
        {
            #region VERIFICAÇÕES DE CAMPOS
            if (string.IsNullOrEmpty(txtDescricao.Text))
            {
                MessageBox.Show($"Descrição deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrEmpty(txtIP.Text))
            {
                MessageBox.Show($"IP deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrEmpty(txtPorta.Text))
            {
                MessageBox.Show($"Porta deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrEmpty(txtUser.Text))
            {
                MessageBox.Show($"User deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrEmpty(txtSenha.Text))
            {
                MessageBox.Show($"Password deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrEmpty(cbMarca.SelectedItem.ToString()))
            {
                MessageBox.Show($"Facial deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            #endregion

            using (var session = Config.OpenSession())
            {
                try
                {
                    #region VERIFICA SE CONSIGO CONECTAR
                    // Builds the URL and runs the connection test exactly as creating does, using
                    // the form values rather than the stored ones.
                    txtIP.Text = txtIP.Text.Trim();
                    urlDevice = "http://" + txtIP.Text;

                    if (long.Parse(txtPorta.Text) != 80)
                    {
                        urlDevice += $":{long.Parse(txtPorta.Text)}";
                    }
                    urlDevice += "/";
                    var teste = _faceProvider.Send($"{urlDevice}login", JsonConvert.SerializeObject(new { login = txtUser.Text, password = txtSenha.Text }), null);
                    if (!teste.Contains("session"))
                    {
                        MessageBox.Show("Equipamento com essa configuração não existe.", "Erro", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    #endregion

                    var equipamentoService = new GestaoService<Equipamento>(session);
                    // The confirmation is asked only after the connection test has passed, and
                    // answering No saves nothing.
                    if (MessageBox.Show("Alterar Equipamento?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // The selected row is read only after confirmation. With no selection the
                        // user is warned and nothing is saved, even though the device test has
                        // already run.
                        var item = DataGridEquipamentos.SelectedItem as Equipamento;

                        if (item == null)
                        {
                            MessageBox.Show("Selecione um Equipamento!", "Atenção", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }

                        // A new object carrying the selected row's Id is built instead of changing
                        // the row's own instance. The grid therefore shows the new values only
                        // after the reload below.
                        var equipamento = new Equipamento
                        {
                            Id = item.Id,
                            Descricao = txtDescricao.Text,
                            IP = txtIP.Text,
                            Porta = txtPorta.Text,
                            Senha = txtSenha.Text,
                            Usuario = txtUser.Text,
                            Ativo = isActiveCheckBox.IsChecked.GetValueOrDefault(),
                            Facial = cbMarca.SelectedItem.ToString()
                        };
                        equipamentoService.Editar(equipamento, item.Id);

                        MessageBox.Show("Equipamento alterado com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);

                        ListarEquipamentos();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Ocorreu um erro inesperado: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    session.Close();
                }
            }
        }
        /// <summary>
        /// The terminal comes from the DataContext of the clicked element, not from the grid's
        /// current selection.
        /// </summary>
        private void delete_Click(object sender, RoutedEventArgs e)
        {
            var item = (((FrameworkElement)sender).DataContext as Equipamento);

            if (item != null)
            {
                if (item != null)
                {
                    // This handler has no try/catch, unlike the others in this window, so an
                    // exception from the query or the removal is not turned into a message box
                    // here.
                    using (var session = Config.OpenSession())
                    {
                        var equipamentoService = new GestaoService<Equipamento>(session);
                        if (MessageBox.Show("Excluir Equipamento?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            // Deletion is blocked while a person or visitor is linked to this device.
                            if (session.Query<PessoaVisitanteEquipamento>().Any(x => x.Equipamento.Id == item.Id))
                            {
                                MessageBox.Show("Equipamento não pode ser excluído porque existem informações de cadastros associados a ele.", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            // Removal happens only after the user confirms and no
                            // PessoaVisitanteEquipamento row refers to this terminal's Id.
                            equipamentoService.Remover(item.Id);

                            MessageBox.Show("Equipamento excluido com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);

                            // Reloading drops the removed terminal from the grid and from the
                            // cached list used by the duplicate-IP check.
                            ListarEquipamentos();
                        }
                    }
                }
            }
        }
    }
}
