/*
 * Wraps calls into the Xero API so that each one yields a typed value or list while recording the
 * outcome on a shared IApiQueryClient. The public Get methods hand a delegate to a private
 * managed-call method. That method runs the delegate inside a try block, maps known Xero
 * exceptions to an ErrorReason and a provider exception, and returns a result wrapper. The
 * wrapper's error data is then copied onto the client, replacing whatever the previous call left
 * there. A paged variant keeps requesting pages until one comes back short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Accounting.Providers.Xero.Exceptions;
using Garrora.Accounting.Providers.Xero.Enums;
using Garrora.Accounting.Providers.Xero.Interfaces;
using Garrora.Accounting.Providers.Xero.Models;
using Xero.Api.Infrastructure.Exceptions;
using AccExceptions = Garrora.Accounting.Providers.Xero.Exceptions;

namespace Garrora.Accounting.Providers.Xero.Helpers
{
    /// <summary>
    /// Provides helper methods to Xero API
    /// </summary>
    public class ApiQueryHelpers
    {
        /// <summary>
        /// Receives each call's error state; it may be null, in which case no state is recorded
        /// anywhere.
        /// </summary>
        IApiQueryClient _Client;
        public ApiQueryHelpers(IApiQueryClient client)
        {
            _Client = client;
        }

        #region Helper methods
        /// <summary>
        /// Runs a single unpaged list request and returns its items as a new list; when the wrapper
        /// reports an error it throws the stored exception, or returns null if none was stored.
        /// </summary>
        public List<T> GetManagedListResult<T>(Func<List<T>> listFunc)
        {
            // Wrapping the delegate in a lambda of type Func<List<T>> selects the unpaged
            // _ManagedApiListCall overload.
            ManagedApiEnumerableResult<T> ManagedResult = _ManagedApiListCall(() => { return listFunc.Invoke(); });

            _UpdateClientWithResult(ManagedResult);

            if (!ManagedResult.HasError)
                return ManagedResult.Result.ToList();

            if (ManagedResult.Exception != null)
                throw ManagedResult.Exception;

            return null;
        }
        // Implementation specific to classes that utilise the paging parameters
        public List<T> GetManagedListResult<T>(Func<int, List<T>> listFunc)
        {
            // Passes the page-taking delegate straight through, so the paging overload fetches and
            // joins every page before the result is copied and returned.
            ManagedApiEnumerableResult<T> ManagedResult = _ManagedApiListCall(listFunc);

            _UpdateClientWithResult(ManagedResult);

            if (!ManagedResult.HasError)
                return ManagedResult.Result.ToList();

            if (ManagedResult.Exception != null)
                throw ManagedResult.Exception;

            return null;
        }
        #endregion
        /// <summary>
        /// Follows the same flow as the list methods but for a single value; on an error with no
        /// stored exception the caller gets default(T), for example null for a reference type or 0
        /// for int.
        /// </summary>
        public T GetManagedResult<T>(Func<T> sFunc)
        {
            ManagedApiResult<T> ManagedResult = _ManagedApiCall(() => { return sFunc.Invoke(); });

            _UpdateClientWithResult(ManagedResult);

            if (!ManagedResult.HasError)
                return ManagedResult.Result;

            if (ManagedResult.Exception != null)
                throw ManagedResult.Exception;

            return default(T);

        }
        /// <summary>
        /// Overwrites the client's last exception and error reason, with null on success, so they
        /// describe the most recent call that reached this method.
        /// </summary>
        void _UpdateClientWithResult(IManagedApiResult managedResult)
        {
            // Update client with any error data
            if (_Client != null)
            {
                _Client.LastApiException = managedResult.Exception;
                _Client.LastErrorReason = managedResult.ErrorReason;
                // Clearing before copying keeps messages from earlier calls out of the lists; the
                // client's existing lists are reused, not replaced.
                _Client.LastValidationErrors.Clear();
                _Client.LastWarnings.Clear();
                managedResult.ValidationErrors.ForEach(v => { _Client.LastValidationErrors.Add(v); });
                managedResult.Warnings.ForEach(w => { _Client.LastWarnings.Add(w); });
            }
        }
        /// <summary>
        /// Invokes the delegate and stores its value; each listed Xero exception is mapped to an
        /// ErrorReason and rethrown as the matching provider exception, with the original as its
        /// inner exception. An exception thrown inside a catch block is not handled by later catch
        /// clauses of the same try, so the general System.Exception clause never sees these
        /// rethrown exceptions.
        /// </summary>
        ManagedApiResult<T> _ManagedApiCall<T>(Func<T> boolFunc)
        {
            ManagedApiResult<T> ManagedResult = new ManagedApiResult<T>();
            try
            {
                ManagedResult.Result = boolFunc.Invoke();
                return ManagedResult;
            }
            catch (global::Xero.Api.Infrastructure.Exceptions.ValidationException vle)
            {
                ManagedResult.ErrorReason = ErrorReason.Validation;
                // Validation messages are stored on the wrapper and also passed to the new
                // exception, so both carry the same list of strings.
                ManagedResult.ValidationErrors = vle.ValidationErrors.ConvertAll(v => v.Message);
                var ve = new XPValidationException("Validation error thrown in API", vle, vle.ValidationErrors.ConvertAll(o => o.Message));
                ManagedResult.Exception = ve;
                throw ve;
            }
            catch (global::Xero.Api.Infrastructure.Exceptions.UnauthorizedException uex)
            {
                ManagedResult.ErrorReason = ErrorReason.Authorisation;
                var uc = new AccExceptions.XPUnauthorisedException("Authorisation failed in API", uex);
                ManagedResult.Exception = uc;
                throw uc;
            }
            catch (global::Xero.Api.Infrastructure.Exceptions.NotFoundException nfe)
            {
                ManagedResult.ErrorReason = ErrorReason.NotFound;
                var nfc = new XPNotFoundException("Object not found in API", nfe);
                ManagedResult.Exception = nfc;
                throw nfc;
            }
            catch (global::Xero.Api.Infrastructure.Exceptions.NotAvailableException nae)
            {
                ManagedResult.ErrorReason = ErrorReason.NotAvailable;
                var nac = new XPNotAvailableException("API service not available", nae);
                ManagedResult.Exception = nac;
                throw nac;
            }
            catch (global::Xero.Api.Infrastructure.Exceptions.RateExceededException rec)
            {
                // This clause records the rate-exceeded exception without throwing, so execution
                // reaches the final return and the caller's HasError and Exception checks decide
                // the outcome. It is the only error path that reaches the client update.
                ManagedResult.ErrorReason = ErrorReason.RateExceeded;
                var rx = new XPRateExceededException("Request rate exceeded in API", rec);
                ManagedResult.Exception = rx;
            }
            catch (System.Exception ex)
            {
                ManagedResult.ErrorReason = ErrorReason.Unknown;
                ManagedResult.Exception = ex;
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
            return ManagedResult;
        }
        /// <summary>
        /// Applies the same handling as _ManagedApiCall, but stores a list as the wrapper's
        /// enumerable result.
        /// </summary>
        ManagedApiEnumerableResult<T> _ManagedApiListCall<T>(Func<List<T>> listFunc)
        {
            ManagedApiEnumerableResult<T> ManagedResult = new ManagedApiEnumerableResult<T>();
            try
            {
                ManagedResult.Result = listFunc.Invoke();
                return ManagedResult;
            }
            catch (global::Xero.Api.Infrastructure.Exceptions.ValidationException vle)
            {
                ManagedResult.ErrorReason = ErrorReason.Validation;
                ManagedResult.ValidationErrors = vle.ValidationErrors.ConvertAll(v => v.Message);
                var ve = new XPValidationException("Validation error thrown in API", vle, vle.ValidationErrors.ConvertAll(o => o.Message));
                ManagedResult.Exception = ve;
                throw ve;
            }
            catch (global::Xero.Api.Infrastructure.Exceptions.UnauthorizedException uex)
            {
                ManagedResult.ErrorReason = ErrorReason.Authorisation;
                var uc = new AccExceptions.XPUnauthorisedException("Authorisation failed in API", uex);
                ManagedResult.Exception = uc;
                throw uc;
            }
            catch (global::Xero.Api.Infrastructure.Exceptions.NotFoundException nfe)
            {
                ManagedResult.ErrorReason = ErrorReason.NotFound;
                var nfc = new XPNotFoundException("Object not found in API", nfe);
                ManagedResult.Exception = nfc;
                throw nfc;
            }
            catch (global::Xero.Api.Infrastructure.Exceptions.NotAvailableException nae)
            {
                ManagedResult.ErrorReason = ErrorReason.NotAvailable;
                var nac = new XPNotAvailableException("API service not available", nae);
                ManagedResult.Exception = nac;
                throw nac;
            }
            catch (global::Xero.Api.Infrastructure.Exceptions.RateExceededException rec)
            {
                ManagedResult.ErrorReason = ErrorReason.RateExceeded;
                var rx = new XPRateExceededException("Request rate exceeded in API", rec);
                ManagedResult.Exception = rx;
            }
            catch (System.Exception ex)
            {
                ManagedResult.ErrorReason = ErrorReason.Unknown;
                ManagedResult.Exception = ex;
                throw;
            }
            return ManagedResult;
        }
        // Call with paging index
        ManagedApiEnumerableResult<T> _ManagedApiListCall<T>(Func<int, List<T>> listFunc)
        {
            // Fetches page 1, then keeps asking for the next page while the last one held exactly
            // 100 items. With 250 matching records the pages hold 100, 100 and 50, so three calls
            // are made; with exactly 200 records, a third call returns 0 items and ends the loop.
            ManagedApiEnumerableResult<T> ManagedResult = new ManagedApiEnumerableResult<T>();

            try
            {
                int callCount = 1;

                // From testing there may be results from the first call but indicate there are more results to be had
                // hence the loop
                List<T> pagingResult = listFunc.Invoke(callCount);
                ManagedResult.Result = pagingResult;

                // The test is for exactly 100, so a full page of any other size also ends the loop
                // after that page.
                while (pagingResult.Count() == 100)
                {
                    // Concat builds a lazy chain over the previous pages and the new one; the
                    // items are only gathered into one list when the caller calls ToList.
                    var res = ManagedResult.Result;
                    callCount++;
                    pagingResult = listFunc.Invoke(callCount);

                    // Add items
                    ManagedResult.Result = res.Concat(pagingResult);
                }

                return ManagedResult;
            }
            catch (global::Xero.Api.Infrastructure.Exceptions.ValidationException vle)
            {
                ManagedResult.ErrorReason = ErrorReason.Validation;
                ManagedResult.ValidationErrors = vle.ValidationErrors.ConvertAll(v => v.Message);
                var ve = new XPValidationException("Validation error thrown in API", vle, vle.ValidationErrors.ConvertAll(o => o.Message));
                ManagedResult.Exception = ve;
                throw ve;
            }
            catch (global::Xero.Api.Infrastructure.Exceptions.UnauthorizedException uex)
            {
                ManagedResult.ErrorReason = ErrorReason.Authorisation;
                var uc = new AccExceptions.XPUnauthorisedException("Authorisation failed in API", uex);
                ManagedResult.Exception = uc;
                throw uc;
            }
            catch (global::Xero.Api.Infrastructure.Exceptions.NotFoundException nfe)
            {
                ManagedResult.ErrorReason = ErrorReason.NotFound;
                var nfc = new XPNotFoundException("Object not found in API", nfe);
                ManagedResult.Exception = nfc;
                throw nfc;
            }
            catch (global::Xero.Api.Infrastructure.Exceptions.NotAvailableException nae)
            {
                ManagedResult.ErrorReason = ErrorReason.NotAvailable;
                var nac = new XPNotAvailableException("API service not available", nae);
                ManagedResult.Exception = nac;
                throw nac;
            }
            catch (global::Xero.Api.Infrastructure.Exceptions.RateExceededException rec)
            {
                ManagedResult.ErrorReason = ErrorReason.RateExceeded;
                var rx = new XPRateExceededException("Request rate exceeded in API", rec);
                ManagedResult.Exception = rx;
            }
            catch (System.Exception ex)
            {
                ManagedResult.ErrorReason = ErrorReason.Unknown;
                ManagedResult.Exception = ex;
                throw;
            }
            return ManagedResult;
        }


    }
}
