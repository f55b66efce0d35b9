/*
 * Lists the schedule spans stored on the device chosen in the equipment combo and lets the user
 * search one by name, open an editor to create or change one, and delete one. Equipment comes from
 * the database through an NHibernate session, while spans and time zones come from an
 * IdFaceProvider built from the selected equipment's IP and credentials. Each span becomes a
 * HorarioViewModel row carrying its time zone's name, bound to the grid. The editor is a single
 * CriarHorario window whose OnHorarioSalvo event reloads the full list, and delete asks for
 * confirmation before clearing user links, spans and the time zone.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Entities.DTO;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Infraestructure.Provider;
using BRAVITRA.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TimeSpan = BRAVITRA.Entities.DTO.TimeSpan;

namespace BRAVITRA.Views.Cadastro.Horario
{
    /// <summary>
    /// Lógica interna para Horarios.xaml
    /// </summary>
    public partial class Horarios : MetroWindow
    {
        /// <summary>
        /// Replaced by a fresh provider from the selected equipment in each listing, search and
        /// delete.
        /// </summary>
        private IdFaceProvider idfaceProvider;
        /// <summary>
        /// Backs the grid's ItemsSource; every listing or search binds a new list instead of
        /// changing this one.
        /// </summary>
        private List<HorarioViewModel> horariosViewModel = new List<HorarioViewModel>();

        /// <summary>
        /// Only the combo is filled here; the grid stays empty until a listing or search is run.
        /// </summary>
        public Horarios()
        {
            InitializeComponent();
            PreencherComboEquipamentos();
        }

        private void PreencherComboEquipamentos()
        {
            using (var session = Config.OpenSession())
                try
                {
                    var equipamentoService = new GestaoService<Equipamento>(session);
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

        #region Métodos para Controle das Telas

        #region Métodos para Listar da base IDFACE
        /// <summary>
        /// Has no error handling of its own: the list button wraps it in try/catch, delete calls it
        /// inside its try, and a refresh from the editor runs inside that window's save handler.
        /// Stops with a warning if no equipment is selected.
        /// </summary>
        private void ListarHorarios()
        {
            var equipamento = cbEquipamento.SelectedItem as Equipamento;
            if (equipamento == null)
            {
                MessageBox.Show("Selecione um equipamento.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            idfaceProvider = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);

            var horarios = idfaceProvider.ObterTimeSpans();

            horariosViewModel = new List<HorarioViewModel>();
            // Time zones are fetched once and matched by time_zone_id for each span. A span whose
            // time zone is missing or has no name makes FirstOrDefault or ToUpper throw, and the
            // caller's catch reports it.
            var timeZone = idfaceProvider.ObterTodosOsTimeZones();
            foreach (var horario in horarios)
            {
                long totalStart = horario.start;
                long totalEnd = horario.end;

                // Seconds since midnight become hh:mm text, e.g. 30645 shows as 08:30; the format
                // shows only the hours component, so 86400 shows as 00:00.
                System.TimeSpan spanStart = System.TimeSpan.FromSeconds(totalStart);
                System.TimeSpan spanEnd = System.TimeSpan.FromSeconds(totalEnd);

                string diaStart = spanStart.ToString(@"hh\:mm");
                string diaEnd = spanEnd.ToString(@"hh\:mm");

                HorarioViewModel novoHorario = new HorarioViewModel();
                // Names are shown in upper case, and this upper-cased text is what the edit
                // handler passes to CriarHorario.
                novoHorario.Nome = timeZone.Where(x => x.id == horario.time_zone_id).FirstOrDefault().name.ToUpper();
                novoHorario.Inicio = diaStart;
                novoHorario.Fim = diaEnd;
                novoHorario.InicioSegundos = horario.start;
                novoHorario.FimSegundos = horario.end;
                // A flag counts as set only when it is exactly 1.
                novoHorario.Domingo = horario.sun == 1 ? true : false;
                novoHorario.Segunda = horario.mon == 1 ? true : false;
                novoHorario.Terca = horario.tue == 1 ? true : false;
                novoHorario.Quarta = horario.wed == 1 ? true : false;
                novoHorario.Quinta = horario.thu == 1 ? true : false;
                novoHorario.Sexta = horario.fri == 1 ? true : false;
                novoHorario.Sabado = horario.sat == 1 ? true : false;
                novoHorario.FeriadosUm = horario.hol1 == 1 ? true : false;
                novoHorario.FeriadosDois = horario.hol2 == 1 ? true : false;
                novoHorario.FeriadosTres = horario.hol3 == 1 ? true : false;
                // Id is the span's own id; TimeZoneId is what delete and the editor's rename act
                // on.
                novoHorario.Id = horario.id;
                novoHorario.TimeZoneId = horario.time_zone_id;

                horariosViewModel.Add(novoHorario);
            }

            // Binding a new list object replaces all rows at once.
            DataGridHorarios.ItemsSource = horariosViewModel;
        }
        #endregion

        #region Métodos para Alterar
        private void btnAlterar_Click(object sender, RoutedEventArgs e)
        {
            // Only one CriarHorario may be open: if any exists, whether for create or edit, it is
            // restored and focused and the current row selection is ignored.
            var janelaAberta = Application.Current.Windows.OfType<CriarHorario>().FirstOrDefault();
            if (janelaAberta != null)
            {
                // Se a janela já estiver aberta, apenas a traz para o foco
                if (janelaAberta.WindowState == WindowState.Minimized)
                {
                    janelaAberta.WindowState = WindowState.Normal;
                }
                janelaAberta.Activate();
            }
            else
            {
                if (DataGridHorarios.SelectedItem is HorarioViewModel item)
                {
                    // Rebuilt from the grid row, not fetched from the terminal. Start and end are
                    // the stored seconds, not the hh:mm text, so seconds and 24:00 are kept.
                    var horario = new TimeSpan
                    {
                        name = item.Nome,
                        id = item.Id,
                        time_zone_id = item.TimeZoneId,
                        sun = item.Domingo == true ? 1 : 0,
                        mon = item.Segunda == true ? 1 : 0,
                        tue = item.Terca == true ? 1 : 0,
                        wed = item.Quarta == true ? 1 : 0,
                        thu = item.Quinta == true ? 1 : 0,
                        fri = item.Sexta == true ? 1 : 0,
                        sat = item.Sabado == true ? 1 : 0,
                        hol1 = item.FeriadosUm == true ? 1 : 0,
                        hol2 = item.FeriadosDois == true ? 1 : 0,
                        hol3 = item.FeriadosTres == true ? 1 : 0,
                        start = item.InicioSegundos,
                        end = item.FimSegundos
                    };

                    // The editor reloads this equipment by Id and offers only it, so the update
                    // goes to the device chosen in this combo at click time.
                    var equipamento = cbEquipamento.SelectedItem as Equipamento;

                    // Cria uma nova janela de alteração de cadastro
                    var janela = new CriarHorario(horario, equipamento, true);
                    janela.OnHorarioSalvo += RefreshDataGrid; // aqui fica confirmado que ao executar o evento irá dar refresh
                    // Show is non-modal, so this handler returns at once; the grid reloads later
                    // through OnHorarioSalvo.
                    janela.Show();
                }
                else
                {
                    MessageBox.Show("Por favor, selecione um horário para alteração.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Adapts ListarHorarios to the parameterless Action of OnHorarioSalvo; it reloads the full
        /// list even if the grid was showing a single search result.
        /// </summary>
        private void RefreshDataGrid()
        {
            ListarHorarios();
        }
        #endregion

        #region Métodos para Remover
        private void delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Remover button acts on its own row.
                if (((FrameworkElement)sender).DataContext is HorarioViewModel selectedItem)
                {
                    // Anything but Yes skips the device calls, but the grid is still reloaded
                    // below.
                    if (ValidarRemoverHorario(selectedItem) == MessageBoxResult.Yes)
                    {
                        // If no equipment is selected this dereference throws and the catch
                        // reports it.
                        var equipamento = cbEquipamento.SelectedItem as Equipamento;
                        idfaceProvider = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);
                        // Order matters: user links are cleared first, then spans, then the time
                        // zone. All three calls take the time zone's Id.
                        idfaceProvider.DeletarHorarioDosUsuarios(selectedItem.TimeZoneId);
                        idfaceProvider.DeletarTimeSpans(selectedItem.TimeZoneId);
                        idfaceProvider.DeletarTimeZone(selectedItem.TimeZoneId);

                        MessageBox.Show("Horário: " + selectedItem.Nome + " deletada com sucesso.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    // Runs after both Yes and No, re-reading the device's spans in either case.
                    ListarHorarios();
                }
                else
                {
                    // Reached when the clicked element's DataContext is not a row.
                    MessageBox.Show("Por favor, selecione um horário para remoção.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns Yes or No from a blocking confirmation dialog; only Yes lets delete proceed.
        /// </summary>
        public MessageBoxResult ValidarRemoverHorario(HorarioViewModel item)
        {
            return MessageBox.Show("Atenção: Essa ação irá deletar o horário " + item.Nome + " da base da facial. TODOS os visitantes/pessoas e veiculos associados a este horário serão impactados. Deseja continuar?"
            , "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }
        #endregion

        #region Métodos para Criar
        private void btnCriaHorario_Click(object sender, RoutedEventArgs e)
        {
            // Same single-window rule as edit. The parameterless constructor lets the editor list
            // all active equipment on its own, independent of this window's combo.
            var janelaAberta = Application.Current.Windows.OfType<CriarHorario>().FirstOrDefault();
            if (janelaAberta != null)
            {
                // Se a janela já estiver aberta, apenas a traz para o foco
                if (janelaAberta.WindowState == WindowState.Minimized)
                {
                    janelaAberta.WindowState = WindowState.Normal;
                }
                janelaAberta.Activate();
            }
            else
            {
                // Cria uma nova janela de cadastro
                var janela = new CriarHorario();
                janela.OnHorarioSalvo += RefreshDataGrid; // aqui fica confirmado que ao executar o evento irá dar refresh
                janela.Show();
            }
        }
        #endregion

        #region Locais
        /// <summary>
        /// Looks up one time zone by the typed name and shows its span as the only grid row; the
        /// name is passed as typed, without trimming.
        /// </summary>
        private void btnListarHorario_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtHorario.Text))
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
            var horario = idfaceProvider.ObterTimeZonesPorNome(txtHorario.Text);

            // A null result or an id of 0 both count as not found, and the grid is emptied.
            if (horario == null || horario.id == 0)
            {
                MessageBox.Show("Hora não encontrada na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
                DataGridHorarios.ItemsSource = null;
                return;
            }

            DataGridHorarios.ItemsSource = null;
            // One span is fetched for the found time zone and mapped the same way as in
            // ListarHorarios.
            var timeSpan = idfaceProvider.ObterTimeSpansPorTimeZones(horario);

            long totalStart = timeSpan.start;
            long totalEnd = timeSpan.end;

            System.TimeSpan spanStart = System.TimeSpan.FromSeconds(totalStart);
            System.TimeSpan spanEnd = System.TimeSpan.FromSeconds(totalEnd);

            string diaStart = spanStart.ToString(@"hh\:mm");
            string diaEnd = spanEnd.ToString(@"hh\:mm");

            HorarioViewModel novoHorario = new HorarioViewModel();
            // Name comes from the time zone, upper-cased as in the full listing.
            novoHorario.Nome = horario.name.ToUpper();
            novoHorario.Inicio = diaStart;
            novoHorario.Fim = diaEnd;
            novoHorario.InicioSegundos = timeSpan.start;
            novoHorario.FimSegundos = timeSpan.end;
            novoHorario.Domingo = timeSpan.sun == 1 ? true : false;
            novoHorario.Segunda = timeSpan.mon == 1 ? true : false;
            novoHorario.Terca = timeSpan.tue == 1 ? true : false;
            novoHorario.Quarta = timeSpan.wed == 1 ? true : false;
            novoHorario.Quinta = timeSpan.thu == 1 ? true : false;
            novoHorario.Sexta = timeSpan.fri == 1 ? true : false;
            novoHorario.Sabado = timeSpan.sat == 1 ? true : false;
            novoHorario.FeriadosUm = timeSpan.hol1 == 1 ? true : false;
            novoHorario.FeriadosDois = timeSpan.hol2 == 1 ? true : false;
            novoHorario.FeriadosTres = timeSpan.hol3 == 1 ? true : false;
            novoHorario.Id = timeSpan.id;
            novoHorario.TimeZoneId = timeSpan.time_zone_id;

            // A later refresh from the editor replaces this single row with the full list.
            horariosViewModel = new List<HorarioViewModel> { novoHorario };
            DataGridHorarios.ItemsSource = horariosViewModel;
        }
        #endregion

        #endregion

        #region Métodos Principais

        /// <summary>
        /// Only constructs the provider from the address and credentials.
        /// </summary>
        private IdFaceProvider LogarIdFace(string url, string login, string password)
        {
            return new IdFaceProvider(url, login, password);
        }

        /// <summary>
        /// On an error the message is shown and the grid keeps the rows it already had, since
        /// binding is the last step of ListarHorarios.
        /// </summary>
        private void btnListarHorarios_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ListarHorarios();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
    }

    /// <summary>
    /// One grid row per span. Inicio and Fim are hh:mm display text, while InicioSegundos and
    /// FimSegundos hold the device's seconds and are what the edit handler sends back; each day or
    /// holiday flag is true when the device value was 1.
    /// </summary>
    public class HorarioViewModel
    {
        public long Id { get; set; }
        /// <summary>
        /// The span's time zone; delete passes it to all three provider calls.
        /// </summary>
        public long TimeZoneId { get; set; }
        public string Inicio { get; set; }
        public string Fim { get; set; }
        public long InicioSegundos { get; set; }
        public long FimSegundos { get; set; }
        public bool Domingo { get; set; }
        public bool Segunda { get; set; }
        public bool Terca { get; set; }
        public bool Quarta { get; set; }
        public bool Quinta { get; set; }
        public bool Sexta { get; set; }
        public bool Sabado { get; set; }
        public bool FeriadosUm { get; set; }
        public bool FeriadosDois { get; set; }
        public bool FeriadosTres { get; set; }
        /// <summary>
        /// Upper-cased time zone name.
        /// </summary>
        public string Nome { get; set; }
    }
}
