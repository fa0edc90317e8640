using System;
using System.Linq;
using System.Collections.Generic;
using Xero.NetStandard.OAuth2.Client;
using Garrora.Accounting.Providers.Xero2.Interfaces;
using Garrora.Accounting.Providers.Xero.Exceptions;
using Newtonsoft.Json;
using Garrora.Accounting.Providers.Xero2.Models;
using Garrora.Accounting.Providers.Xero2.Enums;

namespace Garrora.Accounting.Providers.Xero2.Helpers
{
    /// <summary>
    /// Runs API calls, turns thrown exceptions into typed failures, and records the outcome of each
    /// call on the client.
    /// </summary>
    public class Api2QueryHelpers
    {
        private IApiQueryClient _Client = null;

        public Api2QueryHelpers(IApiQueryClient client)
        {
            _Client = client;
        }

        /// <summary>
        /// Wrap a List call with exception handling
        /// </summary>
        /// <typeparam name="T">Return type</typeparam>
        /// <param name="listFunc">List Function to call</param>
        public List<T> GetManagedListResult<T>(Func<List<T>> listFunc)
        {
            // The client is updated on success as well, so errors left from an earlier call are
            // cleared.
            ManagedApiEnumerableResult<T> result = _ManagedApiListCall(listFunc);
            _UpdateClientWithResult(result);
            if (!result.HasError)
                return result.Result.ToList();
            
            if (result.Exception != null)
                throw result.Exception;

            // Reached only if an error was recorded without an exception, which MapException never
            // does.
            return null;
        }

        /// <summary>
        /// Paged variant: listFunc receives a 1-based page number and is called until a short page
        /// is returned.
        /// </summary>
        public List<T> GetManagedListResult<T>(Func<int, List<T>> listFunc)
        {
            ManagedApiEnumerableResult<T> result = _ManagedApiListCall(listFunc);
            _UpdateClientWithResult(result);
            if (!result.HasError)
                return result.Result.ToList();

            if (result.Exception != null)
                throw result.Exception;

            return null;
        }

        /// <summary>
        /// Wrap a call with exception handling
        /// </summary>
        /// <typeparam name="T">Return type</typeparam>
        /// <param name="sFunc">Function to call</param>
        public T GetManagedResult<T>(Func<T> sFunc)
        {
            ManagedApiResult<T> result = _ManagedApiCall(() => { return sFunc(); });
            _UpdateClientWithResult(result);

            if (!result.HasError)
                return result.Result;

            if (result.Exception != null)
                throw result.Exception;

            // Same rule as the list variants: errors are rethrown as the mapped exception, never
            // returned as default.
            return default(T);
        }

        #region private methods

        /// <summary>
        /// Update LastException, LastErrorReason, LastValidationErrors & LastWarnings on client object
        /// </summary>
        /// <param name="managedResult"></param>
        private void _UpdateClientWithResult(IManagedApiResult managedResult)
        {
            // Without a client the result is still returned or thrown, just not recorded.
            if (_Client != null)
            {
                _Client.LastApiException = managedResult.Exception;
                _Client.LastErrorReason = managedResult.ErrorReason;

                // Lists are cleared and refilled rather than replaced, so references the client
                // hands out keep seeing current values.
                _Client.LastValidationErrors.Clear();
                _Client.LastWarnings.Clear();

                managedResult.ValidationErrors.ForEach(v => _Client.LastValidationErrors.Add(v));
                managedResult.Warnings.ForEach(w => _Client.LastWarnings.Add(w));
            }
        }

        /// <summary>
        /// Create a ManagedApiResult by calling boolFunc()
        /// </summary>
        /// <typeparam name="T">Function return type</typeparam>
        /// <param name="boolFunc">Function to call</param>
        /// <returns>Filled ManagedApiResult</returns>
        private ManagedApiResult<T> _ManagedApiCall<T>(Func<T> boolFunc)
        {
            ManagedApiResult<T> val = new ManagedApiResult<T>();

            try
            {
                val.Result = boolFunc();
            }
            catch (Exception ex)
            {
                MapException(val, ex);
            }

            return val;
        }

        /// <summary>
        /// Map an exception to a valid error reason, and populate validation errors
        /// </summary>
        /// <param name="mr">Managed result object to populate</param>
        /// <param name="ex">Exception to map</param>
        private void MapException(IManagedApiResult mr, Exception ex)
        {
            // Sort out some custom Api error messages
            if (ex is ApiException apiEx)
            {
                switch (apiEx.ErrorCode)
                {
                    case 429:
                        mr.ErrorReason = ErrorReason.RateExceeded;
                        // Carries the original ApiException as the inner exception so status and
                        // content stay available.
                        var rateEx = new XPRateExceededException("Xero API request rate exceeded.  Please wait a few minutes before trying again", apiEx);
                        mr.Exception = rateEx;
                        break;

                    case 400: //The request could not be completed due to validation errors.

                        mr.ErrorReason = ErrorReason.Validation;

                        var valErrors = new List<string>();

                        try
                        {
                            // Grab the validation errors
                            dynamic o = JsonConvert.DeserializeObject(apiEx.ErrorContent);
                            // Reads only the first element's validation errors; errors on any
                            // later element are not collected.
                            var errList = o.Elements[0]["ValidationErrors"];
                            foreach (var el in errList)
                            {
                                var str = (string)el.Message;
                                valErrors.Add(str);
                            }
                        }
                        catch (Exception ex2)
                        {
                            // A body in an unexpected shape still yields a validation exception,
                            // with this parse failure as its only message.
                            valErrors.Add("Garrora Service failed to parse validation errors: " + ex2.Message);
                        }

                        var valEx = new XPValidationException("Validation error/s (400). " + apiEx.Message, apiEx, valErrors);

                        mr.Exception = valEx;
                        break;

                    case 401: //Authorisation is invalid or missing or has insufficient level of access.
                        mr.ErrorReason = ErrorReason.Authorisation;
                        var apiExAuth = new XPUnauthorisedException("Not authorised (401), check your Xero setup. " + apiEx.Message, apiEx);
                        mr.Exception = apiExAuth;
                        break;

                    case 403: //Access to the resource you're requesting is forbidden.
                        mr.ErrorReason = ErrorReason.Authorisation;
                        var apiExFor = new XPUnauthorisedException("Forbidden (403), check your Xero setup.  " + apiEx.Message, apiEx);
                        mr.Exception = apiExFor;
                        break;

                    case 404: //The requested resource doesn't exist.
                        mr.ErrorReason = ErrorReason.NotFound;
                        var apiExFound = new XPNotFoundException("Not found (404):" + apiEx.Message, apiEx);
                        mr.Exception = apiExFound;
                        break;

                    case 412: //The request does not satisfy either "If-Match" or "If-Unmodified" header preconditions.
                        mr.ErrorReason = ErrorReason.PreconditionFailed;
                        var xpRateEx = new XPPreconditionFailedException("Precondition failed (412) - possible bad code using TLS1.0", apiEx);
                        mr.Exception = xpRateEx;
                        break;

                    case 500: //Unexpected server error.
                        mr.ErrorReason = ErrorReason.InternalServerError;
                        var apiEx500 = new XPInternalServerErrorException("Internal Server Error (500):" + apiEx.Message, apiEx);
                        mr.Exception = apiEx500;
                        break;

                    case 501: //Not implemented
                        mr.ErrorReason = ErrorReason.NotImplemented;
                        var apiEx501 = new XPNotImplementedException("Not implemented (501):" + apiEx.Message, apiEx);
                        mr.Exception = apiEx501;
                        break;

                    case 503: //API or client organisation not available.
                        mr.ErrorReason = ErrorReason.NotAvailable;
                        var apiEx503 = new XPNotAvailableException("API or Organisation not available (503):" + apiEx.Message, apiEx);
                        mr.Exception = apiEx503;
                        break;

                    default:
                        mr.ErrorReason = ErrorReason.Unknown;
                        var apiExU = new XPUnknownException("Unknown ApiException: " + apiEx.Message, apiEx);
                        mr.Exception = apiExU;
                        break;
                }
            }
            else if (ex.Message == "invalid_client")
            {
                mr.ErrorReason = ErrorReason.Authorisation;
                var invCli = new XPUnauthorisedException("Invalid client Id, check your Xero setup", ex);
                mr.Exception = invCli;
            }
            else
            {
                // Every other exception is wrapped, so callers only ever see the XP exception
                // types from these helpers.
                mr.ErrorReason = ErrorReason.Unknown;
                var ofType = new XPUnknownException("Unknown exception: " + ex.Message, ex);
                mr.Exception = ofType;
            }
        }

        /// <summary>
        /// Create a ManagedApiEnumerableResult by calling a List function
        /// </summary>
        /// <typeparam name="T">Function return type</typeparam>
        /// <param name="listFunc">List Function to call</param>
        /// <returns>Filled ManagedApiEnumerableResult</returns>
        private ManagedApiEnumerableResult<T> _ManagedApiListCall<T>(Func<List<T>> listFunc)
        {
            ManagedApiEnumerableResult<T> val = new ManagedApiEnumerableResult<T>();

            try
            {
                val.Result = listFunc();
            }
            catch (Exception ex)
            {
                MapException(val, ex);
            }

            return val;
        }

        /// <summary>
        /// Create a ManagedApiEnumerableResult by calling a List function
        /// </summary>
        /// <typeparam name="T">Function return type</typeparam>
        /// <param name="listFunc">List Function to call</param>
        /// <returns>Filled ManagedApiEnumerableResult</returns>
        private ManagedApiEnumerableResult<T> _ManagedApiListCall<T>(Func<int, List<T>> listFunc)
        {
            ManagedApiEnumerableResult<T> val = new ManagedApiEnumerableResult<T>();

            try
            {
                // Pages start at 1; the loop keeps asking while a full page of 100 records comes
                // back. For example, 250 records need pages 1 to 3 (100, 100, 50).
                int page = 1;
                var temp = listFunc(page);
                val.Result = temp;
                // With exactly 100 or 200 records, one extra request fetches an empty page before
                // the loop stops.
                while (100 == temp.Count()) // 100 is the number of records Xero returns per request. 
                                            // If 100 is not returned, we've read all the records
                {
                    var resultTemp = val.Result;
                    page++; 
                    temp = listFunc(page);
                    // Concat is lazy, so the combined sequence is only built when the caller calls
                    // ToList; an exception on any page discards the records gathered so far.
                    val.Result = resultTemp.Concat(temp);
                }
            }
            catch (Exception ex)
            {
                MapException(val, ex);
            }

            return val;
        }
        #endregion
    }
}
