/*
 * Lets the user create or edit a department as a group on a piece of equipment, reached through an
 * IdFaceProvider built from its address and credentials. One constructor starts a new department
 * from an Equipamento and offers every user and time zone as available. The other edits an
 * existing group from a DepartamentoViewModel and splits users and time zones into linked and
 * available lists. The four buttons move the selected row between paired lists and rebind both
 * grids. Saving either creates the group, its user links and an access rule, or, on update, sends
 * only the differences from the lists loaded when the window opened; it then raises
 * OnDepartamentoSalvo and closes.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities.Configuracoes;
using System;
using System.Collections.Generic;
using System.Linq;
using BRAVITRA.Entities.DTO;
using BRAVITRA.Infraestructure.Provider;
using System.Windows;
using System.Windows.Controls;

namespace BRAVITRA.Views.Cadastro.Departamento
{

    public partial class CriarDepartamento : MetroWindow
    {
        /// <summary>
        /// Set only by the edit constructor; save reads the group id, the loaded name and the
        /// credentials from it.
        /// </summary>
        DepartamentoViewModel _departamentoViewModel;
        /// <summary>
        /// Set only by the create constructor, and used for loading and for creating the group.
        /// </summary>
        Equipamento _equipamento;

        /// <summary>
        /// Working lists in linked/available pairs: each click handler removes an item from one
        /// list of a pair and adds it to the other.
        /// </summary>
        List<User> _usuariosVinculados = new List<User>();
        List<User> _usuariosDisponiveis = new List<User>();

        List<TimesZones> _horariosVinculados = new List<TimesZones>();
        List<TimesZones> _horariosDisponiveis = new List<TimesZones>();

        /// <summary>
        /// Snapshots taken at load in edit mode; save compares the working linked lists against
        /// them to find what to add and what to remove. In create mode they stay empty and unread.
        /// </summary>
        List<User> _usuariosVinculadosOriginal = new List<User>();
        List<TimesZones> _horariosVinculadosOriginal = new List<TimesZones>();

        /// <summary>
        /// Chooses the save path and decides whether the always-open time zone may be unlinked.
        /// </summary>
        bool isUpdate;

        /// <summary>
        /// Raised after a successful save, just before the window closes.
        /// </summary>
        public event Action OnDepartamentoSalvo;

        public CriarDepartamento(Equipamento equipamento)
        {
            InitializeComponent();
            _equipamento = equipamento;
            isUpdate = false;
            txtNome.IsEnabled = true;
            // Loading runs inside the constructor, so the provider is queried as soon as the
            // window is built.
            Listar(this);
        }

        private void Listar(CriarDepartamento criarDepartamento)
        {
            IdFaceProvider idFaceProvider = LogarIdFace(_equipamento.IP, _equipamento.Usuario, _equipamento.Senha);
            _usuariosDisponiveis = idFaceProvider.ObterUsers();
            _horariosDisponiveis = idFaceProvider.ObterTodosOsTimeZones().ToList();

            // An empty result leaves the grid's ItemsSource unset; the link buttons bind it on
            // first use.
            if (_usuariosDisponiveis.Count > 0)
            {
                DataGridUSuariosDisponiveis.ItemsSource = _usuariosDisponiveis;
            }

            if (_horariosDisponiveis.Count > 0)
            {
                // The time zone named exactly "Sempre Liberado" starts out linked to every new
                // department; if no entry has that name, nothing is linked in advance.
                var timeZone = _horariosDisponiveis?.FirstOrDefault(x => x.name == "Sempre Liberado");

                if (timeZone != null)
                {
                    _horariosDisponiveis.Remove(timeZone);
                    _horariosVinculados.Add(timeZone);
                    // The grid gets its own one-item list rather than _horariosVinculados; both
                    // hold only this entry now, and the first link or unlink click rebinds the
                    // grid to the field.
                    DataGridTimeZoneVinculado.ItemsSource = new List<TimesZones> { timeZone };
                }

                DataGridTimeZoneDisponivel.ItemsSource = _horariosDisponiveis;
            }
        }

        public CriarDepartamento(DepartamentoViewModel departamentoViewModel)
        {
            InitializeComponent();
            isUpdate = true;
            _departamentoViewModel = departamentoViewModel;
            // Unlike the create path, loading here uses the view model's own address and
            // credentials instead of an Equipamento.
            PreencherPropriedades(_departamentoViewModel);
        }

        private IdFaceProvider LogarIdFace(string url, string login, string password)
        {
            // A new provider is built on every call; none is kept in a field.
            IdFaceProvider idFaceProvider = new IdFaceProvider(url, login, password);  // Dados do logins
            return idFaceProvider;
        }

        private void PreencherPropriedades(DepartamentoViewModel departamentoViewModel)
        {
            IdFaceProvider idFaceProvider = LogarIdFace(departamentoViewModel.EquipamentoIp, departamentoViewModel.Usuario, departamentoViewModel.Senha);

            // Both branches fill the same fields; the only difference is that a group named
            // "PADRÃO" does not get txtNome enabled here, so its box keeps its initial enabled
            // state.
            if (departamentoViewModel.Nome == "PADRÃO")
            {
                PreencherCampos(departamentoViewModel, idFaceProvider);

            }
            else
            {
                txtNome.IsEnabled = true;
                PreencherCampos(departamentoViewModel, idFaceProvider);
            }
        }

        private void PreencherCampos(DepartamentoViewModel departamentoViewModel, IdFaceProvider idfaceProvider)
        {
            _usuariosVinculados = idfaceProvider.ObterUsersVinculados(departamentoViewModel.GrupoId);
            // ToList makes a separate list, so later moves in _usuariosVinculados leave this
            // snapshot unchanged for the diff in btnSalvar_Click.
            _usuariosVinculadosOriginal = _usuariosVinculados?.ToList();

            txtNome.Text = departamentoViewModel.Nome;

            if (_usuariosVinculados != null && _usuariosVinculados.Count() > 0)
            {
                // The available users come from a second call that receives the ids of the linked
                // ones.
                _usuariosDisponiveis = idfaceProvider.ObterUsersDisponivel(_usuariosVinculados.Select(x => x.id).ToList());
                DataGridUsuariosVinculados.ItemsSource = _usuariosVinculados;
                DataGridUSuariosDisponiveis.ItemsSource = _usuariosDisponiveis;
                txtNome.Text = departamentoViewModel.Nome;
            }
            else
            {
                // With no linked users, every user the provider returns is offered as available.
                _usuariosDisponiveis = idfaceProvider.ObterUsers();

                if (_usuariosDisponiveis.Count > 0)
                {
                    DataGridUSuariosDisponiveis.ItemsSource = _usuariosDisponiveis;
                }
            }

            _horariosVinculados = idfaceProvider.ObterTimeZonesPorGrupoVinculados(departamentoViewModel.GrupoId);
            _horariosVinculadosOriginal = _horariosVinculados?.ToList();


            // With no linked schedule (a group saved without any), every time zone of the
            // terminal is available, as with the users above.
            if (_horariosVinculados != null && _horariosVinculados.Count() > 0)
            {
                // As with the users, the available time zones come from a call that receives the
                // linked ids.
                _horariosDisponiveis = idfaceProvider.ObterTimeZonesDisponiveisPorTimeZone(_horariosVinculados.Select(x => x.id).ToList());

                DataGridTimeZoneVinculado.ItemsSource = _horariosVinculados;
                DataGridTimeZoneDisponivel.ItemsSource = _horariosDisponiveis;
            }
            else
            {
                _horariosDisponiveis = idfaceProvider.ObterTodosOsTimeZones().ToList();

                if (_horariosDisponiveis.Count > 0)
                {
                    DataGridTimeZoneDisponivel.ItemsSource = _horariosDisponiveis;
                }
            }
        }

        private void Vincular_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no row is selected. Refresh is needed because the same List
            // instance is reassigned to ItemsSource, which on its own does not make the grid
            // redraw.
            if (DataGridUSuariosDisponiveis.SelectedItem is User usuario)
            {
                _usuariosDisponiveis.Remove(usuario);
                _usuariosVinculados.Add(usuario);
                DataGridUsuariosVinculados.ItemsSource = _usuariosVinculados;
                DataGridUSuariosDisponiveis.ItemsSource = _usuariosDisponiveis;
                DataGridUsuariosVinculados.Items.Refresh();
                DataGridUSuariosDisponiveis.Items.Refresh();
            }
        }

        /// <summary>
        /// Mirror of Vincular_Click; the unlinked user goes to the end of the available list, not
        /// back to its old position.
        /// </summary>
        private void Desvincular_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridUsuariosVinculados.SelectedItem is User usuario)
            {
                _usuariosVinculados.Remove(usuario);
                _usuariosDisponiveis.Add(usuario);
                DataGridUsuariosVinculados.ItemsSource = _usuariosVinculados;
                DataGridUSuariosDisponiveis.ItemsSource = _usuariosDisponiveis;
                DataGridUsuariosVinculados.Items.Refresh();
                DataGridUSuariosDisponiveis.Items.Refresh();
            }
        }

        private void VincularHorario_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridTimeZoneDisponivel.SelectedItem is TimesZones horario)
            {
                _horariosDisponiveis.Remove(horario);
                _horariosVinculados.Add(horario);
                DataGridTimeZoneDisponivel.ItemsSource = _horariosDisponiveis;
                DataGridTimeZoneVinculado.ItemsSource = _horariosVinculados;
                DataGridTimeZoneDisponivel.Items.Refresh();
                DataGridTimeZoneVinculado.Items.Refresh();
            }
        }

        private void DesvincularHorario_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridTimeZoneVinculado.SelectedItem is TimesZones horario)
            {
                // Only in edit mode is the always-open time zone protected; the name is
                // upper-cased first, so any casing of "Sempre Liberado" is refused. In create mode
                // it can be unlinked like any other.
                if (isUpdate && horario.name.ToUpper() == "SEMPRE LIBERADO")
                {
                    MessageBox.Show("Sempre liberado não pode ser removido do sistema.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else
                {
                    _horariosVinculados.Remove(horario);
                    _horariosDisponiveis.Add(horario);
                    DataGridTimeZoneVinculado.ItemsSource = _horariosVinculados;
                    DataGridTimeZoneDisponivel.ItemsSource = _horariosDisponiveis;
                    DataGridTimeZoneVinculado.Items.Refresh();
                    DataGridTimeZoneDisponivel.Items.Refresh();
                }
            }
        }
        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A name made only of spaces passes this check.
                if (string.IsNullOrEmpty(txtNome.Text))
                {
                    MessageBox.Show("Nome deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else
                {
                    if (isUpdate)
                    {
                        IdFaceProvider idfaceProvider = LogarIdFace(_departamentoViewModel.EquipamentoIp, _departamentoViewModel.Usuario, _departamentoViewModel.Senha);

                        // The group is renamed only when the text differs from the loaded name,
                        // and the new name is sent as typed, while the create path upper-cases it.
                        if (_departamentoViewModel.Nome != txtNome.Text)
                        {
                            idfaceProvider.AlterarGrupo(_departamentoViewModel.GrupoId, txtNome.Text);
                        }

                        // Example: original ids {1, 2, 3} and current {2, 3, 4} give
                        // idsParaInserir {4} and idsParaRemover {1}; users 2 and 3 get no call.
                        // Except works on distinct values, so duplicate ids collapse.
                        var listDeUsuarios = _usuariosVinculados.Select(u => u.id).ToList();
                        var listDeUsuariosOriginal = _usuariosVinculadosOriginal.Select(u => u.id).ToList();

                        // Itens que estão em newIds mas não em oldIds (a serem inseridos)
                        var idsParaInserir = listDeUsuarios.Except(listDeUsuariosOriginal).ToList();

                        // Itens que estão em oldIds mas não em newIds (a serem removidos)
                        var idsParaRemover = listDeUsuariosOriginal.Except(listDeUsuarios).ToList();

                        foreach (var id in idsParaInserir)
                        {
                            idfaceProvider.CadastrarNoUserGroupComUserEGroupId(_departamentoViewModel.GrupoId, id);
                        }

                        foreach (var id in idsParaRemover)
                        {
                            idfaceProvider.DeletarUserGroup(_departamentoViewModel.GrupoId, id);
                        }

                        var listHorario = _horariosVinculados.Select(h => h.id).ToList();
                        var listHorarioOriginal = _horariosVinculadosOriginal.Select(h => h.id).ToList();

                        // Itens que estão em newIds mas não em oldIds (a serem inseridos)
                        var idsHorarioParaAdicionar = listHorario.Except(listHorarioOriginal).ToList();

                        // Itens que estão em oldIds mas não em newIds (a serem removidos)
                        var idsHorarioParaRemover = listHorarioOriginal.Except(listHorario).ToList();

                        // The group's access rule is looked up once; every time zone added or
                        // removed is attached to or detached from that one rule.
                        var accessRules = idfaceProvider.ObterAccessRulesPorGroupId(_departamentoViewModel.GrupoId);

                        foreach (var id in idsHorarioParaAdicionar)
                        {
                            idfaceProvider.CriarAccessRulesTimeZones(accessRules.id, id);
                        }

                        foreach (var id in idsHorarioParaRemover)
                        {
                            idfaceProvider.DeletarAccessRulesTimeZonesPorAcessRulesETimezone(accessRules.id, id);
                        }
                    }
                    else
                    {
                        // Create path: nothing exists for this group yet, so every linked user and
                        // time zone is sent, with no diff.
                        List<long> listHorarioOriginal = _horariosVinculados.Select(h => h.id).ToList();
                        List<long> listDeUsuarios = _usuariosVinculados.Select(u => u.id).ToList();
                        long accessId = 0;

                        IdFaceProvider facebox = LogarIdFace(_equipamento.IP, _equipamento.Usuario, _equipamento.Senha);

                        // The id returned here for the new group is the key for every call that
                        // follows.
                        long groupId = facebox.CriarGroups(txtNome.Text.ToUpper());

                        if (listDeUsuarios.Count > 0)
                        {
                            foreach (var id in listDeUsuarios)
                            {
                                facebox.CadastrarNoUserGroupComUserEGroupId(groupId, id);

                            }
                        }

                        // The access rule, its portal and group links and the time zone links are
                        // created only when the new group has no rule yet; if one exists, the
                        // linked time zones are not sent and accessId stays 0.
                        if (facebox.ObterAccessRulesPorGroupId(groupId) == null)
                        {
                            accessId = facebox.CriarAccesRulesPorGroup(groupId);
                            // The portal is found through a chain of lookups: the system info
                            // yields a device id, that id yields the device, and the device's id
                            // yields the portal the rule is bound to.
                            var deviceId = facebox.InformacaoDoSistema();
                            var device = facebox.ObterDevices(deviceId.Value);
                            var portal = facebox.ObterPortalsPorDeviceId(device.id);
                            facebox.CriarPortalAccesRules(portal.id, accessId);
                            facebox.CriarGroupAccesRules(groupId, accessId);

                            foreach (var id in listHorarioOriginal)
                            {
                                facebox.CriarAccessRulesTimeZones(accessId, id);
                            }
                        }
                    }

                    // Reached only when every call above returned without throwing; the wording of
                    // the message follows isUpdate.
                    MessageBox.Show(isUpdate ? "Departamento atualizado com sucesso." : "Departamento salvo com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                    OnDepartamentoSalvo?.Invoke();
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception from validation or from the provider lands here. The window stays
                // open, and this method does not undo calls that already ran.
                MessageBox.Show("Erro ao salvar: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
