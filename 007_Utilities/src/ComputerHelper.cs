/*
 * Treats a computer as frozen only when it exists and its Frozen flag is set.
 */
using VTS.Client.DTOs;

namespace Utilities
{
    public class ComputerHelper
    {
        public static bool IsFrozen(Computer computer)
        {
            return computer != null && computer.Frozen;
        }
    }
}
