using System.Collections.Generic;
using RentaLia.Interfaces;

namespace RentaLia.Services
{
    /// <summary>
    /// Geographic lists for the entry forms: the two-letter codes of the US states, the District of
    /// Columbia and the territories, offered as the driver's-licence state on check entry.
    /// </summary>
    public class GeoDataService : IGeoDataService
    {
        private static readonly string[] States =
        {
            "AL", "AK", "AZ", "AR", "CA", "CO", "CT", "DE", "DC", "FL", "GA", "HI", "ID", "IL", "IN", "IA",
            "KS", "KY", "LA", "ME", "MD", "MA", "MI", "MN", "MS", "MO", "MT", "NE", "NV", "NH", "NJ", "NM",
            "NY", "NC", "ND", "OH", "OK", "OR", "PA", "RI", "SC", "SD", "TN", "TX", "UT", "VT", "VA", "WA",
            "WV", "WI", "WY", "AS", "GU", "MP", "PR", "VI",
        };

        public IEnumerable<string> GetAllStates() => States;
    }
}
