/*
 * Checks an ACH entry's routing and account numbers and collects messages rather than stopping at
 * the first. Each field gets a Required error when null or whitespace, or else an alpha-characters
 * error when IsNumeric returns false, never both. An empty list means the entry passed.
 */
using System.Collections.Generic;
using ZalraVex.Interface;
using RentaLia.Interfaces.Models;

namespace RentaLia.Validation
{
    public class AchEntryModelValidation : IValidator<AchEntryModel>
    {
        public IEnumerable<string> Validate(AchEntryModel target)
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(target.RoutingNumber))
            {
                errors.Add("Routing Number Required.");
            }
            else if (!target.RoutingNumber.IsNumeric())
            {
                errors.Add("Invalid Routing Number - Alpha Characters Not Allowed.");
            }

            if (string.IsNullOrWhiteSpace(target.AccountNumber))
            {
                errors.Add("Account Number Required.");
            }
            else if (!target.AccountNumber.IsNumeric())
            {
                errors.Add("Invalid Account Number - Alpha Characters Not Allowed.");
            }
            return errors;
        }
    }
}
