/*
 * Defines the shared vocabulary for talking to the pinpad: sets of tag names, transaction option
 * flags, the command list, status code names, and the IPclManager contract that IcmCommandsManager
 * drives to connect, send and close.
 */
namespace IcmPcl
{
    public enum TLVTags
    {
        t4F,
        t9F12,
        t50,
        t5F30,
        t5F34,
        t9F34,
        tC2,
        t95,
        t9F27,
        t9F26,
        t9B,
        t9F39,
        t8A,
        t99,
        t5F2A,
        t82,
        t84,
        t9A,
        t9C,
        t9F02,
        t9F03,
        t9F09,
        t9F10,
        t9F1A,
        t9F1E,
        t9F33,
        t9F35,
        t9F36,
        t9F37,
        t9F41,
        t9F42,
        t9F53,
        t5F20,
        t57,
        t5A,
        t5F24,
        tC2_1,
        tC2_2,
        t5F28,
        t9F15
    }

    /// <summary>
    /// Utilities.ParseResponse maps each three-character response tag to a member here with a
    /// case-insensitive Enum.Parse. A member name must therefore match the tag text, and a tag with
    /// no member makes the whole parse fail.
    /// </summary>
    public enum PCLTags
    {
        RET,
        PEW,
        PES,
        MEX,
        PAN,
        PCC,
        MTO,
        MDA,
        MTI,
        MA1,
        MA2,
        MOT,
        MCC,
        TLV,
        PNM,
        PT1,
        PT2,
        PCV,
        PEM,
        PR1,
        PEZ,
        PEY,
        PTX,
        M38,
        M39,
        M55,
        MET, 
        MID
    }

    public enum TrxRule
    {
        CVVRequired,
        CVVNotRequired,
        ExpirationDateNotRequired,
        CVVExpirationDateNotRequired
    }

    public enum QPSRule
    {
        NoQPS,
        QPS
    }

    public enum PinValidation
    {
        OnlineNotForced,
        OnlineForced
    }

    /// <summary>
    /// Unlike the other enums here, values start at 1, so default(TrxType) is 0 and matches no
    /// member.
    /// </summary>
    public enum TrxType
    {
        Sale = 1,
        Return = 2
    }

    public interface IPclManager
    {
        bool sendReceive(string message, bool isOnlySend, bool keepSocket);
        bool SendCommand(byte[] message, out string response, out string statusMessage, int ReceiveTimeout = 90000);
        bool StartCommunication();
        bool StopCommunication();
        bool StartTCPCommunication(string settingIpPinpad, int port = 1080);
        bool EndTCPCommunication();
        int AddDynamicBridge(int port, int direction);
        bool GetServerStatus();
    }

    /// <summary>
    /// Values are positional and do not follow the names (CC4 is 2, CE1 is 4). Utilities looks up
    /// each request format by member, so every member needs an entry in
    /// CommandRequestFormatDictionary.
    /// </summary>
    public enum Command
    {
        CC0 = 0,
        CC1 = 1,
        CC4 = 2,
        CC6 = 3,
        CE1 = 4,
        CE4 = 5,
        CE6 = 6,
        CA0 = 7,
        CA1 = 8,
        CA2 = 9,
        CA5 = 10,
        CA6 = 11,
        CA8 = 12,
        CA9 = 13,
        CUSTOM = 14,
        Ticket = 15
    }

    /// <summary>
    /// Underlying values are ordinal positions, not the digits in the names: S_14 is 14 but S_50 is
    /// 15 and S_99 is 19.
    /// </summary>
    public enum StatusCode
    {
        S_00,
        S_01,
        S_02,
        S_03,
        S_04,
        S_05,
        S_06,
        S_07,
        S_08,
        S_09,
        S_10,
        S_11,
        S_12,
        S_13,
        S_14,
        S_50,
        S_55,
        S_56,
        S_89,
        S_99
    }

}
