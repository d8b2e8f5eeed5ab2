/*
 * Shared audit and status fields inherited by several DTOs, plus the Result flag that
 * PostAssemblyLogDetails returns.
 */
using System;
using ServiceStack.DataAnnotations;

namespace VTS.Client.DTOs
{
    public class ObjectBase
    {
        public DateTime CreatedOn {get;set;}
        public DateTime UpdatedOn { get; set; }
        public bool Active { get; set; }
        public bool Deleted { get; set; }
    }
    public class Result
    {
        public bool IsQuarantined { get; set; }
    }
}
