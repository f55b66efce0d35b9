/*
 * Keeps a string dictionary in a per-user file under the local application data folder. Salvar
 * serialises the dictionary to JSON and encrypts it with Windows DPAPI in CurrentUser scope, and
 * Ler reverses both steps. Only the same Windows user account can therefore decrypt the file.
 * Existe tells whether the file is present, not whether it can be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BRAVITRA.Extensions;
using Newtonsoft.Json;

public static class LicenseManager
{
    private static readonly string PastaLicenca = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "BRAVITRA"
    );

    private static readonly string CaminhoLicenca = Path.Combine(PastaLicenca, "licenca.json");

    /// <summary>
    /// Creates the folder on first save and then overwrites the whole file, so the last saved
    /// dictionary replaces any earlier one.
    /// </summary>
    public static void Salvar(Dictionary<string, string> dados)
    {
        if (!Directory.Exists(PastaLicenca))
        {
            Directory.CreateDirectory(PastaLicenca);
        }
        string json = JsonConvert.SerializeObject(dados);


        byte[] dadosCriptografados = ProtectedData.Protect(
            Encoding.UTF8.GetBytes(json),
            null,
            DataProtectionScope.CurrentUser
        );

        File.WriteAllBytes(CaminhoLicenca, dadosCriptografados);
        // Marks the file hidden after every write.
        File.SetAttributes(CaminhoLicenca, FileAttributes.Hidden);
    }

    /// <summary>
    /// Throws FileNotFoundException when no file has been saved; Unprotect throws when the bytes
    /// were written by another user or are damaged.
    /// </summary>
    public static Dictionary<string, string> Ler()
    {
        if (!File.Exists(CaminhoLicenca))
            throw new FileNotFoundException("Arquivo de licença não encontrado!");

        byte[] dadosCriptografados = File.ReadAllBytes(CaminhoLicenca);
        byte[] dadosDescriptografados = ProtectedData.Unprotect(
            dadosCriptografados,
            null,
            DataProtectionScope.CurrentUser
        );
        string json = Encoding.UTF8.GetString(dadosDescriptografados);

        return JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
    }

    public static bool Existe()
    {
        return File.Exists(CaminhoLicenca);
    }

}
