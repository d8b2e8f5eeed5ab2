// Stand-in for the ServiceStack client library (not served here): only the members the suite calls.
namespace ServiceStack
{
    /// <summary>Marks a request DTO with the type of its response.</summary>
    public interface IReturn<T>
    {
    }
}
