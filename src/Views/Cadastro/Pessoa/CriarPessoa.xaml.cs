/*
 * Runs a WPF window that creates a new person record or edits one loaded by id, with a live webcam
 * preview in imgFoto. The photo comes from a webcam snapshot or an image file. It is held as
 * _fotoCapturada and is only encoded to JPEG bytes when the person is saved. Equipment in
 * _equipamentos and vehicles in _veiculos are kept in memory and written through PessoaService
 * when Save is pressed. Access schedules are different: they are created on or removed from each
 * equipment's reader through IdFaceProvider as soon as the user adds or removes them. CPF, RG and
 * phone boxes accept only digits when typed or pasted. Closing the window stops the camera on a
 * worker thread and raises OnPessoaSalva.
 */
using MahApps.Metro.Controls;
using Microsoft.Win32;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Entities.DTO;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Infraestructure.Provider;
using BRAVITRA.Services;
using BRAVITRA.Services.Cadastro.Pessoa;
using BRAVITRA.Views.Cadastro.Horario;
using BRAVITRA.Views.Cadastro.Veiculo.Motorista;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TimeSpan = System.TimeSpan;

namespace BRAVITRA.Views.Cadastro.Pessoa;

using Empresa = BRAVITRA.Entities.Empresa;

/// <summary>
///     Lógica interna para CriarPessoa.xaml
/// </summary>
public partial class CriarPessoa : MetroWindow
{
    /// <summary>
    /// Raised by btnSalvar_Click after a successful save and again by OnClosed on every close, so a
    /// save followed by Close raises it twice.
    /// </summary>
    public event Action OnPessoaSalva;
    /// <summary>
    /// Company picked in EmpresaWindow or loaded with the person; SalvarPessoa and AtualizarPessoa
    /// read it only when txtEmpresa has text.
    /// </summary>
    private Empresa _empresa;

    /// <summary>
    /// Video input devices found by the latest InicializarWebcam call; only the first entry is ever
    /// opened.
    /// </summary>
    private AForge.Video.DirectShow.FilterInfoCollection videoDevices;
    /// <summary>
    /// Capture device currently streaming into imgFoto; InicializarWebcam replaces it with a new
    /// instance, and several handlers stop it on a worker task.
    /// </summary>
    private AForge.Video.DirectShow.VideoCaptureDevice videoSource;
    /// <summary>
    /// True only when the constructor loaded an existing person; it selects AtualizarPessoa over
    /// SalvarPessoa and makes the duplicate-document check ignore the person's own record.
    /// </summary>
    private bool _isUpdate;
    /// <summary>
    /// Entity being created or edited; MapearDadosPessoa copies the form into it just before each
    /// save attempt, and it keeps those values even if the save is refused.
    /// </summary>
    private BRAVITRA.Entities.Pessoa _pessoa;
    /// <summary>
    /// GDI+ copy of the chosen photo; null at save time makes CapturarFotoComoBytes return null,
    /// which clears the stored Foto.
    /// </summary>
    private Bitmap _fotoCapturada;
    /// <summary>
    /// Vehicles to keep; SalvarOuEditarVeiculos deletes any stored vehicle that Except finds
    /// missing from this list.
    /// </summary>
    private List<BRAVITRA.Entities.Veiculo> _veiculos = new();
    /// <summary>
    /// Source of DataGridEquipamentos; copied into _pessoa.Equipamentos on save, and ListarHorarios
    /// queries the reader of each entry.
    /// </summary>
    private List<Equipamento> _equipamentos = new();
    /// <summary>
    /// Active equipment from the saved person, offered in cbEquipamentoHorario for new schedules.
    /// </summary>
    private List<Equipamento> _equipamentosHorarios = new();
    /// <summary>
    /// Rows of DataGridHorario; each ties a schedule to an equipment and keeps the reader's access
    /// rule id and time zone id that RemoverHorario_Click needs for deletion.
    /// </summary>
    private ObservableCollection<HorarioEquipamentoItem> _horariosEquipamentos = new();
    /// <summary>
    /// Schedules read from the reader of the equipment last visited by ListarHorarios; it is
    /// replaced for each equipment.
    /// </summary>
    private List<HorarioViewModel> _horariosViewModel = new();
    /// <summary>
    /// A null argument starts a new person; otherwise only its Id is used, and the record is
    /// reloaded from the database so the form shows current data.
    /// </summary>
    public CriarPessoa(BRAVITRA.Entities.Pessoa pessoa = null)
    {
        InitializeComponent();
        PreencherComboEquipamentos();

        // With no toggle configured the company field stays enabled; it is disabled only when the
        // toggle exists and Empresas is off.
        var toogle = SessionContext.Toogle;
        if (toogle != null && !toogle.Empresas)
        {
            empresa.IsEnabled = false;
        }

        // Each of the three boxes gets a typing filter, a paste filter and a text-changed handler;
        // the typing and paste filters for all three, RG included, accept digits only through
        // IsValidInput.
        txtCpf.PreviewTextInput += txtCpf_PreviewTextInput;
        txtCpf.TextChanged += txtCpf_TextChanged;
        DataObject.AddPastingHandler(txtCpf, CpfBox_Pasting);

        txtRG.PreviewTextInput += txtRg_PreviewTextInput;
        txtRG.TextChanged += txtRg_TextChanged;
        DataObject.AddPastingHandler(txtRG, RgBox_Pasting);
        txtTelefone.PreviewTextInput += txtTelefone_PreviewTextInput;
        txtTelefone.TextChanged += txtTelefone_TextChanged;
        DataObject.AddPastingHandler(txtTelefone, PhoneBox_Pasting);


        // The webcam starts before the person is loaded, so PreencherCampos can stop it again when
        // a stored photo exists.
        InicializarWebcam();

        if (pessoa != null)
        {
            // A person that cannot be loaded stops the webcam started above, as no close follows.
            try
            {
                // The session lasts only for the lookup and PreencherCampos, which reads
                // Equipamentos, Veiculos and Empresa while it is still open.
                using (var session = Config.OpenSession())
                {
                    var pessoaService = new PessoaService(session);
                    // Buscar os dados atualizados da pessoa no banco de dados
                    var pessoaAtualizada = pessoaService.ObterPorId(pessoa.Id);

                    // A person deleted since the list was shown ends here; the catch below stops
                    // the camera and rethrows to the caller, so the window is not used.
                    if (pessoaAtualizada == null)
                        throw new Exception("Pessoa não encontrada na base de dados.");

                    _pessoa = pessoaAtualizada;
                    _isUpdate = true;

                    // Preencher os campos com os dados da pessoa
                    PreencherCampos();
                }
            }
            catch
            {
                videoSource?.SignalToStop();
                throw;
            }
        }
        else
        {
            // A fresh entity with default Id; SalvarPessoa fills its dates and links when it is
            // first saved.
            _pessoa = new BRAVITRA.Entities.Pessoa();
            _isUpdate = false;
        }
    }

    /// <summary>
    /// Validates the required fields, copies the form into _pessoa, rejects duplicate documents,
    /// then saves or updates. On success it reports, raises OnPessoaSalva and closes; any refusal
    /// or exception leaves the window open for correction.
    /// </summary>
    private void btnSalvar_Click(object sender, RoutedEventArgs e)
    {
        if (!ValidarCamposObrigatorios())
            return;

        using (var session = Config.OpenSession())
        {
            try
            {
                // This call is paired with the one in finally, which runs on every exit path,
                // including the early returns after a duplicate warning.
                this.ChangeIsEnabled(true);
                var pessoaService = new PessoaService(session);


                // Preenche os dados da pessoa com base nos campos do formulário.
                MapearDadosPessoa(pessoaService);

                // For an update, a document match counts only when it belongs to another Id.
                // Example: editing person 7 with a CPF stored on person 7 passes, but the same CPF
                // stored on person 9 stops the save.
                if (_isUpdate)
                {
                    string documento = "";
                    if (!string.IsNullOrEmpty(txtCpf.Text))
                    {
                        documento = txtCpf.Text;
                        // CPF and RG are looked up with the same ObterDocumento call; either match
                        // stops the save.
                        var pessoaExistente = pessoaService.ObterDocumento(documento);
                        if (pessoaExistente != null && pessoaExistente.Id != _pessoa.Id)
                        {
                            MessageBox.Show("Já existe uma pessoa com o mesmo documento cadastrado na base de dados.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }
                    if (!string.IsNullOrEmpty(txtRG.Text))
                    {
                        documento = txtRG.Text;
                        var pessoaExistente = pessoaService.ObterDocumento(documento);
                        if (pessoaExistente != null && pessoaExistente.Id != _pessoa.Id)
                        {
                            MessageBox.Show("Já existe uma pessoa com o mesmo documento cadastrado na base de dados.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }

                    if (!AtualizarPessoa(pessoaService))
                        return;
                }
                else
                {
                    // A new person has no record yet, so any match found for CPF or RG is a
                    // duplicate.
                    string documento = "";
                    if (!string.IsNullOrEmpty(txtCpf.Text))
                    {
                        documento = txtCpf.Text;
                        if (pessoaService.ObterDocumento(documento) != null)
                        {
                            MessageBox.Show("Já existe uma pessoa com o mesmo documento cadastrado na base de dados.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }
                    if (!string.IsNullOrEmpty(txtRG.Text))
                    {
                        documento = txtRG.Text;
                        if (pessoaService.ObterDocumento(documento) != null)
                        {
                            MessageBox.Show("Já existe uma pessoa com o mesmo documento cadastrado na base de dados.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }
                    // SalvarPessoa has already shown its own warning when it returns false, so the
                    // method just leaves the window open.
                    if (!SalvarPessoa(pessoaService))
                        return;
                }

                MessageBox.Show(
                    _isUpdate ? "Pessoa atualizada com sucesso." : "Pessoa salva com sucesso.",
                    "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);



                // Close below triggers OnClosed, which invokes OnPessoaSalva a second time.
                OnPessoaSalva?.Invoke();
                this.Close();
            }
            catch (Exception ex)
            {
                // Any exception from mapping, lookups or writes is shown here and the window stays
                // open; nothing retries.
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                this.ChangeIsEnabled(false);
                // Closing the session here happens before the using block disposes it, on success,
                // on refusal and on error alike.
                session.Close();
            }
        }
    }



    /// <summary>
    /// Fills cbEquipamento with the descriptions of active equipment, skipping any whose
    /// upper-cased description contains "ANTENA", so "Antena 2" is left out. The combo holds plain
    /// strings, which btnAdicionarEquipamento matches back to an entity by exact description.
    /// </summary>
    private void PreencherComboEquipamentos()
    {
        using (var session = Config.OpenSession())
        {
            try
            {
                var gestao = new GestaoService<Equipamento>(session);
                var lista = gestao.ObterTodos().Where(x => x.Ativo).Where(x => !x.Descricao.ToUpper().Contains("ANTENA"));
                cbEquipamento.ItemsSource = lista.Select(x => x.Descricao).ToList();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK,
                   MessageBoxImage.Error);
            }
            finally
            {
                session.Close();
            }
        }
    }



    /// <summary>
    /// Copies the loaded entity into the controls. The equipment part runs only when the person has
    /// at least one equipment: it fills _equipamentos first, because ListarHorarios iterates that
    /// list, and then fills the schedule equipment combo. Company, vehicles and photo are restored
    /// afterwards.
    /// </summary>
    private void PreencherCampos()
    {
        txtNome.Text = _pessoa.Nome;
        txtIdUsuario.Text = _pessoa.Id.ToString();
        txtRG.Text = _pessoa.RG;
        txtCpf.Text = _pessoa.CPF;
        txtEmail.Text = _pessoa.Email;
        txtTelefone.Text = _pessoa.Telefone;
        txtObservacoes.Text = _pessoa.Observacoes;
        isActiveCheckBox.IsChecked = _pessoa.Ativo;
        dpInicioLiberacao.SelectedDate = _pessoa.InicioLiberacao;
        dpFimLiberacao.SelectedDate = _pessoa.FimLiberacao;
        txtBloco.Text = _pessoa.Bloco;
        txtAndar.Text = _pessoa.Andar;
        txtNumero.Text = _pessoa.Numero;
        txtag.Text = _pessoa.NumeroTag;

        // The schedule tab is enabled only here, so a new person, or one without equipment, cannot
        // add schedules until saved with equipment and reopened.
        if (_pessoa.Equipamentos != null && _pessoa.Equipamentos.Count() > 0)
        {
            tabbHorario.IsEnabled = true;
            ValidarEquipamentos();
            ListarHorarios();
            ValidarHorarioEquipamento();
        }


        if (_pessoa.Empresa != null)
        {
            // Keeping the loaded company in _empresa lets a later save pass the company check
            // without reopening EmpresaWindow.
            _empresa = _pessoa.Empresa;
            txtEmpresa.Text = _empresa.Nome;
        }


        if (_pessoa.Veiculos != null && _pessoa.Veiculos.Count() > 0)
        {
            // Copying the stored vehicles into _veiculos makes SalvarOuEditarVeiculos treat them
            // as kept rather than removed.
            _veiculos = _pessoa.Veiculos.ToList();
        }


        if (_pessoa.Foto != null && _pessoa.Foto.Length > 0)
        {
            // The stored photo is shown and also turned into _fotoCapturada, so saving without a
            // new capture writes the same picture back, re-encoded as JPEG.
            imgFoto.Source = ByteArrayToBitmapImage(_pessoa.Foto);

            var bitmapSource = (System.Windows.Media.Imaging.BitmapSource)imgFoto.Source;
            _fotoCapturada = BitmapSourceToBitmap(bitmapSource);

            // Para a câmera, caso tenha imagem existente
            if (videoSource != null && videoSource.IsRunning)
            {
                // Stopping runs on a worker because WaitForStop blocks until the capture thread
                // ends. That thread may itself be waiting in Dispatcher.Invoke for the UI thread
                // inside VideoSource_NewFrame, so waiting on the UI thread could hang both.
                Task.Run(() =>
                {
                    // Checked again inside the task because the device may have stopped between
                    // scheduling and running.
                    if (videoSource != null && videoSource.IsRunning)
                    {
                        videoSource.SignalToStop();
                        videoSource.WaitForStop();
                    }
                });
            }
        }
        else
        {
            // With no stored photo the running webcam keeps painting its frames into imgFoto.
            imgFoto.Source = null;
        }
    }

    /// <summary>
    /// Pasting into RG goes through the same digits-only check as typing.
    /// </summary>
    private void RgBox_Pasting(object sender, DataObjectPastingEventArgs e)
    {
        GetData(e);
    }

    private void txtRg_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Only a TextBox sender is handled; any other sender returns at once.
        var textBox = sender as TextBox;
        if (textBox == null) return;

        RemoveNonAlphanumeric(textBox.Text);

        // Move the cursor to the end
        textBox.SelectionStart = textBox.Text.Length;
    }
    /// <summary>
    /// Splits on every character outside ASCII letters and digits and joins the pieces. Example:
    /// "12.345-6X" gives "123456X"; accented letters such as "é" are removed too.
    /// </summary>
    private string RemoveNonAlphanumeric(string text)
    {
        // Remove all non-alphanumeric characters (letters and digits only)
        return string.Join("", Regex.Split(text, "[^a-zA-Z0-9]"));
    }
    /// <summary>
    /// Typed RG text must be digits only; Handle drops anything else.
    /// </summary>
    private void txtRg_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        Handle(e);
    }





    /// <summary>
    /// Pasting into CPF uses the same digits-only check as typing.
    /// </summary>
    private void CpfBox_Pasting(object sender, DataObjectPastingEventArgs e)
    {
        GetData(e);
    }

    /// <summary>
    /// Accepts a paste only when the clipboard holds text made entirely of digits; anything else is
    /// cancelled as a whole, not filtered. Example: "12345678" is pasted, "123.456" is rejected
    /// completely, and image data is rejected because it is not a string.
    /// </summary>
    private void GetData(DataObjectPastingEventArgs e)
    {
        if (e.DataObject.GetDataPresent(typeof(string)))
        {
            string text = (string)e.DataObject.GetData(typeof(string));
            if (!IsValidInput(text))
            {
                e.CancelCommand();
            }
        }
        else
        {
            e.CancelCommand();
        }
    }




    private void txtCpf_TextChanged(object sender, TextChangedEventArgs e)
    {
        var textBox = sender as TextBox;
        if (textBox == null) return;

        RemoveNonNumeric(textBox.Text);

    }
    /// <summary>
    /// Splits on every non-digit and joins the pieces. Example: "123.456-78" gives "12345678".
    /// </summary>
    private string RemoveNonNumeric(string text)
    {
        // Remove all non-numeric characters (letters and special characters)
        return string.Join("", Regex.Split(text, @"\D"));
    }

    /// <summary>
    /// Typed CPF text must be digits only.
    /// </summary>
    private void txtCpf_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        Handle(e);
    }

    /// <summary>
    /// Setting Handled to true discards the composed text before it reaches the box; the text may
    /// hold several characters, for example from an input method, and all of them must pass.
    /// </summary>
    private void Handle(TextCompositionEventArgs e)
    {
        e.Handled = !IsValidInput(e.Text);
    }

    /// <summary>
    /// char.IsDigit accepts any Unicode decimal digit, not only 0 to 9, and an empty string returns
    /// true because the loop never runs.
    /// </summary>
    private bool IsValidInput(string input)
    {
        foreach (char c in input)
        {
            if (!char.IsDigit(c))
            {
                return false;
            }
        }
        return true;
    }



    /// <summary>
    /// Null or empty input returns null. OnLoad makes EndInit read the whole stream, so the
    /// MemoryStream can be disposed at the end of the using block. Freeze makes the image read-only
    /// and usable from any thread.
    /// </summary>
    private BitmapImage ByteArrayToBitmapImage(byte[] byteArray)
    {
        if (byteArray == null || byteArray.Length == 0)
            return null;

        BitmapImage image = new BitmapImage();
        using (var ms = new MemoryStream(byteArray))
        {
            ms.Seek(0, SeekOrigin.Begin);
            image.BeginInit();
            image.StreamSource = ms;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
        }
        return image;
    }

    /// <summary>
    /// Lists the video input devices again on every call and starts the first one with
    /// VideoSource_NewFrame attached. With no device it only shows a message, and videoSource keeps
    /// whatever it held before, possibly null or a stopped device.
    /// </summary>
    private void InicializarWebcam()
    {
        // Por exemplo, usando AForge.NET
        videoDevices = new AForge.Video.DirectShow.FilterInfoCollection(AForge.Video.DirectShow.FilterCategory.VideoInputDevice);
        if (videoDevices.Count == 0)
        {
            MessageBox.Show("Nenhuma webcam detectada.");
            return;
        }

        // Inicia a captura de vídeo (exemplo simplificado)
        videoSource = new AForge.Video.DirectShow.VideoCaptureDevice(videoDevices[0].MonikerString);
        videoSource.NewFrame += VideoSource_NewFrame;
        videoSource.Start();
    }

    /// <summary>
    /// Runs on the capture thread for every frame. The frame is cloned because the device owns and
    /// reuses the one it passes in. Dispatcher.Invoke then blocks this thread until the UI thread
    /// has shown the copy.
    /// </summary>
    private void VideoSource_NewFrame(object sender, AForge.Video.NewFrameEventArgs eventArgs)
    {
        // Copia o frame da webcam e exibe no WPF Image
        var frame = (Bitmap)eventArgs.Frame.Clone();
        imgFoto.Dispatcher.Invoke(() =>
        {
            imgFoto.Source = BitmapToImageSource(frame);
            // The clone can be disposed here because BitmapToImageSource decoded it with OnLoad,
            // so the displayed image no longer depends on it.
            frame.Dispose();
        });
    }

    /// <summary>
    /// Encodes the GDI+ bitmap as BMP into memory and decodes it with OnLoad, so the stream can be
    /// disposed when the using block ends. The result is not frozen, which works because it is
    /// created and used on the UI thread inside Dispatcher.Invoke.
    /// </summary>
    private BitmapSource BitmapToImageSource(Bitmap bitmap)
    {
        using (var memory = new MemoryStream())
        {
            bitmap.Save(memory, ImageFormat.Bmp);
            memory.Position = 0;
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = memory;
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            return bitmapImage;
        }
    }

    /// <summary>
    /// Does nothing unless the camera is running, for example after a file photo was chosen. The
    /// snapshot is the frame already shown in imgFoto, rotated by the current rotateTransform
    /// angle, so a display at 90 degrees is stored at 90 degrees. The stop request runs on a worker
    /// so the UI is not blocked.
    /// </summary>
    private void btnCapturarFoto_Click(object sender, RoutedEventArgs e)
    {
        if (videoSource != null && videoSource.IsRunning)
        {
            Task.Run(() =>
            {
                if (videoSource != null && videoSource.IsRunning)
                {
                    videoSource.SignalToStop();
                    videoSource.WaitForStop();
                }
            });

            // Aplicar a rotação na imagem capturada (se necessário)
            var rotatedImage = new System.Windows.Media.Imaging.TransformedBitmap(
                (System.Windows.Media.Imaging.BitmapSource)imgFoto.Source,
                new System.Windows.Media.RotateTransform(rotateTransform.Angle)
            );

            // The snapshot is kept only as a Bitmap; it becomes JPEG bytes when the person is
            // saved.
            _fotoCapturada = BitmapSourceToBitmap(rotatedImage);
            MessageBox.Show("Foto capturada.");
        }
    }

    /// <summary>
    /// Round-trips through a BMP stream into a GDI+ Bitmap. The Bitmap is copied before the stream
    /// is disposed, as GDI+ Bitmaps created from a stream expect the stream to stay open.
    /// </summary>
    private Bitmap BitmapSourceToBitmap(BitmapSource bitmapSource)
    {
        using (MemoryStream outStream = new MemoryStream())
        {
            BitmapEncoder enc = new BmpBitmapEncoder();
            // BitmapFrame.Create wraps any BitmapSource, including the TransformedBitmap from a
            // capture, so the encoder can write it.
            enc.Frames.Add(BitmapFrame.Create(bitmapSource));
            enc.Save(outStream);
            outStream.Position = 0;
            using (var lido = new Bitmap(outStream))
                return new Bitmap(lido);
        }
    }

    /// <summary>
    /// Restarts the preview with a new device instance, stopping the previous one first if it still
    /// runs. btnFotoDoArquivo_Click also calls it when the file dialog is cancelled.
    /// </summary>
    private void btnTirarOutraFoto_Click(object sender, RoutedEventArgs e)
    {
        if (videoSource != null && videoSource.IsRunning)
        {
            // The worker stops the device running now, not the one started below.
            var anterior = videoSource;
            Task.Run(() =>
            {
                if (anterior != null && anterior.IsRunning)
                {
                    anterior.SignalToStop();
                    anterior.WaitForStop();
                }
            });
        }
        // videoSource now refers to the newly started device, while the worker above stops the old
        // one.
        InicializarWebcam();
    }

    /// <summary>
    /// Typed phone text must be digits only.
    /// </summary>
    private void txtTelefone_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        Handle(e);
    }

    /// <summary>
    /// Checks the rules in order and stops at the first failure with its warning: name empty, name
    /// over 50 characters, both RG and CPF empty, e-mail empty, e-mail malformed, phone empty.
    /// Example: a 51-character name fails the second rule. A name made only of spaces passes the
    /// first, since only null or empty fails.
    /// </summary>
    private bool ValidarCamposObrigatorios()
    {
        if (string.IsNullOrEmpty(txtNome.Text))
        {
            MessageBox.Show("Nome deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
        else if (!string.IsNullOrEmpty(txtNome.Text) && txtNome.Text.Length > 50)
        {
            MessageBox.Show("Preencha o nome com até 50 caracteres contando espaços.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
        else if (string.IsNullOrEmpty(txtRG.Text) && string.IsNullOrEmpty(txtCpf.Text))
        {
            MessageBox.Show("RG ou CPF deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
        else if (string.IsNullOrEmpty(txtEmail.Text))
        {
            MessageBox.Show("E-mail deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
        else if (!IsValidEmail(txtEmail.Text))
        {
            MessageBox.Show("E-mail inválido. Por favor, insira um e-mail válido.", "E-mail Inválido", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
        else if (string.IsNullOrEmpty(txtTelefone.Text))
        {
            MessageBox.Show("Telefone deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Copies the plain form fields, with an unchecked or indeterminate box giving Ativo false.
    /// NumeroTag, Empresa, Equipamentos and the dates are set later by SalvarPessoa or
    /// AtualizarPessoa. The photo is set through the create or edit helper.
    /// </summary>
    private void MapearDadosPessoa(PessoaService pessoaService)
    {

        _pessoa.Nome = txtNome.Text;
        _pessoa.RG = txtRG.Text;
        _pessoa.CPF = txtCpf.Text;
        _pessoa.Email = txtEmail.Text;
        _pessoa.Telefone = txtTelefone.Text;
        _pessoa.Observacoes = txtObservacoes.Text;
        _pessoa.Ativo = isActiveCheckBox.IsChecked.GetValueOrDefault();
        _pessoa.Bloco = txtBloco.Text;
        _pessoa.Andar = txtAndar.Text;
        _pessoa.Numero = txtNumero.Text;

        if (_isUpdate)
            ValidarPessoaEdit(pessoaService);
        else
            ValidarPessoaSave(pessoaService);
    }

    /// <summary>
    /// Replaces Foto with the JPEG bytes of _fotoCapturada, or with null when there is no photo or
    /// encoding failed.
    /// </summary>
    private void ValidarPessoaSave(PessoaService pessoaService)
    {
        byte[] novaFoto = CapturarFotoComoBytes();

        if (novaFoto != null)
            _pessoa.Foto = novaFoto;
        else
            _pessoa.Foto = null;
    }

    /// <summary>
    /// Behaves exactly like ValidarPessoaSave: Foto becomes the encoded capture or null.
    /// </summary>
    private void ValidarPessoaEdit(PessoaService pessoaService)
    {
        byte[] novaFoto = CapturarFotoComoBytes();
        if (novaFoto != null)
            _pessoa.Foto = novaFoto;
        else
            _pessoa.Foto = null;
    }

    /// <summary>
    /// Writes an existing person. It sets the update time and the equipment list, applies the tag
    /// and photo rules, then branches on Ativo. An inactive person loses access and vehicles, and
    /// linked visitors are unlinked. An active one keeps access and may change company. It returns
    /// false after any warning or a declined confirmation.
    /// </summary>
    private bool AtualizarPessoa(PessoaService pessoaService)
    {
        //validações pos update

        _pessoa.DataAtualizacao = DateTime.Now;
        // A copy is taken so later changes to the grid's list do not alter the entity's list.
        _pessoa.Equipamentos = _equipamentos.ToList();


        // A tag needs at least one equipment. An empty tag box still overwrites NumeroTag, so
        // clearing the box clears the stored tag.
        if (!string.IsNullOrEmpty(txtag.Text))
        {
            if (_pessoa.Equipamentos.Count == 0)
            {
                MessageBox.Show("Não é possível salvar uma pessoa com tag sem equipamento selecionado.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            _pessoa.NumeroTag = txtag.Text;
        }
        else // Caso tenha um Tag preenchido, obriga o cliente a selecionar um equipamento, pois sem um equipamento não é possivel associar uma tag a nenhuma pessoa
        {
            _pessoa.NumeroTag = txtag.Text;
        }

        // Equipment requires a photo; with no equipment a missing photo is accepted. Example: no
        // photo and zero equipment passes, while no photo and one equipment is refused.
        if (_pessoa.Foto == null & _pessoa.Equipamentos.Count > 0)
        {
            MessageBox.Show("Não é possível salvar uma pessoa sem foto no equipamento selecionado.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        // Deactivation: after the user confirms, FimLiberacao is set to now, the equipment list is
        // emptied, the person is written, and vehicles are processed with Ativo false, which
        // deletes them. Then every visitor linked to this person gets Responsavel cleared and is
        // unlinked from its own equipment.
        if (!_pessoa.Ativo) // O cliente não autorizou para ativar a pessoa, então iremos esvaziar a  a lista de equipamentos acesso, pois ela não terá mais acesso
        {
            // Validação para atualizar o visitante caso a pessoa seja desativada
            if (ValidarAtualizarPessoaVisitante())
                return false;

            _pessoa.FimLiberacao = DateTime.Now;
            _pessoa.Equipamentos = null;
            //Atualizando pessoa no banco
            pessoaService.EditarPessoa(_pessoa, _pessoa.Id);
            SalvarOuEditarVeiculos(pessoaService, true);

            var visitantesPessoa = pessoaService.ObterVisitantesComPessoaId(_pessoa.Id);

            if (visitantesPessoa.Any())
            {
                foreach (var visitante in visitantesPessoa)
                {
                    visitante.Responsavel = null;
                    pessoaService.DesvinculaVisitante(visitante, visitante.Equipamentos.ToList());
                }
            }
        }
        else // O cliente autorizou, então, irá manter todos os equipamentos e Id Face da pessoa associada por isso o método atualizar pessoa força a alteração do usuario no Id Face
        {

            // An empty company box skips the check and leaves any stored company on the entity.
            // With text present, the company in _empresa must still be found by name, or the
            // update is refused.
            if (!string.IsNullOrEmpty(txtEmpresa.Text))
            {
                if (pessoaService.ObterDocumentoEmpresa(_empresa.Nome) != null)
                {
                    _pessoa.Empresa = _empresa;
                }
                else
                {
                    MessageBox.Show("Não é possível atualizar o visitante com a empresa selecionada.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }

            // Reactivating clears FimLiberacao so the release period is open again;
            // InicioLiberacao keeps its original value on updates.
            _pessoa.FimLiberacao = null;
            _pessoa.DataAtualizacao = DateTime.Now;
            //Atualizando pessoa no banco
            pessoaService.EditarPessoa(_pessoa, _pessoa.Id);
            SalvarOuEditarVeiculos(pessoaService, true);
        }

        return true;
    }

    /// <summary>
    /// Returns true when the user answers No, so callers treat true as cancel.
    /// </summary>
    private bool ValidaRemoverAcesso(Equipamento equipamento)
    {
        return MessageBox.Show("Atenção: Esta pessoa será removida do acesso: " + equipamento.Descricao + ", valide se a pessoa possui visitantes vínculados ao mesmo acesso. Deseja continuar ? ", "Confirmação"
        , MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No;
    }


    /// <summary>
    /// Returns true on No; the caller then aborts the deactivation.
    /// </summary>
    private bool ValidarAtualizarPessoaVisitante()
    {
        return MessageBox.Show("Atenção: Ao desativar uma pessoa, TODOS os visitantes associados a ela serão desativados e todos os carros associados a visitantes serão deletados da base de dados."
        + "Deseja continuar ? ", "Confirmação"
        , MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No;
    }

    /// <summary>
    /// Writes a new person. DataCadastro and InicioLiberacao get the same moment, and an inactive
    /// person also gets FimLiberacao at that moment. Then come the company check, the
    /// tag-needs-equipment rule and the equipment-needs-photo rule. Only if all pass is the single
    /// SalvarPessoa write made.
    /// </summary>
    private bool SalvarPessoa(PessoaService pessoaService)
    {
        _pessoa.DataCadastro = DateTime.Now;
        _pessoa.InicioLiberacao = DateTime.Now;

        if (!_pessoa.Ativo) // Pessoa desativada não tem equipamento associado
        {
            _pessoa.FimLiberacao = DateTime.Now;
        }

        if (!string.IsNullOrEmpty(txtEmpresa.Text))
        {
            if (pessoaService.ObterDocumentoEmpresa(_empresa.Nome) != null)
            {
                _pessoa.Empresa = _empresa;
            }
            else
            {
                MessageBox.Show("Não é possível cadastrar a pessoa com a empresa selecionada.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
        }


        // A copy of the grid's list is stored so the entity does not share the list the grid is
        // bound to.
        _pessoa.Equipamentos = _equipamentos.ToList();
        if (!string.IsNullOrEmpty(txtag.Text))
        {
            if (_pessoa.Equipamentos.Count == 0) // Caso tenha um Tag preenchido, obriga o cliente a selecionar um equipamento, pois sem um equipamento não é possivel associar uma tag a nenhuma pessoa
            {
                MessageBox.Show("Não é possível salvar uma pessoa com tag sem equipamento selecionado.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            _pessoa.NumeroTag = txtag.Text;
        }
        else // Caso tenha um Tag preenchido, obriga o cliente a selecionar um equipamento, pois sem um equipamento não é possivel associar uma tag a nenhuma pessoa
        {
            _pessoa.NumeroTag = txtag.Text;
        }

        if (_pessoa.Foto == null & _pessoa.Equipamentos.Count > 0)
        {
            MessageBox.Show("Não é possível salvar uma pessoa sem foto no equipamento selecionado.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        pessoaService.SalvarPessoa(_pessoa);


        return true;
    }

    /// <summary>
    /// First deletes stored vehicles missing from _veiculos, then handles each kept one. On update,
    /// an inactive person's vehicles are all deleted. For an active person, a vehicle with a known
    /// Id is edited only when a compared field changed, and an unknown Id is saved as new. Example:
    /// stored {A, B} and kept {B, C} deletes A, edits B if changed and saves C.
    /// </summary>
    private void SalvarOuEditarVeiculos(PessoaService pessoaService, bool isUpdate)
    {
        // Assumes _pessoa.Veiculos is not null; only AtualizarPessoa calls this, for a person
        // loaded from the database.
        var veiculosExistentes = _pessoa.Veiculos.ToList();

        foreach (var veiculo in veiculosExistentes.Except(_veiculos).ToList())
        {
            pessoaService.DeletarVeiculo(_pessoa.Id, veiculo);
        }


        foreach (var veiculo in _veiculos)
        {
            // Each kept vehicle is pointed at this person before any write.
            veiculo.Pessoa = _pessoa;

            if (isUpdate)
            {
                if (!_pessoa.Ativo) // Pessoa desativada não tem equipamento associado
                {
                    pessoaService.DeletarVeiculo(_pessoa.Id, veiculo);
                }
                else
                { // Pessoa ativada SIM tem equipamento associado
                    var veiculoExistente = veiculosExistentes.FirstOrDefault(v => v.Id == veiculo.Id);
                    if (veiculoExistente != null)
                    {
                        if (!VeiculoIgual(veiculoExistente, veiculo))
                        {
                            veiculo.DataAtualizacao = DateTime.Now;
                            pessoaService.EditarVeiculo(_pessoa.Id, veiculo);
                        }
                    }
                    else
                    {
                        veiculo.DataCadastro = DateTime.Now;
                        pessoaService.SalvarVeiculo(veiculo);
                    }
                }

            }
            else
            {
                // Outside an update every kept vehicle is written as new with the current time.
                veiculo.DataCadastro = DateTime.Now;
                pessoaService.SalvarVeiculo(veiculo);
            }
        }
    }

    /// <summary>
    /// Compares only Marca, Modelo, Placa and Cor with ==; other fields such as Id or dates do not
    /// count as changes.
    /// </summary>
    private bool VeiculoIgual(BRAVITRA.Entities.Veiculo veiculoExistente, BRAVITRA.Entities.Veiculo veiculoNovo)
    {
        return veiculoExistente.Marca == veiculoNovo.Marca &&
               veiculoExistente.Modelo == veiculoNovo.Modelo &&
               veiculoExistente.Placa == veiculoNovo.Placa &&
               veiculoExistente.Cor == veiculoNovo.Cor;
    }

    private bool IsValidEmail(string email)
    {
        // Expressão regular para validar o email
        string pattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
        return Regex.IsMatch(email, pattern);
    }

    /// <summary>
    /// Encodes a copy of _fotoCapturada as JPEG and leaves the original untouched. With no photo,
    /// or when encoding throws, the error is shown and null is returned, and callers then store no
    /// photo.
    /// </summary>
    private byte[] CapturarFotoComoBytes()
    {
        if (_fotoCapturada != null)
        {
            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    using (var fotoCriada = new System.Drawing.Bitmap(_fotoCapturada))
                    {
                        // Salvar a imagem diretamente no MemoryStream
                        fotoCriada.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                    return memoryStream.ToArray();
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
    /// Pasting into the phone box uses the same digits-only check.
    /// </summary>
    private void PhoneBox_Pasting(object sender, DataObjectPastingEventArgs e)
    {
        GetData(e);
    }
    private void txtTelefone_TextChanged(object sender, TextChangedEventArgs e)
    {
        var textBox = sender as TextBox;
        if (textBox == null) return;

        RemoveNonNumeric(textBox.Text);

        // Move the cursor to the end
        textBox.SelectionStart = textBox.Text.Length;
    }



    /// <summary>
    /// Stops the camera, then asks for a JPG or PNG file. A valid image becomes both the preview
    /// and _fotoCapturada. An invalid one only warns and leaves the camera stopped. Cancelling
    /// restarts the camera through btnTirarOutraFoto_Click.
    /// </summary>
    private void btnFotoDoArquivo_Click(object sender, RoutedEventArgs e)
    {
        // Parar a câmera, se ela estiver em execução
        if (videoSource != null && videoSource.IsRunning)
        {
            Task.Run(() =>
            {
                if (videoSource != null && videoSource.IsRunning)
                {
                    videoSource.SignalToStop();
                    videoSource.WaitForStop();
                }
            });
        }

        OpenFileDialog openFileDlg = new OpenFileDialog
        {
            Filter = "Images (*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.png",
            Title = "Selecione uma foto."
        };

        // ShowDialog returns a nullable bool; only an explicit true proceeds, and false or null
        // count as cancel.
        if (openFileDlg.ShowDialog() == true)
        {
            string fileName = openFileDlg.FileName;

            // Validação da imagem
            if (ValidateImage(fileName, out BitmapSource bitmapSource))
            {
                // The file photo is stored without the rotateTransform angle, unlike a webcam
                // capture.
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

    // Método de validação da imagem
    private bool ValidateImage(string filePath, out BitmapSource bitmapSource)
    {
        // Starts at null so the exception path returns null. The later checks return false after
        // it has already been set to the loaded image.
        bitmapSource = null;

        try
        {
            // Carrega a imagem
            BitmapImage bitmap = new BitmapImage(new Uri(filePath, UriKind.Absolute));
            bitmapSource = bitmap;

            // Validação da extensão do arquivo
            string extension = System.IO.Path.GetExtension(filePath).ToLower();
            // The extension is checked case-insensitively after loading; a typed file name can
            // bypass the dialog filter, and this check still catches it.
            if (extension != ".jpg" && extension != ".jpeg" && extension != ".png")
            {
                return false;
            }

            // Validação da resolução
            int width = bitmap.PixelWidth;
            // A side under 160 fails, and the limit above that is the pixel count, not each side.
            // Example: 1920x1080 (2,073,600 px) passes, 2000x1200 (2,400,000) fails, and 3000x600
            // (1,800,000) passes.
            int height = bitmap.PixelHeight;

            // Validação para a resolução mínima de 160x160px e resolução máxima de 1920x1080px (1080p)
            if (width < 160 || height < 160 || width * height > 1920 * 1080)
            {
                return false;
            }

            return true;
        }
        catch
        {
            // A missing file, an unreadable file or data that does not decode as an image all end
            // here as invalid.
            return false;
        }
    }

    private void btnFacial_Click(object sender, RoutedEventArgs e)
    {

    }

    /// <summary>
    /// Only a dialog result of true replaces the company; cancelling keeps the previous _empresa
    /// and text.
    /// </summary>
    private void btnPesquisarEmpresa_Click(object sender, RoutedEventArgs e)
    {
        EmpresaWindow em = new EmpresaWindow();
        if (em.ShowDialog() == true)
        {
            _empresa = em.empresaSelecionada;
            txtEmpresa.Text = em.empresaSelecionada.Nome;
        }
    }

    private void btnVirarVertical_Click(object sender, RoutedEventArgs e)
    {
        // Steps the angle through 0, 90, 180 and 270; at 270, (270 + 90) % 360 gives 0. Angles
        // stay multiples of 90, which TransformedBitmap requires when a capture is rotated.
        rotateTransform.Angle = (rotateTransform.Angle + 90) % 360;
    }

    private void btnVirarHorizontal_Click(object sender, RoutedEventArgs e)
    {
        // C# % keeps the sign of the dividend, so this steps through 0, -90, -180 and -270; at
        // -270, -360 % 360 gives 0.
        rotateTransform.Angle = (rotateTransform.Angle - 90) % 360;
    }

    /// <summary>
    /// Copies the chosen description into txtEquipamento, which btnAdicionarEquipamento reads;
    /// typing into the box directly works the same way.
    /// </summary>
    private void CbEquipamento_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cbEquipamento.SelectedItem != null)
        {
            txtEquipamento.Text = cbEquipamento.SelectedItem.ToString();
        }
    }

    /// <summary>
    /// Finds the equipment by exact description among all equipment, with no active or antenna
    /// filter here, and adds it when its Id is not already listed. It then rebinds the grid and
    /// reruns ListarHorarios, which contacts the reader of every listed equipment.
    /// </summary>
    private void btnAdicionarEquipamento(object sender, RoutedEventArgs e)
    {
        using (var session = Config.OpenSession())
        {
            try
            {
                var gestao = new GestaoService<Equipamento>(session);
                // Case-sensitive exact match; with several equipment sharing a description the
                // first one wins.
                var equipamento = gestao.ObterTodos().FirstOrDefault(x => x.Descricao == txtEquipamento.Text);

                if (equipamento == null)
                {
                    MessageBox.Show("Equipamento não encontrado.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (!_equipamentos.Any(equip => equip.Id == equipamento.Id))
                {
                    _equipamentos.Add(equipamento);
                    DataGridEquipamentos.ItemsSource = _equipamentos;
                    // The grid is given the same List instance it already shows, and a List raises
                    // no change events, so the refresh is needed to show the new row.
                    DataGridEquipamentos.Items.Refresh();
                    ListarHorarios();
                }
                else
                {
                    MessageBox.Show("O equipamento já foi adicionado.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK,
                   MessageBoxImage.Error);
            }
            finally
            {
                session.Close();
            }
        }
    }
    /// <summary>
    /// Rebuilds _equipamentos from the person's stored equipment, keeping only those whose Id is
    /// among the active ones. An inactive equipment stays on the entity but leaves the grid, and
    /// the next update save, which copies _equipamentos, drops it from the person.
    /// </summary>
    private void ValidarEquipamentos()
    {
        using (var session = Config.OpenSession())
        {
            try
            {
                var gestao = new GestaoService<Equipamento>(session);
                var equipamentosAtivos = gestao.ObterTodos().Where(x => x.Ativo).ToList();

                _equipamentos = _pessoa.Equipamentos.ToList();

                _equipamentos = _equipamentos.Where(e => equipamentosAtivos.Any(eAtivo => eAtivo.Id == e.Id)).ToList();

                DataGridEquipamentos.ItemsSource = _equipamentos;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK,
                   MessageBoxImage.Error);
            }
            finally
            {
                session.Close();
            }
        }
    }


    /// <summary>
    /// For each equipment the device is queried again and _horariosViewModel is replaced; cbHorario
    /// lists the schedules of every equipment in _equipamentos, one entry a name.
    /// _horariosEquipamentos is rebuilt, since btnAdicionarEquipamento calls this again.
    /// </summary>
    private void ListarHorarios()
    {
        // Cleared first because this runs again after each equipment is added, and the rows would
        // otherwise repeat.
        _horariosEquipamentos.Clear();
        var horariosTodos = new List<HorarioViewModel>();
        foreach (var equipamento in _equipamentos)
        {
            // A reader that cannot be reached throws out of this method. During loading the
            // constructor then stops the camera and rethrows; from btnAdicionarEquipamento the
            // error is shown.
            var idFace = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);
            var horarios = idFace.ObterTimeSpans();
            _horariosViewModel = new();

            var timeZones = idFace.ObterTodosOsTimeZones();

            foreach (var horario in horarios)
            {
                var inicioInicial = horario.start;
                var fimInicial = horario.end;

                // Converte os horários de segundos para um formato legível (hh:mm:ss)
                TimeSpan duracaoHorarioInicio = TimeSpan.FromSeconds(inicioInicial);
                // Start and end are seconds since midnight. Example: 28800 gives "08:00" and 64800
                // gives "18:00"; 86400 is one whole day, whose hh part prints as "00".
                TimeSpan duracaoHorarioFim = TimeSpan.FromSeconds(fimInicial);

                // Retorna os horários formatados como strings
                string inicioFormatado = duracaoHorarioInicio.ToString(@"hh\:mm");
                string fimFormatado = duracaoHorarioFim.ToString(@"hh\:mm");

                var novoHorario = new HorarioViewModel();

                // The schedule's name comes from the reader's time zone with the matching id,
                // upper-cased; btnAdicionarHorario later compares names the same upper-cased way.
                novoHorario.Nome = timeZones.Where(x => x.id == horario.time_zone_id).FirstOrDefault().name.ToUpper();
                novoHorario.Inicio = inicioFormatado;
                novoHorario.Fim = fimFormatado;

                // A flag value of 1 marks the day or holiday group as allowed; any other value
                // means not allowed.
                novoHorario.Domingo = horario.sun == 1;
                novoHorario.Segunda = horario.mon == 1;
                novoHorario.Terca = horario.tue == 1;
                novoHorario.Quarta = horario.wed == 1;
                novoHorario.Quinta = horario.thu == 1;
                novoHorario.Sexta = horario.fri == 1;
                novoHorario.Sabado = horario.sat == 1;
                novoHorario.FeriadosUm = horario.hol1 == 1;
                novoHorario.FeriadosDois = horario.hol2 == 1;
                novoHorario.FeriadosTres = horario.hol3 == 1;
                novoHorario.Id = horario.id;
                novoHorario.TimeZoneId = horario.time_zone_id;


                _horariosViewModel.Add(novoHorario);
            }


            // Names already in horariosTodos are skipped, so a name shared by two readers appears
            // once in cbHorario, with the values read from the first reader.
            horariosTodos.AddRange(_horariosViewModel.Where(h => horariosTodos.All(x => x.Nome != h.Nome)));

            // Without an access rule for this person on the reader, this equipment adds no rows,
            // and DataGridHorario is bound only if some reader has one.
            var userAccessRule = idFace.ObterUserAccessRulesPorId(_pessoa.Id);

            if (userAccessRule != null)
            {
                // Each time zone linked to the person's rule becomes one grid row for this
                // equipment.
                var accessRulesTimeZones = idFace.ObterAccessRulesTimeZones(userAccessRule.access_rules_id);

                foreach (var accessTimeZone in accessRulesTimeZones)
                {
                    var regraDeAcesso = idFace.ObterTimeZonesPorId(accessTimeZone.time_zone_id);
                    // The time zone is matched against TimeZoneId; HorarioViewModel.Id is the
                    // time span id.
                    var dt = _horariosViewModel.Where(x => x.TimeZoneId == regraDeAcesso.id).FirstOrDefault();

                    // The row keeps the rule id and time zone id from the reader, which
                    // RemoverHorario_Click passes back when deleting.
                    _horariosEquipamentos.Add(new HorarioEquipamentoItem
                    {
                        HorarioId = dt.Id,
                        HorarioNome = dt.Nome,
                        EquipamentoId = equipamento.Id,
                        EquipamentoNome = equipamento.Descricao,
                        AcessRules = accessTimeZone.access_rule_id,
                        TimeZones = accessTimeZone.time_zone_id
                    });

                }

                DataGridHorario.ItemsSource = _horariosEquipamentos;
            }
        }
        // Bound once, after every equipment's reader has been read.
        cbHorario.ItemsSource = horariosTodos;
    }


    /// <summary>
    /// After the user confirms, this finds the equipment among the saved ones, connects to its
    /// reader and deletes the link between the rule and the row's time zone. When the reader then
    /// reports no time zones for the person, the rule itself is deleted. The row is removed and the
    /// grid redrawn.
    /// </summary>
    private void RemoverHorario_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button button)
        {
            try
            {
                var acesso = button.DataContext as HorarioEquipamentoItem;

                // ValidaRemoverHorario returns true on No, which cancels the removal before
                // anything is sent to the reader.
                if (ValidaRemoverHorario(acesso))
                    return;

                // The equipment is resolved from the saved _pessoa.Equipamentos. A row whose
                // equipment is not in that list leaves equipamento null, and the catch block below
                // reports the error.
                var equipamento = _pessoa.Equipamentos.Where(x => x.Id == acesso.EquipamentoId).FirstOrDefault();
                var idface = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);
                //pega accees rules
                var acessRules = idface.ObterAccesRulesPessoa(_pessoa.Id);
                //deletar accessRuleTimeZone
                idface.DeletarAccessRuleTimeZonePorId(acesso.AcessRules, acesso.TimeZones, _pessoa.Id);
                // The access rule goes only when no time zone is left for the person, so removing
                // the last schedule removes the rule as well.
                if (idface.ObterTimeZonesPorPessoa(_pessoa.Id) == null)
                {
                    idface.DeletarAccessRules(acesso.AcessRules);
                }

                _horariosEquipamentos.Remove(acesso);

                // Detaching and reattaching the source makes the grid redraw from the collection.
                DataGridHorario.ItemsSource = null;
                DataGridHorario.ItemsSource = _horariosEquipamentos;

                MessageBox.Show("Horário removido com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK,
                   MessageBoxImage.Error);
            }
        }

    }


    /// <summary>
    /// Links the selected schedule to the person on the chosen equipment's reader. It creates a new
    /// access rule, with its portal, user and time zone links, when none exists. Otherwise it adds
    /// only a time zone link to the existing rule. The four ids start at 0 so the catch block can
    /// tell which records this call created.
    /// </summary>
    private void btnAdicionarHorario(object sender, RoutedEventArgs e)
    {
        IdFaceProvider idFace = null;
        HorarioEquipamentoItem novoHorarioEquipamento = null;
        long accessRule = 0;
        long userAccessRule = 0;
        long portalAccessRule = 0;
        long accessTimeZone = 0;

        try
        {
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

            var selectedHorario = cbHorario.SelectedItem;
            var selectedEquipamento = cbEquipamentoHorario.SelectedItem;

            // Extraímos os valores necessários
            var horarioNome = GetPropertyValue(selectedHorario, "Nome")?.ToString();
            var equipamentoNome = GetPropertyValue(selectedEquipamento, "Descricao")?.ToString();

            // Values are read by property name, because the combo items are used as plain objects;
            // a missing property gives null, which Convert.ToInt32 turns into 0.
            int horarioId = Convert.ToInt32(GetPropertyValue(selectedHorario, "Id"));
            int equipamentoId = Convert.ToInt32(GetPropertyValue(selectedEquipamento, "Id"));

            // Verificar duplicidade
            bool isDuplicate = _horariosEquipamentos.Any(item =>
                item.HorarioNome == horarioNome && item.EquipamentoId == equipamentoId);

            if (isDuplicate)
            {
                MessageBox.Show("Esta combinação de horário e equipamento já foi adicionada!");
                return;
            }

            // Criamos um novo item
            novoHorarioEquipamento = new HorarioEquipamentoItem
            {
                HorarioId = horarioId,
                HorarioNome = horarioNome,
                EquipamentoId = equipamentoId,
                EquipamentoNome = equipamentoNome
            };

            // The equipment is looked up in the saved person's list, which is also where
            // cbEquipamentoHorario gets its items.
            var equipamento = _pessoa.Equipamentos.Where(x => x.Id == equipamentoId).FirstOrDefault();
            idFace = LogarIdFace(equipamento.IP, equipamento.Usuario, equipamento.Senha);
            // The system information value identifies the reader's device; its Value is read only
            // when a new rule must be linked to that device's portal.
            long? infos = idFace.InformacaoDoSistema();
            // cbHorario holds the schedules of every equipment by name, so the time zone of that
            // name is taken from the chosen equipment.
            var timeZone = idFace.ObterTodosOsTimeZones().First(x => x.name?.ToUpper() == horarioNome).id;

            idFace.DeletarCustomEPins(_pessoa.Id);
            var regraExistente = idFace.ObterAccesRulesPessoa(_pessoa.Id);
            // Creation order is rule, portal link, user link, then time zone link, and each id is
            // kept as soon as it exists so a failure part-way can be undone.
            if (regraExistente == null)
            {
                accessRule = idFace.CriarAccesRules(_pessoa.Id);
                var devices = idFace.ObterDevices(infos.Value);
                var portais = idFace.ObterPortalsPorDeviceId(devices.id);
                portalAccessRule = idFace.CriarPortalAccesRules(portais.id, accessRule);
                userAccessRule = idFace.CriarUserAccessRules(_pessoa.Id, accessRule);
                accessTimeZone = idFace.CriarAccessRulesTimeZones(accessRule, timeZone);
            }
            else
            {
                accessTimeZone = idFace.CriarAccessRulesTimeZones(regraExistente.id, timeZone);
            }

            // The row keeps the rule and time zone just linked, so it can be removed before
            // reopening.
            novoHorarioEquipamento.AcessRules = regraExistente != null ? regraExistente.id : accessRule;
            // Stores the time zone id just linked, which is what RemoverHorario_Click passes back
            // to the reader.
            novoHorarioEquipamento.TimeZones = timeZone;
            _horariosEquipamentos.Add(novoHorarioEquipamento);
            // The collection raises change events, so the new row appears even though the grid
            // already shows this collection.
            DataGridHorario.ItemsSource = _horariosEquipamentos;

            MessageBox.Show("Horário adicionado com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            try
            {
                // Rollback happens only when this call created a new rule. Each linked record is
                // then deleted by that rule's id, and only if it was created. A failure while
                // adding to an existing rule undoes nothing.
                if (accessRule > 0)
                {
                    idFace.DeletarCustomEPins(_pessoa.Id);
                    idFace.DeletarAccessRules(accessRule);

                    if (portalAccessRule > 0)
                    {
                        idFace.DeletarPortalAccesRules(accessRule);
                    }

                    if (userAccessRule > 0)
                    {
                        idFace.DeletarUserAccessRules(accessRule);
                    }

                    if (accessTimeZone > 0)
                    {
                        idFace.DeletarAccessRulesTimeZones(accessRule);
                    }
                }
            }
            catch (Exception)
            {
                // A reader that cannot be reached keeps what was made; the first error is shown below.
            }

            MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK,
               MessageBoxImage.Error);
        }
    }




    /// <summary>
    /// Applies the same active-equipment filter as ValidarEquipamentos, but for the schedule
    /// equipment combo. It is based on the saved equipment only, so equipment added in this window
    /// appears there only after saving and reopening.
    /// </summary>
    private void ValidarHorarioEquipamento()
    {
        using (var session = Config.OpenSession())
        {
            try
            {
                var gestao = new GestaoService<Equipamento>(session);
                var equipamentosAtivos = gestao.ObterTodos().Where(x => x.Ativo).ToList();

                _equipamentosHorarios = _pessoa.Equipamentos.ToList();

                _equipamentosHorarios = _equipamentosHorarios.Where(e => equipamentosAtivos.Any(eAtivo => eAtivo.Id == e.Id)).ToList();

                var lista = _equipamentosHorarios;

                cbEquipamentoHorario.ItemsSource = cbEquipamentoHorario.ItemsSource = lista;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK,
                   MessageBoxImage.Error);
            }
            finally
            {
                session.Close();
            }
        }
    }

    /// <summary>
    /// Builds a new provider from the equipment's IP, user and password on every call; nothing is
    /// cached between calls.
    /// </summary>
    private IdFaceProvider LogarIdFace(string url, string login, string password)
    {
        IdFaceProvider idFaceProvider = new IdFaceProvider(url, login, password);
        return idFaceProvider;
    }

    /// <summary>
    /// Refused while a tag is filled in. Otherwise the equipment leaves the grid list at once. If
    /// it was among the saved equipment, the user confirms: No puts it back, and Yes removes the
    /// person's face from that reader, reports success and writes the person through
    /// AtualizarPessoa. Unsaved equipment is only taken off the grid.
    /// </summary>
    private void RemoverAcesso_Click(object sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrEmpty(txtag.Text))
        {
            MessageBox.Show("Não é possível remover o acesso quando a pessoa tem uma tag preenchida.", "Atenção"
           , MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (sender is Button button)
        {
            var acesso = button.DataContext as Equipamento;

            // A match here means the equipment was already saved for the person; only then does
            // removal touch the reader and the database.
            var equipamentoPessoa = _pessoa.Equipamentos.Where(x => x.Id == acesso.Id).FirstOrDefault();


            if (acesso != null)
            {
                _equipamentos.Remove(acesso);
                using (var session = Config.OpenSession())
                {
                    try
                    {
                        var pessoaService = new PessoaService(session);
                        // With no saved equipment there is nothing to undo on any reader, so only
                        // the grid is refreshed.
                        if (_pessoa.Equipamentos.Count > 0)
                        {
                            if (equipamentoPessoa == null) // Remove da listview, mas não do equipamento da pessoa, pois não estava no equipamento que ela possui acesso
                            {
                                AtualizarGrid();
                                return;
                            }
                            else
                            {
                                if (ValidaRemoverAcesso(acesso))
                                {
                                    // On No the equipment goes back to the list that is saved later.
                                    _equipamentos.Add(acesso);
                                    return;
                                }
                                else
                                {
                                    //Deleta imagem da pessoa do dispositivo, se ela não estiver no dispositivo, ele ignora o comando e remove apenas do sistema
                                    var idface = LogarIdFace(acesso.IP, acesso.Usuario, acesso.Senha);

                                    if (idface != null)
                                        pessoaService.RemoverFaceId(_pessoa.Id, idface);

                                    AtualizarGrid();

                                    MessageBox.Show("Acesso removido com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);

                                    // The write uses the values already in _pessoa; form edits not
                                    // yet mapped by a Save press are not included. Its result is
                                    // not checked, and any warning it shows appears after the
                                    // success message.
                                    AtualizarPessoa(pessoaService);
                                }

                            }
                        }
                        else
                        {
                            AtualizarGrid();
                        }

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK,
                           MessageBoxImage.Error);

                        // On error the grid shows the saved equipment again rather than the edited
                        // list.
                        DataGridEquipamentos.ItemsSource = null;
                        DataGridEquipamentos.ItemsSource = _pessoa.Equipamentos;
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
    /// Returns true on No, which cancels the schedule removal.
    /// </summary>
    private bool ValidaRemoverHorario(HorarioEquipamentoItem horario)
    {
        return MessageBox.Show("Atenção: O horário: " + horario.HorarioNome + " será removido da pessoa: Deseja continuar ? ", "Confirmação"
        , MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No;
    }

    /// <summary>
    /// Resetting ItemsSource to null before the list forces a redraw, since a List raises no change
    /// events.
    /// </summary>
    private void AtualizarGrid()
    {
        DataGridEquipamentos.ItemsSource = null;
        DataGridEquipamentos.ItemsSource = _equipamentos;
    }

    /// <summary>
    /// Looks for a public property with the given name first. It then tries an
    /// IDictionary&lt;string, object&gt; key, as with an ExpandoObject, and returns null when
    /// neither matches or obj is null. Example: "Nome" on a HorarioViewModel is read through the
    /// property branch.
    /// </summary>
    private object GetPropertyValue(object obj, string propertyName)
    {
        if (obj == null) return null;

        var propertyInfo = obj.GetType().GetProperty(propertyName);
        if (propertyInfo != null)
        {
            return propertyInfo.GetValue(obj, null);
        }

        var dictionary = obj as IDictionary<string, object>;
        if (dictionary != null && dictionary.ContainsKey(propertyName))
        {
            return dictionary[propertyName];
        }

        return null;
    }





    /// <summary>
    /// Runs on every close, whether after a save or on cancel. The camera is stopped on a worker
    /// because WaitForStop could otherwise block while a frame waits on the UI thread.
    /// OnPessoaSalva is then raised, after btnSalvar_Click may already have raised it.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);

        Task.Run(() =>
        {
            if (videoSource != null && videoSource.IsRunning)
            {
                videoSource.SignalToStop();
                videoSource.WaitForStop();
            }
        });
        OnPessoaSalva?.Invoke();
    }
}
