/*
 * Shows a settings window whose hamburger menu opens one of four secondary windows: client
 * records, database settings, facial terminal, and system settings. Before any window opens, the
 * logged-in operator's rights are read from SessionContext, which LoginConfig fills in. Each kind
 * of window is tracked in its own static field. A click brings a tracked window to the front only
 * while it is visible; otherwise it creates and shows a new one. The window's Closed handler sets
 * the field back to null, so the next click builds a fresh window.
 */
using MahApps.Metro.Controls;
using System.Windows.Controls;
using System.Windows;
using System.Net.Http;
using System.Text.Json;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Views.Cadastro.Cliente;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Entities;
using NHibernate.Linq;
using BRAVITRA.Extensions;
using BRAVITRA.Services;
using BRAVITRA.Enums;
using Newtonsoft.Json;
using RestSharp;
using Method = RestSharp.Method;
using AForge.Video.DirectShow;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using BRAVITRA.Infraestructure.Provider;
using BRAVITRA.Services.Administracao;
using BRAVITRA.Views.Configuracao.BancoDeDados;
using BRAVITRA.Views.Configuracao.IdFace;
using BRAVITRA.Views.Configuracao.Sistema;
using NHibernate;

namespace BRAVITRA.Views.Configuracao
{
    public partial class Configuracoes : MetroWindow
    {
        /// <summary>
        /// These fields are static, so every Configuracoes instance shares them. Each one is null
        /// whenever no window of that kind is open.
        /// </summary>
        private static Clientes _clienteWindowInstance;
        private static ConfiguracoesBD _configuracaoBDWindowInstance;
        private static IdFace.IdFace _idFaceWindowInstance;
        private static SistemaConfig _sistemaWindowInstance;
        public Configuracoes()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only an operator flagged as special admin or admin, or one whose name is exactly
        /// "ADMINISTRADOR" or "OPERADOR", gets past this check. The names are compared by
        /// case-sensitive string equality. Anyone else sees a warning and no window opens.
        /// </summary>
        private void HamburgerMenuControl_OnItemClick(object sender, ItemClickEventArgs e)
        {
            if(!SessionContext.OperadorAdmEspecial && !SessionContext.OperadorAdm 
                && SessionContext.OperadorNome != "ADMINISTRADOR" 
                && SessionContext.OperadorNome != "OPERADOR")
            {
                MessageBox.Show($"Operador não possui permissão.", "Sem Permissão", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The menu item is matched by its Label text, which must equal the literal exactly. A
            // label matching none of the four branches does nothing.
            if (e.ClickedItem is HamburgerMenuIconItem item)
            {
                if (item.Label == "Cliente")
                {
                    // A window that still exists but is hidden fails the IsVisible test and is
                    // replaced by a new instance rather than shown again.
                    if (_clienteWindowInstance == null || !_clienteWindowInstance.IsVisible)
                    {
                        _clienteWindowInstance = new Clientes();

                        // Clearing the field here ties its lifetime to the window. Without this, a
                        // closed window would stay referenced and the next click would skip
                        // creating a new one.
                        _clienteWindowInstance.Closed += (s, args) =>
                        {
                            _clienteWindowInstance = null;
                        };

                        _clienteWindowInstance.Show();
                    }
                    else
                    {
                        // The window is already visible, so it is only brought to the foreground.
                        _clienteWindowInstance.Activate();
                    }
                }

                // This uses the same single-instance pattern as the client window, applied to the
                // database settings window.
                if (item.Label == "Banco de Dados")
                {
                    if (_configuracaoBDWindowInstance == null || !_configuracaoBDWindowInstance.IsVisible)
                    {
                        _configuracaoBDWindowInstance = new ConfiguracoesBD();

                        _configuracaoBDWindowInstance.Closed += (s, args) =>
                        {
                            _configuracaoBDWindowInstance = null;
                        };

                        _configuracaoBDWindowInstance.Show();
                    }
                    else
                    {
                        _configuracaoBDWindowInstance.Activate();
                    }
                }

                // The same pattern applies to the facial terminal window, reached through its
                // namespace-qualified type name.
                if (item.Label == "Id Face")
                {
                    if (_idFaceWindowInstance == null || !_idFaceWindowInstance.IsVisible)
                    {
                        _idFaceWindowInstance = new IdFace.IdFace();

                        _idFaceWindowInstance.Closed += (s, args) =>
                        {
                            _idFaceWindowInstance = null;
                        };

                        _idFaceWindowInstance.Show();
                    }
                    else
                    {
                        _idFaceWindowInstance.Activate();
                    }
                }

                // The same pattern applies to the system settings window, where facial terminals
                // are registered.
                if (item.Label == "Sistema")
                {
                    if (_sistemaWindowInstance == null || !_sistemaWindowInstance.IsVisible)
                    {
                        _sistemaWindowInstance = new SistemaConfig();

                        _sistemaWindowInstance.Closed += (s, args) =>
                        {
                            _sistemaWindowInstance = null;
                        };

                        _sistemaWindowInstance.Show();
                    }
                    else
                    {
                        _sistemaWindowInstance.Activate();
                    }
                }
            }
        }
    }
}
