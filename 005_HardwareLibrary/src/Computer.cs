/*
 * Copies VTS.Client's Computer into this library's subclass, so callers get the suite's type with
 * the same values.
 */
namespace HardwareLibrary
{
    /// <summary>A computer as VTS knows it: VTS.Client's Computer under the name the suite uses.</summary>
    public class Computer : VTS.Client.DTOs.Computer
    {
        internal static Computer From(VTS.Client.DTOs.Computer computer)
        {
            // A null computer gives null. Otherwise a new instance copies eight properties, from
            // ComputerId to Deleted.
            if (computer == null) return null;
            return new Computer
            {
                ComputerId = computer.ComputerId,
                ComputerName = computer.ComputerName,
                LocationId = computer.LocationId,
                Frozen = computer.Frozen,
                CreatedOn = computer.CreatedOn,
                UpdatedOn = computer.UpdatedOn,
                Active = computer.Active,
                Deleted = computer.Deleted
            };
        }
    }
}
