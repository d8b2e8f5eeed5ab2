using System.Collections.Generic;

namespace RentaLia.Interfaces
{
    /// <summary>Geographic lists for entry forms.</summary>
    public interface IGeoDataService
    {
        IEnumerable<string> GetAllStates();
    }

    /// <summary>ACH account types and payment formats for check entry.</summary>
    public interface IAchService
    {
        bool UseAchFormat { get; }
        IEnumerable<string> GetAchTypes();
        IEnumerable<string> GetAchFormats();
        string GetDefaultAchFormat();
    }
}
