/*
 * Creates or edits one schedule span on an access-control device and saves it through
 * IdFaceProvider. The parameterless constructor offers every active equipment from the database.
 * The other constructor loads only the passed equipment by Id, fills the form from an existing
 * span and can switch the save to update mode. On save the form is validated, a provider is built
 * from the chosen equipment's IP and credentials, the device's time zones are checked for a
 * clashing name, and the span is created or updated before OnHorarioSalvo fires and the window
 * closes.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Entities.DTO;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Infraestructure.Provider;
using BRAVITRA.Services;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TimeSpan = BRAVITRA.Entities.DTO.TimeSpan;

namespace BRAVITRA.Views.Cadastro.Horario
{
    /// <summary>
    /// Lógica interna para CriarHorario.xaml
    /// </summary>
    public partial class CriarHorario : MetroWindow
    {
        /// <summary>
        /// Rebuilt on every save from the selected equipment, so it only holds the last provider
        /// used.
        /// </summary>
        private IdFaceProvider idfaceProvider;
        /// <summary>
        /// Stays false in the parameterless constructor, where _horario and _equipamento also stay
        /// null; the save handler reads _horario only when this is true.
        /// </summary>
        private readonly bool _update;
        private readonly TimeSpan _horario;
        private readonly Equipamento _equipamento;
        /// <summary>
        /// Raised after a successful create or update, before the window closes; the listing window
        /// subscribes to reload its grid.
        /// </summary>
        public event Action OnHorarioSalvo;

        public CriarHorario()
        {
            InitializeComponent();
            PreencherComboEquipamentos();
        }

        public CriarHorario(TimeSpan horario, Equipamento equipamento, bool update = false)
        {
            InitializeComponent();
            // Must be assigned before PreencherComboEquipamento, which looks the equipment up by
            // this object's Id.
            _equipamento = equipamento;
            PreencherComboEquipamento();
            _update = update;
            _horario = horario;
            PreencherHorarios(horario);
        }

        /// <summary>
        /// Reloads the given equipment by Id in its own session and binds it as a one-item array,
        /// so in edit mode the combo offers and preselects only that device. Errors are shown in a
        /// message box, and the session is closed in finally before the using block disposes it.
        /// </summary>
        private void PreencherComboEquipamento()
        {
            using (var session = Config.OpenSession())
                try
                {
                    var equipamentoService = new GestaoService<Equipamento>(session);
                    var equipamento = equipamentoService.GetById(_equipamento.Id);
                    var equipamentos = new[] { equipamento };
                    cbEquipamento.ItemsSource = equipamentos;
                    cbEquipamento.DisplayMemberPath = "Descricao";
                    cbEquipamento.SelectedIndex = 0;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    session.Close();
                }
        }

        /// <summary>
        /// Start and end are seconds since midnight, so 30600 shows as 08:30. A toggle is checked
        /// only when its flag is exactly 1; any other value leaves it unchecked.
        /// </summary>
        private void PreencherHorarios(TimeSpan horario)
        {
            tpInicio.SelectedTime = System.TimeSpan.FromSeconds(horario.start);
            tpFim.SelectedTime = System.TimeSpan.FromSeconds(horario.end);
            toogleDomingo.IsChecked = horario.sun == 1 ? true : false;
            toogleSegunda.IsChecked = horario.mon == 1 ? true : false;
            toogleTerca.IsChecked = horario.tue == 1 ? true : false;
            toogleQuarta.IsChecked = horario.wed == 1 ? true : false;
            toogleQuinta.IsChecked = horario.thu == 1 ? true : false;
            toogleSexta.IsChecked = horario.fri == 1 ? true : false;
            toogleSabado.IsChecked = horario.sat == 1 ? true : false;
            toogleFeriadosUm.IsChecked = horario.hol1 == 1 ? true : false;
            toogleFeriadosDois.IsChecked = horario.hol2 == 1 ? true : false;
            toogleFeriadosTres.IsChecked = horario.hol3 == 1 ? true : false;
            txtDescricao.Text = horario.name;
        }

        private void PreencherComboEquipamentos()
        {
            using (var session = Config.OpenSession())
                try
                {
                    var equipamentoService = new GestaoService<Equipamento>(session);
                    // Only active equipment is offered, the first one preselected.
                    var equipamentos = equipamentoService.ObterTodos().Where(x => x.Ativo == true);
                    cbEquipamento.ItemsSource = equipamentos;
                    cbEquipamento.DisplayMemberPath = "Descricao";
                    cbEquipamento.SelectedIndex = 0;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    session.Close();
                }
        }

        /// <summary>
        /// Checks run in this order, each showing a warning and returning before any device call:
        /// description, both times, start before end, equipment. Device or provider errors land in
        /// the catch, which shows the message and leaves the window open.
        /// </summary>
        private void btnSalvarHorario_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(txtDescricao.Text))
                {
                    MessageBox.Show("Descrição deve ser preenchida.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var descricao = txtDescricao.Text.Trim();

                if (tpInicio.SelectedTime == null || tpFim.SelectedTime == null)
                {
                    MessageBox.Show("Horário inicial e final devem ser preenchidos.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else if (tpInicio.SelectedTime >= tpFim.SelectedTime)
                {
                    MessageBox.Show("O horário inicial deve ser menor que o final.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (cbEquipamento.SelectedItem == null)
                {
                    MessageBox.Show("Selecione um equipamento.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var equipamento = cbEquipamento.SelectedItem as Equipamento;
                if (equipamento == null)
                {
                    MessageBox.Show("Selecione um equipamento.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }


                idfaceProvider = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);

                var timezones = idfaceProvider.ObterTodosOsTimeZones();

                // Blank names are skipped; the rest match after trimming and ignoring case, so a
                // device name " Manha " clashes with "manha".
                var exists = timezones.Any(x => !string.IsNullOrWhiteSpace(x.name) && x.name.Trim().Equals(descricao, StringComparison.OrdinalIgnoreCase));

                // In update mode a clash is tolerated only when the new description equals the
                // span's original name, so saving without renaming passes while renaming to
                // another existing name is refused.
                if (exists && !(_update && descricao.Equals(_horario.name?.Trim(), StringComparison.OrdinalIgnoreCase)))
                {
                    MessageBox.Show("Horário com essa descrição já existe.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }


                // Times become whole seconds since midnight, 08:30 giving 30600, and each toggle
                // maps to 1 only when checked, so an unset toggle gives 0.
                var horario = new TimeSpan
                {
                    start = (int)tpInicio.SelectedTime.Value.TotalSeconds,
                    end = (int)tpFim.SelectedTime.Value.TotalSeconds,
                    sun = toogleDomingo.IsChecked == true ? 1 : 0,
                    mon = toogleSegunda.IsChecked == true ? 1 : 0,
                    tue = toogleTerca.IsChecked == true ? 1 : 0,
                    wed = toogleQuarta.IsChecked == true ? 1 : 0,
                    thu = toogleQuinta.IsChecked == true ? 1 : 0,
                    fri = toogleSexta.IsChecked == true ? 1 : 0,
                    sat = toogleSabado.IsChecked == true ? 1 : 0,
                    hol1 = toogleFeriadosUm.IsChecked == true ? 1 : 0,
                    hol2 = toogleFeriadosDois.IsChecked == true ? 1 : 0,
                    hol3 = toogleFeriadosTres.IsChecked == true ? 1 : 0,
                    name = descricao
                };


                if (_update)
                {
                    // se atualizando, mantenha o id antigo
                    horario.id = _horario.id;
                    // Ordinal, case-sensitive comparison, unlike the duplicate check: a name
                    // differing only in case still renames the time zone. The listing window
                    // passes names in upper case, so saving "manha" over "MANHA" takes this
                    // branch.
                    if (_horario.name != horario.name)
                    {
                        // alterar nome do horario no time zone também.
                        idfaceProvider.AlterarTimeZone(horario.name, _horario.time_zone_id);
                    }
                    idfaceProvider.AlterarHorario(horario);
                }
                else
                {
                    idfaceProvider.CriarTimeSpans(horario);
                }

                MessageBox.Show(_update ? "Horário atualizado com sucessso." : "Horário criado com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);

                // Raised before Close so the listener reloads while this window still exists; an
                // exception thrown by a listener lands in the catch below and the window stays
                // open.
                OnHorarioSalvo?.Invoke();
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Only constructs the provider from the address and credentials.
        /// </summary>
        private IdFaceProvider LogarIdFace(string url, string login, string password)
        {
            return new IdFaceProvider(url, login, password);
        }
    }
}
