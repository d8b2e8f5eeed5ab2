/*
 * Validates a card entry against settings read from the injected integrator and returns every
 * failure as a message; an empty list means it passed. Card data must be present. Non-numeric data
 * is accepted only for a swipe that ParseSwipe accepts, and data that passes IsNumeric is still
 * rejected if it contains any of the four Swipe track markers. Billing name and expiry are then
 * checked, and for keyed entries outside CreditForce so are CVV, address and zip. Each check is
 * independent, so several messages can come back together.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZalraVex.Interface;
using RentaLia.Interfaces.Models;

namespace RentaLia.Validation
{
    public class CardEntryModelValidation : IValidator<CardEntryModel>
    {
        private readonly IEasyIntegrator _easyIntegrator;

        public CardEntryModelValidation(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
        }

        public IEnumerable<string> Validate(CardEntryModel target)
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(target.CardData))
            {
                errors.Add("Card Number Required");
            }
            else if (!target.CardData.IsNumeric())
            {
                if (target.IsSwipe)
                {
                    // Validation changes shared integrator state: isSwipe on TransFields is
                    // cleared before ParseSwipe runs, so calling Validate has a side effect on
                    // later processing.
                    _easyIntegrator.TransFields.isSwipe = false;
                    bool validSwipe = _easyIntegrator.ParseSwipe(target.CardData);
                    if (!validSwipe) errors.Add("Invalid Card Number.");
                }
                else
                {
                    errors.Add("Invalid Card Number");
                } 
            }
            else if (target.CardData.Contains(Swipe.T1_START) 
                     || target.CardData.Contains(Swipe.T1_END) 
                     || target.CardData.Contains(Swipe.T2_START) 
                     || target.CardData.Contains(Swipe.T2_END))
            {
                errors.Add("Invalid Card Number");
            }
            // A swipe always needs a billing name; keyed entry needs one only when
            // BillingNameRequired is set.
            if ((target.IsSwipe || _easyIntegrator.ConfigFields.BillingNameRequired) 
                && string.IsNullOrWhiteSpace(target.CardName))
            {
                errors.Add("Billing Name Required.");
            }
            if (string.IsNullOrWhiteSpace(target.ExpirationDate))
            {
                errors.Add("Expiration Date Required.");
            }
            else if (!Regex.IsMatch(target.ExpirationDate, @"^(0?[1-9]|1[012])([0-9]{2})$"))
            {
                errors.Add("Please enter a valid date format: MMYY");
            }
            else if (!target.ExpirationDate.ValidateExpDate())
            {
                errors.Add("Card may be expired or incorrectly entered. Re-enter in MMYY format or use another card.");
            }
            // Swiped cards and CreditForce transactions skip the CVV, address and zip checks; each
            // of those checks applies only when its config flag is set.
            if (!target.IsSwipe && _easyIntegrator.TransFields.TransType != "CreditForce")
            {
                if (_easyIntegrator.ConfigFields.CvvRequired 
                    && string.IsNullOrWhiteSpace(target.CvvCode))                
                {                    
                    errors.Add("CVV Required");                
                }
                if (_easyIntegrator.ConfigFields.AddressRequired 
                    && string.IsNullOrWhiteSpace(target.Address))                
                {                    
                    errors.Add("Billing Address Required.");                
                }
                if (_easyIntegrator.ConfigFields.ZipcodeRequired 
                    && string.IsNullOrWhiteSpace(target.ZipCode))                
                {                    
                    errors.Add("Zipcode Required.");                
                }
            }
            return errors;
        }
    }
}
