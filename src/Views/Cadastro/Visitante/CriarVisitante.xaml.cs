/*
 * A WPF window that creates or edits a visitor record. When an existing visitor is passed in, it
 * is reloaded from the database and its data fills the form. The Save button validates the fields,
 * copies them into the entity and saves it through VisitanteService, opening a short NHibernate
 * session for each action. An AForge webcam feed shows live frames in imgFoto. A capture, a file
 * pick or closing the window asks the feed to stop, and the captured bitmap is stored as the
 * visitor's JPEG photo at save time. The equipment list (_equipamentos) drives the access grid and
 * the schedule tab, whose entries are read from and written to each facial reader through
 * IdFaceProvider.
 */
using MahApps.Metro.Controls;
using Microsoft.Win32;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Entities.DTO;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.Provider;
using BRAVITRA.Services;
using BRAVITRA.Services.Cadastro.Veiculo;
using BRAVITRA.Services.Cadastro.Visitante;
using BRAVITRA.Views.Cadastro.Horario;
using BRAVITRA.Views.Cadastro.Veiculo.Motorista;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BRAVITRA.Views.Cadastro.Visitante
{
    public partial class CriarVisitante : MetroWindow
    {
        /// <summary>
        /// Raised after a successful save and again from OnClosed, so subscribers run on every
        /// close, whether or not anything was saved.
        /// </summary>
        public event Action? OnVisitanteSalva;
        /// <summary>
        /// Video input devices found by the last InicializarWebcam call. Only the first one is ever
        /// opened.
        /// </summary>
        private AForge.Video.DirectShow.FilterInfoCollection videoDevices;
        /// <summary>
        /// The capture device currently in use. Each InicializarWebcam call replaces it, and
        /// several handlers stop it on background tasks that read this field when they run.
        /// </summary>
        private AForge.Video.DirectShow.VideoCaptureDevice videoSource;
        /// <summary>
        /// True only when the constructor loaded a stored visitor. It selects AtualizarVisitante or
        /// SalvarVisitante on save, and decides whether a missing capture keeps the stored photo.
        /// </summary>
        private bool _isUpdate;
        /// <summary>
        /// The entity being edited or created. MapearDadosVisitante copies the form into it just
        /// before each save.
        /// </summary>
        private Entities.Visitante _visitante;
        /// <summary>
        /// The chosen company. The search buttons refuse to pick a company while a person is set,
        /// and vice versa. PreencherCampos copies both from the stored visitor.
        /// </summary>
        private Entities.Empresa? _empresa;
        /// <summary>
        /// The chosen responsible person. It is set together with txtPessoa, by the search dialog
        /// or by PreencherCampos, and the save methods rely on that pairing.
        /// </summary>
        private Entities.Pessoa? _pessoa;
        /// <summary>
        /// The last still image taken from the camera or from a file. It is null until one is
        /// taken, and an edit then keeps the stored photo.
        /// </summary>
        private Bitmap _fotoCapturada;
        /// <summary>
        /// The visitor's stored equipment that is still active. These are the items of
        /// cbEquipamentoHorario.
        /// </summary>
        private List<Equipamento> _equipamentosHorarios = new List<Equipamento>();
        /// <summary>
        /// Vehicles copied from the stored visitor. Only the update path links them back through
        /// SalvarOuEditarVeiculos.
        /// </summary>
        private List<Entities.Veiculo> _veiculos = new List<Entities.Veiculo>();
        /// <summary>
        /// Schedule rows of the terminal that ListarHorarios read most recently. The list is
        /// rebuilt for every terminal.
        /// </summary>
        private List<HorarioViewModel> _horariosViewModel = new();
        /// <summary>
        /// Schedule-to-equipment links shown in DataGridHorario. ListarHorarios fills it from the
        /// terminals, btnAdicionarHorario adds to it and RemoverHorario_Click removes from it.
        /// </summary>
        private ObservableCollection<HorarioEquipamentoItem> _horariosEquipamentos = new ObservableCollection<HorarioEquipamentoItem>();
        /// <summary>
        /// The equipment the visitor will have access to. It is the source of DataGridEquipamentos
        /// and the list passed to the service on save.
        /// </summary>
        private List<Equipamento> _equipamentos = new List<Equipamento>();
        /// <summary>
        /// A null argument means a new record. Otherwise the visitor is fetched again by Id in a
        /// fresh session, and the constructor throws if that Id no longer exists, so the window is
        /// never shown in that case.
        /// </summary>
        public CriarVisitante(Entities.Visitante visitante = null)
        {
            InitializeComponent();
            // The release date pickers are display-only. The save methods set InicioLiberacao and
            // FimLiberacao themselves.
            dpInicioLiberacao.IsEnabled = false;
            dpFimLiberacao.IsEnabled = false;
            PreencherComboEquipamentos();
            var toogle = SessionContext.Toogle;
            // When the session's toggle disables companies, the company field and its search
            // button are locked. A null toggle leaves both enabled.
            if (toogle != null && toogle.Empresas == false)
            {
                empresa.IsEnabled = false;
                btnPesquisarEmpresa.IsEnabled = false;
            }
            // CPF, RG and phone each get the same digit-only filter, applied to both typed text
            // and pasted text.
            txtCpf.PreviewTextInput += txtCpf_PreviewTextInput;
            txtCpf.TextChanged += txtCpf_TextChanged;
            DataObject.AddPastingHandler(txtCpf, CpfBox_Pasting);
            txtRG.PreviewTextInput += txtRg_PreviewTextInput;
            txtRG.TextChanged += txtRg_TextChanged;
            DataObject.AddPastingHandler(txtRG, RgBox_Pasting);
            txtTelefone.PreviewTextInput += txtTelefone_PreviewTextInput;
            txtTelefone.TextChanged += txtTelefone_TextChanged;
            DataObject.AddPastingHandler(txtTelefone, PhoneBox_Pasting);
            // The camera starts before a stored visitor is loaded. PreencherCampos then asks it to
            // stop when a stored photo exists, so live frames stop replacing that photo.
            InicializarWebcam();
            if (visitante != null)
            {
                // This session only covers reading the visitor. The helpers called by
                // PreencherCampos open their own sessions and terminal connections.
                using (var session = Infraestructure.NHibernate.Config.OpenSession())
                {
                    var visitanteService = new VisitanteService(session);
                    var visitanteEncontrado = visitanteService.ObterVisitantePorId(visitante.Id);
                    // A missing record throws out of the constructor, so the caller has to handle
                    // that exception.
                    _visitante = visitanteEncontrado ?? throw new Exception("Visitante não encontrado na base de dados.");
                    _isUpdate = true;
                    PreencherCampos();
                }
            }
            else
            {
                // A blank entity. Its fields are filled from the form at save time, and its
                // equipment is assigned by SalvarVisitante.
                _visitante = new Entities.Visitante();
                _isUpdate = false;
            }
        }
        /// <summary>
        /// Loads the descriptions of active equipment into cbEquipamento, skipping any whose
        /// description contains "ANTENA" in any letter case. Only strings reach the combo, so
        /// btnAdicionarEquipamento has to look the equipment up again by description.
        /// </summary>
        private void PreencherComboEquipamentos()
        {
            using (var session = Infraestructure.NHibernate.Config.OpenSession())
            {
                try
                {
                    var equipamentoService = new GestaoService<Equipamento>(session);
                    // Filtrar a lista de equipamentos
                    var todosEquipamentos = equipamentoService.ObterTodos()
                                 .Where(x => x.Ativo && !x.Descricao.ToUpper().Contains("ANTENA"))
                                 .ToList();
                    var listaSemAntenna = todosEquipamentos.Where(x => x.Ativo == true);

                    // The combo items are plain strings, so CbEquipamento_SelectionChanged gets
                    // the description from SelectedItem.ToString().
                    cbEquipamento.ItemsSource = listaSemAntenna.Select(x => x.Descricao).ToList();
                }
                catch (Exception ex)
                {
                    // A failure leaves the combo empty but lets the constructor continue.
                    MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    session.Close();
                }
            }
        }
        /// <summary>
        /// Copies the stored entity into the form. The equipment steps run only when the visitor
        /// has equipment, and their order matters: ValidarEquipamentos fills _equipamentos, which
        /// ListarHorarios iterates. ValidarHorarioEquipamento then fills the schedule-equipment
        /// combo.
        /// </summary>
        private void PreencherCampos()
        {
            txtNome.Text = _visitante.Nome;
            txtRG.Text = _visitante.RG;
            txtCpf.Text = _visitante.CPF;
            txtTelefone.Text = _visitante.Telefone;
            txtEmail.Text = _visitante.Email;
            txtObservacoes.Text = _visitante.Observacoes;
            chkAtivo.IsChecked = _visitante.Ativo;
            txtVisitante.Text = _visitante.Id.ToString();
            txtag.Text = _visitante.NumeroTag;
            dpInicioLiberacao.SelectedDate = _visitante.InicioLiberacao;
            dpFimLiberacao.SelectedDate = _visitante.FimLiberacao;
            // The company is copied into _empresa here, so the save checks can read its name
            // later.
            if (_visitante.Empresa != null)
            {
                txtEmpresa.Text = _visitante.Empresa.Nome;
                _empresa = _visitante.Empresa;
            }
            if (_visitante.Equipamentos != null && _visitante.Equipamentos.Count() > 0)
            {
                // The schedule tab is enabled only for stored visitors with equipment, because its
                // entries come from those terminals.
                tabbHorario.IsEnabled = true;
                ValidarEquipamentos();
                ListarHorarios();
                ValidarHorarioEquipamento();
            }
            if (_visitante.Responsavel != null)
            {
                txtPessoa.Text = _visitante.Responsavel.Nome;
                _pessoa = _visitante.Responsavel;
            }
            if (_visitante.Veiculos != null && _visitante.Veiculos.Count() > 0)
            {
                // The copy becomes the list that SalvarOuEditarVeiculos walks through on update.
                _veiculos = _visitante.Veiculos.ToList();
            }
            // The stored photo is shown, and the camera is asked to stop on a worker thread so
            // WaitForStop does not block the UI. The task is not awaited.
            if (_visitante.Foto != null && _visitante.Foto.Length > 0)
            {

                imgFoto.Source = ByteArrayToBitmapImage(_visitante.Foto);
                var task = Task.Run(() =>
                {
                    if (videoSource != null && videoSource.IsRunning)
                    {
                        videoSource.SignalToStop();
                        videoSource.WaitForStop();
                    }
                });
            }
            else
            {
                // No stored photo, so the live frames from the running camera fill the image.
                imgFoto.Source = null;
            }
        }
        /// <summary>
        /// Keeps only the visitor's equipment whose Id is still active in the database, then binds
        /// that list to cbEquipamentoHorario. Example: stored ids 1, 2 and 3 with only 1 and 3
        /// active leaves 1 and 3 in the combo.
        /// </summary>
        private void ValidarHorarioEquipamento()
        {
            using (var session = Infraestructure.NHibernate.Config.OpenSession())
            {
                try
                {
                    var equipamentoService = new GestaoService<Equipamento>(session);
                    var equipamentosAtivos = equipamentoService.ObterTodos()
                                          .Where(x => x.Ativo)
                                          .ToList();
                    // Obter os equipamentos do visitante
                    _equipamentosHorarios = _visitante.Equipamentos.ToList();

                    // Verificar e manter apenas os equipamentos cujo ID existe na lista de equipamentos ativos
                    _equipamentosHorarios = _equipamentosHorarios
                        .Where(e => equipamentosAtivos.Any(eAtivo => eAtivo.Id == e.Id))
                        .ToList();
                    // The combo holds Equipamento objects, so btnAdicionarHorario reads their
                    // Descricao and Id by reflection.
                    cbEquipamentoHorario.ItemsSource = cbEquipamentoHorario.ItemsSource = _equipamentosHorarios;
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
        }
        /// <summary>
        /// Loads the schedules from each of the visitor's terminals and rebuilds the schedule list
        /// for each one; the combo box holds the schedules of every terminal, one entry a name.
        /// Existing rule links are gathered from every terminal into _horariosEquipamentos.
        /// </summary>
        private void ListarHorarios()
        {
            // Collects the union of schedule names across all of the visitor's terminals.
            var horariosTodos = new List<HorarioViewModel>();
            foreach (Equipamento equipamento in _equipamentos)
            {
                // One provider per terminal, built from the stored IP and credentials. Nothing
                // here catches exceptions, so a terminal error travels up through PreencherCampos
                // into the constructor.
                var provider = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);
                Entities.DTO.TimeSpan[] timeSpans = provider.ObterTimeSpans();
                _horariosViewModel = new List<HorarioViewModel>();
                TimesZones[] timeZones = provider.ObterTodosOsTimeZones();
                foreach (Entities.DTO.TimeSpan horario in timeSpans)
                {
                    // start and end are seconds from midnight. For example, 28800 and 64800 become
                    // "08:00" and "18:00".
                    long horaInicio = horario.start;
                    long horaFim = horario.end;
                    var start = System.TimeSpan.FromSeconds(horaInicio);
                    var stop = System.TimeSpan.FromSeconds(horaFim);

                    // The hh format shows only the hours part, so 86400 seconds, which is one full
                    // day, is displayed as "00:00".
                    var horaInicios = start.ToString(@"hh\:mm");
                    var horaFims = stop.ToString(@"hh\:mm");

                    // The name comes from the time zone with the same id, in upper case. Each day
                    // and holiday flag is true only when the terminal sends 1.
                    var horarioViewModel = new HorarioViewModel
                    {
                        Nome = timeZones.Where(x => x.id == horario.time_zone_id).FirstOrDefault().name.ToUpper(),
                        Inicio = horaInicios,
                        Fim = horaFims,
                        Domingo = horario.sun == 1,
                        Segunda = horario.mon == 1,
                        Terca = horario.tue == 1,
                        Quarta = horario.wed == 1,
                        Quinta = horario.thu == 1,
                        Sexta = horario.fri == 1,
                        Sabado = horario.sat == 1,
                        FeriadosUm = horario.hol1 == 1,
                        FeriadosDois = horario.hol2 == 1,
                        FeriadosTres = horario.hol3 == 1,
                        Id = horario.id,
                        TimeZoneId = horario.time_zone_id,
                    };
                    _horariosViewModel.Add(horarioViewModel);
                }
                // Only names that are not yet present are added. Example: terminal A gives
                // COMERCIAL and NOTURNO, terminal B gives COMERCIAL and FDS, so the combo gets
                // three entries and COMERCIAL keeps A's Id.
                horariosTodos.AddRange(_horariosViewModel.Where(h => horariosTodos.All(x => x.Nome != h.Nome)));
                // The visitor's database Id is used as the user id on the terminal. A null result
                // means no access rule there, so that terminal adds no grid rows.
                UserAccessRules personPortals = provider.ObterUserAccessRulesPorId(_visitante.Id);
                if (personPortals != null)
                {
                    var accessRulesTimeZones = provider.ObterAccessRulesTimeZones(personPortals.access_rules_id);
                    foreach (AcessRulesTimeZones regras in accessRulesTimeZones)
                    {
                        TimesZones regraDeAcesso = provider.ObterTimeZonesPorId(regras.time_zone_id);
                        // The schedule row is matched by the time zone's id against TimeZoneId;
                        // the view model's Id holds the time span id.
                        var horarioViewModel = _horariosViewModel.Where(x => x.TimeZoneId == regraDeAcesso.id).FirstOrDefault();
                        // One row per rule and time zone link. It keeps both ids so
                        // RemoverHorario_Click can delete exactly that link.
                        _horariosEquipamentos.Add(new Entities.Configuracoes.HorarioEquipamentoItem()
                        {
                            HorarioId = horarioViewModel.Id,
                            HorarioNome = horarioViewModel.Nome,
                            EquipamentoId = equipamento.Id,
                            EquipamentoNome = equipamento.Descricao,
                            AcessRules = regras.access_rule_id,
                            TimeZones = regras.time_zone_id,
                        });
                    }
                    // Binds the shared observable collection, so rows added for later terminals
                    // appear without rebinding.
                    DataGridHorario.ItemsSource = _horariosEquipamentos;
                }
            }
            // Set after the loop, so the combo receives the merged list from every terminal.
            cbHorario.ItemsSource = horariosTodos;
        }
        /// <summary>
        /// Applies the same active-Id filter as ValidarHorarioEquipamento and makes the result the
        /// equipment grid's source. The access tab is enabled when at least one device remains.
        /// </summary>
        private void ValidarEquipamentos()
        {
            using (var session = Infraestructure.NHibernate.Config.OpenSession())
            {
                try
                {
                    var equipamentoService = new GestaoService<Equipamento>(session);
                    var equipamentosAtivos = equipamentoService.ObterTodos()
                                          .Where(x => x.Ativo)
                                          .ToList();

                    // Obter os equipamentos do visitante
                    _equipamentos = _visitante.Equipamentos.ToList();

                    // Verificar e manter apenas os equipamentos cujo ID existe na lista de equipamentos ativos
                    _equipamentos = _equipamentos
                        .Where(e => equipamentosAtivos.Any(eAtivo => eAtivo.Id == e.Id))
                        .ToList();

                    // Vincular a nova lista ao DataGrid
                    DataGridEquipamentos.ItemsSource = _equipamentos;

                    if (_equipamentos.Count > 0)
                    {
                        AcessoEnable.IsEnabled = true;
                    }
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
        }
        /// <summary>
        /// Decodes the stored bytes into a BitmapImage. OnLoad reads the whole stream during
        /// EndInit, so the MemoryStream can be disposed afterwards. Freeze makes the image usable
        /// from other threads. Null or empty input returns null.
        /// </summary>
        private BitmapImage ByteArrayToBitmapImage(byte[] byteArray)
        {
            if (byteArray == null || byteArray.Length == 0)
                return null;

            BitmapImage bitmap = new BitmapImage();
            using (MemoryStream stream = new MemoryStream(byteArray))
            {
                stream.Seek(0, SeekOrigin.Begin);
                bitmap.BeginInit();
                bitmap.StreamSource = stream;
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                bitmap.Freeze();
            }
            return bitmap;
        }
        /// <summary>
        /// The save flow runs the required-field checks, copies the form into the entity (including
        /// the photo), then takes the update or create branch. A false result from either branch
        /// means a warning was already shown and the window stays open.
        /// </summary>
        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidarCamposObrigatorios())
            {
                return;
            }

            using (var session = Infraestructure.NHibernate.Config.OpenSession())
            {
                try
                {
                    this.ChangeIsEnabled(true, false);
                    var visitanteService = new VisitanteService(session);
                    string documento = "";
                    // This must run before either branch, because both read Ativo and Foto, which
                    // are set here.
                    MapearDadosVisitante(visitanteService);
                    if (_isUpdate)
                    {
                        if (!AtualizarVisitante(visitanteService))
                        {
                            return;
                        }
                    }
                    else
                    {
                        // On create only, the CPF is checked first and then the RG. A stored match
                        // on either one stops the save with the same duplicate warning. Updates
                        // skip this check.
                        if (!string.IsNullOrEmpty(txtCpf.Text))
                        {
                            documento = txtCpf.Text;
                            var visitanteEncontrado = visitanteService.ObterDocumento(documento);
                            if (visitanteEncontrado != null)
                            {
                                MessageBox.Show("Já existe um visitante com o mesmo documento cadastrado na base de dados.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }
                        }
                        if (!string.IsNullOrEmpty(txtRG.Text))
                        {
                            documento = txtRG.Text;
                            var visitanteEncontrado = visitanteService.ObterDocumento(documento);
                            if (visitanteEncontrado != null)
                            {
                                MessageBox.Show("Já existe um visitante com o mesmo documento cadastrado na base de dados.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                        }
                        if (!SalvarVisitante(visitanteService))
                        {
                            return;
                        }
                    }
                    // The message depends on _isUpdate, which the constructor fixed.
                    MessageBox.Show(_isUpdate ? "Visitante atualizado com sucesso." : "Visitante salvo com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                    OnVisitanteSalva?.Invoke();
                    // Closing runs OnClosed, which stops the camera and raises OnVisitanteSalva a
                    // second time.
                    this.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // The finally block also runs on the early returns above, such as a duplicate
                    // document.
                    session.Close();
                    this.ChangeIsEnabled(true, false);
                }
            }
        }
        /// <summary>
        /// An inactive visitor loses all equipment and its release ends now. Reactivating clears
        /// the end date. The tag rule is checked against the equipment chosen in the window.
        /// </summary>
        private bool AtualizarVisitante(VisitanteService visitanteService)
        {
            // The equipment comes from the window's list, then an inactive visitor's equipment is
            // cleared. EditarVisitante still receives _equipamentos as its own argument.
            _visitante.DataAtualizacao = DateTime.Now;
            _visitante.Equipamentos = _equipamentos.ToList();
            if (_visitante.Ativo == false)
            {
                _visitante.Equipamentos = null;
                _visitante.FimLiberacao = DateTime.Now;
            }
            else
            {
                _visitante.FimLiberacao = null;
            }
            // A non-empty tag needs at least one device. An empty tag is stored as it is.
            if (!string.IsNullOrEmpty(txtag.Text))
            {
                if (_equipamentos.Count() == 0)
                {
                    MessageBox.Show("Não é possível salvar um visitante com tag sem equipamento selecionado.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                else
                {
                    _visitante.NumeroTag = txtag.Text;
                }
            }
            else
            {
                _visitante.NumeroTag = txtag.Text;
            }
            // Any visitor with equipment needs a photo. The non-short-circuit & evaluates both
            // sides, and the result is the same as && for these two bools.
            if (_visitante.Foto == null & _equipamentos.Count() > 0)
            {
                MessageBox.Show("Não é possível salvar um visitante sem foto no equipamento selecionado.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // The person is checked again by CPF, or by RG when the CPF is empty. This relies on
            // _pessoa being set whenever txtPessoa has text.
            if (!string.IsNullOrEmpty(txtPessoa.Text))
            {
                var validaPessoa = visitanteService.ObterDocumentoPessoa(!string.IsNullOrEmpty(_pessoa.CPF) ? _pessoa.CPF : _pessoa.RG);
                if (validaPessoa != null)
                {
                    _visitante.Responsavel = _pessoa;
                }
                else
                {
                    MessageBox.Show("Não é possível atualizar o visitante com a pessoa selecionada.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            // The company is checked again by name, which relies on _empresa being set whenever
            // txtEmpresa has text.
            if (!string.IsNullOrEmpty(txtEmpresa.Text))
            {
                var validaEmpresa = visitanteService.ObterDocumentoEmpresa(_empresa.Nome);
                if (validaEmpresa != null)
                {
                    _visitante.Empresa = _empresa;
                }
                else
                {
                    MessageBox.Show("Não é possível atualizar o visitante com a empresa selecionada.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            // At least one of person or company must end up linked, counting values kept from the
            // stored record.
            if (_visitante.Empresa == null && _visitante.Responsavel == null)
            {
                MessageBox.Show("Não é possível atualizar um visitante sem uma pessoa ou empresa associados.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            visitanteService.EditarVisitante(_visitante, _visitante.Id, _equipamentos);
            // Vehicles are linked only after the visitor itself has been edited.
            SalvarOuEditarVeiculos(visitanteService, true);
            return true;
        }
        /// <summary>
        /// For a new visitor, the registration and release start are both set to now, and an
        /// inactive new visitor also gets its release end set to now. Equipment is assigned only
        /// inside the person or company branch.
        /// </summary>
        private bool SalvarVisitante(VisitanteService visitanteService)
        {
            _visitante.DataCadastro = DateTime.Now;
            _visitante.InicioLiberacao = DateTime.Now;
            if (_visitante.Ativo == false)
            {
                _visitante.FimLiberacao = DateTime.Now;
            }
            if (!string.IsNullOrEmpty(txtPessoa.Text))
            {
                var validaPessoa = visitanteService.ObterDocumentoPessoa(!string.IsNullOrEmpty(_pessoa.CPF) ? _pessoa.CPF : _pessoa.RG);
                if (validaPessoa != null)
                {
                    _visitante.Responsavel = _pessoa;
                    // Equipment is assigned here and again in the company branch, so the tag check
                    // below can read it from the entity.
                    _visitante.Equipamentos = _equipamentos.ToList();
                }
                else
                {
                    MessageBox.Show("Não é possível cadastrar o visitante com a pessoa selecionada.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(txtEmpresa.Text))
            {
                var validaEmpresa = visitanteService.ObterDocumentoEmpresa(_empresa.Nome);
                if (validaEmpresa != null)
                {
                    _visitante.Empresa = _empresa;
                    _visitante.Equipamentos = _equipamentos.ToList();
                }
                else
                {
                    MessageBox.Show("Não é possível cadastrar o visitante com a empresa selecionada.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            // Responsavel or Empresa can only be set by the branches above, so passing this check
            // means one of them also set Equipamentos.
            if (_visitante.Empresa == null && _visitante.Responsavel == null)
            {
                MessageBox.Show("Não é possível cadastrar um visitante sem uma pessoa ou empresa associados.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            if (!string.IsNullOrEmpty(txtag.Text))
            {
                // Equipamentos is not null here, because the check just above guarantees that one
                // of the assigning branches ran.
                if (_visitante.Equipamentos.Count() == 0)
                {
                    MessageBox.Show("Não é possível salvar um visitante com tag sem equipamento selecionado.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                else
                {
                    _visitante.NumeroTag = txtag.Text;
                }
            }
            else
            {
                _visitante.NumeroTag = txtag.Text;
            }
            if (_visitante.Foto == null & _equipamentos.Count() > 0)
            {
                MessageBox.Show("Não é possível salvar um visitante sem foto no equipamento selecionado.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // Vehicles are not sent on create. SalvarOuEditarVeiculos is only called from the
            // update path.
            visitanteService.SalvarVisitante(_visitante, _equipamentos);
            return true;
        }
        /// <summary>
        /// The responsible person and the company are kept mutually exclusive in the window by
        /// these two handlers.
        /// </summary>
        private void btnPesquisarPessoa_Click(object sender, RoutedEventArgs e)
        {
            if (_empresa != null)
            {
                MessageBox.Show("Este visitante já esta selecionado para uma empresa", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var pessoaWindow = new PessoaWindow();
            // Only a confirmed dialog replaces the selection. Cancelling keeps the previous
            // person.
            if (pessoaWindow.ShowDialog() == true)
            {
                _pessoa = pessoaWindow.pessoaSelecionada;
                txtPessoa.Text = pessoaWindow.pessoaSelecionada.Nome;
            }
        }
        private void btnPesquisarEmpresa_Click(object sender, RoutedEventArgs e)
        {
            if (_pessoa != null)
            {
                MessageBox.Show("Este visitante já esta selecionado para uma pessoa", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var empresaWindow = new EmpresaWindow();
            // Only a confirmed dialog replaces the selection. Cancelling keeps the previous
            // company.
            if (empresaWindow.ShowDialog() == true)
            {
                _empresa = empresaWindow.empresaSelecionada;
                txtEmpresa.Text = empresaWindow.empresaSelecionada.Nome;
            }
        }
        private void btnTirarOutraFoto_Click(object sender, RoutedEventArgs e)
        {
            // The worker stops the device running now, not the one started below.
            var anterior = videoSource;
            var task = Task.Run(() =>
            {
                if (anterior != null && anterior.IsRunning)
                {
                    anterior.SignalToStop();
                    anterior.WaitForStop();
                }
            });
            // A new device object is created and started right away, while the old one stops in
            // the background.
            InicializarWebcam();
        }
        /// <summary>
        /// Works only while the camera is running. It freezes the frame currently shown in imgFoto
        /// as the photo, rotated by the preview's angle. When the camera is stopped, for example
        /// after a file was chosen, nothing happens.
        /// </summary>
        private void btnCapturarFoto_Click(object sender, RoutedEventArgs e)
        {
            if (videoSource != null && videoSource.IsRunning)
            {
                // The worker reads the videoSource field when it runs, not when the task is
                // created.
                var task = Task.Run(() =>
                {
                    if (videoSource != null && videoSource.IsRunning)
                    {
                        videoSource.SignalToStop();
                        videoSource.WaitForStop();
                    }
                });
                // imgFoto.Source holds the last frame posted by videoSource_NewFrame. The same
                // rotation is applied so the saved photo matches the preview. For example, an
                // angle of -90 turns it a quarter turn counterclockwise.
                var rotatedImage = new TransformedBitmap((BitmapSource)imgFoto.Source, new RotateTransform(rotateTransform.Angle));
                _fotoCapturada = BitmapSourceToBitmap(rotatedImage);
                MessageBox.Show("Foto capturada.");
            }
        }
        /// <summary>
        /// Encodes to BMP in memory, then copies the decoded Bitmap into a new Bitmap. A GDI+
        /// Bitmap loaded from a stream needs that stream to stay open, so the copy is what allows
        /// the stream to be disposed here.
        /// </summary>
        private Bitmap BitmapSourceToBitmap(BitmapSource bitmapSource)
        {
            using (var stream = new MemoryStream())
            {
                var encoder = new BmpBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                encoder.Save(stream);
                stream.Position = 0;
                using (var lido = new Bitmap(stream))
                    return new Bitmap(lido);
            }
        }
        /// <summary>
        /// Stops the camera and asks for an image file. Cancelling the dialog restarts the camera
        /// through btnTirarOutraFoto_Click.
        /// </summary>
        private void btnFotoDoArquivo_Click(object sender, RoutedEventArgs e)
        {
            var task = Task.Run(() =>
            {
                if (videoSource != null && videoSource.IsRunning)
                {
                    videoSource.SignalToStop();
                    videoSource.WaitForStop();
                }
            });
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Images (*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.png",
                Title = "Selecione uma foto."
            };
            if (openFileDialog.ShowDialog() == true)
            {
                string filePath = openFileDialog.FileName;
                // A valid file becomes both the preview and the photo to save. An invalid file
                // keeps the previous photo and leaves the camera stopped.
                if (ValidateImage(filePath, out BitmapSource bitmapSource))
                {
                    _fotoCapturada = BitmapSourceToBitmap(bitmapSource);
                    imgFoto.Source = bitmapSource;
                }
                else
                {
                    MessageBox.Show("A imagem selecionada não atende aos requisitos.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                btnTirarOutraFoto_Click(sender, e);
            }
        }
        /// <summary>
        /// The rules are: extension jpg, jpeg or png, both sides at least 160 pixels, and at most
        /// 2,073,600 pixels in total. For example, 1920×1080 is exactly 2,073,600 and passes,
        /// 2000×1100 gives 2,200,000 and fails, and 150×400 fails on width. Any load error returns
        /// false.
        /// </summary>
        private bool ValidateImage(string filePath, out BitmapSource bitmapSource)
        {
            bitmapSource = null;
            try
            {
                // The file is loaded before the extension test, so an undecodable file is rejected
                // through the catch.
                var bitmap = new BitmapImage(new Uri(filePath, UriKind.Absolute));
                bitmapSource = bitmap;
                string extension = System.IO.Path.GetExtension(filePath).ToLower();
                if (extension != ".jpg" && extension != ".jpeg" && extension != ".png")
                {
                    return false;
                }
                int width = bitmap.PixelWidth;
                int height = bitmap.PixelHeight;

                if (width < 160 || height < 160 || width * height > 2073600)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        private void btnFacial_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Opens the first video input device and starts streaming frames to videoSource_NewFrame.
        /// With no device, it shows a message and leaves videoSource as it was, which may be null.
        /// </summary>
        private void InicializarWebcam()
        {
            videoDevices = new AForge.Video.DirectShow.FilterInfoCollection(AForge.Video.DirectShow.FilterCategory.VideoInputDevice);
            if (videoDevices.Count == 0)
            {
                System.Windows.MessageBox.Show("Nenhuma webcam detectada.");
                return;
            }
            videoSource = new AForge.Video.DirectShow.VideoCaptureDevice(videoDevices[0].MonikerString);
            // Each new device gets its own handler subscription.
            videoSource.NewFrame += new AForge.Video.NewFrameEventHandler(videoSource_NewFrame);
            videoSource.Start();
        }
        /// <summary>
        /// Runs on the capture thread. The frame is cloned because the event's bitmap belongs to
        /// the library and is only valid during the handler. Dispatcher.Invoke blocks the capture
        /// thread until the UI has converted the clone, and the clone is disposed afterwards.
        /// </summary>
        private void videoSource_NewFrame(object sender, AForge.Video.NewFrameEventArgs eventArgs)
        {
            Bitmap frame = (Bitmap)eventArgs.Frame.Clone();
            imgFoto.Dispatcher.Invoke(new Action(() =>
            {
                imgFoto.Source = BitmapToImageSource(frame);
                frame.Dispose();
            }));
        }
        /// <summary>
        /// Returns _fotoCapturada as JPEG bytes. It returns null when nothing was captured or
        /// encoding fails (after a message), and the edit path treats null as "keep the stored
        /// photo".
        /// </summary>
        private byte[] CapturarFotoComoBytes()
        {
            if (_fotoCapturada != null)
            {
                try
                {
                    using (var stream = new MemoryStream())
                    {
                        // Encodes a temporary copy, so _fotoCapturada itself stays usable for a
                        // later save.
                        using (var bitmap = new Bitmap(_fotoCapturada))
                        {
                            bitmap.Save(stream, ImageFormat.Jpeg);
                        }
                        return stream.ToArray();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erro ao capturar foto: " + ex.Message);
                }
            }
            return null;
        }
        /// <summary>
        /// Round-trips the GDI+ bitmap through BMP into a WPF BitmapImage. OnLoad lets the stream
        /// be disposed on return. It is called on the UI thread, inside the dispatcher callback.
        /// </summary>
        private BitmapSource BitmapToImageSource(Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                memory.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                return bitmapImage;
            }
        }

        /// <summary>
        /// Runs the checks in order, and the first failure shows its message and returns false.
        /// Name is required with at most 50 characters, RG or CPF must be filled, the e-mail format
        /// is checked when given, and a person or company is required.
        /// </summary>
        private bool ValidarCamposObrigatorios()
        {
            if (string.IsNullOrEmpty(txtNome.Text))
            {
                MessageBox.Show("Nome deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            if (!string.IsNullOrEmpty(txtNome.Text) && txtNome.Text.Length > 50)
            {
                MessageBox.Show("Preencha o nome com até 50 caracteres contando espaços.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            if (string.IsNullOrEmpty(txtRG.Text) && string.IsNullOrEmpty(txtCpf.Text))
            {
                MessageBox.Show("RG ou CPF deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (!string.IsNullOrEmpty(txtEmail.Text) && !IsValidEmail(txtEmail.Text))
            {
                MessageBox.Show("E-mail inválido. Por favor, insira um e-mail válido.", "E-mail Inválido", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            if (string.IsNullOrEmpty(txtEmpresa.Text) && string.IsNullOrEmpty(txtPessoa.Text))
            {
                MessageBox.Show("Pessoa responsável ou empresa deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }
        private bool IsValidEmail(string email)
        {
            string pattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
            return Regex.IsMatch(email, pattern);
        }
        /// <summary>
        /// Copies the form into the entity. Photo handling differs by mode: a create stores the
        /// capture or null, an edit falls back to the stored photo.
        /// </summary>
        private void MapearDadosVisitante(VisitanteService visitanteService)
        {
            _visitante.Nome = txtNome.Text;
            _visitante.RG = txtRG.Text;
            _visitante.CPF = txtCpf.Text;
            _visitante.Email = txtEmail.Text;
            _visitante.Telefone = txtTelefone.Text;
            _visitante.Observacoes = txtObservacoes.Text;
            // An unchecked or indeterminate checkbox makes the visitor inactive.
            _visitante.Ativo = chkAtivo.IsChecked == true;
            if (_isUpdate)
            {
                ValidarVisitanteEdit(visitanteService);
            }
            else
            {
                ValidarVisitanteSave(visitanteService);
            }
        }
        private void ValidarVisitanteSave(VisitanteService visitanteService)
        {
            // Without a capture, the new visitor has no photo, and SalvarVisitante then refuses
            // any equipment.
            byte[]? fotoBytes = CapturarFotoComoBytes();
            if (fotoBytes != null)
            {
                _visitante.Foto = fotoBytes;
            }
            else
            {
                _visitante.Foto = null;
            }
        }
        private void ValidarVisitanteEdit(VisitanteService visitanteService)
        {
            byte[]? fotoBytes = CapturarFotoComoBytes();
            // An edit without a new capture keeps the photo already on the entity.
            _visitante.Foto = fotoBytes ?? _visitante.Foto;
        }
        /// <summary>
        /// Sets each vehicle's back-reference to this visitor and, on update, sends it through
        /// EditarVeiculo. With isUpdate false, only the back-reference is set.
        /// </summary>
        private void SalvarOuEditarVeiculos(VisitanteService visitanteService, bool isUpdate)
        {
            foreach (var veiculo in _veiculos)
            {
                veiculo.Visitante = _visitante;
                if (isUpdate)
                {
                    visitanteService.EditarVeiculo(_visitante.Id, veiculo);
                }
            }
        }
        /// <summary>
        /// All three paste handlers share GetData, so CPF, RG and phone accept the same pastes.
        /// </summary>
        private void RgBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            GetData(e);
        }
        private void PhoneBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            GetData(e);
        }
        private void CpfBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            GetData(e);
        }
        /// <summary>
        /// All three typing handlers share Handle, so only digits reach the three boxes.
        /// </summary>
        private void txtTelefone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Handle(e);
        }
        private void txtRg_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Handle(e);
        }
        private void txtCpf_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Handle(e);
        }
        private void txtTelefone_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox? textBox = sender as TextBox;
            if (textBox == null)
                return;
            string cleanedText = RemoveNonNumeric(textBox.Text);
            // Moves the caret to the end after each change.
            textBox.SelectionStart = textBox.Text.Length;
        }
        private void txtCpf_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox? textBox = sender as TextBox;
            if (textBox == null)
                return;
            string cleanedText = RemoveNonNumeric(textBox.Text);
        }
        private void txtRg_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox? textBox = sender as TextBox;
            if (textBox == null)
                return;
            // Keeps the caret at the end after each change.
            textBox.SelectionStart = textBox.Text.Length;
        }
        /// <summary>
        /// A paste that is not text, or text containing any non-digit, is cancelled as a whole.
        /// "123456" is accepted, while "123.456" is rejected entirely.
        /// </summary>
        private void GetData(DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string data = (string)e.DataObject.GetData(typeof(string))!;
                if (!IsValidInput(data))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
        private string RemoveNonNumeric(string text)
        {
            // Splitting on every non-digit and joining the pieces drops them. For example, "(11)
            // 9876-5432" becomes "1198765432".
            return string.Join("", Regex.Split(text, @"\D"));
        }
        private void Handle(TextCompositionEventArgs e)
        {
            // Setting Handled to true swallows the keystroke, so rejected characters never reach
            // the box.
            e.Handled = !IsValidInput(e.Text);
        }
        /// <summary>
        /// Char.IsDigit accepts any Unicode decimal digit, not only 0–9. An empty string passes.
        /// </summary>
        private bool IsValidInput(string input)
        {
            foreach (char character in input)
            {
                if (!Char.IsDigit(character))
                {
                    return false;
                }
            }
            return true;
        }
        private void btnVirarHorizontal_Click(object sender, RoutedEventArgs e)
        {
            // Each click steps the angle by 90 degrees, and C#'s % keeps the sign. Starting from
            // 0, repeated clicks give -90, -180, -270 and then 0 again.
            rotateTransform.Angle = (rotateTransform.Angle - 90) % 360;
        }
        private void btnVirarVertical_Click(object sender, RoutedEventArgs e)
        {
            // Starting from 0, repeated clicks give 90, 180, 270 and then 0 again.
            rotateTransform.Angle = (rotateTransform.Angle + 90) % 360;
        }
        /// <summary>
        /// Returns true when the user answers No, which the caller treats as "cancel the removal".
        /// </summary>
        bool ValidaRemoverAcesso(Equipamento equipamento)
        {
            var result = MessageBox.Show(@$"Atenção: Este visitante será removido do acesso: {equipamento.Descricao}. Deseja continuar ? ", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.No)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Creates a new provider from the terminal's address and credentials on every call. No
        /// connection is reused between calls.
        /// </summary>
        IdFaceProvider? LogarIdFace(string url, string login, string password)
        {
            return new IdFaceProvider(url, login, password);
        }
        // Métodos para remover acesso e atualizar o grid
        private void RemoverAcesso_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the save rule that a tag needs equipment by blocking any removal while a tag
            // is filled in.
            if (!string.IsNullOrEmpty(txtag.Text))
            {
                MessageBox.Show(@$"Não é possível remover o acesso quando o visitante tem uma tag preenchida.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var button = sender as Button;
            if (button != null)
            {
                var acesso = button.DataContext as Equipamento;
                // Looking the device up in the stored list tells saved devices apart from ones
                // added only in this window.
                var equipamentoEncontrado = _visitante.Equipamentos.Where(x => x.Id == acesso.Id).FirstOrDefault();
                if (acesso != null)
                {
                    // The device leaves the in-memory list before the confirmation is shown;
                    // answering No puts it back.
                    _equipamentos.Remove(acesso);
                    using (var session = Infraestructure.NHibernate.Config.OpenSession())
                    {
                        try
                        {
                            var visitanteService = new VisitanteService(session);
                            // When the stored visitor has equipment, devices that were never saved
                            // are just dropped from the grid. Saved ones need confirmation, face
                            // removal on the terminal and a database update.
                            if (_visitante.Equipamentos.Count > 0)
                            {
                                if (equipamentoEncontrado == null)
                                {
                                    AtualizarGrid();
                                    return;
                                }
                                if (ValidaRemoverAcesso(acesso))
                                {
                                    _equipamentos.Add(acesso);
                                    return;
                                }
                                // The face data is removed from the terminal first.
                                // AtualizarVisitante then saves the shortened _equipamentos and
                                // applies all of its checks and warnings.
                                var provider = LogarIdFace(acesso.IP, acesso.Usuario, acesso.Senha);
                                if (provider != null)
                                {
                                    visitanteService.RemoverFaceId(_visitante.Id, provider);
                                }
                                AtualizarGrid();
                                AtualizarVisitante(visitanteService);
                            }
                            else
                            {
                                // With no stored equipment, the removal only affects the window's
                                // list.
                                AtualizarGrid();
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                            // After an error, the grid shows the stored equipment list.
                            DataGridEquipamentos.ItemsSource = null;
                            DataGridEquipamentos.ItemsSource = _visitante.Equipamentos;
                        }
                        finally
                        {
                            session.Close();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The source is cleared first because assigning the same list instance again does not make
        /// the grid reload.
        /// </summary>
        private void AtualizarGrid()
        {
            DataGridEquipamentos.ItemsSource = null;
            DataGridEquipamentos.ItemsSource = _equipamentos;
        }
        /// <summary>
        /// Looks up equipment by exact description from txtEquipamento, which is filled from the
        /// combo or typed by hand. Duplicate Ids are rejected. Only the window's list changes, and
        /// nothing is stored until Save.
        /// </summary>
        private void btnAdicionarEquipamento(object sender, RoutedEventArgs e)
        {
            using (var session = Infraestructure.NHibernate.Config.OpenSession())
            {
                try
                {
                    var equipamentoService = new GestaoService<Equipamento>(session);
                    // Buscar o equipamento baseado na descrição inserida no TextBox
                    var equipamento = equipamentoService.ObterTodos().FirstOrDefault(x => x.Descricao == txtEquipamento.Text);
                    if (equipamento == null)
                    {
                        MessageBox.Show("Equipamento não encontrado.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    // Verificar se o equipamento já está na lista
                    if (!_equipamentos.Any(equip => equip.Id == equipamento.Id))
                    {
                        _equipamentos.Add(equipamento);
                        DataGridEquipamentos.ItemsSource = _equipamentos;
                        // Refresh is needed because the grid already holds this same List, which
                        // does not raise change notifications.
                        DataGridEquipamentos.Items.Refresh();
                    }
                    else
                    {
                        MessageBox.Show("O equipamento já foi adicionado.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void CbEquipamento_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbEquipamento.SelectedItem != null)
            {
                // The combo items are description strings, so this gives btnAdicionarEquipamento
                // the text it searches for.
                txtEquipamento.Text = cbEquipamento.SelectedItem.ToString();
            }
        }
        /// <summary>
        /// Links the chosen schedule to the chosen equipment on that terminal. If the visitor has
        /// no access rule there, it creates the chain: rule, portal link, user link, then time-zone
        /// link. Otherwise it adds a time-zone link to the existing rule. The created ids are kept
        /// in locals so the catch block can undo this call's work.
        /// </summary>
        private void btnAdicionarHorario(object sender, RoutedEventArgs e)
        {
            IdFaceProvider provider = null;
            HorarioEquipamentoItem horarioItem = null;
            long criarAcessRules = 0;
            long criarPortalAccesRules = 0;
            long criarUserAccessRules = 0;
            long criarAccessRulesTimeZones = 0;

            try
            {
                // Verificar se ambos os itens estão selecionados
                if (cbHorario.SelectedItem == null)
                {
                    MessageBox.Show("Selecione um horário!");
                    return;
                }

                if (cbEquipamentoHorario.SelectedItem == null)
                {
                    MessageBox.Show("Selecione um equipamento!");
                    return;
                }

                // Obter os itens selecionados
                object selectedHorario = cbHorario.SelectedItem;
                object selectedEquipamento = cbEquipamentoHorario.SelectedItem;

                // Usar reflexão para obter as propriedades dos objetos selecionados
                var nomeHorario = GetPropertyValue(selectedHorario, "Nome")?.ToString();
                var nomeEquipamento = GetPropertyValue(selectedEquipamento, "Descricao")?.ToString();

                // Convert.ToInt32 turns a missing value (null) into 0.
                int horarioId = Convert.ToInt32(GetPropertyValue(selectedHorario, "Id"));
                int equipamentoId = Convert.ToInt32(GetPropertyValue(selectedEquipamento, "Id"));

                // Verificar se a combinação já existe na coleção
                if (_horariosEquipamentos.Any(item => item.HorarioNome == nomeHorario && item.EquipamentoId == equipamentoId))
                {
                    MessageBox.Show("Esta combinação de horário e equipamento já foi adicionada!");
                    return;
                }

                // Criar o novo objeto HorarioEquipamentoItem com os dados dos itens selecionados
                horarioItem = new HorarioEquipamentoItem
                {
                    HorarioId = horarioId,
                    HorarioNome = nomeHorario,
                    EquipamentoId = equipamentoId,
                    EquipamentoNome = nomeEquipamento,
                };
                // cbEquipamentoHorario is built from the stored equipment list, so the chosen
                // device is found there.
                var equipamentoDb = _visitante.Equipamentos.Where(x => x.Id == equipamentoId).FirstOrDefault();
                // Logar no serviço do IdFace
                provider = LogarIdFace(equipamentoDb.IP, equipamentoDb.Usuario, equipamentoDb.Senha);
                // This value is the device id passed to ObterDevices when a new rule has to be
                // attached to the terminal's portal.
                long? systeminformation = provider.InformacaoDoSistema();
                // cbHorario holds the schedules of every terminal by name, so the time zone of that
                // name is taken from the chosen terminal.
                var timeZoneHorarioId = provider.ObterTodosOsTimeZones().First(x => x.name?.ToUpper() == nomeHorario).id;
                // Runs on every add, whether or not the visitor already has a rule on this
                // terminal.
                provider.DeletarCustomEPins(_visitante.Id);
                AccessRules accessRule = provider.ObterAccesRulesPessoa(_visitante.Id);
                if (accessRule == null)
                {
                    // Each following create needs the new rule's id, so the order cannot change.
                    criarAcessRules = provider.CriarAccesRules(_visitante.Id);
                    Devices devices = provider.ObterDevices(systeminformation.Value);
                    Portals portals = provider.ObterPortalsPorDeviceId(devices.id);
                    criarPortalAccesRules = provider.CriarPortalAccesRules(portals.id, criarAcessRules);
                    criarUserAccessRules = provider.CriarUserAccessRules(_visitante.Id, criarAcessRules);
                    criarAccessRulesTimeZones = provider.CriarAccessRulesTimeZones(criarAcessRules, timeZoneHorarioId);
                }
                else
                {
                    criarAccessRulesTimeZones = provider.CriarAccessRulesTimeZones(accessRule.id, timeZoneHorarioId);
                }
                // The grid row is added only after all terminal calls succeed, so a failed grant
                // never shows as assigned. It keeps the rule and time zone just linked, so it can
                // be removed before reopening.
                horarioItem.AcessRules = accessRule != null ? accessRule.id : criarAcessRules;
                horarioItem.TimeZones = timeZoneHorarioId;
                _horariosEquipamentos.Add(horarioItem);
                DataGridHorario.ItemsSource = _horariosEquipamentos;

                // Mensagem de sucesso
                MessageBox.Show("Horário adicionado com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception excessao)
            {
                try
                {
                    // The undo runs only when this call created a new rule. Linking to an existing
                    // rule leaves that rule in place. The sub-deletions are all keyed by the new
                    // rule's id.
                    if (criarAcessRules > 0)
                    {
                        provider.DeletarCustomEPins(_visitante.Id);
                        provider.DeletarAccessRules(criarAcessRules);
                        if (criarPortalAccesRules > 0)
                        {
                            provider.DeletarPortalAccesRules(criarAcessRules);
                        }
                        if (criarUserAccessRules > 0)
                        {
                            provider.DeletarUserAccessRules(criarAcessRules);
                        }
                        if (criarAccessRulesTimeZones > 0)
                        {
                            provider.DeletarAccessRulesTimeZones(criarAcessRules);
                        }
                    }
                }
                catch (Exception)
                {
                    // A reader that cannot be reached keeps what was made; the first error is shown below.
                }
                MessageBox.Show("Ocorreu um erro inesperado: " + excessao.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Removes one schedule link from the terminal. It deletes the link by rule id, time zone
        /// id and user id, then deletes the whole rule when the visitor has no time zones left. The
        /// grid row is dropped only after those calls succeed.
        /// </summary>
        private void RemoverHorario_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                try
                {
                    var acesso = button.DataContext as Entities.Configuracoes.HorarioEquipamentoItem;
                    if (ValidaRemoverHorario(acesso))
                    {
                        return;
                    }
                    // The device must be in the stored equipment list, just like the rows that
                    // ListarHorarios built.
                    var equipamentoDb = _visitante.Equipamentos.Where(x => x.Id == acesso.EquipamentoId).FirstOrDefault();
                    var provider = LogarIdFace(equipamentoDb.IP, equipamentoDb.Usuario, equipamentoDb.Senha);
                    // Primeiro método: Obter informações de acesso para a pessoa
                    AccessRules accessRule = provider.ObterAccesRulesPessoa(_visitante.Id);
                    // Segundo método: Deletar a relação entre o usuário e a regra de acesso via ID
                    provider.DeletarAccessRuleTimeZonePorId(acesso.AcessRules, acesso.TimeZones, _visitante.Id);
                    // Terceiro método: Obter os fusos horários associados ao usuário
                    TimesZones timesZones = provider.ObterTimeZonesPorPessoa(_visitante.Id);
                    if (timesZones == null)
                    {
                        // Caso não haja fusos horários, deletar a regra de acesso associada
                        provider.DeletarAccessRules(acesso.AcessRules);
                    }
                    // The row is removed from the shared collection, and the grid is then rebound
                    // to it.
                    _horariosEquipamentos.Remove(acesso);
                    DataGridHorario.ItemsSource = null;
                    DataGridHorario.ItemsSource = _horariosEquipamentos;
                    MessageBox.Show("Horário removido com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Returns true on No, which tells RemoverHorario_Click to stop before contacting the
        /// terminal.
        /// </summary>
        bool ValidaRemoverHorario(HorarioEquipamentoItem horario)
        {
            var result = MessageBox.Show(@$"Atenção: O horário: {horario.HorarioNome} será removido do visitante: Deseja continuar ? ", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.No)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads a property by name through reflection, then falls back to an
        /// IDictionary&lt;string, object&gt; such as ExpandoObject. It returns null for a null
        /// object or an unknown name.
        /// </summary>
        private object GetPropertyValue(object obj, string propertyName)
        {
            if (obj == null)
                return null;
            var propInfo = obj.GetType().GetProperty(propertyName);
            if (propInfo != null)
                return propInfo.GetValue(obj, null);
            if (obj is IDictionary<string, object> dictionary)
            {
                if (dictionary.ContainsKey(propertyName))
                    return dictionary[propertyName];
            }
            // Se a propriedade não for encontrada, retornar null
            return null;
        }
        /// <summary>
        /// The camera is stopped on a background task after the base close, and OnVisitanteSalva is
        /// raised on every close, saved or cancelled.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            var task = Task.Run(() =>
            {
                if (videoSource != null && videoSource.IsRunning)
                {
                    videoSource.SignalToStop();
                    videoSource.WaitForStop();
                }
            });
            OnVisitanteSalva?.Invoke();
        }
    }
}
