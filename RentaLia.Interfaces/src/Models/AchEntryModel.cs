/*
 * Holds the check (ACH) entry panel's typed fields and choice lists as bindable properties; each
 * setter goes through ModelBase.Set, so a binding hears only of real changes. The constructor sets
 * nothing, so the text fields start null and the lists start empty. Reinitialize must run before
 * the panel shows a customer name, states, check types or formats; it reads the integrator's
 * billing name and pulls every list from the geographic and ACH services.
 */
using System.Collections.Generic;
using System.Linq;
using ZalraVex.Interface;

namespace RentaLia.Interfaces.Models
{
    /// <summary>What the check (ACH) panel collects, with its choice lists.</summary>
    public class AchEntryModel : ModelBase
    {
        private string _customerName, _accountNumber, _routingNumber, _checkNumber, _driversLicenseNumber, _telephoneNumber;
        private string _selectedCheckType, _selectedAchFormat, _selectedState;
        /// <summary>
        /// The lists start as empty arrays rather than null, so a list bound before Reinitialize
        /// enumerates to nothing instead of failing.
        /// </summary>
        private IEnumerable<string> _checkTypes = new string[0], _achFormats = new string[0], _states = new string[0];
        private bool _showAchFormat;

        public AchEntryModel(IEasyIntegrator easyIntegrator)
        {
        }

        public string CustomerName { get => _customerName; set => Set(ref _customerName, value); }
        public string AccountNumber { get => _accountNumber; set => Set(ref _accountNumber, value); }
        public string RoutingNumber { get => _routingNumber; set => Set(ref _routingNumber, value); }
        public string CheckNumber { get => _checkNumber; set => Set(ref _checkNumber, value); }
        public string DriversLicenseNumber { get => _driversLicenseNumber; set => Set(ref _driversLicenseNumber, value); }
        public string TelephoneNumber { get => _telephoneNumber; set => Set(ref _telephoneNumber, value); }
        public string SelectedCheckType { get => _selectedCheckType; set => Set(ref _selectedCheckType, value); }
        public string SelectedAchFormat { get => _selectedAchFormat; set => Set(ref _selectedAchFormat, value); }
        public string SelectedState { get => _selectedState; set => Set(ref _selectedState, value); }
        public IEnumerable<string> CheckTypes { get => _checkTypes; set => Set(ref _checkTypes, value); }
        public IEnumerable<string> AchFormats { get => _achFormats; set => Set(ref _achFormats, value); }
        public IEnumerable<string> States { get => _states; set => Set(ref _states, value); }
        public bool ShowAchFormat { get => _showAchFormat; set => Set(ref _showAchFormat, value); }

        /// <summary>
        /// Clears what was entered and reloads the choice lists: the customer name starts as the
        /// transaction's billing name, the first check type and the default format are chosen.
        /// </summary>
        public void Reinitialize(IEasyIntegrator easyIntegrator, IGeoDataService geoDataService, IAchService achService)
        {
            // If the integrator or its TransFields is missing, the null-conditional chain gives an
            // empty name, not null.
            CustomerName = easyIntegrator?.TransFields?.BillingName ?? string.Empty;
            // Chained assignment runs right to left and hands string.Empty to every setter.
            AccountNumber = RoutingNumber = CheckNumber = DriversLicenseNumber = TelephoneNumber = string.Empty;
            SelectedState = null;
            // geoDataService and achService are called without null checks, so both are required.
            // ToArray snapshots each sequence once, so bindings that enumerate it again do not
            // call the service again.
            States = geoDataService.GetAllStates().ToArray();
            CheckTypes = achService.GetAchTypes().ToArray();
            // CheckTypes is assigned first because the selection reads it; an empty type list
            // leaves SelectedCheckType null.
            SelectedCheckType = CheckTypes.FirstOrDefault();
            AchFormats = achService.GetAchFormats().ToArray();
            SelectedAchFormat = achService.GetDefaultAchFormat();
            ShowAchFormat = achService.UseAchFormat;
        }
    }
}
