namespace ZalraVex.Interface
{
    public partial interface IEasyIntegrator
    {
        /// <summary>The customer vault of the current request.</summary>
        ICustomer Customer { get; }
    }
}
