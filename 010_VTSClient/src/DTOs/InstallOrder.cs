/*
 * Plain data shapes for install orders, and for link records that pair an IOSId with a SoftwareId.
 */
namespace VTS.Client.DTOs
{
    public class InstallOrder
    {
        public long InstallOrderId { get; set; }
        public string InstallOrderName{ get; set; }
        public bool Active { get; set; }
    }
    
    public class InstallOrder_Software : ObjectBase
    {
        public long IOSId { get; set; }        
        public long SoftwareId { get; set; }        
    }
}
