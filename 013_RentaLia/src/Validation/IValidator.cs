using System.Collections.Generic;

namespace RentaLia.Validation
{
    /// <summary>Checks an entry model; each string returned names one problem, none means valid.</summary>
    public interface IValidator<in T>
    {
        IEnumerable<string> Validate(T target);
    }
}
