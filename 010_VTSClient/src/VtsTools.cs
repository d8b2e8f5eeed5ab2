/*
 * Implements IVTSService over a ServiceStack client. Each method builds a request DTO, sends it
 * with an HTTP verb and a route name, and returns the typed reply. The service address and a debug
 * switch are read from app settings and built-in defaults each time they are needed. Requests are
 * appended to a daily text file under the common application-data folder only while the debug
 * switch is on. Because the log folder is static, every instance writes to the same place.
 */
using ServiceStack;
using System;
using System.IO;
using System.Configuration;
using VTS.Client.DTOs;
using System.Collections.Generic;

namespace VTS.Client
{
    public class VtsTools : IVTSService
    {
        /// <summary>
        /// All calls go through this client. When the one-argument constructor is used, it carries
        /// the x-cid header.
        /// </summary>
        private readonly ServiceClientBase _client;
        private readonly string _computerId;
        /// <summary>
        /// Recomputed on every read. With Debug true and a VTSServiceUrl key present, that setting
        /// wins, and an empty value falls back to ServiceUriLocal. With Debug off, or with Debug
        /// true but no VTSServiceUrl key, the ServiceUri setting is used.
        /// </summary>
        private static String ServiceUri
        {
            get
            {
                if (DebugLocally && ConfigurationManager.AppSettings["VTSServiceUrl"] != null)
                {
                    _serviceUri = ConfigurationManager.AppSettings["VTSServiceUrl"];
                    if (string.IsNullOrEmpty(_serviceUri))
                    {
                        _serviceUri = Properties.Settings.Default.ServiceUriLocal;
                    }
                }
                else
                {
                    _serviceUri = Properties.Settings.Default.ServiceUri;
                }
                return _serviceUri;
            }
        }
        private static string _serviceUri = string.Empty;

        /// <summary>
        /// Static, so all instances share it and each constructor call sets it again.
        /// </summary>
        private static string _logPath = string.Empty;

        private static bool _debugLocally = false;
        /// <summary>
        /// Reads the Debug app setting on each access. An unparsable value yields false, because
        /// TryParse writes false when it fails. A missing key keeps the previously stored value,
        /// which starts as false. For example, "True" gives true and "yes" gives false.
        /// </summary>
        private static bool DebugLocally
        {
            get
            {
                if (ConfigurationManager.AppSettings["Debug"] != null)
                {
                    Boolean.TryParse(ConfigurationManager.AppSettings["Debug"], out _debugLocally);
                }
                return _debugLocally;
            }
        }

        /// <summary>
        /// Reads ServiceUri once, here, so later setting changes do not move an existing instance
        /// to another address.
        /// </summary>
        public VtsTools(string computerId) : this(new AuthenticatedJsonServiceClient(ServiceUri, computerId), computerId) { }
        /// <summary>
        /// Accepts any ServiceStack client, so callers can supply their own. Creates the log folder
        /// under the common application-data folder if it is absent; CreateDirectory also makes any
        /// missing parent folders.
        /// </summary>
        public VtsTools(ServiceClientBase client, string computerId)
        {
            _client = client;
            _computerId = computerId;
            _logPath = string.Format(@"{0}\GalriNex\EIServer", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            if (!Directory.Exists(_logPath))
                Directory.CreateDirectory(_logPath);
        }

        public void LogRequestLocally(string requestText, string method)
        {
            // Names the file from the day, month and year joined with no separators or zero
            // padding, so all entries from one day land in one file.
            var fileName = _logPath + System.IO.Path.DirectorySeparatorChar + string.Format("LocalLog-{0}{1}{2}.txt",DateTime.Now.Day,DateTime.Now.Month,DateTime.Now.Year);
            // Each entry is a header line holding the local time and the caller label between
            // asterisks, followed by the JSON text.
            var log = string.Format("****{0}-{1}****{2}{3}", DateTime.Now, method, Environment.NewLine, requestText);

            // AppendAllText creates the file on the first write and appends after that. I/O errors
            // propagate out to the calling service method.
            File.AppendAllText(fileName,log + Environment.NewLine);
        }

        public void PostGeneralException(ExceptionLog exceptionLog)
        {
            var request = new GeneralExceptionLogRequest
            {
                Log = exceptionLog
            };
            // Requests the reply as object and discards it. Nothing is written to the local log
            // for this call.
            _client.Send<object>("POST", "GeneralTransactionLog", request);
        }

        public Computer GetComputer(string computerId)
        {
            var request = new ComputerRequest { ComputerId = computerId };
            // Send returns once the reply is deserialized. An error status surfaces as a
            // WebServiceException before any logging runs.
            var ret = _client.Send<Computer>("GET", "Computer", request);

            if (DebugLocally)
            {
                LogRequestLocally(request.ToJson(), string.Format("GetComputer(string computerId)"));
                LogRequestLocally(ret.ToJson(), string.Format("GetComputer(string computerId) - Response"));
            }
            
            return ret;
        }

        public Computer RegisterComputer(string locationId, string computerName)
        {
            // Posts only the name and the location id; every other Computer field keeps its
            // default, for example Frozen stays false.
            var request = new ComputerRequest
            {
                ComputerName = computerName,
                LocationId = locationId
            };
            var ret = _client.Send<Computer>("POST", "Computer", request);

            if (DebugLocally)
            {
                LogRequestLocally(request.ToJson(), string.Format("RegisterComputer"));
                LogRequestLocally(ret.ToJson(), string.Format("RegisterComputer - Response"));
            }
            
            return ret;
        }

        public Computer RegisterComputerByMid(string mid, string computerName)
        {
            // The name is nested inside Computer while MID sits beside it, matching the
            // ComputerRequestByMid shape.
            var request = new ComputerRequestByMid()
            {
                Computer = new Computer() { ComputerName = computerName },
                MID = mid
            };
            var ret = _client.Send<Computer>("POST", "ComputerRequestByMid", request);

            if (DebugLocally)
            {
                LogRequestLocally(request.ToJson(), string.Format("RegisterComputerByMid"));
                LogRequestLocally(ret.ToJson(), string.Format("RegisterComputerByMid - Response"));
            }            

            return ret;
        }

        public Computer RegisterComputerBySourceKey(string sourceKey, string computerName)
        {
            var request = new ComputerRequestBySourceKey()
            {
                Computer = new Computer() { ComputerName = computerName },
                SourceKey = sourceKey
            };
            var ret = _client.Send<Computer>("POST", "ComputerRequestBySourceKey", request);

            if (DebugLocally)
            {
                // Logs a copy with SourceKey replaced by asterisks, so the real key value is not
                // written to disk. The Computer object is shared with the sent request, not
                // copied.
                var loggedRequest = new ComputerRequestBySourceKey() { Computer = request.Computer, SourceKey = "***" };
                LogRequestLocally(loggedRequest.ToJson(), string.Format("RegisterComputerBySourceKey"));
                LogRequestLocally(ret.ToJson(), string.Format("RegisterComputerBySourceKey - Response"));
            }
            
            return ret;
        }

        public Location GetLocation(string locationId)
        {
            // Sends only Id and unwraps Location from the LocationResponse reply.
            var request = new LocationRequest { Id = locationId };
            var ret = _client.Send<LocationResponse>("GET", "Location", request);

            if (DebugLocally)
            {
                LogRequestLocally(request.ToJson(), string.Format("GetLocation"));
            }
            LogRequestLocally(ret.ToJson(), string.Format("GetLocation - Response"));

            return ret.Location;
        }

        public IList<SoftwareResponse> GetSoftwareForComputer(long transactionId)
        {
            // This long overload puts a transaction id in Id on the ComputerSoftware route. The
            // string overload below uses a separate route keyed by computer id.
            var request = new ComputerSoftwareRequest { Id = transactionId };
            var ret = _client.Send<IList<SoftwareResponse>>("GET", "ComputerSoftware", request);

            if (DebugLocally)
            {
                LogRequestLocally(request.ToJson(), string.Format("GetSoftwareForComputer(long transactionId)"));
                LogRequestLocally(ret.ToJson(), string.Format("GetSoftwareForComputer(long transactionId) - Response"));
            }
            

            return ret;
        }

        public IList<SoftwareResponse> GetSoftwareForComputer(string computerId)
        {
            var request = new ComputerSoftwareRequestByComputer { Id = computerId };
            var ret = _client.Send<IList<SoftwareResponse>>("GET", "ComputerSoftwareByComputer", request);
            
            if (DebugLocally)
            {
                LogRequestLocally(request.ToJson(), string.Format("GetSoftwareForComputer(string computerId)"));
                LogRequestLocally(ret.ToJson(), string.Format("GetSoftwareForComputer(string computerId) - Response"));
            }
            
            return ret;
        }

        public TransactionLog PostTransactionLog(TransactionLog log)
        {
            var req = new TransactionLogRequest()
            {
                Log = log
            };
            var ret = _client.Send<TransactionLog>("POST", "TransactionLog", req);

            if (DebugLocally)
            {
                LogRequestLocally(req.ToJson(), string.Format("PostTransactionLog(TransactionLog log)"));
            }
            LogRequestLocally(ret.ToJson(), string.Format("PostTransactionLog(TransactionLog log) - Response"));
            return ret;
        }

        public void PostTransationLogDetails( IList<TransactionLogDetail> logs)
        {
            var req = new TransactionLogDetailRequest
            {
                LogDetails = logs
            };

            // Sends first and logs afterwards, so a failed send throws before the request is
            // logged.
            _client.Send<object>("POST", "TransactionLogDetail", req);
            
            if (DebugLocally)
            {
                LogRequestLocally(req.ToJson(), string.Format("PostTransationLogDetails(IList<TransactionLogDetail> logs)"));
            }
        }

        /// <summary>
        /// Turns HTTP 409 Conflict into a quarantined result instead of an error. A successful post
        /// returns IsQuarantined false. Any other WebServiceException becomes an
        /// InvalidOperationException carrying only the status description, and exceptions of other
        /// types pass through unchanged.
        /// </summary>
        public Result PostAssemblyLogDetails(IList<CurrentAssembly> currentAssemblies, long transactionLogId)
        {
            try
            {
                var req = new PostAssemblies()
                {
                    CurrentAssemblies = currentAssemblies,
                    TransactionLogId = transactionLogId
                };

                var ret = _client.Send<object>("POST", "AssemblyLog", req);

                if (DebugLocally)
                {
                    LogRequestLocally(req.ToJson(), string.Format("PostAssemblyLogDetails(IList<CurrentAssembly> currentAssemblies, long transactionLogId)"));
                }
                LogRequestLocally(ret.ToJson(), string.Format("PostAssemblyLogDetails(IList<CurrentAssembly> currentAssemblies, long transactionLogId) - Response"));
                return new Result();
            }
            catch (WebServiceException webException)
            {
                if (webException.StatusCode == (int)System.Net.HttpStatusCode.Conflict)
                {
                    return new Result() { IsQuarantined = true };
                }
                else
                {
                    throw new InvalidOperationException(webException.StatusDescription);
                }
            }

        }
    }
}
