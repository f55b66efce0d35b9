/*
 * Data holder for a license key and its expiry date.
 */
using System;

public class LicencaClienteResponse
{
    public string Chave { get; set; }
    public DateTime ValidoAte { get; set; }
}
