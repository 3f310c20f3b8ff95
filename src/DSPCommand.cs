/*
 * Lists the command kinds a DSP packet can carry, numbered by declaration order.
 */
namespace EVTARIX.obvoDex.EVM
{
    #region Using Directives

    using System;
    using System.Windows.Forms;

    #endregion

    /// <summary>
    /// Type of packet commands DSP can decode
    /// </summary>
    public enum DSPCommand
    {
        /// <summary>
        /// LED is 0 and each later member is one higher, so adding or reordering members shifts
        /// later values.
        /// </summary>
        LED,
        LoopPacket,
        SVID_Command,
        ResetDSP,
        PreClocks,
        EnterBurstMode,
        StartBurst,
        TestVectors_WrongStartPattern,
        TestVectors_WrongEndPattern,
        TestVectors_WrongParity,
        TestVectors_Clock,
        /// <summary>
        /// The four NotUsed members take 11 to 14, which places Pulse_GPIO12 at 15.
        /// </summary>
        NotUsed_1,
        NotUsed_2,
        NotUsed_3,
        NotUsed_4,
        Pulse_GPIO12
    };

}
