/*
 * Declares a serial PIN pad's calls: opening and closing its port, initializing and resetting it,
 * showing text, reading keys and asking for a PIN for an account and amount.
 */
using System;

namespace ZalraVex.Interface
{
    /// <summary>A serial PIN pad.</summary>
    public interface IPinpad
    {
        bool displayMessage(String msg);
        bool testPinPad(String msg);
        bool testPinPadConnection();
        void initializePinPad();
        String getKey();
        bool isDebit();
        String GetPin(String account, bool strictDebit, bool isReturn, decimal amt);
        void openPort();
        void closePort();
        void resetPinPad();
        String enterPin(String account, bool isReturn, decimal amt);
        void beep();
        void hostDone();
        string getName();
    }
}
