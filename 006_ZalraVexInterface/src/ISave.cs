/*
 * Declares a contract requiring a bool-returning Save and a Dispose method.
 */
namespace ZalraVex.Interface
{
    public interface ISave
    {
        bool Save();
        /// <summary>
        /// Declared here rather than inherited from IDisposable, so an ISave-typed variable cannot
        /// go in a using statement.
        /// </summary>
        void Dispose();

    }
}
