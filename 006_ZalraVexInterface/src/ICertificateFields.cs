namespace ZalraVex.Interface
{
    /// <summary>The Local Server processor's certificate (HardwareLibrary.CertificateFields).</summary>
    public interface ICertificateFields
    {
        /// <summary>
        /// Connects to the Local Server (CommunicationFields MachineNameIP and Port), shows its
        /// certificate for the user to accept, and trusts it when accepted. False, with the reason
        /// in message, otherwise.
        /// </summary>
        bool Register(ref string message);
    }
}
