using System;
using System.Windows.Controls;

namespace ZalraVex.Interface
{
    /// <summary>A card device driver (ZalraVex.*.dll, loaded by BritetecHAL).</summary>
    public interface IDevice : IDisposable
    {
        /// <summary>The id the current transaction is reported under.</summary>
        string UniqueTransId { get; set; }

        /// <summary>The device's name, as the EI server shows and compares it (for example "Clover").</summary>
        string DeviceName { get; }
        /// <summary>True when the captured signature is shown to the cashier after a transaction.</summary>
        bool DisplaySignature { get; }

        /// <summary>The COM port or address the device is reached on.</summary>
        void SetPort(string portName);
        void OpenPort();
        /// <summary>True when the device answers.</summary>
        bool CheckConnection();
        bool IsActive();
        /// <summary>Runs the transaction held in the hub's TransFields; the result comes back as a message.</summary>
        void DoTransaction();
        /// <summary>Asks the device for the customer's signature; false when it could not be started.</summary>
        bool RequestSignature();
        void SetCard(bool debitEnabled);
        bool DisplayText(string text);
        /// <summary>Shows the hub's FormFields on the device; the button pressed goes to FormFields.Result.</summary>
        bool ShowForm();
        /// <summary>Sends an idle-screen image (a zip) to the device.</summary>
        bool UpdateImage(string file);
        bool Reboot();
        void ResetPinpad();
        void HardReset();
        /// <summary>Takes the device out of the transaction.</summary>
        void Offline();
        /// <summary>The device's settings panel for the EI server's setup.</summary>
        UserControl GetUserControl();
        /// <summary>Closes the open batch; the totals go to the hub's CloseBatchFields.</summary>
        void CloseBatch();
    }
}
