/*
 * Abstract base that meets IPinpad by declaring fourteen abstract members with no fields or shared
 * code, so each concrete pinpad class implements all of them itself.
 */
using System;
using ZalraVex.Interface;

namespace eiserver
{
    abstract class Pinpad : IPinpad
    {
        public abstract bool displayMessage(String msg);

        public abstract bool testPinPad(String msg);

        public abstract bool testPinPadConnection();

        public abstract void initializePinPad();

        public abstract String getKey();

        public abstract bool isDebit();

        /// <summary>
        /// GetPin and enterPin both take the account, a return flag and the amount; only GetPin
        /// also takes strictDebit.
        /// </summary>
        public abstract String GetPin(String account, bool strictDebit, bool isReturn, decimal amt);

        public abstract void openPort();

        public abstract void closePort();

        public abstract void resetPinPad();

        public abstract String enterPin(String account, bool isReturn, decimal amt);

        public abstract void beep();

        public abstract void hostDone();

        public abstract string getName();
    }
}
