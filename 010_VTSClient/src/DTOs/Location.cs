/*
 * A location record and its request and reply wrappers. VtsTools sends a LocationRequest with only
 * Id set, then reads Location from the LocationResponse it gets back.
 */
namespace VTS.Client.DTOs
{
    public class Location : ObjectBase
    {
        public string LocationId { get; set; }
        public string LocationName { get; set; }
        public string MerchantId { get; set; }
        public long CompanyId { get; set; }
        public string LocationContact { get; set; }
    }

    public class LocationRequest : ServiceStack.IReturn<Location>
    {
        public string Id { get; set; }
        public Location Location { get; set; }
    }

    public class LocationResponse
    {
        public Location Location { get; set; }        
    }
}
