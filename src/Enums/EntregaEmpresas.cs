/*
 * Lists delivery sources as enum members whose display text sits in a Description attribute;
 * ToString returns the identifier, which differs from that text wherever it has a space or an
 * accent, so display code must read the attribute.
 */
using System.ComponentModel;

namespace BRAVITRA.Enums
{
    public enum EntregaEmpresas
    {
        /// <summary>
        /// NENHUM is 0, so default(EntregaEmpresas) is this SELECIONE placeholder; no member has an
        /// explicit value, so each number is its position, ending with OUTRAS at 21, and inserting
        /// a member shifts every number after it.
        /// </summary>
        [Description("SELECIONE")]
        NENHUM,
        [Description("ALIEXPRESS")]
        ALIEXPRESS,
        [Description("AMAZON")]
        AMAZON,
        [Description("B2W")]
        B2W,
        [Description("CORREIOS")]
        CORREIOS,
        [Description("DAKI")]        
        DAKI,
        [Description("FEDEX")]        
        FEDEX,
        [Description("IFOOD")]        
        IFOOD,
        [Description("JADLOG")]
        JADLOG,
        [Description("JAMES DELIVERY")]        
        JAMESDELIVERY,
        [Description("LOGGI")]        
        LOGGI,
        [Description("LOJAS AMERICANAS")]        
        LOJASAMERICANAS,
        [Description("MAGAZINE LUIZA")]
        MAGALU,        
        [Description("MERCADO LIVRE")]        
        MERCADOLIVRE,
        [Description("PÚBLICO")]
        PÚBLICO,
        [Description("RAPPI")]        
        RAPPI,
        [Description("TRANSFOLHA")]        
        TRANSFOLHA,
        [Description("TNT")]        
        TNT,
        [Description("UBER")]
        UBER,
        [Description("VTEX")]        
        VTEX,
        [Description("WALLMART")]        
        WALLMART,
        [Description("OUTRAS")]        
        OUTRAS,        
    }
}
