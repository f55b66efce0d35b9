/*
 * Lists bookable common areas as 26 members numbered by position, NENHUM at 0 through OUTROS at
 * 25, with display text in Description; the text has spaces, accents and a slash that the
 * identifiers drop, so ToString gives the identifier, not the text.
 */
using System.ComponentModel;

namespace BRAVITRA.Enums
{
    public enum Reservas
    {
        /// <summary>
        /// Because NENHUM (SELECIONE) is 0, it is the value an unset Reservas field holds.
        /// </summary>
        [Description("SELECIONE")]
        NENHUM,
        [Description("ACADEMIA")]
        ACADEMIA,
        [Description("PLAYGROUND")]
        PLAYGROUND,
        [Description("BAR")]
        BAR,
        [Description("BRINQUEDOTECA")]
        BRINQUEDOTECA,
        [Description("CAMPO DE FUTEBOL")] 
        CAMPOFUTEBOL,
        [Description("CHURRASQUEIRA")]
        CHURRASQUEIRA,
        [Description("COZINHA")]
        COZINHA,
        [Description("ESPAÇO PET")]        
        ESPACOPET,
        [Description("ESTACIONAMENTO")]
        ESTACIONAMENTO,
        [Description("ESPAÇO GOURMET")]
        ESPAÇOGOURMET,
        [Description("PISCINA ADULTO")]
        PISCINAADULTO,
        [Description("PISCINA INFANTIL")]
        PISCINAINFANTIL,
        [Description("QUADRA DE BASQUETE")]
        QUADRABASQUETE,
        [Description("QUADRA DE FUTEBOL")]
        QUADRAFUTEBOL,
        [Description("QUADRA DE TÊNIS")]
        QUADRATENIS,
        [Description("QUADRA DE VÔLEI")]
        QUADRAVOLEI,
        [Description("SALÃO DE FESTAS")]
        SALAOFESTAS,
        [Description("SAUNA")]
        SAUNA,
        /// <summary>
        /// The description contains a slash, which no identifier can hold, so text and identifier
        /// differ here.
        /// </summary>
        [Description("SALA/ESPAÇO")]        
        SALAESPACO,
        [Description("SALA DE CINEMA")]
        SALACINEMA,
        [Description("SALA DE HOME OFFICE")]
        SALAHOMEOFFICE,
        [Description("SALA DE JOGOS")]
        SALAJOGOS,
        [Description("SALA DE TERAPIA")]
        SALATERPIA,
        [Description("SALA DE TV")]
        SALATV,
        [Description("OUTROS")]
        OUTROS
    }
}
