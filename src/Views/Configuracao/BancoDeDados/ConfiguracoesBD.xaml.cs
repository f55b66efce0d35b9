// Ignore Spelling: Id Usuario

using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Infraestructure.Provider;
using BRAVITRA.Services;
using BRAVITRA.Services.Cadastro.Cliente;
using BRAVITRA.Services.Cadastro.Pessoa;
using BRAVITRA.Services.Cadastro.Visitante;
using BRAVITRA.Services.Configuracao;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BRAVITRA.Views.Configuracao.BancoDeDados
{
  public partial class ConfiguracoesBD : MetroWindow
  {
    /// <summary>
    /// Filled by ListarPessoas; it stays null until btnListarRegistros_Click has run, and
    /// btnCarga_Click reads it.
    /// </summary>
    private List<Pessoa> _pessoas;
    /// <summary>
    /// Holds only visitors that have a Responsavel, as filtered in ListarVisitantes.
    /// </summary>
    private List<Visitante> _visitantes;
    /// <summary>
    /// The screen-settings record loaded for the client, or null when none exists.
    /// btnSalvarToggle_Click uses it to choose between editing and inserting.
    /// </summary>
    private Toogle _toogle;
    /// <summary>
    /// Id of the first client found by ListarCliente. That method always returns a value, and 0
    /// means no client was found or the query failed.
    /// </summary>
    private long? _clienteId;
    /// <summary>
    /// Set only by CbEquipamento_SelectionChanged, and btnCarga_Click refuses to run while it is
    /// null.
    /// </summary>
    private Equipamento _equipamento;
    public ConfiguracoesBD()
    {
      InitializeComponent();
      // The screen-toggle panel starts hidden and is shown only when the session's operator has
      // the special admin flag.
      telas.Visibility = Visibility.Hidden;
      if (SessionContext.OperadorAdmEspecial)
      {
        telas.Visibility = Visibility.Visible;
      }

      // The client id must be loaded before ListarToogle, because that method looks up toggles by
      // _clienteId.
      _clienteId = ListarCliente();
      ListarToogle();
      ListarComboEquipamentos();
    }

    private void ListarComboEquipamentos()
    {
      using (ISession session = Config.OpenSession())
      {
        try
        {
          var service = new GestaoService<Equipamento>(session);
          // Only active equipment is offered in the combo box, and each entry shows its Descricao.
          var equipamentos = service.ObterTodos().Where(x => x.Ativo).ToList();

          cbEquipamento.ItemsSource = equipamentos;
          cbEquipamento.DisplayMemberPath = "Descricao";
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
    private void ListarToogle()
    {
      using (ISession session = Config.OpenSession())
      {
        try
        {
          // The value 0 comes from ListarCliente when there is no client. In that case no toggle
          // lookup runs and the switches keep their XAML defaults.
          if (_clienteId == 0)
          {
            _toogle = null;
            return;
          }

          var service = new ToogleService(session);
          var toogle = service.ObterTooglePorCliente((long)_clienteId);
          if (toogle == null)
          {
            MessageBox.Show("Não existe configuração de telas para o cliente.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            _toogle = null;
            return;
          }

          // The loaded record is kept so that a later save edits this row instead of creating
          // another one.
          _toogle = toogle;
          txtclienteId.Text = toogle.ClienteId.ToString();
          toogleEntregas.IsChecked = toogle.Entregas;
          toogleReservas.IsChecked = toogle.Reservas;
          toogleVeiculos.IsChecked = toogle.Veiculos;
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

    private void btnSalvar_Click(object sender, RoutedEventArgs e)
    {
      using (ISession session = Config.OpenSession())
      {
        try
        {
          var service = new SmtpService(session);

          SMTP email = new SMTP();

          // When the Id field is empty, the lookup is made with id 0. The insert branch runs
          // whenever this lookup returns null.
          SMTP smtpExistente = service.GetById(!string.IsNullOrEmpty(txtId.Text) ? long.Parse(txtId.Text) : 0);
          if (smtpExistente == null)
          {
            var dados = service.ObterTodos();

            // Only one SMTP row is allowed. An insert is refused when any row already exists, so
            // the user must press Listar first to load its Id and edit it.
            if (dados != null && dados.Count > 0)
            {
              MessageBox.Show("Já existe configuração deSMTP cadastrado na base de dados.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
              return;
            }

            email.Password = txtPassword.Password;
            email.Host = txtHost.Text;
            // int.Parse throws when the port box is empty. The catch below then shows the error
            // and the window stays open.
            email.Port = int.Parse(txtPorta.Text);
            email.UserName = txtUser.Text;

            service.Salvar(email);

            // The session's SMTP values are refreshed, so e-mails use them before the next log-in.
            SessionContext.SetSmtp(email.Host, email.Port, email.UserName, email.Password);

            MessageBox.Show("SMTP salvo com suceso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
          }
          else
          {

            email.Host = txtHost.Text;
            // An empty password box keeps the stored password, so the host or port can be edited
            // without retyping the secret.
            if (!string.IsNullOrEmpty(txtPassword.Password))
            {
              email.Password = txtPassword.Password;
            }
            else
              email.Password = smtpExistente.Password;
            email.Port = int.Parse(txtPorta.Text);
            email.UserName = txtUser.Text;

            // The new object takes the existing row's Id before Editar, so the update targets that
            // row.
            email.Id = smtpExistente.Id;
            service.Editar(email, smtpExistente.Id);
            SessionContext.SetSmtp(email.Host, email.Port, email.UserName, email.Password);
            MessageBox.Show("SMTP editado com suceso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
          }
          // The window closes only after a successful insert or edit. Any exception skips this
          // step.
          Close();
        }
        catch (Exception ex)
        {
          MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }
    }

    private void btnListar_Click(object sender, RoutedEventArgs e)
    {
      using (ISession session = Config.OpenSession())
      {
        try
        {
          var service = new SmtpService(session);

          // Only the first row is read, which matches the single-row rule enforced in
          // btnSalvar_Click.
          var smtp = service.ObterTodos().FirstOrDefault();
          if (smtp != null)
          {
            // Filling txtId switches the next btnSalvar_Click from insert to edit.
            txtId.Text = smtp.Id.ToString();
            txtHost.Text = smtp.Host;
            txtPassword.Password = smtp.Password;
            txtPorta.Text = smtp.Port.ToString();
            txtUser.Text = smtp.UserName;
          }
          else
          {
            MessageBox.Show("Não existem configurações de SMTP cadastrados na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
          }
        }
        catch (Exception ex)
        {
          MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }

    }

    private void TxtPorta_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      // Each typed chunk must parse as an int, or the input is swallowed. For example, "7" is
      // accepted, while "a" and "-" are rejected.
      e.Handled = !IsTextNumeric(e.Text);
    }

    private bool IsTextNumeric(string text)
    {
      return int.TryParse(text, out _);
    }

    #region Carga Dados
    private void btnListarRegistros_Click(object sender, RoutedEventArgs e)
    {
      // This must run before btnCarga_Click, which iterates _pessoas and _visitantes. If these
      // lists are still null, the exception ends up in btnCarga_Click's catch.
      ListarPessoas();
      ListarVisitantes();
    }

    private void ListarVisitantes()
    {
      using (ISession session = Config.OpenSession())
      {
        try
        {
          var service = new VisitanteService(session);

          var data = service.ObterTodos();
          // Visitors without a Responsavel are left out of both the count and the load.
          _visitantes = data.Where(x => x.Responsavel != null).ToList();
          txtqtdVisitantes.Text = _visitantes.Count().ToString();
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
    private void ListarPessoas()
    {
      using (ISession session = Config.OpenSession())
      {
        try
        {
          var service = new PessoaService(session);

          _pessoas = service.ObterTodos();
          txtqtdPessoas.Text = _pessoas.Count().ToString();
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
    public MessageBoxResult ValidarCarga()
    {
      return MessageBox.Show("Atenção: Essa ação irá fazer uma carga dos dados de Pessoas e Visitantes do banco de dados para o idFace. Deseja continuar?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Warning);
    }
    private IdFaceProvider LogarIdFace(string url, string login, string password)
    {
      return new IdFaceProvider(url, login, password);
    }

    private void btnCarga_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Thrown exceptions here reach the catch at the end of the method and are shown to the
        // user as a message.
        if (_equipamento == null)
          throw new Exception("Selecione um equipamento.");

        var idFace = LogarIdFace(_equipamento.IP, _equipamento.Usuario, _equipamento.Senha);
        if (idFace == null)
        {
          throw new Exception("O Equipamento com IP: " + _equipamento.IP + ", não foi encontrado.");
        }

        // The confirmation comes after the provider is built; the success message is shown only
        // after a load.
        if (ValidarCarga() == MessageBoxResult.Yes)
        {
          // The matricula sent to the device is the RG, or the CPF when the RG is empty. People
          // pass a null userType, so CadastrarIdFace creates them as regular users.
          if (_pessoas.Count() > 0)
          {
            foreach (Pessoa pessoa in _pessoas)
            {
              CadastrarIdFace(idFace, pessoa.Id, pessoa.Foto, pessoa.Nome, !string.IsNullOrEmpty(pessoa.RG) ? pessoa.RG : pessoa.CPF, null);
            }
          }
          if (_visitantes.Count() > 0)
          {
            // Visitors pass userType 1, which makes CadastrarIdFace call CriarVisitante instead of
            // CriarPessoa.
            foreach (Visitante visitante in _visitantes)
            {
              CadastrarIdFace(idFace, visitante.Id, visitante.Foto, visitante.Nome, !string.IsNullOrEmpty(visitante.RG) ? visitante.RG : visitante.CPF, 1);
            }
          }

          // This message appears only after every record has been sent. If one record fails,
          // CadastrarIdFace throws, the loop stops, and records already sent stay on the device.
          MessageBox.Show("Carga realizada com suceso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
        }

      }
      catch (Exception ex)
      {
        MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }
    /// <summary>
    /// Each record is registered in two steps: first the user, then the face image, stamped with
    /// the current Unix time in seconds and image type 0. If the image is rejected, the
    /// just-created user is deleted before throwing, so the device keeps no user without a face.
    /// </summary>
    private void CadastrarIdFace(IdFaceProvider idfaceProvider, long id, byte[] foto, string nome, string matricula, int? userType)
    {
      long timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
      int imagemtype = 0;

      if (userType != null)
      {
        //Cria o visitante
        idfaceProvider.CriarVisitante(id, nome, matricula, userType);
      }
      else
      {
        //Cria o usuario
        idfaceProvider.CriarPessoa(id, nome, matricula);
      }
      //Cria o vetor facial do usuario
      var imagemCriada = idfaceProvider.CriarImagemUsuario(id, timestamp, imagemtype, foto);
      if (!imagemCriada)
      {
        idfaceProvider.DeletarPessoa(id);
        throw new Exception("Problema ao inserir imagem!");
      }
    }
    #endregion
    #region Toogle
    private void btnSalvarToggle_Click(object sender, RoutedEventArgs e)
    {
      // A fresh object is built from the three switches, and an unset (null) switch counts as off.
      var toogle = new Toogle();
      toogle.Entregas = toogleEntregas.IsChecked ?? false;
      toogle.Reservas = toogleReservas.IsChecked ?? false;
      toogle.Veiculos = toogleVeiculos.IsChecked ?? false;

      toogle.OperadorId = SessionContext.OperadorId;
      // The cast cannot fail, because ListarCliente always returns a value. The 0 check below
      // catches the "no client" case.
      toogle.ClienteId = (long)_clienteId;
      if (toogle.ClienteId == 0)
      {
        MessageBox.Show("Não existe cliente cadastrado na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }
      using (ISession session = Config.OpenSession())
      {
        try
        {
          var service = new ToogleService(session);

          // When editing, the existing row's Id and DataCriacao are carried over, and only
          // DataAtualizacao gets the current time.
          if (_toogle != null)
          {
            toogle.DataAtualizacao = DateTime.Now;
            toogle.Id = _toogle.Id;
            toogle.DataCriacao = _toogle.DataCriacao;

            service.Editar(toogle, _toogle.Id);
            MessageBox.Show("Telas alteradas com suceso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
          }
          else
          {
            toogle.DataCriacao = DateTime.Now;
            service.Salvar(toogle);
            // Kept, so the next Concluir edits this row instead of inserting another.
            _toogle = toogle;
            MessageBox.Show("Telas salvas com suceso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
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
    /// Returns the Id of the first client, or 0 when there are no clients. It also returns 0 when
    /// the query throws, after showing the error.
    /// </summary>
    private long? ListarCliente()
    {
      long id = 0;
      using (ISession session = Config.OpenSession())
      {
        try
        {
          var service = new ClienteService(session);

          var cliente = service.ObterTodos().FirstOrDefault();
          if (cliente != null)
          {
            id = cliente.Id;
            return id;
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
      return id;
    }
    #endregion

    private void CbEquipamento_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      // The "as" cast ignores items that are not Equipamento. The chosen item becomes the target
      // device for btnCarga_Click.
      if (cbEquipamento.SelectedItem != null)
      {
        var selectedItem = cbEquipamento.SelectedItem as Equipamento;

        if (selectedItem != null)
        {
          txtEquipamento.Text = selectedItem.Descricao;
          _equipamento = selectedItem;
        }
      }
    }
  }
}
