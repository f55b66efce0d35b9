/*
 * Lets the user pick an active device loaded from the database and manage the groups stored on it
 * through an IdFaceProvider. Listing and searching by name both fetch the groups from the device,
 * ask it for each group's users and time zones, and bind one DepartamentoViewModel row per group
 * to the grid. Each row keeps the address and credentials of the device it came from, so deleting
 * a row reconnects with them. Creating or editing opens CriarDepartamento and refreshes the grid
 * when it raises OnDepartamentoSalvo. The idfaceProvider field is overwritten by whichever action
 * ran last.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Entities.DTO;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Infraestructure.Provider;
using BRAVITRA.Services;
using NHibernate;
using NHibernate.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BRAVITRA.Views.Cadastro.Departamento
{
    /// <summary>
    /// Lógica interna para Departamentos.xaml
    /// </summary>
    public partial class Departamentos : MetroWindow
    {
        /// <summary>
        /// Every list, search and delete action assigns this again from the credentials at hand
        /// before using it, so no action reuses a connection made for an earlier one.
        /// </summary>
        IdFaceProvider idfaceProvider;
        public Departamentos()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it needs cbEquipamento to exist; it fills and
            // preselects the combo so the buttons have a device before any click.
            PreencherComboEquipamentos();
        }
        private void btnCriar_Click(object sender, RoutedEventArgs e)
        {
            // Verificar se a janela CriarDepartamento já está aberta
            var existingCriarDepartamentoWindow = Application.Current.Windows
                .OfType<CriarDepartamento>()
                .FirstOrDefault();

            // Only one CriarDepartamento window is allowed; an open one is restored and focused as
            // it is, without checking which device is now selected in the combo.
            if (existingCriarDepartamentoWindow != null)
            {
                // Se a janela já estiver aberta, apenas a traz à frente
                if (existingCriarDepartamentoWindow.WindowState == WindowState.Minimized)
                {
                    existingCriarDepartamentoWindow.WindowState = WindowState.Normal;
                }
                existingCriarDepartamentoWindow.Activate();
            }
            else
            {

                var equipamento = cbEquipamento.SelectedItem as Equipamento;
                if (equipamento == null)
                {
                    MessageBox.Show("Selecione um equipamento.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Passar o equipamento para CriarDepartamento
                CriarDepartamento criarDepartamento = new CriarDepartamento(equipamento);
                // Subscribing before Show lets a save reload the grid through ListarDepartamentos,
                // which reads the device from the combo at that moment.
                criarDepartamento.OnDepartamentoSalvo += RefreshDataGrid;
                criarDepartamento.Show();
            }
        }
        private void btnListar_Click(object sender, RoutedEventArgs e)
        {
            // Guards ListarDepartamentos, which uses the selected device without checking it for
            // null.
            if (!(cbEquipamento.SelectedItem is Equipamento))
            {
                MessageBox.Show("Selecione um equipamento.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            ListarDepartamentos();

        }

        private void ListarDepartamentos()
        {
            DataGridDepartamentos.ItemsSource = null;
            var equipamento = cbEquipamento.SelectedItem as Equipamento;

            idfaceProvider = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);
            var response = idfaceProvider.ObterGroups();

            var viewModels = new List<DepartamentoViewModel>();

            // Costs one device call for the group list plus two per group, so 3 groups take 7
            // calls; the counts are LINQ Count over whatever each call returns.
            foreach (var group in response.groups)
            {
                var usuariosPorGrupo = idfaceProvider.ContarUsuariosPorGrupo(group.id);
                var timeZonesPorGrupo = idfaceProvider.ContarTimeZonesPorGrupo(group.id);

                int usuariosCount = usuariosPorGrupo.Count();
                int timeZonesCount = timeZonesPorGrupo.Count();

                // The name is uppercased for display, and delete_Click compares against it; the
                // device IP and credentials are copied into each row so later actions on the row
                // need not read the combo.
                viewModels.Add(new DepartamentoViewModel
                {
                    GrupoId = group.id,
                    Nome = group.name?.ToUpper(),
                    Pessoas = usuariosCount,
                    Horarios = timeZonesCount,
                    EquipamentoIp = equipamento.IP,
                    Senha = equipamento.Senha,
                    Usuario = equipamento.Usuario
                });
            }

            DataGridDepartamentos.ItemsSource = viewModels;
        }

        private void btnListarDp_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtDp.Text))
            {
                MessageBox.Show("Nome deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }


            var equipamento = cbEquipamento.SelectedItem as Equipamento;
            if (equipamento == null)
            {
                MessageBox.Show("Selecione um equipamento.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            idfaceProvider = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);

            var response = idfaceProvider.ObterGroups();

            // Both sides are uppercased, giving a case-insensitive substring match: typing fin
            // finds a group named Financeiro because FINANCEIRO contains FIN, and groups with no
            // name are skipped instead of throwing.
            var nomeProcurado = txtDp.Text.ToUpper();

            var result = response.groups
                .Where(x => x.name != null && x.name.ToUpper().Contains(nomeProcurado))
                .ToList();

            // With no match the grid is cleared, so rows from an earlier listing are not left
            // showing next to the not-found message.
            if (result.Count == 0)
            {
                MessageBox.Show("Departamento não encontrado.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
                DataGridDepartamentos.ItemsSource = null;
                return;
            }

            var viewModels = new List<DepartamentoViewModel>();

            // Builds rows the same way as ListarDepartamentos, but asks the device for counts only
            // for the matching groups.
            foreach (var group in result)
            {
                var usuariosPorGrupo = idfaceProvider.ContarUsuariosPorGrupo(group.id);
                var timeZonesPorGrupo = idfaceProvider.ContarTimeZonesPorGrupo(group.id);

                int usuariosCount = usuariosPorGrupo.Count();
                int timeZonesCount = timeZonesPorGrupo.Count();

                viewModels.Add(new DepartamentoViewModel
                {
                    GrupoId = group.id,
                    Nome = group.name?.ToUpper(),
                    Pessoas = usuariosCount,
                    Horarios = timeZonesCount,
                    EquipamentoIp = equipamento.IP,
                    Senha = equipamento.Senha,
                    Usuario = equipamento.Usuario
                });
            }

            DataGridDepartamentos.ItemsSource = viewModels;
        }

        private void btnLimpar_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Returns the dialog choice as it is; delete_Click goes ahead only on Yes.
        /// </summary>
        private MessageBoxResult ValidarRemoverGroup(DepartamentoViewModel item)
        {
            var result = MessageBox.Show($"Atenção: Essa ação irá deletar {item.Nome}. Deseja continuar?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            return result;
        }

        private void delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The row to delete is the one whose button was clicked.
                var item = ((FrameworkElement)sender).DataContext as DepartamentoViewModel;

                if (item != null)
                {
                    // Compares against the uppercased name, so a device group named Padrão or
                    // padrão shows as PADRÃO and is protected too.
                    if (item.Nome == "PADRÃO")
                    {
                        MessageBox.Show("Departamento padrão não pode ser removido do sistema.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    if (ValidarRemoverGroup(item) == MessageBoxResult.Yes)
                    {
                        // Reconnects with the credentials stored in the row, not the combo's
                        // current device, so the delete goes to the device the row was listed
                        // from.
                        idfaceProvider = LogarIdFace(item.EquipamentoIp, item.Usuario, item.Senha);
                        idfaceProvider.DeletarGroup(item.GrupoId);
                        MessageBox.Show($"Visitante: {item.Nome} deletado.", "Atenção",MessageBoxButton.OK, MessageBoxImage.Information);
                        // Relisting goes through the button handler so the combo check runs again;
                        // it lists the combo's device, which may differ from the row's if the
                        // selection changed.
                        btnListar_Click(sender, e);
                    }
                }
                else
                {
                    MessageBox.Show("Por favor, selecione um departamento para remoção.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
            catch (Exception ex)
            {
                // Catches both a sender without a FrameworkElement type and any provider failure
                // while connecting or deleting, and reports it in a message box.
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private void btnAlterar_Click(object sender, RoutedEventArgs e)
        {
            // Unlike delete, edit uses the grid's selected row, not the row of the clicked button.
            var item = DataGridDepartamentos.SelectedItem as DepartamentoViewModel;
            if (item != null)
            {
                // The row passed in already carries the group id and the IP and credentials of the
                // device it was listed from.
                CriarDepartamento criarDepartamento = new CriarDepartamento(item);
                criarDepartamento.OnDepartamentoSalvo += RefreshDataGrid;
                criarDepartamento.Show();
            }
            else
            {
                MessageBox.Show("Por favor, selecione um departamento para alteração.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void RefreshDataGrid()
        {
            // Called from CriarDepartamento's save event; it reads the combo's current device, so
            // a device must still be selected when the editor saves.
            ListarDepartamentos();
        }
        private void PreencherComboEquipamentos()
        {
            // The session is used only to read devices; it is closed in finally and also disposed
            // by the using block.
            using (var session = Config.OpenSession())
            {
                try
                {
                    var equipamentoService = new GestaoService<Equipamento>(session);

                    // Only devices flagged active are offered, and Descricao is the text shown for
                    // each.
                    var lstEquipamentos = equipamentoService.ObterTodos().Where(x => x.Ativo == true);

                    cbEquipamento.ItemsSource = lstEquipamentos;
                    cbEquipamento.DisplayMemberPath = "Descricao";
                    // The first active device is preselected.
                    cbEquipamento.SelectedIndex = 0;
                }
                catch (Exception ex)
                {
                    // If loading fails, ItemsSource is never set, so the combo stays empty and the
                    // buttons later warn that a device must be selected.
                    MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    session.Close();
                }
            }
        }
        private IdFaceProvider LogarIdFace(string url, string login, string password)
        {
            // Builds a new provider from the address and credentials given; each caller stores its
            // own instance in idfaceProvider.
            return new IdFaceProvider(url, login, password);
        }
    }

    /// <summary>
    /// One grid row per device group, holding its display values plus the device address and
    /// credentials needed to act on it again.
    /// </summary>
    public class DepartamentoViewModel
    {
        public long GrupoId { get; set; }
        public string Nome { get; set; }
        /// <summary>
        /// Pessoas and Horarios hold the user and time zone counts read from the device when the
        /// list was built, and they change only when the grid is reloaded.
        /// </summary>
        public int Pessoas { get; set; }
        public int Horarios { get; set; }
        public string EquipamentoIp { get; set; }
        public string Usuario { get; set; }
        public string Senha { get; set; }
    }
}
