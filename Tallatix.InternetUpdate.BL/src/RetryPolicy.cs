/*
 * Runs a web operation and repeats it on temporary server errors, pausing between attempts, so the
 * caller receives either a result with status OK or an exception.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Tallatix.Components.LxWebAccess;

namespace Tallatix.InternetUpdate.BL
{
    public class RetryPolicy
    {
        #region Publics

        public static ILxWebResult Execute(Func<ILxWebResult> retriableOperation)
        {
            int retryCount = 0;
            // One pause per retry gives at most three calls: 503, 503, 200 returns after about two
            // seconds, while three 503 results throw "ServiceUnavailable".
            var pauseBetweenFailures = new List<int>() { 1000, 1000 };
            int maxRetryCount = pauseBetweenFailures.Count;
            while (retryCount <= maxRetryCount)
            {
                // Exceptions thrown by the operation itself are not caught and end the attempts at
                // once.
                var webResult = retriableOperation();
                HttpStatusCode resultCode = webResult.ResultCode;

                if (resultCode != HttpStatusCode.OK)
                {
                    if(IsRetriableError(resultCode) && (retryCount<maxRetryCount)) {
                        Thread.Sleep(pauseBetweenFailures[retryCount]);
                        retryCount++;
                    }
                    else 
                    {
                        // Codes that are not retriable, such as 404, fail on the first call with
                        // the enum name, e.g. "NotFound", as message.
                        throw new Exception(resultCode.ToString());
                    }
                }
                else 
                {
                   return webResult;
                }
            }
            throw new Exception("This exception statement should never be thrown.");
        }

        #endregion Publics

        #region internal stuff, can be used by unit tests

        internal static bool IsRetriableError(HttpStatusCode? httpStatusCode)
        {
            // Only 500, 502 and 503 count as temporary; null never does.
            return httpStatusCode.HasValue && (httpStatusCode == HttpStatusCode.InternalServerError ||
                                               httpStatusCode == HttpStatusCode.BadGateway ||
                                               httpStatusCode == HttpStatusCode.ServiceUnavailable);
        }

        #endregion internal stuff, can be used by unit tests
    }
}
