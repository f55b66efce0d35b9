/*
 * Lists vehicle makes as 125 enum members, each with display text in a Description attribute that
 * differs from the identifier wherever the text has a space or hyphen. No member has an explicit
 * value, so each number is its position: NENHUM is 0 and OUTROS is 124. Adding, removing or moving
 * a member renumbers everything after it, so any number kept outside the enum points to a
 * different member after such a change.
 */
using System.ComponentModel;

namespace BRAVITRA.Enums
{
    public enum Marcas
    {
        /// <summary>
        /// NENHUM, shown as SELECIONE, is 0 and therefore default(Marcas), so an unset field reads
        /// as the placeholder rather than as a real make.
        /// </summary>
        [Description("SELECIONE")]
        NENHUM,

        /// <summary>
        /// Declaration order is close to alphabetical by description but not exactly, so a list
        /// that must appear sorted has to be ordered by its text rather than by number.
        /// </summary>
        [Description("AMAZONAS")]
        AMAZONAS,
        
        [Description("ACURA")]
        ACURA,

        [Description("ADMAO")]
        ADMAO,

        [Description("AGRALE")]
        AGRALE,

        /// <summary>
        /// Identifiers drop the spaces and hyphens of their text, so Enum.Parse on a displayed
        /// description fails for every multi-word make; text typed by a user has to be matched
        /// against the Description values.
        /// </summary>
        [Description("ALFA ROMEO")]
        ALFAROMEO,

        [Description("AMERICAR")]
        AMERICAR,

        [Description("ASIA")]
        ASIA,

        [Description("ASTON MARTIN")]
        ASTONMARTIN,

        [Description("AUDI")]
        AUDI,

        [Description("AUSTIN-HEALEY")]
        AUSTINHEALEY,

        [Description("AVALLONE")]
        AVALLONE,

        [Description("BEACH")]
        BEACH,

        [Description("BENTLEY")]
        BENTLEY,

        [Description("BIANCO")]
        BIANCO,

        [Description("BMW")]
        BMW,

        [Description("BRM")]
        BRM,

        [Description("BUGRE")]
        BUGRE,

        [Description("BUGWAY")]
        BUGWAY,

        [Description("BUICK")]
        BUICK,

        [Description("BYD")]
        BYD,

        [Description("CADILLAC")]
        CADILLAC,

        [Description("CAOA CHERY")]
        CAOACHERY,

        [Description("CBT")]
        CBT,

        [Description("CHAMONIX")]
        CHAMONIX,

        [Description("CHEDA")]
        CHEDA,

        /// <summary>
        /// Numbers follow position: counting NENHUM as 0, the member below is 26.
        /// </summary>
        [Description("CHEVROLET")]
        CHEVROLET,

        [Description("CHRYSLER")]
        CHRYSLER,

        [Description("CITROEN")]
        CITROEN,

        [Description("DAEWOO")]
        DAEWOO,

        [Description("DAFRA")]
        DAFRA,

        [Description("DUCATI")]
        DUCATI,

        [Description("DAIHATSU")]
        DAIHATSU,

        [Description("DE SOTO")]
        DESOTO,

        [Description("DKW-VEMAG")]
        DKWVEMAG,

        [Description("DODGE")]
        DODGE,

        [Description("EDSEL")]
        EDSEL,

        [Description("EFFA")]
        EFFA,

        [Description("EMIS")]
        EMIS,

        [Description("ENGESA")]
        ENGESA,

        [Description("ENVEMO")]
        ENVEMO,

        [Description("FARUS")]
        FARUS,

        [Description("FERCAR BUGGY")]
        FERCARBUGGY,

        [Description("FERRARI")]
        FERRARI,

        [Description("FIAT")]
        FIAT,

        [Description("FORD")]
        FORD,

        [Description("FYBER")]
        FYBER,

        [Description("GEELY")]
        GEELY,

        [Description("GMC")]
        GMC,

        [Description("GURGEL")]
        GURGEL,

        [Description("GWM")]
        GWM,

        [Description("HAFEI")]
        HAFEI,

        [Description("HARLEY-DAVIDSON")]
        HARLEYDAVIDSON,

        [Description("HONDA")]
        HONDA,

        [Description("HUDSON")]
        HUDSON,

        [Description("HUMMER")]
        HUMMER,

        /// <summary>
        /// The member below is 56, and a stored 56 would name a different make after any insert
        /// above this point.
        /// </summary>
        [Description("HYUNDAI")]
        HYUNDAI,

        [Description("INFINITI")]
        INFINITI,

        [Description("IVECO")]
        IVECO,

        [Description("JAC")]
        JAC,

        [Description("JAGUAR")]
        JAGUAR,

        [Description("JEEP")]
        JEEP,

        [Description("JINBEI")]
        JINBEI,

        [Description("KAWASAKI")]
        KAWASAKI,

        [Description("KIA")]
        KIA,

        [Description("LADA")]
        LADA,

        [Description("LAMBRETA")]
        LAMBRETA,

        [Description("LAMBORGHINI")]
        LAMBORGHINI,

        [Description("LAND ROVER")]
        LANDROVER,

        [Description("LEXUS")]
        LEXUS,

        [Description("LIFAN")]
        LIFAN,

        [Description("LINCOLN")]
        LINCOLN,

        [Description("LOTUS")]
        LOTUS,

        [Description("MAHINDRA")]
        MAHINDRA,

        [Description("MARCOPOLO")]
        MARCOPOLO,

        [Description("MASERATI")]
        MASERATI,

        [Description("MAZDA")]
        MAZDA,

        [Description("MCLAREN")]
        MCLAREN,

        [Description("MENON")]
        MENON,

        [Description("MERCEDES-BENZ")]
        MERCEDESBENZ,

        [Description("MERCURY")]
        MERCURY,

        [Description("MG")]
        MG,

        [Description("MINI")]
        MINI,

        [Description("MITSUBISHI")]
        MITSUBISHI,

        [Description("MIURA")]
        MIURA,

        [Description("MOBBY")]
        MOBBY,

        [Description("MORRIS")]
        MORRIS,

        [Description("MP LAFER")]
        MPLAFER,

        [Description("NETA")]
        NETA,

        [Description("NISSAN")]
        NISSAN,

        [Description("OPEL")]
        OPEL,

        [Description("PAG")]
        PAG,

        [Description("PEUGEOT")]
        PEUGEOT,

        [Description("PLYMOUTH")]
        PLYMOUTH,

        [Description("PONTIAC")]
        PONTIAC,

        [Description("PORSCHE")]
        PORSCHE,

        [Description("PUMA")]
        PUMA,

        [Description("RAM")]
        RAM,

        [Description("RENAULT")]
        RENAULT,

        [Description("RIVIAN")]
        RIVIAN,

        [Description("ROLLS-ROYCE")]
        ROLLSROYCE,

        [Description("SATURN")]
        SATURN,

        [Description("SEAT")]
        SEAT,

        [Description("SERES")]
        SERES,

        [Description("SHINERAY")]
        SHINERAY,

        [Description("SHELBY")]
        SHELBY,

        [Description("SMART")]
        SMART,

        [Description("SSANGYONG")]
        SSANGYONG,

        [Description("STUDEBAKER")]
        STUDEBAKER,

        [Description("SUBARU")]
        SUBARU,

        [Description("SUNBEAM")]
        SUNBEAM,

        [Description("SUNDOWN")]
        SUNDOWN,

        [Description("SUZUKI")]
        SUZUKI,

        [Description("TAC")]
        TAC,

        [Description("TESLA")]
        TESLA,

        [Description("TOYOTA")]
        TOYOTA,

        [Description("TRIUMPH")]
        TRIUMPH,

        [Description("TROLLER")]
        TROLLER,

        /// <summary>
        /// The member below is 118, six places before OUTROS.
        /// </summary>
        [Description("VOLKSWAGEN")]
        VOLKSWAGEN,

        [Description("VOLVO")]
        VOLVO,

        [Description("YAMAHA")]
        YAMAHA,

        [Description("WAKE")]
        WAKE,

        [Description("WILLYS")]
        WILLYS,

        [Description("WILLYS OVERLAND")]
        WILLYSOVERLAND,

        /// <summary>
        /// OUTROS, the last member, is 124; a make added after it keeps every existing number but
        /// leaves OUTROS no longer at the end.
        /// </summary>
        [Description("OUTROS")]
        OUTROS,
    }

}
