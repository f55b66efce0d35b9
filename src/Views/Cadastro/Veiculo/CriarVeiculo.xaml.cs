/*
 * Creates or edits a vehicle record bound to either a person or a visitor, and manages its tags on
 * readers and its access schedules on those readers. On edit, the constructor reloads the vehicle
 * by id. For a vehicle with a card, PreencherCampos fills the tag list from the database before
 * ListarHorarios asks each listed reader for its schedules and for the rules tied to the vehicle
 * id. Tags gathered in _aggregate feed btnSalvar_Click, which saves through VeiculoService per tag
 * row or, with no tags, through SalvarVeiculoSemAggregate. Schedule buttons write access rules
 * straight to a reader through a provider built per operation, and each database step opens its
 * own short-lived session; OnVeiculoSalvo is raised after a save and again whenever the window
 * closes.
 */
namespace BRAVITRA.Views.Cadastro.Veiculo;

using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Entities.DTO;
using BRAVITRA.Enums;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Infraestructure.Provider;
using BRAVITRA.Services;
using BRAVITRA.Services.Cadastro.Veiculo;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

public partial class CriarVeiculo : MahApps.Metro.Controls.MetroWindow
{
    #region - VARIAVEIS -

    /// <summary>
    /// Owner when the vehicle belongs to a registered person. The search buttons refuse to set a
    /// second owner, and saving rejects having this and _visitante both set.
    /// </summary>
    private Pessoa _pessoa;
    /// <summary>
    /// Visitor owner, filled from the loaded vehicle or the visitor search and cleared when a
    /// person is chosen.
    /// </summary>
    private Visitante _visitante;
    /// <summary>
    /// The entity being edited, reloaded in the constructor's session, or a new empty vehicle; save
    /// copies the text boxes into it before persisting.
    /// </summary>
    private Entities.Veiculo _veiculo;
    /// <summary>
    /// True only when the constructor got an existing vehicle; it switches save between Editar and
    /// the insert path with its global plate check.
    /// </summary>
    private bool _isUpdate;

    /// <summary>
    /// Source of the schedule-tab reader combo; ValidarHorarioEquipamento narrows it to the active
    /// reader linked to the vehicle's card, so it holds one entry or none.
    /// </summary>
    private List<Equipamento> _equipamentosHorarios = new List<Equipamento>();
    /// <summary>
    /// Schedules read from a reader in ListarHorarios; the list is rebuilt for each reader, so
    /// after the loop it holds the last reader's schedules, which the schedule combo shows.
    /// </summary>
    private List<Horario.HorarioViewModel> _horariosViewModel = new List<Horario.HorarioViewModel>();
    /// <summary>
    /// Rows of DataGridHorario, one per schedule linked to a reader; each row keeps the access rule
    /// and time zone ids needed to unlink it later. Being observable, the grid follows Add and
    /// Remove on its own.
    /// </summary>
    private System.Collections.ObjectModel.ObservableCollection<HorarioEquipamentoItem> _horariosEquipamentos = new System.Collections.ObjectModel.ObservableCollection<HorarioEquipamentoItem>();

    /// <summary>
    /// Tag rows pairing a reader with the tag text, bound to DataGridTag. A plain list does not
    /// notify the grid, so every change is followed by Items.Refresh or a rebind. Save walks this
    /// list, and an empty list means a vehicle saved without a card.
    /// </summary>
    private List<EquipamentoCartaoAggregateDTO> _aggregate = new List<EquipamentoCartaoAggregateDTO>();
    #endregion
    #region - METODOS CONSTRUTORES -

    /// <summary>
    /// Raised after a successful save and again from OnClosed, so a save followed by Close notifies
    /// subscribers twice; handlers need to cope with repeated calls.
    /// </summary>
    public event Action OnVeiculoSalvo;
    /// <summary>
    /// Null opens the window for a new vehicle. A given vehicle contributes only its Id; the entity
    /// is reloaded, so the edit works on the stored state. A missing record throws from the
    /// constructor, so no window is built for it.
    /// </summary>
    public CriarVeiculo(Entities.Veiculo veiculo = null)
    {
        InitializeComponent();
        // Combos are filled before PreencherCampos; PreencherCampos sets the text boxes directly
        // and selects no combo item.
        this.PreencherComboMarcas();
        this.PreencherComboEquipamentos();

        if (veiculo != null)
        {
            using(var session = Config.OpenSession())
            {
                var veiculoService = new VeiculoService(session);
                var veiculoObj = veiculoService.ObterVeiculoPorId(veiculo.Id);

                _veiculo = veiculoObj ?? throw new Exception("Veículo não encontrada na base de dados.");
                _isUpdate = true;
                if(veiculoObj.Cartao != null)
                {
                    // Enabled here only when the reloaded vehicle already has a card; for a new
                    // vehicle this code leaves the tab as the XAML sets it.
                    tabbHorario.IsEnabled = true;
                }
                // Called inside the using block, so the session that loaded the vehicle is still
                // open while its Pessoa, Visitante and Cartao are read.
                this.PreencherCampos();
            }
        }
        else
        {
            _veiculo = new Entities.Veiculo();
            _isUpdate = false;
        }

    }

    /// <summary>
    /// Lists active readers whose description contains ANTENA, compared in upper case so any casing
    /// matches.
    /// </summary>
    private void PreencherComboEquipamentos()
    {
        using(var session = Config.OpenSession())
        {
            try
            {
                var service = new GestaoService<Equipamento>(session);
                var todosEquipamentos = service.ObterTodos();
                var equipamentos = todosEquipamentos.Where(x => x.Ativo && x.Descricao.ToUpper().Contains("ANTENA"));

                // Only descriptions go into the combo, so a selection yields a string;
                // btnCadastrarLeitor_Click finds the reader again by exact description.
                cbEquipamento.ItemsSource = equipamentos.Select(x => x.Descricao).ToList();
            }
            catch(Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message,
                                "Erro",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Error);
            }
            finally
            {
                session.Close();
            }
        }
    }
    /// <summary>
    /// Shows each Marcas value by its Description attribute, or by its name when it has none;
    /// CbMarcas_SelectionChanged copies the chosen text into txtMarca.
    /// </summary>
    private void PreencherComboMarcas()
    {
        cbMarcas.ItemsSource = Enum.GetValues(typeof(Marcas)).Cast<Enum>().Select(value => GetEnumDescription(value)).ToList();
    }

    /// <summary>
    /// Copies the stored vehicle into the form and remembers its owner so save and the search
    /// buttons see it.
    /// </summary>
    private void PreencherCampos()
    {
        this.txtMarca.Text = _veiculo.Marca;
        this.txtCor.Text = _veiculo.Cor;
        this.txtModelo.Text = _veiculo.Modelo;
        this.txtPlaca.Text = _veiculo.Placa;

        if (_veiculo.Pessoa != null)
        {
            txtPessoa.Text = _veiculo.Pessoa.Nome;
            _pessoa = _veiculo.Pessoa;
        }
        if (_veiculo.Visitante != null)
        {
            txtVisitante.Text = _veiculo.Visitante.Nome;
            _visitante = _veiculo.Visitante;
        }
        if (_veiculo.Cartao != null)
        {
            // Order matters: ValidarEquipamento fills _aggregate, ListarHorarios then queries each
            // reader in it, and ValidarHorarioEquipamento limits the schedule reader combo last.
            this.ValidarEquipamento();
            this.ListarHorarios();
            this.ValidarHorarioEquipamento();
        }

    }
    /// <summary>
    /// Builds a new provider for one reader from its stored address and credentials; each schedule
    /// operation calls this for the reader involved.
    /// </summary>
    private IdFaceProvider LogarIdFace(string url, string login, string password)
    {
        return new IdFaceProvider(url, login, password);
    }
    /// <summary>
    /// Finds the reader linked to the vehicle's card and offers only that reader, if active, in the
    /// schedule reader combo. With several links, the first one returned is used.
    /// </summary>
    private void ValidarHorarioEquipamento()
    {
        long? equipamentoId = null;

        using(var session = Config.OpenSession())
        {
            try
            {
                var equipamentoService = new GestaoService<Equipamento>(session);

                // The reader link is searched by this vehicle's card, as ValidarEquipamento does.
                // FirstOrDefault returning null makes .Equipamento throw, which the catch reports.
                equipamentoId = session.Query<CartaoPessoaVisitanteEquipamento>().FirstOrDefault(x => x.Cartao.Id == _veiculo.Cartao.Id).Equipamento.Id;

                // Active readers are loaded and filtered in memory; an inactive linked reader
                // leaves the combo empty.
                var todosEquipamentos = equipamentoService.ObterTodos().Where(x => x.Ativo).ToList();

                _equipamentosHorarios = todosEquipamentos.Where(e => e.Id == equipamentoId).ToList();
                // This combo holds Equipamento objects, so btnAdicionarHorario reads Descricao and
                // Id from the selected item.
                this.cbEquipamentoHorario.ItemsSource = _equipamentosHorarios;
            }
            catch(Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message,
                                "Erro",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Error);
            }
            finally
            {
                session.Close();
            }
        }
    }
    /// <summary>
    /// For each tag's reader, reads its schedules and the access rules tied to the vehicle id,
    /// fills the schedule combo, and adds one grid row per rule time zone.
    /// </summary>
    private void ListarHorarios()
    {
        foreach (var cartao in this._aggregate)
        {
            var provider = this.LogarIdFace(cartao.Equipamento.IP,
                                            cartao.Equipamento.Usuario,
                                            cartao.Equipamento.Senha);

            var timespan = provider.ObterTimeSpans();
            _horariosViewModel = new List<Horario.HorarioViewModel>();
            var timezones = provider.ObterTodosOsTimeZones();
            foreach (var horario in timespan)
            {
                var start = horario.start;
                var end = horario.end;

                // Reader times are counts of seconds shown as hours and minutes: 28800 gives 08:00
                // and 64800 gives 18:00. The hh format shows only the hours part, so 86400
                // seconds, one full day, displays as 00:00.
                System.TimeSpan startTimeSpan = System.TimeSpan.FromSeconds(start);
                System.TimeSpan endTimeSpan = System.TimeSpan.FromSeconds(end);

                string startTime = startTimeSpan.ToString(@"hh\:mm");
                string endTime = endTimeSpan.ToString(@"hh\:mm");

                // Day and holiday flags arrive as integers, and only 1 counts as set. Nome is the
                // upper-cased name of the span's time zone, which btnAdicionarHorario later
                // matches against reader time zone names in upper case.
                var resultado = new Horario.HorarioViewModel
                {
                    Nome = timezones.Where(x => x.id == horario.time_zone_id).FirstOrDefault().name.ToUpper(),
                    Inicio = startTime,
                    Fim = endTime,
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

                this._horariosViewModel.Add(resultado);
                
            }
            this.cbHorario.ItemsSource = this._horariosViewModel;
            
            // The vehicle id serves as the reader's user id; when the reader has no rule for that
            // user, no rows are added for this reader.
            var regraDeAcesso = provider.ObterUserAccessRulesPorId(this._veiculo.Id);
            if (regraDeAcesso != null)
            {
                // Each rule–time zone link becomes a grid row holding both ids, which
                // RemoverHorario_Click uses to delete exactly that link.
                var regrasDeAcessoTimeZones = provider.ObterAccessRulesTimeZones(regraDeAcesso.access_rules_id);
                foreach (var regra in regrasDeAcessoTimeZones)
                {
                    var nomeRegra = provider.ObterTimeZonesPorId(regra.time_zone_id);

                    // Each rule's time zone is matched back to a schedule loaded above by its
                    // time zone id. A time zone with no loaded schedule gives null here.
                    var horarioNome = _horariosViewModel.Where(x => x.TimeZoneId == nomeRegra.id).FirstOrDefault();
                    _horariosEquipamentos.Add(new HorarioEquipamentoItem
                    {
                        HorarioId = horarioNome.Id,
                        HorarioNome = horarioNome.Nome,
                        EquipamentoId = cartao.Equipamento.Id,
                        EquipamentoNome = cartao.Equipamento.Descricao,
                        AcessRules = regra.access_rule_id,
                        TimeZones = regra.time_zone_id
                    });
                }
                this.DataGridHorario.ItemsSource = _horariosEquipamentos;
            }
        }
    }

    /// <summary>
    /// Builds the tag list from stored card–reader links. All links are loaded, and those for the
    /// vehicle's card on active readers are kept; each becomes a row whose text is the card number.
    /// </summary>
    private void ValidarEquipamento()
    {
        using(var session = Config.OpenSession())
        {
            try
            {
                var equipamentoService = new GestaoService<CartaoPessoaVisitanteEquipamento>(session);
                var todasAsRelacoes = equipamentoService.ObterTodos();
                var relacoes = todasAsRelacoes.Where(x =>x.Cartao.Id == _veiculo.Cartao.Id && x.Equipamento.Ativo);

                foreach (var relacao in relacoes)
                {
                    var aggregate = new EquipamentoCartaoAggregateDTO
                    {
                        Equipamento = relacao.Equipamento,
                        Numero = relacao.Cartao.NumeroCartao
                    };
                    // _aggregate is appended to without clearing, so this relies on running once
                    // per window, as the constructor does.
                    _aggregate.Add(aggregate);
                }

                this.DataGridTag.ItemsSource = _aggregate;
            }
            catch(Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message,
                                "Erro",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Error);
            }
            finally
            {
                session.Close();
            }
        }
    }
    #endregion

    #region - CARTAO -
    /// <summary>
    /// Validates plate, model and the single-owner rule, then saves. With no tags the vehicle is
    /// saved without a card; otherwise the loop over tag rows checks the owner, copies the form
    /// into _veiculo and either updates it with the card and reader or inserts it after the global
    /// plate and visitor checks.
    /// </summary>
    private void btnSalvar_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(txtPlaca.Text))
        {
            MessageBox.Show("A placa do veículo deve ser preenchida.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (string.IsNullOrEmpty(this.txtModelo.Text))
        {
            MessageBox.Show("Modelo do veículo deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // The search buttons already block choosing both, but a vehicle loaded with both owners
        // reaches this check.
        if (_pessoa != null && _visitante != null)
        {
            MessageBox.Show("Um veículo não pode estar associado a uma pessoa e um visitante ao mesmo tempo.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        using (var session = Config.OpenSession())
        {
            try 
            {
                // No tags means no card to create or link, so the simpler path is used and the
                // loop below does not run.
                if (_aggregate.Count == 0)
                {
                    this.SalvarVeiculoSemAggregate(session);
                    return;
                }

                foreach (var aggregate in _aggregate)
                {
                    // An edit keeps the vehicle's own card, so a save does not add another one.
                    Cartao cartao = _veiculo.Cartao != null ? session.Get<Cartao>(_veiculo.Cartao.Id) : new Cartao
                    {
                        NumeroCartao = aggregate.Numero,
                        Pessoa = _pessoa,
                        Visitante = _visitante
                    };
                    var service = new VeiculoService(session);

                    // The plate may already be registered for this owner. On insert any match is a
                    // duplicate; on edit only a different vehicle is. Example: editing vehicle 7,
                    // a match on vehicle 7 passes and a match on vehicle 9 is rejected.
                    if (_pessoa != null)
                    {
                        Entities.Veiculo veiculoExistente = service.ValidarVeiculoExistentePessoa(txtPlaca.Text, _pessoa.Id);
                        if (veiculoExistente != null)
                        {
                            if (!_isUpdate || veiculoExistente.Id != _veiculo.Id)
                            {
                                MessageBox.Show("Este veículo já está cadastrado para esta pessoa.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }
                        }
                        // The chosen owner is set and the other cleared, so the stored vehicle has
                        // one owner.
                        _veiculo.Pessoa = _pessoa;
                        _veiculo.Visitante = null;
                    }
                    else if (_visitante != null)
                    {
                        Entities.Veiculo veiculoExistente = service.ValidarVeiculoExistenteVisitante(txtPlaca.Text, _visitante.Id);
                        if (veiculoExistente != null)
                        {
                            if (!_isUpdate || veiculoExistente.Id != _veiculo.Id)
                            {
                                MessageBox.Show("Este veículo já está cadastrado para este visitante.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }
                        }
                        _veiculo.Visitante = _visitante;
                        _veiculo.Pessoa = null;
                    }
                    else
                    {
                        // With no owner chosen, nothing is saved.
                        MessageBox.Show("Por favor, selecione uma pessoa ou um visitante.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    
                    // Form values reach _veiculo here, after the owner checks and before the
                    // insert checks below.
                    _veiculo.Marca = txtMarca.Text;
                    _veiculo.Modelo = txtModelo.Text;
                    _veiculo.Cor = txtCor.Text;
                    _veiculo.Placa =  txtPlaca.Text;

                    if (_isUpdate)
                    {
                        // On edit the card and its reader link are saved first with the update
                        // flag, then the vehicle is stored with that card attached.
                        _veiculo.DataAtualizacao = DateTime.Now;

                        if (session.Query<Cartao>().Where(x => x.NumeroCartao == cartao.NumeroCartao) != null)
                        {
                            service.SalvarVeiculo(_veiculo, cartao, aggregate.Equipamento, true);
                            _veiculo.Cartao = cartao;
                            service.Editar(_veiculo, _veiculo.Id);
                        }
                        else
                        {
                            service.SalvarVeiculo(_veiculo, cartao, aggregate.Equipamento, true);

                            _veiculo.Cartao = cartao;
                            service.Editar(_veiculo, _veiculo.Id);
                        }
                    }
                    else 
                    {
                        // On insert the plate must be unused across all vehicles, not just this
                        // owner's, and a visitor may own only one vehicle.
                        var veiculoExiste = service.ObterVeiculo(_veiculo.Placa);
                        if (veiculoExiste is not null)
                        {
                            MessageBox.Show("Este veículo já está cadastrado na base de dados.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        else if (_veiculo.Visitante is not null && service.ObterVeiculoVisitante(_visitante.Id))
                        {
                            MessageBox.Show("Visitantes só podem ter um veículo cadastrado na base de dados.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        else 
                        {
                            // DataCadastro is set only on insert and DataAtualizacao only on edit.
                            _veiculo.DataCadastro = DateTime.Now;
                            service.SalvarVeiculo(_veiculo, cartao, aggregate.Equipamento, false);
                        }
                    }
                    // Success notifies subscribers and closes the window; closing raises
                    // OnVeiculoSalvo again through OnClosed.
                    MessageBox.Show(_isUpdate ? "Veículo atualizado com sucesso." : "Veículo salvo com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                    
                    OnVeiculoSalvo?.Invoke();
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Any database or service error is shown and the window stays open; the using
                // block disposes the session.
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, 
                                "Erro", 
                                 MessageBoxButton.OK, 
                                 MessageBoxImage.Error); 
            }
        }
    }

    /// <summary>
    /// Applies the same owner, duplicate and insert rules as btnSalvar_Click for a vehicle without
    /// tags. An edit stores the vehicle through Editar alone and leaves _veiculo.Cartao as it is;
    /// an insert passes a null card and a null reader to SalvarVeiculo.
    /// </summary>
    private void SalvarVeiculoSemAggregate(NHibernate.ISession session)
    {
        var service = new VeiculoService(session);

        if (_pessoa != null)
        {
            Entities.Veiculo veiculoExistente = service.ValidarVeiculoExistentePessoa(txtPlaca.Text, _pessoa.Id);
            if (veiculoExistente != null)
            {
                if (!_isUpdate || veiculoExistente.Id != _veiculo.Id)
                {
                    MessageBox.Show("Este veículo já está cadastrado para esta pessoa.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            _veiculo.Pessoa = _pessoa;
            _veiculo.Visitante = null;
        }
        else if (_visitante != null)
        {
            Entities.Veiculo veiculoExistente = service.ValidarVeiculoExistenteVisitante(txtPlaca.Text, _visitante.Id);
            if (veiculoExistente != null)
            {
                if (!_isUpdate || veiculoExistente.Id != _veiculo.Id)
                {
                    MessageBox.Show("Este veículo já está cadastrado para este visitante.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            _veiculo.Visitante = _visitante;
            _veiculo.Pessoa = null;
        }
        else
        {
            MessageBox.Show("Por favor, selecione uma pessoa ou um visitante.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        _veiculo.Marca = txtMarca.Text;
        _veiculo.Modelo = txtModelo.Text;
        _veiculo.Cor = txtCor.Text;
        _veiculo.Placa = txtPlaca.Text;

        if (_isUpdate)
        {
            _veiculo.DataAtualizacao = DateTime.Now;
            service.Editar(_veiculo, _veiculo.Id);
        }
        else
        {
            var veiculoExiste = service.ObterVeiculo(_veiculo.Placa);
            if (veiculoExiste is not null)
            {
                MessageBox.Show("Este veículo já está cadastrado na base de dados.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else if (_veiculo.Visitante is not null && service.ObterVeiculoVisitante(_visitante.Id))
            {
                MessageBox.Show("Visitantes só podem ter um veículo cadastrado na base de dados.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else
            {
                _veiculo.DataCadastro = DateTime.Now;
                service.SalvarVeiculo(_veiculo, null, null, false);
            }
        }

        MessageBox.Show(_isUpdate ? "Veículo atualizado com sucesso." : "Veículo salvo com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);

        OnVeiculoSalvo?.Invoke();
        this.Close();
    }

    /// <summary>
    /// Opens the person search only when no visitor is set; accepting the dialog sets the person
    /// and clears the visitor fields.
    /// </summary>
    private void btnPesquisarPessoa_Click(object sender, RoutedEventArgs e)
    {
        if (_visitante != null)
        {
            MessageBox.Show("Este veículo já esta selecionado para um visitante", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        var pessoaSeletor = new Motorista.PessoaWindow();

        if (pessoaSeletor.ShowDialog() == true)
        {
            txtPessoa.Text = pessoaSeletor.pessoaSelecionada.Nome;
            _pessoa = pessoaSeletor.pessoaSelecionada;
            _visitante = null;
            txtVisitante.Text = string.Empty;
        }
    }

    /// <summary>
    /// Mirror of the person search: refused while a person is set, and a chosen visitor clears the
    /// person fields.
    /// </summary>
    private void btnPesquisarVisitante_Click(object sender, RoutedEventArgs e)
    {
        
        if (_pessoa != null)
        {
            MessageBox.Show("Este veículo já esta selecionado para uma pessoa", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        var visitantePesquisa = new Motorista.VisitanteWindow();
        
        if (visitantePesquisa.ShowDialog() == true)
        {
            txtVisitante.Text = visitantePesquisa.visitanteSelecionado.Nome;
            _visitante = visitantePesquisa.visitanteSelecionado;
            _pessoa = null;
            txtPessoa.Text = string.Empty;
        }
    }

    #endregion

    #region - METODOS AUXILIARES -
    /// <summary>
    /// Reads the enum member's field by name through reflection and returns its first Description
    /// attribute; a member without one shows its identifier.
    /// </summary>
    private string GetEnumDescription(Enum value)
    {
        var field = value.GetType().GetField(value.ToString());
        var attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
        return attributes.Length > 0 ? attributes[0].Description : value.ToString();
    }

    /// <summary>
    /// SELECIONE is the placeholder entry, so picking it clears the brand instead of storing that
    /// word.
    /// </summary>
    private void CbMarcas_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cbMarcas.SelectedItem is not null)
        {
            txtMarca.Text = cbMarcas.SelectedItem.ToString();
            if (txtMarca.Text == "SELECIONE")
            {
                txtMarca.Text = string.Empty;
            }
        }
    }
    #endregion

    #region - CONTROLE -
    /// <summary>
    /// Adds a tag row for one reader after these checks: tag text and reader are filled, the tag
    /// code is not already stored as a card, the reader is found, and it is not already listed.
    /// Nothing is written to the database here; btnSalvar_Click stores the rows.
    /// </summary>
    private void btnCadastrarLeitor_Click(object sender, RoutedEventArgs e)
    {
        using (var session = Config.OpenSession())
        {
            try
            {
                if (string.IsNullOrEmpty(txtCartao.Text))
                {
                    System.Windows.MessageBox.Show("O número da tag deve ser preenchido.",
                                                    "Atenção",
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Warning);
                    return;
                }
                if (string.IsNullOrEmpty(txtEquipamento.Text))
                {
                    System.Windows.MessageBox.Show("Selecione o leitor.",
                                                    "Atenção",
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Warning);
                    return;
                }
                var gestaoEquipamento = new GestaoService<Equipamento>(session);
                var todosEquipamentos = gestaoEquipamento.ObterTodos();
                // Exact, case-sensitive match on the description copied from cbEquipamento; with
                // equal descriptions, the first one returned is used.
                var equipamento = todosEquipamentos.FirstOrDefault(x => x.Descricao == txtEquipamento.Text);
                // The tag text is "facility,card", for example "12,345", which gives codFacilidade =
                // 12 and numeroCartao = 345. Text without a comma gives numeroCartao = 0.
                // Non-numeric parts make int.Parse throw, and the catch below shows that error.
                var numerosApi = this.txtCartao.Text.Split(',');
                int codFacilidade = int.Parse(numerosApi[0]);
                int numeroCartao = numerosApi.Length > 1 ? int.Parse(numerosApi[1]) : 0;
                // The facility and card numbers are combined into the numeric code stored in
                // Cartao.Codigo; RemoverCartao_Click applies the same conversion so the two
                // compare the same codes.
                ulong numeroProtheus = CartaoConverter.ConvertToApiValue(codFacilidade, numeroCartao);
                string code = $"{numeroProtheus}";

                // Any stored card with this code blocks the tag, whichever vehicle or owner it
                // belongs to.
                var cartaoExistente = session.Query<Cartao>().FirstOrDefault(x => x.Codigo == code);
                if (cartaoExistente != null)
                {
                    System.Windows.MessageBox.Show("A Tag já está vinculada a um Veículo.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (equipamento is null)
                {
                    System.Windows.MessageBox.Show("leitor não encontrado.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The row keeps the raw facility,card text rather than the converted code;
                // RemoverCartao_Click converts it again.
                var novoEquipamentoCartao = new EquipamentoCartaoAggregateDTO
                {
                    Numero = txtCartao.Text,
                    Equipamento = equipamento,
                };

                // One tag per reader: a second tag for a reader already in the list is refused.
                if(!_aggregate.Any(equip => equip.Equipamento.Id == equipamento.Id))
                {
                    _aggregate.Add(novoEquipamentoCartao);
                    this.DataGridTag.ItemsSource = this._aggregate;
                    this.DataGridTag.Items.Refresh();
                }
                else
                {
                    System.Windows.MessageBox.Show("O leitor já foi adicionado.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                session.Close();
            }
        }
    }
    /// <summary>
    /// Removes the selected tag row. Its text is converted to a code and compared with the
    /// vehicle's stored card; only on a match, and after confirmation, is the card unlinked from
    /// the vehicle and deleted through RemoverTag.
    /// </summary>
    private void RemoverCartao_Click(object sender, RoutedEventArgs e)
    {
        using (var session = Config.OpenSession())
        {
            try
            {
                if (DataGridTag.SelectedItem is EquipamentoCartaoAggregateDTO selectedItem)
                {
                    // Numero is parsed as facility,card text; a value without a comma gives card
                    // number 0, as when the tag was added.
                    var numerosApi = selectedItem.Numero.Split(',');
                    int codFacilidade = int.Parse(numerosApi[0]);
                    int numeroCartao = numerosApi.Length > 1 ? int.Parse(numerosApi[1]) : 0;
                    ulong numeroProtheus = CartaoConverter.ConvertToApiValue(codFacilidade, numeroCartao);
                    string code = $"{numeroProtheus}";

                    // The card is re-read by id in this session so its current Codigo is compared.
                    var cartaoExistente = _veiculo.Cartao != null ? session.Get<Cartao>(_veiculo.Cartao.Id) : null;

                    // The vehicle's own card is removed from the database after confirmation. A
                    // tag only added in this window is just dropped from the list.
                    if (cartaoExistente != null && cartaoExistente.Codigo == code)
                    {

                        if (this.ValidarRemocao(selectedItem) == MessageBoxResult.Yes)
                        {
                            this._aggregate.Remove(selectedItem);
                            var service = new VeiculoService(session);
                            _veiculo.DataAtualizacao = DateTime.Now;
                            // The vehicle is updated without its card before RemoverTag deletes
                            // the card and its reader link.
                            _veiculo.Cartao = null;
                            service.Editar(_veiculo, _veiculo.Id);
                            service.RemoverTag(cartaoExistente.Id, _veiculo,selectedItem.Equipamento);
                            MessageBox.Show("Tag deletada da base de dados.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Information);
                            // Setting ItemsSource to null and back makes the grid rebuild from the
                            // same list instance.
                            DataGridTag.ItemsSource = null;
                            DataGridTag.ItemsSource = this._aggregate;
                            DataGridTag.Items.Refresh();
                        }
                    }
                    else
                    {
                        this._aggregate.Remove(selectedItem);
                        DataGridTag.ItemsSource = null;
                        DataGridTag.ItemsSource = this._aggregate;
                        DataGridTag.Items.Refresh();
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Por favor, selecione uma tag para remoção.",
                                                   "Seleção Necessária",
                                                   MessageBoxButton.OK,
                                                   MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message,
                                                "Erro",
                                                 MessageBoxButton.OK,
                                                 MessageBoxImage.Error);
            }
            finally
            {
                session.Close();
            }
        }

    }

    /// <summary>
    /// Returns the user's answer; only Yes lets RemoverCartao_Click delete the stored card.
    /// </summary>
    public MessageBoxResult ValidarRemocao(EquipamentoCartaoAggregateDTO item)
    {
        var confirmacao = MessageBox.Show($"Atenção: Essa ação irá deletar a tag {item.Numero} da base de dados. Deseja continuar?",
                                            "Confirmação",
                                             MessageBoxButton.YesNo,
                                             MessageBoxImage.Warning
                                             );
        return confirmacao;
    }

    /// <summary>
    /// Copies the chosen reader description into txtEquipamento, which btnCadastrarLeitor_Click
    /// reads.
    /// </summary>
    private void cmbLeitor_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (this.cbEquipamento.SelectedItem is not null)
        {
            this.txtEquipamento.Text = this.cbEquipamento.SelectedItem.ToString();
        }
    }
    #endregion

    #region - HORARIOS -
    /// <summary>
    /// Links the chosen schedule to the vehicle on the chosen reader, using the vehicle id as the
    /// reader's user id. Without an access rule for that user, a rule is created and linked to the
    /// device's portal, the user and the time zone; otherwise the time zone is added to the
    /// existing rule. Ids of what was created are kept so the catch can undo it.
    /// </summary>
    private void btnAdicionarHorario(object sender, RoutedEventArgs e)
    {
        IdFaceProvider provider = null;
        HorarioEquipamentoItem item = null;

        // Zero means not created; the catch uses these to decide what to delete.
        long novoAccesRuleId = 0;
        long novoUserAccesRules = 0;
        long novoPortalAccessRules = 0;
        long novosAccessRulesTimeZones = 0;

        try
        {
            if (cbHorario.SelectedItem is null)
            {
                System.Windows.MessageBox.Show("Selecione um horário!");
                return;
            }

            if (cbEquipamentoHorario.SelectedItem is null)
            {
                System.Windows.MessageBox.Show("Selecione um equipamento!");
                return;
            }

            object selectedItemH = this.cbHorario.SelectedItem;
            object selectedItemE = this.cbEquipamentoHorario.SelectedItem;
            // Verifica se é ExpandoObject ou objeto tipado
            var nomeHorario = GetPropertyValue(selectedItemH, "Nome")?.ToString();
            var nomeEquipamento = GetPropertyValue(selectedItemE, "Descricao")?.ToString();
            // Convert.ToInt32 turns a missing property, read as null, into 0.
            var horarioId = Convert.ToInt32(GetPropertyValue(selectedItemH, "Id"));
            var equipamentoId = Convert.ToInt32(GetPropertyValue(selectedItemE, "Id"));

            // Blocks adding the same schedule to the same reader twice; matching is by ids, not
            // names.
            var horarioExiste = _horariosEquipamentos.Any(item =>
                                                        item.HorarioId == horarioId &&
                                                        item.EquipamentoId == equipamentoId);


            if (horarioExiste)
            {
                System.Windows.MessageBox.Show("Esta combinação de horário e equipamento já foi adicionada!");
                return;
            }

            item = new HorarioEquipamentoItem
            {
                HorarioId = horarioId,
                HorarioNome = nomeHorario,
                EquipamentoId = equipamentoId,
                EquipamentoNome = nomeEquipamento
            };

            using (var session = Config.OpenSession())
            {
                // The reader is re-read by id for its address and credentials.
                var equipamentoPorId = session.Query<Equipamento>().FirstOrDefault(x => x.Id == equipamentoId);

                provider = this.LogarIdFace(equipamentoPorId.IP, equipamentoPorId.Usuario, equipamentoPorId.Senha);

                // Its Value is the device id, used to find the portal when a new rule is needed.
                var infoDeviceId = provider.InformacaoDoSistema();
                // cbHorario holds the last reader's schedules, so the time zone of that name is
                // taken from the chosen reader.
                var timezonesID = provider.ObterTodosOsTimeZones().First(x => x.name?.ToUpper() == nomeHorario).id;

                // The vehicle user's pins on the reader are deleted before any rule is read or
                // created.
                provider.DeletarPins(_veiculo.Id);

                var regraDeAcesso = provider.ObterAccesRulesPessoa(_veiculo.Id);

                // No rule for this user yet: the rule is created first because the portal, user
                // and time zone links all take its id.
                if (regraDeAcesso == null)
                {
                    novoAccesRuleId = provider.CriarAccesRules(_veiculo.Id);
                    var deviceId = provider.ObterDevices(infoDeviceId.Value);
                    var portalId = provider.ObterPortalsPorDeviceId(deviceId.id);
                    novoPortalAccessRules = provider.CriarPortalAccesRules(portalId.id, novoAccesRuleId);
                    novoUserAccesRules = provider.CriarUserAccessRules(_veiculo.Id, novoAccesRuleId);
                    novosAccessRulesTimeZones = provider.CriarAccessRulesTimeZones(novoAccesRuleId, timezonesID);

                }
                else
                {
                    novosAccessRulesTimeZones = provider.CriarAccessRulesTimeZones(regraDeAcesso.id, timezonesID);
                }
                // The row keeps the rule and time zone just linked, so it can be removed before
                // reopening.
                item.AcessRules = regraDeAcesso != null ? regraDeAcesso.id : novoAccesRuleId;
                item.TimeZones = timezonesID;
                // The row is added only after all reader calls succeed, so a failure leaves the
                // grid unchanged.
                _horariosEquipamentos.Add(item);
                DataGridHorario.ItemsSource = _horariosEquipamentos;
                System.Windows.MessageBox.Show("Horário adicionado com sucesso.", 
                                                "Sucesso", 
                                                 MessageBoxButton.OK, 
                                                 MessageBoxImage.Information);
                }

        }
        catch (Exception ex)
        {
            try
            {
                // Cleanup runs only when a new rule was created. This also guarantees provider is
                // set, since that id is assigned after the provider is built. A failure while
                // adding to an existing rule is not undone.
                if (novoAccesRuleId > 0)
                {
                    provider.DeletarCustomEPins(_veiculo.Id);
                    provider.DeletarAccessRules(novoAccesRuleId);
                    if (novoPortalAccessRules > 0)
                    {
                        // Each link is deleted by the new rule id, and only if its creation
                        // returned an id.
                        provider.DeletarPortalAccesRules(novoAccesRuleId); 
                    }
                    if(novoUserAccesRules > 0)
                    {
                        provider.DeletarUserAccessRules(novoAccesRuleId);
                    }
                    if (novosAccessRulesTimeZones > 0)
                    {
                        provider.DeletarAccessRulesTimeZones(novoAccesRuleId);
                    }
                }
            }
            catch (Exception)
            {
                // A reader that cannot be reached keeps what was made; the first error is shown below.
            }

            System.Windows.MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, 
                                           "Erro", 
                                            MessageBoxButton.OK, 
                                            MessageBoxImage.Error);
        }
    }
    /// <summary>
    /// Removes the schedule row whose button was clicked. The row's rule–time zone link is deleted
    /// on its reader, and when the vehicle has no time zones left the rule itself is deleted too.
    /// </summary>
    private void RemoverHorario_Click(object sender, RoutedEventArgs e)
    {
       
        if (sender is System.Windows.Controls.Button btn)
        {
            try
            {
                // The button's DataContext is its grid row.
                var acesso = btn.DataContext as HorarioEquipamentoItem;

                // ValidaRemoverHorario returns true when the user answers No, which cancels here.
                if (this.ValidaRemoverHorario(acesso))
                {
                    return;
                }

                using(var session = Config.OpenSession())
                {
                    // The row's reader is re-read to build its provider.
                    var equipamentoID = session.Query<Equipamento>().FirstOrDefault(x => x.Id == acesso.EquipamentoId);

                    var provider = this.LogarIdFace(equipamentoID.IP, equipamentoID.Usuario, equipamentoID.Senha);

                    var regraDeAcesso = provider.ObterAccesRulesPessoa(_veiculo.Id);

                    // Uses the ids stored on the row by ListarHorarios or btnAdicionarHorario.
                    provider.DeletarAccessRuleTimeZonePorId(acesso.AcessRules, acesso.TimeZones, _veiculo.Id);

                    var acessosDePessoa = provider.ObterTimeZonesPorPessoa(_veiculo.Id);

                    // A null result is treated as no time zones left for the vehicle, so the rule,
                    // now without links, is deleted.
                    if (acessosDePessoa == null)
                    {
                        provider.DeletarAccessRules(acesso.AcessRules); 
                    }

                    _horariosEquipamentos.Remove(acesso);

                    // Rebinding refreshes the grid after the row is gone.
                    DataGridHorario.ItemsSource = null;
                    DataGridHorario.ItemsSource = _horariosEquipamentos;

                    System.Windows.MessageBox.Show("Horário removido com sucesso.",
                                                   "Sucesso",
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {

                System.Windows.MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message,
                                               "Erro",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Error);
            }
        }
    }

    /// <summary>
    /// Notifies subscribers on every close, whether or not anything was saved.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        OnVeiculoSalvo?.Invoke();
    }
    /// <summary>
    /// Returns true to cancel: No gives true, Yes gives false.
    /// </summary>
    private bool ValidaRemoverHorario(HorarioEquipamentoItem horario)
    {

      var confirmacao = System.Windows.MessageBox.Show($"Atenção: O horário: {horario.HorarioNome} será removido do veiculo: Deseja continuar ? ",
                                          "Confirmação",
                                           MessageBoxButton.YesNo,
                                           MessageBoxImage.Warning);
      
        return confirmacao == MessageBoxResult.No;
    }

    #endregion

    #region - METODOS AUXILIARICES -

    /// <summary>
    /// Reads a named value from a typed object, by public property through reflection, or from a
    /// dictionary-backed dynamic object. The typed property is tried first; a null object or an
    /// unknown name gives null.
    /// </summary>
    private object GetPropertyValue(object obj, string propertyName)
    {
        if (obj == null) return null;

        var prop = obj.GetType().GetProperty(propertyName);
        if (prop != null) return prop.GetValue(obj, null);

        // Verifica se é ExpandoObject
        if (obj is IDictionary<string, object> dictionary && dictionary.ContainsKey(propertyName))
            return dictionary[propertyName];

        return null;
    }
    #endregion

}
