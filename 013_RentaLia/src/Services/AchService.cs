using System;
using System.Collections.Generic;
using System.Linq;
using ZalraVex.Interface;
using RentaLia.Interfaces;

namespace RentaLia.Services
{
    /// <summary>
    /// ACH choices for the check-entry form, from the integrator's configuration: the account
    /// types, and the payment formats (SEC codes) that Setup stores as a colon-separated list
    /// such as "PPD:WEB" with one default.
    /// </summary>
    public class AchService : IAchService
    {
        private static readonly string[] AchTypes = { "Checking", "Savings" };

        private readonly IEasyIntegrator _easyIntegrator;

        public AchService(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
        }

        /// <summary>Whether the form offers a payment format at all.</summary>
        public bool UseAchFormat => _easyIntegrator.ConfigFields.useACHFormat;

        public IEnumerable<string> GetAchTypes() => AchTypes;

        public IEnumerable<string> GetAchFormats() =>
            (_easyIntegrator.ConfigFields.achFormats ?? string.Empty)
                .Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(f => f.Trim())
                .Where(f => f.Length > 0)
                .ToArray();

        /// <summary>
        /// The configured default when it is one of the formats, else the first format, else
        /// empty.
        /// </summary>
        public string GetDefaultAchFormat()
        {
            var formats = GetAchFormats().ToArray();
            var configured = _easyIntegrator.ConfigFields.defaultACHFormat;
            if (!string.IsNullOrWhiteSpace(configured) && formats.Contains(configured.Trim())) return configured.Trim();
            return formats.FirstOrDefault() ?? string.Empty;
        }
    }
}
