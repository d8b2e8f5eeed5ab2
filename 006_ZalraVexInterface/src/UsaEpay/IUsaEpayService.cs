namespace ZalraVex.Interface.UsaEpay
{
    /// <summary>The USAePay service a Devices DLL provides (BritetecHal.LoadService).</summary>
    public interface IUsaEpayService
    {
    }
}
