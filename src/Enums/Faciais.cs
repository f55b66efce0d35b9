/*
 * Five facial options numbered 0 to 4 by position, each with display text in Description; there is
 * no placeholder member, so the default value is the first member.
 */
using System.ComponentModel;

namespace BRAVITRA.Enums
{
    public enum Faciais
    {
        [Description("CONTROL ID")]
        CONTROLID,
        [Description("INTELBRAS")]
        INTELBRAS,
        [Description("HIKVISION")]
        HIKVISION,
        [Description("KNUP")]
        KNUP,
        [Description("PAPAIZ")]
        PAPAIZ
    }
}
