namespace ZalraVex.Interface
{
    /// <summary>
    /// A card device's settings panel as the Setup window drives it: Save writes the panel into
    /// the settings (false when a value is invalid), UpdateSelectedDeviceState re-reads the
    /// "selected PIN pad" box, Dispose ends the panel.
    /// </summary>
    public interface IDeviceControl
    {
        bool Save();
        void UpdateSelectedDeviceState();
        void Dispose();
    }

    /// <summary>A processor's settings panel in the Setup window.</summary>
    public interface IProcessorControl
    {
        bool IsDirty { get; set; }
        void SaveSettings();
    }

    // Each card device's settings panel, registered in the container under its own interface so
    // the device driver's GetUserControl can resolve it.
    public interface IMagtekIPadControl : IDeviceControl { }
    public interface IMt30Control : IDeviceControl { }
    public interface IPINPadEmulatorControl : IDeviceControl { }
    public interface IRbaControl : IDeviceControl { }
    public interface IS80Control : IDeviceControl { }
    public interface ISoftPayControl : IDeviceControl { }
    public interface IMp200Control : IDeviceControl { }
    public interface ITransLinkControl : IDeviceControl { }
    public interface IIct250Control : IDeviceControl { }
    public interface ICloverControl : IDeviceControl { }
    public interface ICloverAdvancedControl : IDeviceControl { }

    // Windows of the EI server, registered in the container.
    /// <summary>The Setup window; ShowDialog is true when the setup was saved or downloaded.</summary>
    public interface ISetup
    {
        bool? ShowDialog();
    }
    /// <summary>The recurring-billing editor of the current customer; ShowDialog is true when saved.</summary>
    public interface IRecurringPayments : System.IDisposable
    {
        bool? ShowDialog();
    }
    public interface IPinpadSplash { }
}
