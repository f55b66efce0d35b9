/*
 * Builds the report window: each tab (persons, visitors, deliveries, vehicles, companies,
 * reservations) queries its service on a fresh database session, renders the rows as fixed-width
 * text in a text box, and its export handler slices that same text at the same column offsets into
 * a semicolon CSV. The access tab instead logs in to a chosen reader over HTTP, downloads its
 * access logs as JSON, filters them by period, event and name or plate, and resolves user names
 * through the reader. _listaFinal and the two user caches are filled by the access report and read
 * by the access export, so the report must be generated before exporting.
 */
using MahApps.Metro.Controls;
using Microsoft.Win32;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Entities.DTO;
using BRAVITRA.Enums;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Infraestructure.Provider;
using BRAVITRA.Services;
using BRAVITRA.Services.Administracao;
using BRAVITRA.Services.Cadastro.Empresa;
using BRAVITRA.Services.Cadastro.Entrega;
using BRAVITRA.Services.Cadastro.Pessoa;
using BRAVITRA.Services.Cadastro.Veiculo;
using BRAVITRA.Services.Cadastro.Visitante;
using BRAVITRA.Services.Reserva;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Windows.Controls;
using System.IO;
using System.Windows;



namespace BRAVITRA.Views.Informacoes
{
    public partial class Relatorio : MetroWindow
    {
        /// <summary>
        /// Every log from the latest reader download, replaced whenever an access report
        /// deserialises a new response; filtering starts from it.
        /// </summary>
        private List<Access_Logs> _logsOriginais = new List<Access_Logs>();
        /// <summary>
        /// Logs that passed every filter of the latest access report. Both the on-screen text and
        /// BtnExportarExcelAcessos_Click iterate it, so it has to come from the same run that
        /// filled the user caches.
        /// </summary>
        private List<Access_Logs> _listaFinal = new List<Access_Logs>();
        /// <summary>
        /// Person-mode map from reader user_id to display name. It is rebuilt from scratch on each
        /// person report and read again by the CSV export.
        /// </summary>
        private Dictionary<long, string> _usuariosCache = new Dictionary<long, string>();
        /// <summary>
        /// Readers offered in cbEquipamento. The combo holds only their Descricao strings, so
        /// btnGerarRelatorioAcessos_Click maps the chosen text back to an entry here.
        /// </summary>
        private List<Equipamento> _equipamentos = new List<Equipamento>();
        public class AccessLog
        {
            public string name { get; set; }
            public string event_type { get; set; }
            public string date { get; set; }
            public string time { get; set; }
            public string device { get; set; }
        }
        /// <summary>
        /// Target for the reader's access-log JSON. System.Text.Json binds the key only when it is
        /// spelled exactly access_logs, because its default name matching is case-sensitive. A
        /// missing key leaves the list null, which both report builders turn into an empty list.
        /// </summary>
        public class AccessLogsResponse
        {
            public List<Access_Logs> access_logs { get; set; }
        }
        public Relatorio()
        {
            // InitializeComponent has to run first, because the three loaders below write into
            // XAML controls.
            InitializeComponent();

            // This provider carries the shared session from SessionContext and sends the login and
            // log-download requests. Per-user lookups use a separate provider made by LogarIdFace.
            _faceProvider = new IdFaceProvider(SessionContext.IdFaceSession);
            // Starts with the PORTARIA readers, the list that veiculoActive_Unchecked also loads
            // for person mode.
            PreencherComboEquipamentos(false);
            CarregarOperadores();
            CarregarAreas();
        }

        string urlDevice;
        /// <summary>
        /// Vehicle-mode map from reader user_id to (Nome, Contato). Contato holds the reader user's
        /// registration field, which is printed and filtered as the plate. It is cleared and
        /// refilled on each vehicle report and read by the CSV export.
        /// </summary>
        private Dictionary<long, (string Nome, string Contato)> _usuariosVeiculoCache = new Dictionary<long, (string, string)>();
        private List<Operador> _operadores;
        public List<Operador> Operadores
        {
            get { return _operadores; }
            set { _operadores = value; }
        }
        /// <summary>
        /// Token parsed from the last login response. When a later login answer lacks the word
        /// session, the previous token stays and is sent with load_objects.
        /// </summary>
        string session;
        private readonly IdFaceProvider _faceProvider;

        /// <summary>
        /// Creates a provider bound to one reader's address and credentials. The report builders
        /// use it only for per-user lookups, after the log list has been filtered and capped.
        /// </summary>
        private IdFaceProvider LogarIdFace(string url, string login, string password)
            => new IdFaceProvider(url, login, password);

        private static string MontarCorpoLogin(string login, string password)
            => JsonSerializer.Serialize(
                new { login = login ?? string.Empty, password = password ?? string.Empty },
                new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

        private void CarregarOperadores()
        {
            try
            {
                using (var session = Config.OpenSession())
                {
                    var operadorService = new OperadorService(session);
                    var listaOperadores = operadorService.ObterTodos().OrderBy(x => x.Nome).ToList();

                    // Remove operadores específicos do sistema
                    var admin = listaOperadores.Find(user => user.Nome == "ADMINISTRADOR");
                    // Find returns only the first match, so only one entry with each name is
                    // removed.
                    if (admin != null) listaOperadores.Remove(admin);

                    var operador = listaOperadores.Find(user => user.Nome == "OPERADOR");
                    if (operador != null) listaOperadores.Remove(operador);

                    // Adiciona a opção "TODOS" no início
                    Operador todos = new Operador { Id = 0, Nome = "TODOS" };
                    listaOperadores.Insert(0, todos);

                    // ✅ Adiciona na lista pública
                    Operadores = listaOperadores;

                    // ✅ Configura o combo
                    cbResponsavelEntrega.ItemsSource = Operadores;
                    cbResponsavelEntrega.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Longest span ValidarPeriodoRelatorio accepts, measured as end minus start. For example,
        /// 1 to 31 of one month is 30 days and passes, 1 Jan to 1 Feb is 31 and passes, and 1 Jan
        /// to 2 Feb is 32 and is refused.
        /// </summary>
        private const int MAX_DIAS_RELATORIO = 31;
        /// <summary>
        /// Most filtered access logs either access report will render. Above it the builder shows a
        /// warning and returns an empty string instead of the text.
        /// </summary>
        private const int MAX_REGISTROS_RELATORIO = 5000;

        // =========================
        // RELATÓRIO PESSOAS
        // =========================
        private void BtnExportarExcelPessoas_Click(object sender, RoutedEventArgs e)
        {
            ExportalExcelPessoa("Pessoas", txtRelatorioPessoas.Text, "Relatorio_Pessoas");
        }

        private void btnGerarRelatorioPessoas_Click(object sender, RoutedEventArgs e)
        {
            // Trims the filters and upper-cases name, RG and bloco. CPF and número are passed as
            // typed. The query asks PessoaService for at most limite rows. Because the box is
            // cleared first, a cancelled or failed run leaves it empty rather than showing the old
            // report.
            try
            {
                txtRelatorioPessoas.Clear();
                // Falls back to 1000 when the spinner's nullable value is empty, and the int cast
                // drops any fraction. Any value above 1000 needs an explicit Yes before the query
                // runs. The same pattern repeats in every query tab.
                var limite = (int)(txtQtdRegistrosPessoa.Value ?? 1000);

                if (limite > 1000)
                {
                    var confirm = MessageBox.Show(
                        $"Você solicitou {limite} registros. Isso pode demorar um pouco.\n\nDeseja continuar?",
                        "Atenção",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning);

                    if (confirm == MessageBoxResult.No)
                        return;
                }

                using (var session = Config.OpenSession())
                {
                    var service = new PessoaService(session);

                    var nome = txtNomePessoaRel.Text.Trim().ToUpper();
                    var cpf = txtCpfPessoa.Text.Trim();
                    var rg = txtRgPessoa.Text.Trim().ToUpper();
                    var bloco = txtBlocoPessoa.Text.Trim().ToUpper();
                    var numero = txtNumeroPessoa.Text.Trim();
                    // Status is the selected ComboBoxItem's label, or null when nothing is
                    // selected, and it goes unchanged to PessoaService.
                    var status = (cbStatusPessoa.SelectedItem as ComboBoxItem)?.Content.ToString();
                    var pessoas = service.ObterPessoas(nome, cpf, rg, bloco, numero, status, limite);

                    if (pessoas != null && pessoas.Any())
                    {
                        ExibirRelatorioPessoas(pessoas);
                    }
                    else
                    {
                        txtRelatorioPessoas.Text = "Nenhuma pessoa encontrada para os filtros selecionados.";
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao gerar relatório: {ex.Message}", "Erro",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExibirRelatorioPessoas(System.Collections.Generic.IEnumerable<BRAVITRA.Entities.Pessoa> pessoas)
        {
            // Writes one line per person sorted by Nome, with columns ID 8, Nome 40, Telefone 15,
            // E-mail 30, Bloco 8, Nº 6, Andar 8 and Status last. ExportalExcelPessoa reads those
            // same offsets back, so changing a width here means changing it there too. The title,
            // rule and total lines contain the words the exporter uses to skip them.
            var sb = new System.Collections.Generic.List<string>();

            sb.Add("RELATÓRIO DE PESSOAS");
            sb.Add("=".PadRight(130, '='));
            sb.Add($"Data/Hora Geração: {System.DateTime.Now:dd/MM/yyyy HH:mm:ss}");
            sb.Add("=".PadRight(130, '='));
            sb.Add("");
            sb.Add(
                "ID".PadRight(8) +
                "Nome".PadRight(40) +
                "Telefone".PadRight(15) +
                "E-mail".PadRight(30) +
                "Bloco".PadRight(8) +
                "Nº".PadRight(6) +
                "Andar".PadRight(8) +
                "Status"
            );
            sb.Add("-".PadRight(130, '-'));

            foreach (var p in pessoas.OrderBy(p => p.Nome))
            {
                var id = p.Id.ToString().PadRight(8);

                // Nome — sanitiza nulls e aplica truncamento antes do PadRight
                var nome = p.Nome ?? "";
                // A name over 37 characters keeps its first 34 plus "...", 37 in all, which leaves
                // at least three spaces before Telefone. For example, a 50-character name becomes
                // 34 + 3.
                if (nome.Length > 37) nome = nome.Substring(0, 34) + "...";
                var nomeFormatado = nome.PadRight(40);

                var telefone = (p.Telefone ?? "").PadRight(15);
                // Padding comes first, so only a phone longer than 15 characters is cut, to 12
                // plus "...", exactly 15, and the next column keeps its offset. The e-mail below
                // is cut the same way at 30 (27 + 3).
                if (telefone.Length > 15) telefone = telefone.Substring(0, 12) + "...";

                var email = (p.Email ?? "").PadRight(30);
                if (email.Length > 30) email = email.Substring(0, 27) + "...";

                // ID, Bloco, Número and Andar are padded but never cut, so a value wider than its
                // column pushes every later column to the right.
                var bloco = (p.Bloco ?? "").PadRight(8);
                var numero = (p.Numero ?? "").PadRight(6);
                var andar = (p.Andar?.ToString() ?? "").PadRight(8);
                var status = p.Ativo ? "Ativo" : "Inativo";

                var linha = $"{id}{nomeFormatado}{telefone}{email}{bloco}{numero}{andar}{status}";
                sb.Add(linha);
            }

            sb.Add("");
            sb.Add("=".PadRight(130, '='));
            sb.Add($"Total de registros: {pessoas.Count()}");

            txtRelatorioPessoas.Text = string.Join(
                System.Environment.NewLine,
                sb
            );
        }

        // =========================
        // RELATÓRIO VISITANTES
        // =========================
        private void ExibirRelatorioVisitantes(System.Collections.Generic.IEnumerable<BRAVITRA.Entities.Visitante> visitantes)
        {
            // Uses the same layout scheme as the persons report, with columns ID 10, Nome 35, CPF
            // 15, RG 15, Responsável 30, Telefone 15 and then Status, sorted by Nome.
            // ExportarParaExcelVisitantes reads these widths back.
            var sb = new System.Collections.Generic.List<string>();

            sb.Add("RELATÓRIO DE VISITANTES");
            sb.Add("=".PadRight(130, '='));
            sb.Add($"Data/Hora Geração: {System.DateTime.Now:dd/MM/yyyy HH:mm:ss}");
            sb.Add("=".PadRight(130, '='));
            sb.Add("");
            sb.Add(
                "ID".PadRight(10) +
                "Nome".PadRight(35) +
                "CPF".PadRight(15) +
                "RG".PadRight(15) +
                "Responsável".PadRight(30) +
                "Telefone".PadRight(15) +
                "Status"
            );
            sb.Add("-".PadRight(130, '-'));

            foreach (var v in visitantes.OrderBy(v => v.Nome))
            {
                var nome = v.Nome ?? "";
                // A name over 32 characters becomes 29 plus "...", 32 in all, inside the 35-wide
                // column.
                if (nome.Length > 32) nome = nome.Substring(0, 29) + "...";

                string responsavel;
                // Responsável shows the linked person when there is one, otherwise the visitor's
                // company, otherwise "---". A person name over 27 becomes 24 + "..." (27). A
                // company name over 20 keeps 20 characters and gains "..." (23). Both fit under
                // the 30-wide column.
                if (v.Responsavel != null)
                {
                    responsavel = v.Responsavel?.Nome ?? "---";
                    if (responsavel.Length > 27) responsavel = responsavel.Substring(0, 24) + "...";
                }
                else
                {
                    responsavel = v.Empresa?.Nome ?? "---";
                    if (responsavel.Length > 20) responsavel = responsavel.Substring(0, 20) + "...";
                }

                var id = v.Id.ToString().PadRight(10);
                var nomeFormatado = nome.PadRight(35);
                // CPF, RG and Telefone are padded but not shortened, so a longer value shifts
                // every later column.
                var cpf = (v.CPF ?? "").PadRight(15);
                var rg = (v.RG ?? "").PadRight(15);
                var responsavelFormatado = responsavel.PadRight(30);
                var telefone = (v.Telefone ?? "").PadRight(15);
                var status = v.Ativo ? "Ativo" : "Inativo";

                var linha = $"{id}{nomeFormatado}{cpf}{rg}{responsavelFormatado}{telefone}{status}";
                sb.Add(linha);
            }

            sb.Add("");
            sb.Add("=".PadRight(130, '='));
            sb.Add($"Total de registros: {visitantes.Count()}");

            txtRelatorioVisitantes.Text = string.Join(
                System.Environment.NewLine,
                sb
            );
        }


        // =========================
        // RELATÓRIO DE VISITANTES
        // =========================
        private void BtnExportarExcelVisitantes_Click(object sender, RoutedEventArgs e)
        {
            ExportarParaExcelVisitantes("Visitantes", txtRelatorioVisitantes.Text, "Relatorio_Visitantes");
        }

        private void btnGerarRelatorioVisitantes_Click(object sender, RoutedEventArgs e)
        {
            // Follows the same confirm-then-query flow as the persons tab, against
            // VisitanteService. Name and "authorised by" are upper-cased, and the document text is
            // trimmed only.
            try
            {
                txtRelatorioVisitantes.Clear();
                // The control is null-checked here, so a missing spinner also yields the default
                // of 1000.
                int limite = (int)(txtQtdRegistrosVisitante?.Value ?? 1000);

                if (limite > 1000)
                {
                    var confirm = MessageBox.Show(
                        $"Você solicitou {limite} registros. Isso pode demorar um pouco.\n\nDeseja continuar?",
                        "Atenção",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning);

                    if (confirm == MessageBoxResult.No)
                        return;
                }

                using (var session = Config.OpenSession())
                {
                    var service = new VisitanteService(session);

                    var nome = txtNomeVisitante.Text.Trim().ToUpper();
                    // One document box: it is looked up as a CPF first, then as an RG.
                    var cpf = txtDocVisitante.Text.Trim();
                    var rg = txtDocVisitante.Text.Trim();
                    var autorizado = txtAutorizadoPor.Text.Trim().ToUpper();
                    var status = (cbStatusVisita.SelectedItem as ComboBoxItem)?.Content.ToString();

                    var visitantes = service.ObterVisitantes(
                        nome,
                        cpf,
                        null,
                        status,
                        autorizado,
                        limite
                    );
                    // The RG retry runs only when the CPF query returns nothing. It keeps name,
                    // status, "authorised by" and limit unchanged, and its result replaces the
                    // empty one.
                    if (!visitantes.Any())
                        visitantes = service.ObterVisitantes(nome, null, rg, status, autorizado, limite);

                    if (visitantes != null && visitantes.Any())
                    {
                        ExibirRelatorioVisitantes(visitantes);
                    }
                    else
                    {
                        txtRelatorioVisitantes.Text = "Nenhum visitante encontrado para os filtros selecionados.";
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao gerar relatório: {ex.Message}", "Erro",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnExportarExcelEntregas_Click(object sender, RoutedEventArgs e)
        {
            ExportarParaExcelEntregas("Entregas", txtRelatorioEntregas.Text, "Relatorio_Entregas");
        }

        private void btnGerarRelatorioEntregas_Click(object sender, RoutedEventArgs e)
        {
            // Builds the delivery filter from the recipient and bloco (upper-cased), número, the
            // two date pickers (either may be null), the status label, the responsible operator
            // and the limit. The code argument is always null.
            try
            {
                txtRelatorioEntregas.Clear();
                var limite = (int)(txtQtdRegistrosEntrega.Value ?? 1000);

                if (limite > 1000)
                {
                    var confirm = MessageBox.Show(
                        $"Você solicitou {limite} registros. Isso pode demorar um pouco.\n\nDeseja continuar?",
                        "Atenção",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning);

                    if (confirm == MessageBoxResult.No)
                        return;
                }

                using (var session = Config.OpenSession())
                {
                    var service = new EntregaService(session);

                    // 🔥 Lógica do responsável
                    string responsavel = null; // por padrão: ignora
                    if (cbResponsavelEntrega.SelectedItem != null)
                    {
                        var operadorSelecionado = cbResponsavelEntrega.SelectedItem as Operador;
                        if (operadorSelecionado != null && operadorSelecionado.Nome != "TODOS")
                        {
                            responsavel = operadorSelecionado.Nome;
                        }
                    }

                    // 🔥 Aplica filtros
                    var entregas = service.ObterEntregas(
                        null, // Código removido desta tela
                        txtDestinatario.Text.Trim().ToUpper(),
                        dpInicioEntrega.SelectedDate,
                        dpFimEntrega.SelectedDate,
                        (cbStatusEntrega.SelectedItem as ComboBoxItem)?.Content.ToString(),
                        responsavel,
                        txtBlocoEntrega.Text.Trim().ToUpper(),
                        txtNumeroEntrega.Text.Trim(),
                        limite
                    );

                    if (entregas != null && entregas.Any())
                    {
                        ExibirRelatorioEntregas(entregas);
                    }
                    else
                    {
                        txtRelatorioEntregas.Text = "Nenhuma entrega encontrada para os filtros selecionados.";
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao gerar relatório: {ex.Message}", "Erro",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExibirRelatorioEntregas(IEnumerable<BRAVITRA.Entities.Entrega> entregas)
        {
            // Lists deliveries newest DataCadastro first, with columns Código 15, Destinatário 30,
            // Bloco 8, Nº 6, Andar 8, Responsável 25 and Data Entrega 20, then Status.
            // ExportarParaExcelEntregas reads these at offsets 0, 15, 45, 53, 59, 67, 92 and 112.
            // Bloco, Nº and Andar come from the recipient person and are blank when there is none.
            var sb = new List<string>();

            sb.Add("RELATÓRIO DE ENTREGAS");
            sb.Add("=".PadRight(140, '='));
            sb.Add($"Data/Hora Geração: {System.DateTime.Now:dd/MM/yyyy HH:mm:ss}");
            sb.Add("=".PadRight(140, '='));
            sb.Add("");
            sb.Add(
                "Código".PadRight(15) +
                "Destinatário".PadRight(30) +
                "Bloco".PadRight(8) +
                "Nº".PadRight(6) +
                "Andar".PadRight(8) +
                "Responsável".PadRight(25) +
                "Data Entrega".PadRight(20) +
                "Status"
            );
            sb.Add("-".PadRight(140, '-'));

            foreach (var e in entregas.OrderByDescending(e => e.DataCadastro))
            {
                // Campos com null-safety antes do PadRight
                var codigo = (e.Codigo ?? "").PadRight(15);
                // A code over 15 characters becomes 12 + "...". The responsável below is cut the
                // same way at 25 (22 + 3).
                if (codigo.Length > 15) codigo = codigo.Substring(0, 12) + "...";

                var destinatario = e.Pessoa?.Nome ?? "---";
                // Here truncation comes before padding. For example, a 40-character name becomes
                // 24 + "..." = 27 and is then padded to 30.
                if (destinatario.Length > 27) destinatario = destinatario.Substring(0, 24) + "...";
                destinatario = destinatario.PadRight(30);

                var bloco = (e.Pessoa?.Bloco ?? "").PadRight(8);
                var numero = (e.Pessoa?.Numero ?? "").PadRight(6);
                var andar = (e.Pessoa?.Andar?.ToString() ?? "").PadRight(8);
                
                var responsavel = (e.Responsavel ?? "---").PadRight(25);
                if (responsavel.Length > 25)
                    responsavel = responsavel.Substring(0, 22) + "...";

                // e.DataEntrega é DateTime? — precisa converter antes do PadRight
                var dataEntrega = (e.DataEntrega?.ToString("dd/MM/yyyy HH:mm") ?? "---").PadRight(20);
                
                // The status text depends only on MoradorRecebeu, independently of whether
                // DataEntrega is set.
                var status = e.MoradorRecebeu ? "Recebido" : "Não Recebido";

                var linha = $"{codigo}{destinatario}{bloco}{numero}{andar}{responsavel}{dataEntrega}{status}";
                sb.Add(linha);
            }

            sb.Add("");
            sb.Add("=".PadRight(140, '='));
            sb.Add($"Total de registros: {entregas.Count()}");

            txtRelatorioEntregas.Text = string.Join(Environment.NewLine, sb);
        }

        

        private string GerarRelatorioEquipamentos(string json, Equipamento equipamento)
        {
            // Turns the reader's access-log JSON into the person-mode report. The steps run in a
            // fixed order: period check, deserialise, date and event filters, size cap, one reader
            // lookup per distinct user_id, then the name filter. The name filter must come last
            // because names exist only after the lookups. An empty return means validation or the
            // cap stopped the run, and the caller puts that empty text in the box.
            StringBuilder sb = new StringBuilder();

            // ===== Período =====
            if (!ValidarPeriodoRelatorio(out var dataInicio, out var dataFim))
                return string.Empty;
            // IncludeFields lets public fields of Access_Logs, not just its properties, receive
            // values from the JSON.
            var jsonOptions = new JsonSerializerOptions { IncludeFields = true };
            var response = JsonSerializer.Deserialize<AccessLogsResponse>(json, jsonOptions);
            _logsOriginais = response?.access_logs ?? new List<Access_Logs>();

            // The comparisons use calendar dates only, so both ends are inclusive. For example,
            // with 01/03 to 05/03 a log at 05/03 23:59 is kept. The query stays lazy until the
            // ToList below.
            var filtrados = _logsOriginais
                .Where(l => l.Date.Date >= dataInicio && l.Date.Date <= dataFim);

            if (dpInicio.SelectedDate.HasValue)
                filtrados = filtrados.Where(l => l.Date.Date >= dpInicio.SelectedDate.Value.Date);

            if (dpFim.SelectedDate.HasValue)
                filtrados = filtrados.Where(l => l.Date.Date <= dpFim.SelectedDate.Value.Date);

            var eventoSelecionado = (cbEvento.SelectedItem as ComboBoxItem)?.Content?.ToString();
            if (!string.IsNullOrEmpty(eventoSelecionado) && eventoSelecionado != "Todos")
                filtrados = filtrados.Where(l => TraduzEvento(l.EventType) == eventoSelecionado);

            // ===== DTO =====
            _listaFinal = filtrados.ToList();
            // The cap is checked before any per-user lookup, so an oversized result costs no
            // reader requests.
            if (_listaFinal.Count > MAX_REGISTROS_RELATORIO)
            {
                MessageBox.Show(
                    $"A consulta retornou {_listaFinal.Count} registros.\n" +
                    $"O limite é {MAX_REGISTROS_RELATORIO}.\nRefine os filtros.",
                    "Muitos registros",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return string.Empty;
            }
            sb.AppendLine("RELATÓRIO DE ACESSOS - FACIAL");
            sb.AppendLine($"Data do relatório: {DateTime.Now:dd/MM/yyyy HH:mm}");
            sb.AppendLine(new string('-', 60));

            // An empty result still returns the title block with a message rather than an empty
            // string, so the box shows that the query ran.
            if (!_listaFinal.Any())
            {
                sb.AppendLine("Nenhum registro encontrado para os filtros informados.");
                return sb.ToString();
            }

            string deviceSemProtocolo = equipamento.IP.Replace("http://", "").Replace("https://", "");
            var idFace = LogarIdFace(deviceSemProtocolo, equipamento.Usuario, equipamento.Senha);

            // Cache de usuários
            _usuariosCache = new Dictionary<long, string>();
            // Each distinct positive user_id is looked up once. For example, 300 logs from 12
            // users cost 12 requests. A lookup that throws records an error text instead of
            // stopping the report, and a user the reader does not return is stored as "Não
            // identificado".
            var idsUnicos = _listaFinal.Where(l => l.user_id > 0).Select(l => l.user_id).Distinct();
            foreach (var user_id in idsUnicos)
            {
                try
                {
                    var usuario = idFace.ObterUsuario(user_id)?.users?.FirstOrDefault();
                    _usuariosCache[user_id] = usuario?.name ?? "Não identificado";
                }
                catch
                {
                    _usuariosCache[user_id] = "Erro ao consultar usuário";
                }
            }

            // Filtro por nome (depois de ter o nome no cache)
            var filtroNome = txtNomePessoa.Text?.Trim();
            // Upper-casing both sides makes "silva" match "SILVA". Whenever a name is typed, logs
            // without a positive user_id are dropped. The filtered list replaces _listaFinal, so
            // the export writes only what survives this step.
            if (!string.IsNullOrWhiteSpace(filtroNome))
            {
                string nomeBusca = filtroNome.ToUpper();
                _listaFinal = _listaFinal
                    .Where(l => l.user_id > 0
                                && _usuariosCache.ContainsKey(l.user_id)
                                && _usuariosCache[l.user_id].ToUpper().Contains(nomeBusca))
                    .ToList();
            }

            foreach (var log in _listaFinal)
            {
                string nomeUsuario;
                // Logs with a zero or negative user_id were never looked up, so they print "Não
                // identificado".
                if (log.user_id > 0 && _usuariosCache.TryGetValue(log.user_id, out var nome))
                    nomeUsuario = _usuariosCache[log.user_id];
                else
                    nomeUsuario = "Não identificado";

                // Each log becomes a block of six labelled lines followed by a 60-dash rule.
                sb.AppendLine($"ID do Evento: {log.id}");
                sb.AppendLine("Evento: " + TraduzEvento(log.EventType));
                sb.AppendLine($"Código da Pessoa: {log.user_id}");
                sb.AppendLine("Nome da Pessoa: " + nomeUsuario);
                sb.AppendLine($"Data/Hora: {log.Date:dd/MM/yyyy HH:mm:ss}");
                sb.AppendLine("Método: " + TraduzirMetodo(log));
                sb.AppendLine(new string('-', 60));
            }

            sb.AppendLine("Exemplo Sistemas Ltda");
            return sb.ToString();
        }

        private bool ValidarPeriodoRelatorio(out DateTime dataInicio, out DateTime dataFim)
        {
            // Returns the day range both access reports filter by. A start date is required, and
            // the end falls back to today when empty. It fails with a warning when the end
            // precedes the start or the span exceeds MAX_DIAS_RELATORIO; on failure the out values
            // carry no usable dates and the callers return an empty string.
            dataInicio = DateTime.MinValue;
            dataFim = DateTime.MinValue;

            if (!dpInicio.SelectedDate.HasValue)
            {
                MessageBox.Show(
                    "A data inicial é obrigatória para gerar o relatório.",
                    "Atenção",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return false;
            }

            dataInicio = dpInicio.SelectedDate.Value.Date;
            // Today is used when no end date is picked. For example, a start ten days back gives a
            // ten-day span, well inside the limit.
            dataFim = dpFim.SelectedDate?.Date ?? DateTime.Today;

            if (dataFim < dataInicio)
            {
                MessageBox.Show(
                    "A data final não pode ser menor que a data inicial.",
                    "Atenção",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return false;
            }

            if ((dataFim - dataInicio).TotalDays > MAX_DIAS_RELATORIO)
            {
                MessageBox.Show(
                    $"O período máximo permitido é de {MAX_DIAS_RELATORIO} dias.\nRefine o intervalo.",
                    "Período muito grande",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return false;
            }

            return true;
        }


        private static string TraduzirMetodo(Access_Logs log)
        {
            // A positive card_value labels the event "Cartão". Zero or a negative value is
            // labelled "Facial".
            return log.card_value > 0 ? "Cartão" : "Facial";
        }
        private void btnGerarRelatorioAcessos_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var equipamento = _equipamentos.FirstOrDefault(x => x.Descricao == cbEquipamento.SelectedItem?.ToString());
                // An empty selection, or a description not found among the loaded readers, stops
                // the report here before any request is sent.
                if (equipamento == null)
                {
                    MessageBox.Show("O leitor deve ser preenchido.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Only an explicit false selects person mode. True, and also a null IsChecked,
                // take the vehicle branch.
                bool pessoaMode = veiculoActive.IsChecked == false;
                if (pessoaMode)
                {
                    urlDevice = "http://" + equipamento.IP;
                    urlDevice += "/";
                    var responseLogin = _faceProvider.Send($"{urlDevice}login", MontarCorpoLogin(equipamento.Usuario, equipamento.Senha));
                    if (responseLogin.Contains("session"))
                    {
                        // The token is taken by position. For an answer like {"session":"abc"},
                        // splitting on double quotes gives {, session, :, abc and }, so index 3 is
                        // the token. The guard is a plain substring test on the whole response.
                        var split = responseLogin.Split('"');
                        session = split[3];
                    }

                    var jsonResponse = _faceProvider.Send($"{urlDevice}load_objects", "{\"object\":\"access_logs\"}", session);
                    txtRelatorioAcessos.Text = GerarRelatorioEquipamentos(jsonResponse, equipamento);
                }
                else
                {
                    urlDevice = urlDevice = "http://" + equipamento.IP;
                    urlDevice += "/";
                    var responseLogin = _faceProvider.Send($"{urlDevice}login", MontarCorpoLogin(equipamento.Usuario, equipamento.Senha));
                    if (responseLogin.Contains("session"))
                    {
                        var split = responseLogin.Split('"');
                        session = split[3];
                    }

                    var jsonResponse = _faceProvider.Send($"{urlDevice}load_objects", "{\"object\":\"access_logs\"}", session);
                    txtRelatorioAcessos.Text = GerarRelatorioVeiculos(jsonResponse, equipamento);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnExportarExcelAcessos_Click(object sender, RoutedEventArgs e)
        {
            // Writes the _listaFinal of the last access report as semicolon CSV, with date and
            // time in separate columns. Names come from the cache that matches the toggle's
            // current state, so the report should be generated and exported in the same mode. A
            // user missing from that cache is written as "Não identificado", with an empty plate
            // in vehicle mode.
            if (_listaFinal == null || !_listaFinal.Any())
            {
                MessageBox.Show("Nenhum dado para exportar.");
                return;
            }

            bool veiculoMode = veiculoActive.IsChecked == true;

            var sfd = new SaveFileDialog
            {
                Filter = "Arquivo Excel (*.csv)|*.csv",
                FileName = veiculoMode
                    ? $"Relatorio_Veiculos_{DateTime.Now:yyyyMMdd_HHmm}.csv"
                    : $"Relatorio_Pessoas_{DateTime.Now:yyyyMMdd_HHmm}.csv"
            };

            // Cancelling the dialog returns before anything is built or written.
            if (sfd.ShowDialog() != true)
                return;

            StringBuilder linhas = new StringBuilder();

            // ===== CABEÇALHO =====
            if (veiculoMode)
            {
                linhas.AppendLine("ID;Evento;Veículo;Placa;Data;Hora;Método");
            }
            else
            {
                linhas.AppendLine("ID;Evento;Nome;Data;Hora;Método");
            }

            foreach (var log in _listaFinal)
            {
                if (veiculoMode)
                {
                    string nomeVeiculo = "Não identificado";
                    string placaVeiculo = "";

                    if (log.user_id > 0 && _usuariosVeiculoCache.ContainsKey(log.user_id))
                    {
                        nomeVeiculo = _usuariosVeiculoCache[log.user_id].Item1;
                        placaVeiculo = _usuariosVeiculoCache[log.user_id].Item2;
                    }

                    linhas.AppendLine(
                        $"{log.id};{TraduzEvento(log.EventType)};{nomeVeiculo};{placaVeiculo};{log.Date:dd/MM/yyyy};{log.Date:HH:mm:ss};{TraduzirMetodo(log)}"
                    );
                }
                else
                {
                    string nomeUsuario = "Não identificado";

                    if (log.user_id > 0 && _usuariosCache.ContainsKey(log.user_id))
                    {
                        nomeUsuario = _usuariosCache[log.user_id];
                    }

                    linhas.AppendLine(
                        $"{log.id};{TraduzEvento(log.EventType)};{nomeUsuario};{log.Date:dd/MM/yyyy};{log.Date:HH:mm:ss};{TraduzirMetodo(log)}"
                    );
                }
            }

            // With Encoding.UTF8, WriteAllText writes a byte-order mark before the text. A file
            // already at the chosen path is overwritten.
            File.WriteAllText(sfd.FileName, linhas.ToString(), Encoding.UTF8);

            MessageBox.Show(
                "Arquivo exportado com sucesso!",
                "Exportação",
                MessageBoxButton.OK,
                MessageBoxImage.Information
            );
        }

        private void veiculoActive_Checked(object sender, RoutedEventArgs e)
        {
            // Switching to vehicle mode swaps the name box for the plate box, clears the
            // now-hidden name filter so it cannot narrow a later person report, and reloads the
            // reader list with ANTENA devices.
            txtNomePessoa.Visibility = Visibility.Hidden;
            txtPlaca.Visibility = Visibility.Visible;
            txtNomePessoa.Text = string.Empty;
            PreencherComboEquipamentos(true);
        }

        private void veiculoActive_Unchecked(object sender, RoutedEventArgs e)
        {
            // Going back to person mode restores the name box, clears the plate filter and reloads
            // the PORTARIA readers.
            txtNomePessoa.Visibility = Visibility.Visible;
            txtPlaca.Visibility = Visibility.Hidden;
            txtPlaca.Text = string.Empty;
            PreencherComboEquipamentos(false);
        }


        // =========================
        // EXPORTAÇÃO CSV
        // =========================
        private void ExportalExcelPessoa(string titulo, string conteudo, string nomeArquivoPadrao)
        {
            // Converts the on-screen persons text back into CSV instead of re-querying, so the
            // file holds exactly what was generated. Empty text means no report yet, and the
            // export is refused. Lines starting with = or -, or containing RELATÓRIO, Data/Hora or
            // Total de registros, are treated as decoration. The column-title line is recognised
            // by holding ID, Nome and Status together.
            try
            {
                if (string.IsNullOrWhiteSpace(conteudo))
                {
                    MessageBox.Show("Gere o relatório antes de exportar.", "Atenção",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = $"Exportar {titulo} para Excel",
                    Filter = "Arquivo CSV (*.csv)|*.csv",
                    DefaultExt = "csv",
                    FileName = $"{nomeArquivoPadrao}_{DateTime.Now:yyyyMMdd_HHmmss}.csv"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    // Splitting on Environment.NewLine matches how the report was joined.
                    // RemoveEmptyEntries drops the blank spacer lines.
                    var linhas = conteudo.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    var csv = new System.Text.StringBuilder();

                    csv.AppendLine("ID;Nome;Telefone;Email;Bloco;Número;Andar;Status");

                    foreach (var linha in linhas)
                    {
                        if (linha.StartsWith("=") || linha.StartsWith("-") ||
                            linha.Contains("RELATÓRIO") || linha.Contains("Data/Hora") ||
                            linha.Contains("Total de registros") || string.IsNullOrWhiteSpace(linha))
                            continue;

                        if (linha.Contains("ID") && linha.Contains("Nome") && linha.Contains("Status"))
                            continue;

                        try
                        {
                            // Each column is read only when the line reaches that column's end, so
                            // a short line yields blanks instead of throwing. The offsets follow
                            // ExibirRelatorioPessoas: ID 0–8, Nome 8–48, Telefone 48–63, E-mail
                            // 63–93, Bloco 93–101, Nº 101–107, Andar 107–115, and Status from 115
                            // on.
                            var id = linha.Length >= 8 ? linha.Substring(0, 8).Trim() : "";
                            var nome = linha.Length >= 48 ? linha.Substring(8, 40).Trim() : "";
                            var telefone = linha.Length >= 63 ? linha.Substring(48, 15).Trim() : "";
                            var email = linha.Length >= 93 ? linha.Substring(63, 30).Trim() : "";
                            var bloco = linha.Length >= 101 ? linha.Substring(93, 8).Trim() : "";
                            var numero = linha.Length >= 107 ? linha.Substring(101, 6).Trim() : "";
                            var andar = linha.Length >= 115 ? linha.Substring(107, 8).Trim() : "";
                            var status = linha.Length > 115 ? linha.Substring(115).Trim() : "";

                            // Doubling embedded quotes keeps each value inside its quoted field.
                            // Every field is wrapped in quotes and separated by semicolons.
                            nome = nome.Replace("\"", "\"\"");
                            email = email.Replace("\"", "\"\"");
                            telefone = telefone.Replace("\"", "\"\"");

                            csv.AppendLine($"\"{id}\";\"{nome}\";\"{telefone}\";\"{email}\";\"{bloco}\";\"{numero}\";\"{andar}\";\"{status}\"");
                        }
                        catch (Exception)
                        {
                            // Ignora linhas com problemas de parsing
                            continue;
                        }
                    }

                    System.IO.File.WriteAllText(saveFileDialog.FileName, csv.ToString(), System.Text.Encoding.UTF8);
                    MessageBox.Show(
                        $"Relatório exportado com sucesso!\n\n{saveFileDialog.FileName}",
                        "Exportação concluída",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao exportar relatório: {ex.Message}", "Erro",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExportarParaExcelVisitantes(string titulo, string conteudo, string nomeArquivoPadrao)
        {
            // Uses the same parse-the-text approach as the persons export, over the visitor
            // layout, with its own CSV header and the same line-skipping rules.
            try
            {
                if (string.IsNullOrWhiteSpace(conteudo))
                {
                    MessageBox.Show("Gere o relatório antes de exportar.", "Atenção",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = $"Exportar {titulo} para Excel",
                    Filter = "Arquivo CSV (*.csv)|*.csv",
                    DefaultExt = "csv",
                    FileName = $"{nomeArquivoPadrao}_{DateTime.Now:yyyyMMdd_HHmmss}.csv"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    var linhas = conteudo.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    var csv = new System.Text.StringBuilder();

                    csv.AppendLine("ID;Nome;CPF;RG;Responsável;Telefone;Status");

                    foreach (var linha in linhas)
                    {
                        if (linha.StartsWith("=") || linha.StartsWith("-") ||
                            linha.Contains("RELATÓRIO") || linha.Contains("Data/Hora") ||
                            linha.Contains("Total de registros") || string.IsNullOrWhiteSpace(linha))
                            continue;

                        if (linha.Contains("ID") && linha.Contains("Nome") && linha.Contains("Status"))
                            continue;

                        try
                        {
                            // Offsets 0/10/45/60/75/105/120 follow the 10/35/15/15/30/15 widths of
                            // ExibirRelatorioVisitantes.
                            var id = linha.Length >= 10 ? linha.Substring(0, 10).Trim() : "";
                            var nome = linha.Length >= 45 ? linha.Substring(10, 35).Trim() : "";
                            var cpf = linha.Length >= 60 ? linha.Substring(45, 15).Trim() : "";
                            var rg = linha.Length >= 75 ? linha.Substring(60, 15).Trim() : "";
                            var responsavel = linha.Length >= 105 ? linha.Substring(75, 30).Trim() : "";
                            var telefone = linha.Length >= 120 ? linha.Substring(105, 15).Trim() : "";
                            var status = linha.Length > 120 ? linha.Substring(120).Trim() : "";

                            nome = nome.Replace("\"", "\"\"");
                            responsavel = responsavel.Replace("\"", "\"\"");
                            telefone = telefone.Replace("\"", "\"\"");

                            csv.AppendLine($"\"{id}\";\"{nome}\";\"{cpf}\";\"{rg}\";\"{responsavel}\";\"{telefone}\";\"{status}\"");
                        }
                        catch (Exception)
                        {
                            // Ignora linhas com problemas de parsing
                            continue;
                        }
                    }

                    System.IO.File.WriteAllText(saveFileDialog.FileName, csv.ToString(), System.Text.Encoding.UTF8);
                    MessageBox.Show(
                        $"Relatório exportado com sucesso!\n\n{saveFileDialog.FileName}",
                        "Exportação concluída",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao exportar relatório: {ex.Message}", "Erro",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExportarParaExcelEntregas(string titulo, string conteudo, string nomeArquivoPadrao)
        {
            // Uses the same flow for the delivery text. Its column-title line is recognised by
            // Código, Destinatário and Status appearing together.
            try
            {
                if (string.IsNullOrWhiteSpace(conteudo))
                {
                    MessageBox.Show("Gere o relatório antes de exportar.", "Atenção",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = $"Exportar {titulo} para Excel",
                    Filter = "Arquivo CSV (*.csv)|*.csv",
                    DefaultExt = "csv",
                    FileName = $"{nomeArquivoPadrao}_{DateTime.Now:yyyyMMdd_HHmmss}.csv"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    var linhas = conteudo.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    var csv = new System.Text.StringBuilder();

                    csv.AppendLine("Código;Destinatário;Bloco;Nº;Andar;Responsável;Data Entrega;Status");

                    foreach (var linha in linhas)
                    {
                        if (linha.StartsWith("=") || linha.StartsWith("-") ||
                            linha.Contains("RELATÓRIO") || linha.Contains("Data/Hora") ||
                            linha.Contains("Total de registros") || string.IsNullOrWhiteSpace(linha))
                            continue;

                        if (linha.Contains("Código") && linha.Contains("Destinatário") && linha.Contains("Status"))
                            continue;

                        try
                        {
                            // The offsets follow ExibirRelatorioEntregas: Código 0–15,
                            // Destinatário 15–45, Bloco 45–53, Nº 53–59, Andar 59–67, Responsável
                            // 67–92, Data Entrega 92–112, and Status from 112 on.
                            var codigo = linha.Length >= 15 ? linha.Substring(0, 15).Trim() : "";
                            var destinatario = linha.Length >= 45 ? linha.Substring(15, 30).Trim() : "";
                            var bloco = linha.Length >= 53 ? linha.Substring(45, 8).Trim() : "";
                            var numero = linha.Length >= 59 ? linha.Substring(53, 6).Trim() : "";
                            var andar = linha.Length >= 67 ? linha.Substring(59, 8).Trim() : "";
                            var responsavel = linha.Length >= 92 ? linha.Substring(67, 25).Trim() : "";
                            var dataEntrega = linha.Length >= 112 ? linha.Substring(92, 20).Trim() : "";
                            var status = linha.Length > 112 ? linha.Substring(112).Trim() : "";

                            destinatario = destinatario.Replace("\"", "\"\"");
                            responsavel = responsavel.Replace("\"", "\"\"");

                            csv.AppendLine($"\"{codigo}\";\"{destinatario}\";\"{bloco}\";\"{numero}\";\"{andar}\";\"{responsavel}\";\"{dataEntrega}\";\"{status}\"");
                        }
                        catch (Exception)
                        {
                            // Ignora linhas com problemas de parsing
                            continue;
                        }
                    }

                    System.IO.File.WriteAllText(saveFileDialog.FileName, csv.ToString(), System.Text.Encoding.UTF8);
                    MessageBox.Show(
                        $"Relatório exportado com sucesso!\n\n{saveFileDialog.FileName}",
                        "Exportação concluída",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao exportar relatório: {ex.Message}", "Erro",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Vehicle counterpart of GerarRelatorioEquipamentos. It applies the period, event and plate
        /// filters, and it takes the plate from the reader user's registration field.
        /// </summary>
        private string GerarRelatorioVeiculos(string json, Equipamento equipamento)
        {
            StringBuilder sb = new StringBuilder();

            // ===== Período =====
            if (!ValidarPeriodoRelatorio(out var dataInicio, out var dataFim))
                return string.Empty;
            var jsonOptions = new JsonSerializerOptions { IncludeFields = true };
            var response = JsonSerializer.Deserialize<AccessLogsResponse>(json, jsonOptions);
            _logsOriginais = response?.access_logs ?? new List<Access_Logs>();

            // Only the validated period bounds apply here, computed by ValidarPeriodoRelatorio
            // from the two pickers.
            var filtrados = _logsOriginais
                .Where(l => l.Date.Date >= dataInicio && l.Date.Date <= dataFim);

            // The event filter applies as in the person report.
            var eventoSelecionado = (cbEvento.SelectedItem as ComboBoxItem)?.Content?.ToString();
            if (!string.IsNullOrEmpty(eventoSelecionado) && eventoSelecionado != "Todos")
                filtrados = filtrados.Where(l => TraduzEvento(l.EventType) == eventoSelecionado);

            _listaFinal = filtrados.ToList();
            if (_listaFinal.Count > MAX_REGISTROS_RELATORIO)
            {
                MessageBox.Show(
                    $"A consulta retornou {_listaFinal.Count} registros.\n" +
                    $"O limite é {MAX_REGISTROS_RELATORIO}.\nRefine o período ou filtros.",
                    "Relatório muito grande",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return string.Empty;
            }

            sb.AppendLine("RELATÓRIO DE ACESSOS - VEÍCULOS");
            sb.AppendLine($"Data do relatório: {DateTime.Now:dd/MM/yyyy HH:mm}");
            sb.AppendLine(new string('-', 60));

            // An empty filtered list returns just the title block and a message, without
            // contacting the reader for user data.
            if (!_listaFinal.Any())
            {
                sb.AppendLine("Nenhum registro encontrado para os filtros informados.");
                return sb.ToString();
            }

            // ====== EQUIPAMENTO / IDFACE ======
            string deviceSemProtocolo = equipamento.IP.Replace("http://", "").Replace("https://", "");
            var idFace = LogarIdFace(deviceSemProtocolo, equipamento.Usuario, equipamento.Senha);

            // ====== CACHE DE USUÁRIOS ======
            _usuariosVeiculoCache.Clear();

            // ToList fixes the distinct ids before the loop writes to the cache. Each lookup
            // stores the name and the registration field. A failure stores an error text with an
            // empty plate, so one bad lookup does not stop the report.
            foreach (var user_id in _listaFinal.Where(l => l.user_id > 0).Select(l => l.user_id).Distinct().ToList())
            {
                try
                {
                    var usuario = idFace.ObterUsuario(user_id)?.users?.FirstOrDefault();
                    _usuariosVeiculoCache[user_id] = (usuario?.name ?? "Não identificado",
                                                      usuario?.registration ?? string.Empty);
                }
                catch
                {
                    _usuariosVeiculoCache[user_id] = ("Erro ao consultar usuário", string.Empty);
                }
            }

            // ===== FILTRO PLACA =====
            var placaFiltro = txtPlaca.Text?.Trim();
            // The plate filter is a case-sensitive substring test on the cached registration, so
            // "abc" does not match "ABC1234". Logs without a cached user are dropped whenever a
            // plate is typed, and the narrowed list replaces _listaFinal for the export.
            if (!string.IsNullOrWhiteSpace(placaFiltro))
            {
                _listaFinal = _listaFinal
                    .Where(l => l.user_id > 0
                                && _usuariosVeiculoCache.ContainsKey(l.user_id)
                                && _usuariosVeiculoCache[l.user_id].Contato.Contains(placaFiltro))
                    .ToList();
            }
            foreach (var log in _listaFinal)
            {
                // Logs whose user_id is not in the cache, including zero or negative ids, print
                // "Não identificado" with an empty plate.
                var veiculo = _usuariosVeiculoCache.ContainsKey(log.user_id)
                    ? _usuariosVeiculoCache[log.user_id]
                    : (Nome: "Não identificado", Contato: string.Empty);

                sb.AppendLine($"ID do Evento: {log.id}");
                sb.AppendLine("Evento: " + TraduzEvento(log.EventType));
                sb.AppendLine("Veículo: " + veiculo.Nome);
                sb.AppendLine("Placa: " + veiculo.Contato);
                sb.AppendLine($"Data/Hora: {log.Date:dd/MM/yyyy HH:mm:ss}");
                sb.AppendLine("Método: " + TraduzirMetodo(log));
                sb.AppendLine(new string('-', 60));
            }

            sb.AppendLine("Exemplo Sistemas Ltda");
            return sb.ToString();
        }

        // =========================
        // RELATÓRIO VEÍCULOS
        // =========================
        private void btnGerarRelatorioVeiculos_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                txtRelatorioVeiculos.Clear();
                int limite = (int)(txtQtdRegistrosVeiculo.Value ?? 1000);

                if (limite > 1000)
                {
                    var confirm = MessageBox.Show(
                        $"Você solicitou {limite} registros. Isso pode demorar um pouco.\n\nDeseja continuar?",
                        "Atenção",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning);

                    if (confirm == MessageBoxResult.No)
                        return;
                }

                using (var session = Config.OpenSession())
                {
                    var service = new VeiculoService(session);

                    var placa = txtPlacaVeiculo.Text.Trim().ToUpper();
                    var proprietario = txtProprietarioVeiculo.Text.Trim().ToUpper();
                    var tipo = (cbTipoVeiculo.SelectedItem as ComboBoxItem)?.Content.ToString();
                    var veiculos = service.ObterVeiculos(placa, proprietario, tipo != "Todos" ? tipo : null, limite);

                    if (veiculos != null && veiculos.Any())
                    {
                        ExibirRelatorioVeiculos(veiculos);
                    }
                    else
                    {
                        txtRelatorioVeiculos.Text = "Nenhum veículo encontrado para os filtros selecionados.";
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao gerar relatório: {ex.Message}", "Erro",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnExportarExcelVeiculos_Click(object sender, RoutedEventArgs e)
        {
            // This export reads txtRelatorioVeiculos directly rather than taking the text as a
            // parameter. The column-title line is recognised by Placa, Marca and Tipo appearing
            // together.
            try
            {
                if (string.IsNullOrWhiteSpace(txtRelatorioVeiculos.Text))
                {
                    MessageBox.Show("Gere o relatório antes de exportar.", "Atenção",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = "Exportar Relatório de Veículos para Excel",
                    Filter = "Arquivo CSV (*.csv)|*.csv",
                    DefaultExt = "csv",
                    FileName = $"Relatorio_Veiculos_{DateTime.Now:yyyyMMdd_HHmmss}.csv"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    var linhas = txtRelatorioVeiculos.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    var csv = new System.Text.StringBuilder();

                    csv.AppendLine("Placa;Marca;Modelo;Cor;Proprietário;Tipo");

                    foreach (var linha in linhas)
                    {
                        if (linha.StartsWith("=") || linha.StartsWith("-") ||
                            linha.Contains("RELATÓRIO") || linha.Contains("Data/Hora") ||
                            linha.Contains("Total de registros") || string.IsNullOrWhiteSpace(linha))
                            continue;

                        if (linha.Contains("Placa") && linha.Contains("Marca") && linha.Contains("Tipo"))
                            continue;

                        try
                        {
                            // The offsets follow ExibirRelatorioVeiculos: Placa 0–10, Marca 10–25,
                            // Modelo 25–45, Cor 45–57, Proprietário 57–92, and Tipo from 92 on.
                            var placa = linha.Length >= 10 ? linha.Substring(0, 10).Trim() : "";
                            var marca = linha.Length >= 25 ? linha.Substring(10, 15).Trim() : "";
                            var modelo = linha.Length >= 45 ? linha.Substring(25, 20).Trim() : "";
                            var cor = linha.Length >= 57 ? linha.Substring(45, 12).Trim() : "";
                            var proprietario = linha.Length >= 92 ? linha.Substring(57, 35).Trim() : "";
                            var tipo = linha.Length > 92 ? linha.Substring(92).Trim() : "";

                            marca = marca.Replace("\"", "\"\"");
                            modelo = modelo.Replace("\"", "\"\"");
                            cor = cor.Replace("\"", "\"\"");
                            proprietario = proprietario.Replace("\"", "\"\"");

                            csv.AppendLine($"\"{placa}\";\"{marca}\";\"{modelo}\";\"{cor}\";\"{proprietario}\";\"{tipo}\"");
                        }
                        catch (Exception)
                        {
                            // Ignora linhas com problemas de parsing
                            continue;
                        }
                    }

                    System.IO.File.WriteAllText(saveFileDialog.FileName, csv.ToString(), System.Text.Encoding.UTF8);
                    MessageBox.Show(
                        $"Relatório exportado com sucesso!\n\n{saveFileDialog.FileName}",
                        "Exportação concluída",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao exportar relatório: {ex.Message}", "Erro",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExibirRelatorioVeiculos(IEnumerable<BRAVITRA.Entities.Veiculo> veiculos)
        {
            // Lists vehicles sorted by Placa. The owner is the linked person, else the linked
            // visitor, else "---", and Tipo names which of the two was found.
            var sb = new List<string>();

            sb.Add("RELATÓRIO DE VEÍCULOS");
            sb.Add("=".PadRight(130, '='));
            sb.Add($"Data/Hora Geração: {DateTime.Now:dd/MM/yyyy HH:mm:ss}");
            sb.Add("=".PadRight(130, '='));
            sb.Add("");
            sb.Add(
                "Placa".PadRight(10) +
                "Marca".PadRight(15) +
                "Modelo".PadRight(20) +
                "Cor".PadRight(12) +
                "Proprietário".PadRight(35) +
                "Tipo"
            );
            sb.Add("-".PadRight(130, '-'));

            foreach (var v in veiculos.OrderBy(v => v.Placa))
            {
                // Placa is padded but never cut, so a plate over 10 characters moves every later
                // column.
                var placa = (v.Placa ?? "").PadRight(10);

                var marca = (v.Marca ?? "").PadRight(15);
                // Marca, Modelo and Cor are cut only when longer than 15, 20 and 12, to 12, 17 and
                // 9 characters plus "...", which fills each column exactly.
                if (marca.Length > 15) marca = marca.Substring(0, 12) + "...";

                var modelo = (v.Modelo ?? "").PadRight(20);
                if (modelo.Length > 20) modelo = modelo.Substring(0, 17) + "...";

                var cor = (v.Cor ?? "").PadRight(12);
                if (cor.Length > 12) cor = cor.Substring(0, 9) + "...";

                var proprietario = v.Pessoa?.Nome ?? v.Visitante?.Nome ?? "---";
                // An owner name over 32 characters becomes 29 + "..." before it is padded to 35.
                if (proprietario.Length > 32) proprietario = proprietario.Substring(0, 29) + "...";
                proprietario = proprietario.PadRight(35);

                var tipo = v.Pessoa != null ? "Pessoa" : v.Visitante != null ? "Visitante" : "---";

                var linha = $"{placa}{marca}{modelo}{cor}{proprietario}{tipo}";
                sb.Add(linha);
            }

            sb.Add("");
            sb.Add("=".PadRight(130, '='));
            sb.Add($"Total de registros: {veiculos.Count()}");

            txtRelatorioVeiculos.Text = string.Join(Environment.NewLine, sb);
        }

        private void ExportarParaExcelEmpresas(string titulo, string conteudo, string nomeArquivoPadrao)
        {
            // Parses the companies text at offsets ID 0–8, Nome 8–43, CNPJ 43–63, Telefone 63–78,
            // Email 78–108, and Status from 108 on, matching ExibirRelatorioEmpresas. Only Nome
            // and Email get their quotes doubled.
            try
            {
                if (string.IsNullOrWhiteSpace(conteudo))
                {
                    MessageBox.Show("Gere o relatório antes de exportar.", "Atenção",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = $"Exportar {titulo} para Excel",
                    Filter = "Arquivo CSV (*.csv)|*.csv",
                    DefaultExt = "csv",
                    FileName = $"{nomeArquivoPadrao}_{DateTime.Now:yyyyMMdd_HHmmss}.csv"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    var linhas = conteudo.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    var csv = new System.Text.StringBuilder();

                    csv.AppendLine("ID;Nome;CNPJ;Telefone;Email;Status");

                    foreach (var linha in linhas)
                    {
                        if (linha.StartsWith("=") || linha.StartsWith("-") ||
                            linha.Contains("RELATÓRIO") || linha.Contains("Data/Hora") ||
                            linha.Contains("Total de registros") || string.IsNullOrWhiteSpace(linha))
                            continue;

                        if (linha.Contains("ID") && linha.Contains("Nome") && linha.Contains("Status"))
                            continue;

                        try
                        {
                            var id = linha.Length >= 8 ? linha.Substring(0, 8).Trim() : "";
                            var nome = linha.Length >= 43 ? linha.Substring(8, 35).Trim() : "";
                            var cnpj = linha.Length >= 63 ? linha.Substring(43, 20).Trim() : "";
                            var telefone = linha.Length >= 78 ? linha.Substring(63, 15).Trim() : "";
                            var email = linha.Length >= 108 ? linha.Substring(78, 30).Trim() : "";
                            var status = linha.Length > 108 ? linha.Substring(108).Trim() : "";

                            nome = nome.Replace("\"", "\"\"");
                            email = email.Replace("\"", "\"\"");

                            csv.AppendLine($"\"{id}\";\"{nome}\";\"{cnpj}\";\"{telefone}\";\"{email}\";\"{status}\"");
                        }
                        catch (Exception)
                        {
                            // Ignora linhas com problemas de parsing
                            continue;
                        }
                    }

                    System.IO.File.WriteAllText(saveFileDialog.FileName, csv.ToString(), System.Text.Encoding.UTF8);
                    MessageBox.Show(
                        $"Relatório exportado com sucesso!\n\n{saveFileDialog.FileName}",
                        "Exportação concluída",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao exportar relatório: {ex.Message}", "Erro",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // =========================
        // RELATÓRIO EMPRESAS
        // =========================
        private void BtnExportarExcelEmpresas_Click(object sender, RoutedEventArgs e)
        {
            ExportarParaExcelEmpresas("Empresas", txtRelatorioEmpresas.Text, "Relatorio_Empresas");
        }

        private void btnGerarRelatorioEmpresas_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                txtRelatorioEmpresas.Clear();
                int limite = (int)(txtQtdRegistrosEmpresa.Value ?? 1000);

                if (limite > 1000)
                {
                    var confirm = MessageBox.Show(
                        $"Você solicitou {limite} registros. Isso pode demorar um pouco.\n\nDeseja continuar?",
                        "Atenção",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning);

                    if (confirm == MessageBoxResult.No)
                        return;
                }

                using (var session = Config.OpenSession())
                {
                    var service = new EmpresaService(session);

                    var nome = txtNomeEmpresa.Text.Trim().ToUpper();
                    var cnpj = txtCnpjEmpresa.Text.Trim();
                    var telefone = txtTelefoneEmpresa.Text.Trim();
                    var email = txtEmailEmpresa.Text.Trim();
                    var status = (cbStatusEmpresa.SelectedItem as ComboBoxItem)?.Content.ToString();

                    var empresas = service.ObterEmpresas(
                        nome,
                        cnpj,
                        telefone,
                        email,
                        status != "Todos" ? status : null,
                        limite);

                    if (empresas != null && empresas.Any())
                    {
                        ExibirRelatorioEmpresas(empresas);
                    }
                    else
                    {
                        txtRelatorioEmpresas.Text = "Nenhuma empresa encontrada para os filtros selecionados.";
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao gerar relatório: {ex.Message}", "Erro",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExibirRelatorioEmpresas(IEnumerable<BRAVITRA.Entities.Empresa> empresas)
        {
            // Uses columns ID 8, Nome 35, CNPJ 20, Telefone 15 and Email 30, then Status, with
            // companies sorted by Nome.
            var sb = new List<string>();

            sb.Add("RELATÓRIO DE EMPRESAS");
            sb.Add("=".PadRight(130, '='));
            sb.Add($"Data/Hora Geração: {DateTime.Now:dd/MM/yyyy HH:mm:ss}");
            sb.Add("=".PadRight(130, '='));
            sb.Add("");
            sb.Add(
                "ID".PadRight(8) +
                "Nome".PadRight(35) +
                "CNPJ".PadRight(20) +
                "Telefone".PadRight(15) +
                "Email".PadRight(30) +
                "Status"
            );
            sb.Add("-".PadRight(130, '-'));

            foreach (var e in empresas.OrderBy(e => e.Nome))
            {
                var id = e.Id.ToString().PadRight(8);

                var nome = e.Nome ?? "";
                // Nome over 32 becomes 29 + "...". CNPJ over 20 and Email over 30 become 17 +
                // "..." and 27 + "...". Telefone is only padded.
                if (nome.Length > 32) nome = nome.Substring(0, 29) + "...";
                var nomeFormatado = nome.PadRight(35);

                var cnpj = (e.CNPJ ?? "").PadRight(20);
                if (cnpj.Length > 20) cnpj = cnpj.Substring(0, 17) + "...";

                var telefone = (e.Telefone ?? "").PadRight(15);
                var email = (e.Email ?? "").PadRight(30);
                if (email.Length > 30) email = email.Substring(0, 27) + "...";

                var status = e.Ativo ? "Ativo" : "Inativo";

                var linha = $"{id}{nomeFormatado}{cnpj}{telefone}{email}{status}";
                sb.Add(linha);
            }

            sb.Add("");
            sb.Add("=".PadRight(130, '='));
            sb.Add($"Total de registros: {empresas.Count()}");

            txtRelatorioEmpresas.Text = string.Join(Environment.NewLine, sb);
        }

        private void ExportarParaExcelReservas(string titulo, string conteudo, string nomeArquivoPadrao)
        {
            // Parses the reservations text at offsets ID 0–8, Área 8–33, Responsável 33–68, Data
            // 68–88, Quantidade 88–103, Status 103–113, and Pago from 113 on. Its title line is
            // recognised by ID, Área and Pago appearing together.
            try
            {
                if (string.IsNullOrWhiteSpace(conteudo))
                {
                    MessageBox.Show("Gere o relatório antes de exportar.", "Atenção",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = $"Exportar {titulo} para Excel",
                    Filter = "Arquivo CSV (*.csv)|*.csv",
                    DefaultExt = "csv",
                    FileName = $"{nomeArquivoPadrao}_{DateTime.Now:yyyyMMdd_HHmmss}.csv"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    var linhas = conteudo.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    var csv = new System.Text.StringBuilder();

                    csv.AppendLine("ID;Área;Responsável;Data Reserva;Quantidade;Status;Pago");

                    foreach (var linha in linhas)
                    {
                        if (linha.StartsWith("=") || linha.StartsWith("-") ||
                            linha.Contains("RELATÓRIO") || linha.Contains("Data/Hora") ||
                            linha.Contains("Total de registros") || string.IsNullOrWhiteSpace(linha))
                            continue;

                        if (linha.Contains("ID") && linha.Contains("Área") && linha.Contains("Pago"))
                            continue;

                        try
                        {
                            var id = linha.Length >= 8 ? linha.Substring(0, 8).Trim() : "";
                            var area = linha.Length >= 33 ? linha.Substring(8, 25).Trim() : "";
                            var responsavel = linha.Length >= 68 ? linha.Substring(33, 35).Trim() : "";
                            var data = linha.Length >= 88 ? linha.Substring(68, 20).Trim() : "";
                            var quantidade = linha.Length >= 103 ? linha.Substring(88, 15).Trim() : "";
                            var status = linha.Length >= 113 ? linha.Substring(103, 10).Trim() : "";
                            var pago = linha.Length > 113 ? linha.Substring(113).Trim() : "";

                            area = area.Replace("\"", "\"\"");
                            responsavel = responsavel.Replace("\"", "\"\"");

                            csv.AppendLine($"\"{id}\";\"{area}\";\"{responsavel}\";\"{data}\";\"{quantidade}\";\"{status}\";\"{pago}\"");
                        }
                        catch (Exception)
                        {
                            // Ignora linhas com problemas de parsing
                            continue;
                        }
                    }

                    System.IO.File.WriteAllText(saveFileDialog.FileName, csv.ToString(), System.Text.Encoding.UTF8);
                    MessageBox.Show(
                        $"Relatório exportado com sucesso!\n\n{saveFileDialog.FileName}",
                        "Exportação concluída",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao exportar relatório: {ex.Message}", "Erro",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // =========================
        // RELATÓRIO RESERVAS
        // =========================
        private void ExibirRelatorioReservas(IEnumerable<BRAVITRA.Entities.Reserva> reservas)
        {
            // Lists reservations newest DataReserva first. The responsible party is the linked
            // person, else the linked visitor, else "---".
            var sb = new List<string>();

            sb.Add("RELATÓRIO DE RESERVAS");
            sb.Add("=".PadRight(140, '='));
            sb.Add($"Data/Hora Geração: {DateTime.Now:dd/MM/yyyy HH:mm:ss}");
            sb.Add("=".PadRight(140, '='));
            sb.Add("");
            sb.Add(
                "ID".PadRight(8) +
                "Área".PadRight(25) +
                "Responsável".PadRight(35) +
                "Data Reserva".PadRight(20) +
                "Quantidade".PadRight(15) +
                "Status".PadRight(10) +
                "Pago"
            );
            sb.Add("-".PadRight(140, '-'));

            foreach (var r in reservas.OrderByDescending(r => r.DataReserva))
            {
                var id = r.Id.ToString().PadRight(8);

                var area = r.Area ?? "";
                // An Área over 25 characters becomes 22 + "...", filling the column exactly. A
                // responsável over 32 becomes 29 + "..." inside a 35-wide column.
                if (area.Length > 25) area = area.Substring(0, 22) + "...";
                area = area.PadRight(25);

                var responsavel = r.Pessoa?.Nome ?? r.Visitante?.Nome ?? "---";
                if (responsavel.Length > 32) responsavel = responsavel.Substring(0, 29) + "...";
                var responsavelFormatado = responsavel.PadRight(35);

                var data = r.DataReserva.ToString("dd/MM/yyyy HH:mm").PadRight(20);

                // Quantidade is text. Over 10 characters it becomes 7 + "...", and it is then
                // padded to 15.
                var quantidade = r.Quantidade ?? "";
                if (quantidade.Length > 10)
                    quantidade = quantidade.Substring(0, 7) + "...";
                quantidade = quantidade.PadRight(15);

                // Status is padded to 10 so that Pago always starts at offset 113, where the
                // export reads it.
                var status = (r.Ativo ? "Ativo" : "Inativo").PadRight(10);
                var pago = r.Pago ? "Sim" : "Não";

                var linha = $"{id}{area}{responsavelFormatado}{data}{quantidade}{status}{pago}";
                sb.Add(linha);
            }

            sb.Add("");
            sb.Add("=".PadRight(140, '='));
            sb.Add($"Total de registros: {reservas.Count()}");

            txtRelatorioReservas.Text = string.Join(Environment.NewLine, sb);
        }

        private void btnGerarRelatorioReservas_Click(object sender, RoutedEventArgs e)
        {
            // Collects area, responsible name (upper-cased), date range, status and paid filters,
            // and queries ReservaService with the same confirm-then-query flow as the other tabs.
            try
            {
                txtRelatorioReservas.Clear();
                int limite = (int)(txtQtdRegistrosReserva.Value ?? 1000);

                if (limite > 1000)
                {
                    var confirm = MessageBox.Show(
                        $"Você solicitou {limite} registros. Isso pode demorar um pouco.\n\nDeseja continuar?",
                        "Atenção",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning);

                    if (confirm == MessageBoxResult.No)
                        return;
                }

                using (var session = Config.OpenSession())
                {
                    var service = new ReservaService(session);

                    string area = null;
                    if (cbAreaReserva.SelectedItem != null)
                    {
                        var itemSelecionado = cbAreaReserva.SelectedItem;
                        // Usando Reflection porque o item é um tipo anônimo que expõe a propriedade Value
                        var valueProp = itemSelecionado.GetType().GetProperty("Value");
                        if (valueProp != null)
                        {
                            var valorFiltro = valueProp.GetValue(itemSelecionado)?.ToString();
                            if (!string.IsNullOrEmpty(valorFiltro))
                            {
                                area = valorFiltro;
                            }
                        }
                    }

                    var status = (cbStatusReserva.SelectedItem as ComboBoxItem)?.Content.ToString();
                    var pago = (cbPagoReserva.SelectedItem as ComboBoxItem)?.Content.ToString();

                    var reservas = service.ObterReservas(
                        area,
                        txtResponsavelReserva.Text.Trim().ToUpper(),
                        dpInicioReserva.SelectedDate,
                        dpFimReserva.SelectedDate,
                        status != "Todos" ? status : null,
                        pago != "Todos" ? (pago == "Sim" ? "Pago" : "Não Pago") : null,
                        limite
                    );

                    if (reservas != null && reservas.Any())
                    {
                        ExibirRelatorioReservas(reservas);
                    }
                    else
                    {
                        txtRelatorioReservas.Text = "Nenhuma reserva encontrada para os filtros selecionados.";
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao gerar relatório: {ex.Message}", "Erro",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnExportarExcelReservas_Click(object sender, RoutedEventArgs e)
        {
            ExportarParaExcelReservas("Reservas", txtRelatorioReservas.Text, "Relatorio_Reservas");
        }

        private void PreencherComboEquipamentos(bool tag = false)
        {
            // Loads active equipment whose Descricao starts with ANTENA when tag is true (vehicle
            // mode) or PORTARIA when it is false, ignoring case, and binds only the descriptions.
            // Two devices sharing a description both appear, but both resolve to the first match
            // in _equipamentos. On error, the previous list and combo stay as they were.
            using (var session = Config.OpenSession())
            {
                try
                {
                    var equipamentoService = new GestaoService<Equipamento>(session);
                    if (tag)
                    {
                        _equipamentos = equipamentoService.ObterTodos()
                            .Where(x => x.Ativo && x.Descricao.StartsWith("ANTENA", StringComparison.OrdinalIgnoreCase))
                            .ToList();
                        cbEquipamento.ItemsSource = _equipamentos.Select(x => x.Descricao);
                    }
                    else
                    {
                        _equipamentos = equipamentoService.ObterTodos()
                            .Where(x => x.Ativo && x.Descricao.StartsWith("PORTARIA", StringComparison.OrdinalIgnoreCase))
                            .ToList();
                        cbEquipamento.ItemsSource = _equipamentos.Select(x => x.Descricao);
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
        

        private void CarregarAreas()
        {
            try
            {
                var listaAreas = new List<object>();
                listaAreas.Add(new { Display = "TODOS", Value = "" });

                foreach (Reservas reserva in Enum.GetValues(typeof(Reservas)))
                {
                    string display = reserva.ToString();
                    if (reserva == default(Reservas)) continue;

                    switch (reserva)
                    {
                        case Reservas.ACADEMIA: display = "ACADEMIA"; break;
                        case Reservas.PLAYGROUND: display = "PLAYGROUND"; break;
                        case Reservas.BAR: display = "BAR"; break;
                        case Reservas.BRINQUEDOTECA: display = "BRINQUEDOTECA"; break;
                        case Reservas.CAMPOFUTEBOL: display = "CAMPO DE FUTEBOL"; break;
                        case Reservas.CHURRASQUEIRA: display = "CHURRASQUEIRA"; break;
                        case Reservas.COZINHA: display = "COZINHA"; break;
                        case Reservas.ESPACOPET: display = "ESPAÇO PET"; break;
                        case Reservas.ESTACIONAMENTO: display = "ESTACIONAMENTO"; break;
                        case Reservas.ESPAÇOGOURMET: display = "ESPAÇO GOURMET"; break;
                        case Reservas.PISCINAADULTO: display = "PISCINA ADULTO"; break;
                        case Reservas.PISCINAINFANTIL: display = "PISCINA INFANTIL"; break;
                        case Reservas.QUADRABASQUETE: display = "QUADRA DE BASQUETE"; break;
                        case Reservas.QUADRAFUTEBOL: display = "QUADRA DE FUTEBOL"; break;
                        case Reservas.QUADRATENIS: display = "QUADRA DE TÊNIS"; break;
                        case Reservas.QUADRAVOLEI: display = "QUADRA DE VÔLEI"; break;
                        case Reservas.SALAOFESTAS: display = "SALÃO DE FESTAS"; break;
                        case Reservas.SAUNA: display = "SAUNA"; break;
                        case Reservas.SALAESPACO: display = "SALA/ESPAÇO"; break;
                        case Reservas.SALACINEMA: display = "SALA DE CINEMA"; break;
                        case Reservas.SALAHOMEOFFICE: display = "SALA DE HOME OFFICE"; break;
                        case Reservas.SALAJOGOS: display = "SALA DE JOGOS"; break;
                        case Reservas.SALATERPIA: display = "SALA DE TERAPIA"; break;
                        case Reservas.SALATV: display = "SALA DE TV"; break;
                        case Reservas.OUTROS: display = "OUTROS"; break;
                    }

                    // The filter sends the label, which is the area as stored (its description).
                    listaAreas.Add(new { Display = display, Value = display });
                }

                // The combo shows Display and exposes Value. btnGerarRelatorioReservas_Click reads
                // that Value from the selected item.
                cbAreaReserva.ItemsSource = listaAreas;
                cbAreaReserva.DisplayMemberPath = "Display";
                cbAreaReserva.SelectedValuePath = "Value";
                cbAreaReserva.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao carregar áreas: " + ex.Message, "Erro",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private string TraduzEvento(EventTypes evento)
        {
            // Maps the three known event types to Portuguese labels and any other to its enum
            // name. These labels are both printed in the reports and CSV and compared with the
            // cbEvento text when filtering.
            switch (evento)
            {
                case EventTypes.Allow:
                    return "Acesso Liberado";
                case EventTypes.AccessDeny:
                    return "Acesso Negado";
                case EventTypes.NotIdentify:
                    return "Acesso não Identificado";
                default:
                    return evento.ToString();
            }
        }
    }
}
