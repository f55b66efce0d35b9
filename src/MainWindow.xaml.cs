/*
 * Runs the application's main window. On construction it loads an optional client logo, shows
 * which operator is logged in and disables the Entregas, Reservas and Veiculos menu entries
 * according to SessionContext.Toogle. Menu clicks are routed by item label to one of twelve child
 * windows. Each child window is kept in its own static field, so a repeat click brings the open
 * window to the front instead of creating another. The Configurações entry is also gated by the
 * operator rights held in SessionContext. Closing this window asks for confirmation and then shuts
 * down the whole application.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Views.Administracao;
using BRAVITRA.Views.Cadastro.Departamento;
using BRAVITRA.Views.Cadastro.Empresa;
using BRAVITRA.Views.Cadastro.Entrega;
using BRAVITRA.Views.Cadastro.Horario;
using BRAVITRA.Views.Cadastro.Pessoa;
using BRAVITRA.Views.Cadastro.Veiculo;
using BRAVITRA.Views.Cadastro.Visitante;
using BRAVITRA.Views.Configuracao;
using BRAVITRA.Views.Informacoes;
using BRAVITRA.Views.Reserva;
using BRAVITRA.Views.Sobre;
using BRAVITRA.Extensions;
using System;
using System.Windows;
using System.Configuration;
using System.IO;
using System.Windows.Media.Imaging;

namespace BRAVITRA
{
    /// <summary>
    /// Lógica interna para MainWindow.xam
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
		/// <summary>
		/// One static slot per child window type. Because the slots are static, every MainWindow
		/// instance shares them. Each slot holds the currently open window of its type or null, and
		/// that window's Closed handler resets it to null so the next menu click builds a fresh
		/// one.
		/// </summary>
		private static Departamentos _departamentoWindowInstance;
		private static Empresas _empresasWindowInstance;
        private static Entregas _entregasWindowInstance;
		private static Pessoas _pessoasWindowInstance;
        private static Reservas _reservasWindowInstance;
		private static Operador _operadorWindowInstance;
        private static Veiculos _veiculosWindowInstance;
        private static Visitantes _visitantesWindowInstance;
        private static Configuracoes _configuracoesWindowInstance;
        private static SobreSistema _sobreWindowInstance;
        private static Horarios _horariosWindowInstance;
        private static Relatorio _relatorioWindowInstance;
        /// <summary>
        /// Handed to the Operador window's constructor when that window is opened from the menu.
        /// </summary>
        private Entities.Operador _operador;

        /// <summary>
        /// The logo, the operator label and the menu flags all touch controls created by
        /// InitializeComponent, so these steps must run after it.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Runs before the operator label is set; without a usable logo the window still opens
            // normally, with an empty image.
            AbrirClienteLogo();

            // The two fixed operator names are shown as they are. Any other operator is identified
            // by SessionContext.Cpf, not by name.
            if (SessionContext.OperadorNome == "ADMINISTRADOR")
            {
                OperadorLogado.Text = $"Operador logado: ADMINISTRADOR";
            }
            else if (SessionContext.OperadorNome == "OPERADOR")
            {
                OperadorLogado.Text = $"Operador logado: OPERADOR";
            }
            else
            {
                OperadorLogado.Text = $"Operador logado: {SessionContext.Cpf}";
            }

            HabilitarDesabilitarTelas();

        }

        /// <summary>
        /// This method only disables entries and never turns one back on, so an entry not switched
        /// off here keeps the enabled state given in the XAML. A flag must compare equal to false
        /// to disable its entry.
        /// </summary>
        private void HabilitarDesabilitarTelas()
        {
            var toggle = SessionContext.Toogle;

            if (toggle != null)
            {
                if (toggle.Entregas == false)
                {
                    entregas.IsEnabled = false;
                }

                if (toggle.Reservas == false)
                {
                    reservas.IsEnabled = false;
                }

                if (toggle.Veiculos == false)
                {
                    veiculos.IsEnabled = false;
                }
            }
            else
            {
                // With no flag object loaded, all three flagged entries are disabled rather than
                // left available.
                entregas.IsEnabled = false;
                reservas.IsEnabled = false;
                veiculos.IsEnabled = false;

            }
        }
        /// <summary>
        /// Loads the client logo from the LogoPath app setting. A missing setting, an empty setting
        /// or a nonexistent file leaves the image empty without raising an error. A relative path is
        /// taken from the current folder, as File.Exists takes it.
        /// </summary>
        private void AbrirClienteLogo()
        {
            // AppSettings returns null for a missing key, which the IsNullOrEmpty check treats the
            // same as an empty value.
            var caminho = ConfigurationManager.AppSettings["LogoPath"];
            if (!string.IsNullOrEmpty(caminho) && File.Exists(caminho))
            {
                // Path.GetFullPath turns a relative setting such as logo.png into an absolute path
                // under the current folder. The Uri is built with UriKind.Absolute and would throw
                // on a relative string.
                var bitmap = new BitmapImage(new Uri(Path.GetFullPath(caminho), UriKind.Absolute));
                ClienteLogo.Source = bitmap;
            }
           
        }

        /// <summary>
        /// Dispatch depends on the exact Label text of each menu item, accents included, so
        /// renaming a label in the XAML stops its window from opening without any error. Clicks on
        /// items that are not HamburgerMenuIconItem are ignored.
        /// </summary>
        private void HamburgerMenuControl_OnItemClick(object sender, ItemClickEventArgs e)
        {
            if (e.ClickedItem is HamburgerMenuIconItem item)
            {
                if (item.Label == "Operadores")
                {
                    // The IsVisible test also covers a window that still exists but is hidden: a
                    // new instance replaces it in the slot instead of reactivating it. The same
                    // open-or-activate pattern repeats for every label below.
                    if (_operadorWindowInstance == null || !_operadorWindowInstance.IsVisible)
                    {
                        _operadorWindowInstance = new Operador(_operador);
                        // Clearing the slot on Closed releases the closed window, so the static
                        // field does not keep a reference to it once it is gone.
                        _operadorWindowInstance.Closed += (s, args) => { _operadorWindowInstance = null; };
                        _operadorWindowInstance.Show();
                    }
                    else
                    {
                        // Activate brings the existing window to the foreground instead of opening
                        // a duplicate.
                        _operadorWindowInstance.Activate();
                    }
                }
                // Labels are tested with separate if statements rather than else if. Since every
                // label is different, at most one branch matches per click.
                if (item.Label == "Pessoas")
                {
                    if (_pessoasWindowInstance == null || !_pessoasWindowInstance.IsVisible)
                    {
                        _pessoasWindowInstance = new Pessoas();
                        _pessoasWindowInstance.Closed += (s, args) => { _pessoasWindowInstance = null; };
                        _pessoasWindowInstance.Show();
                    }
                    else
                    {
                        _pessoasWindowInstance.Activate();
                    }
                }
                if (item.Label == "Visitantes")
                {
                    if (_visitantesWindowInstance == null || !_visitantesWindowInstance.IsVisible)
                    {
                        _visitantesWindowInstance = new Visitantes();
                        _visitantesWindowInstance.Closed += (s, args) => { _visitantesWindowInstance = null; };
                        _visitantesWindowInstance.Show();
                    }
                    else
                    {
                        _visitantesWindowInstance.Activate();
                    }
                }
                if (item.Label == "Empresas")
                {
                    if (_empresasWindowInstance == null || !_empresasWindowInstance.IsVisible)
                    {
                        _empresasWindowInstance = new Empresas();
                        _empresasWindowInstance.Closed += (s, args) => { _empresasWindowInstance = null; };
                        _empresasWindowInstance.Show();
                    }
                    else
                    {
                        _empresasWindowInstance.Activate();
                    }
                }
                if (item.Label == "Veiculos")
                {
                    if (_veiculosWindowInstance == null || !_veiculosWindowInstance.IsVisible)
                    {
                        _veiculosWindowInstance = new Veiculos();
                        _veiculosWindowInstance.Closed += (s, args) => { _veiculosWindowInstance = null; };
                        _veiculosWindowInstance.Show();
                    }
                    else
                    {
                        _veiculosWindowInstance.Activate();
                    }
                }
                if (item.Label == "Entregas")
                {
                    if (_entregasWindowInstance == null || !_entregasWindowInstance.IsVisible)
                    {
                        _entregasWindowInstance = new Entregas();
                        _entregasWindowInstance.Closed += (s, args) => { _entregasWindowInstance = null; };
                        _entregasWindowInstance.Show();
                    }
                    else
                    {
                        _entregasWindowInstance.Activate();
                    }
                }
                if (item.Label == "Departamentos")
                {
                    if (_departamentoWindowInstance == null || !_departamentoWindowInstance.IsVisible)
                    {
                        _departamentoWindowInstance = new Departamentos();
                        _departamentoWindowInstance.Closed += (s, args) => { _departamentoWindowInstance = null; };
                        _departamentoWindowInstance.Show();
                    }
                    else
                    {
                        _departamentoWindowInstance.Activate();
                    }
                }

                if (item.Label == "Reservas")
                {
                    if (_reservasWindowInstance == null || !_reservasWindowInstance.IsVisible)
                    {
                        _reservasWindowInstance = new Reservas();
                        _reservasWindowInstance.Closed += (s, args) => { _reservasWindowInstance = null; };
                        _reservasWindowInstance.Show();
                    }
                    else
                    {
                        _reservasWindowInstance.Activate();
                    }
                }

                if (item.Label == "Relatorios")
                {
                    if (_relatorioWindowInstance == null || !_relatorioWindowInstance.IsVisible)
                    {
                        _relatorioWindowInstance = new Relatorio();
                        _relatorioWindowInstance.Closed += (s, args) => { _relatorioWindowInstance = null; };
                        _relatorioWindowInstance.Show();
                    }
                    else
                    {
                        _relatorioWindowInstance.Activate();
                    }
                }

                if (item.Label == "Horários")
                {
                    if (_horariosWindowInstance == null || !_horariosWindowInstance.IsVisible)
                    {
                        _horariosWindowInstance = new Horarios();
                        _horariosWindowInstance.Closed += (s, args) => { _horariosWindowInstance = null; };
                        _horariosWindowInstance.Show();
                    }
                    else
                    {
                        _horariosWindowInstance.Activate();
                    }
                }
                if (item.Label == "Configurações")
                {
                    // Access is granted if any one of four conditions holds: OperadorAdmEspecial,
                    // OperadorAdm, or an operator named ADMINISTRADOR or OPERADOR. The warning
                    // appears only when all four fail.
                    if (!SessionContext.OperadorAdmEspecial && !SessionContext.OperadorAdm && SessionContext.OperadorNome != "ADMINISTRADOR"
                    && SessionContext.OperadorNome != "OPERADOR")
                    {
                        MessageBox.Show($"Operador não possui permissão.", "Sem Permissão", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // The return leaves the whole handler. This skips only the Sobre test,
                        // which could not match Configurações anyway.
                        return;
                    }
                    // Reached only after the permission check passes, so a refused operator never
                    // gets a Configurações window, not even an existing one activated.
                    if (_configuracoesWindowInstance == null || !_configuracoesWindowInstance.IsVisible)
                    {
                        _configuracoesWindowInstance = new Configuracoes();
                        _configuracoesWindowInstance.Closed += (s, args) => { _configuracoesWindowInstance = null; };
                        _configuracoesWindowInstance.Show();
                    }
                    else
                    {
                        _configuracoesWindowInstance.Activate();
                    }
                }
                if (item.Label == "Sobre")
                {
                    if (_sobreWindowInstance == null || !_sobreWindowInstance.IsVisible)
                    {
                        _sobreWindowInstance = new SobreSistema();
                        _sobreWindowInstance.Closed += (s, args) => { _sobreWindowInstance = null; };
                        _sobreWindowInstance.Show();
                    }
                    else
                    {
                        _sobreWindowInstance.Activate();
                    }
                }
            }
        }

        /// <summary>
        /// Answering No keeps the window open.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Raised for every close request on the main window, whether it comes from the title
            // bar, the keyboard or code, so each one passes through this question.
            MessageBoxResult result = MessageBox.Show("Deseja encerrar o sistema?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
            {
                e.Cancel = true;
                return;
            }

            // Yes ends the whole application, not just this window, so any child window still open
            // goes down with it.
            Application.Current.Shutdown();

        }

    }

    
}
