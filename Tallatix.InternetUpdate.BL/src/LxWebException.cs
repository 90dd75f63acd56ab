/*
 * Exception carrying the HTTP status of a failed request; LisaWebRequest.ExecuteRequest throws it
 * for any status other than OK.
 */
using System;
using System.Net;

namespace Tallatix.InternetUpdate.BL
{
    public class LxWebException : Exception
    {
        #region member

        private HttpStatusCode _code;

        #endregion member

        #region publics

        public LxWebException( HttpStatusCode code, string message ) : base( message )
        {
            _code = code;
        }

        public HttpStatusCode HttpStatusCode
        {
            get { return _code; }
        }

        #endregion publics
    }
}
