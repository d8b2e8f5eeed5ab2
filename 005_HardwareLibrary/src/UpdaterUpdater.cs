/*
 * Resolves this machine's location and computer ids from an IEasyIntegrator for update handling,
 * while its update check reports no update needed and its update step reports success.
 */
using ZalraVex.Interface;
using Britetec.Utilities;
using System.Collections.Generic;

namespace HardwareLibrary
{
    public class UpdaterUpdater
    {
        public string LocationId { get; set; }
        public string ComputerId { get; set; }
        public Computer Computer { get; set; }
        public IList<SoftwareUpdate> Updates { get; set; }
        public List<BritetecAssembly> CurrentAssemblies { get; set; }

        private readonly IEasyIntegrator _easyIntegrator;

        #region UpdaterUpdater
        /// <summary>
        /// A blank configured LocationId is fetched through GetLocationId(false); either way,
        /// ComputerId is looked up from the chosen LocationId.
        /// </summary>
        public UpdaterUpdater(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            if (string.IsNullOrWhiteSpace(_easyIntegrator.ConfigFields.LocationId))
            {
                LocationId = _easyIntegrator.GetLocationId(false);
                ComputerId = _easyIntegrator.GetComputerId(LocationId);
            }
            else
            {
                LocationId = _easyIntegrator.ConfigFields.LocationId;
                ComputerId = _easyIntegrator.GetComputerId(LocationId);
            }
        }
 
        #endregion
    
        #region NeedsUpdate

        /// <summary>
        /// Always returns false, so callers never see an update as pending.
        /// </summary>
        public bool NeedsUpdate()
        {
            
            return false;
        }
    

        #endregion


        #region UpdateUpdater

        /// <summary>
        /// Always returns true and performs no work.
        /// </summary>
        public bool UpdateUpdater()
        {
        
            return true;
        }
        #endregion
    }
}
