/*
 * Event codes with explicit values, so declaration order does not matter; 9 and 10 have no member,
 * and casting either gives an unnamed value.
 */
namespace BRAVITRA.Enums
{
    public enum EventTypes
    {
        none = 0,
        DeviceInvalid = 1,
        parameter_invalid = 2,
        NotIdentify = 3,
        IdentifyPending = 4,
        identifyTimeOut = 5,
        AccessDeny = 6,
        Allow = 7,
        AccessPending = 8,
        GiveUp = 13,
        Buttonhole = 11,
        InterfaceWeb = 12
    }
}
