// Stand-in for Tallatix.Components.LxWebAccess, the maker's HTTP component (not available here).
// Only the members the update business layer calls, done over HttpWebRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Tallatix.Components.LxWebAccess
{
    [Flags]
    public enum CreateSessionFlags
    {
        None = 0,
        UseDefaultProxyConnection = 1
    }

    /// <summary>Error codes of the component (HRESULT values in COMException.ErrorCode).</summary>
    public enum LxWebAccessError
    {
        HTTPErrorClientBadRequest = unchecked((int)0x80040190),
        HTTPErrorServerForbidden = unchecked((int)0x80040193),
        HTTPErrorServerError = unchecked((int)0x800401F4)
    }

    public interface ILxHttpHeaders
    {
        string this[string key] { get; set; }
    }

    public interface ILxWebResult : IDisposable
    {
        HttpStatusCode ResultCode { get; }
        Stream DataStream { get; }
        ILxHttpHeaders Headers { get; }
    }

    public interface ILxWebRequest : IDisposable
    {
        ILxHttpHeaders Headers { get; }
        ILxWebResult Execute();
    }

    internal class LxHttpHeaders : ILxHttpHeaders
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string this[string key]
        {
            get { return _values.TryGetValue(key, out var v) ? v : null; }
            set { _values[key] = value; }
        }

        internal IEnumerable<KeyValuePair<string, string>> All => _values;
    }

    internal class LxWebResult : ILxWebResult
    {
        private readonly HttpWebResponse _response;

        internal LxWebResult(HttpWebResponse response)
        {
            _response = response;
            var headers = new LxHttpHeaders();
            foreach (string key in response.Headers.AllKeys)
            {
                headers[key] = response.Headers[key];
            }
            Headers = headers;
        }

        public HttpStatusCode ResultCode => _response.StatusCode;
        public Stream DataStream => _response.GetResponseStream();
        public ILxHttpHeaders Headers { get; }
        public void Dispose() => _response.Close();
    }

    internal class LxWebRequest : ILxWebRequest
    {
        private readonly string _url;
        private readonly string _verb;
        private readonly bool _useProxy;
        private readonly LxHttpHeaders _headers = new LxHttpHeaders();

        internal LxWebRequest(string url, string verb, bool useProxy)
        {
            _url = url;
            _verb = verb;
            _useProxy = useProxy;
        }

        public ILxHttpHeaders Headers => _headers;

        /// <summary>
        /// Returns responses with an error status as a result too (no throw), as the component does.
        /// Connection errors throw WebException.
        /// </summary>
        public ILxWebResult Execute()
        {
            var request = (HttpWebRequest)WebRequest.Create(_url);
            request.Method = _verb;
            request.Proxy = _useProxy ? WebRequest.DefaultWebProxy : null;
            foreach (var header in _headers.All)
            {
                if (string.Equals(header.Key, "If-Modified-Since", StringComparison.OrdinalIgnoreCase))
                {
                    if (DateTime.TryParse(header.Value, out var since)) request.IfModifiedSince = since;
                }
                else
                {
                    request.Headers[header.Key] = header.Value;
                }
            }
            try
            {
                return new LxWebResult((HttpWebResponse)request.GetResponse());
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                return new LxWebResult(response);
            }
        }

        public void Dispose()
        {
        }
    }

    public class LxWebSession : IDisposable
    {
        private readonly bool _useProxy;

        internal LxWebSession(CreateSessionFlags flags)
        {
            _useProxy = (flags & CreateSessionFlags.UseDefaultProxyConnection) != 0;
        }

        public ILxWebRequest CreateWebRequest(string url, string verb)
        {
            return new LxWebRequest(url, verb, _useProxy);
        }

        public void Dispose()
        {
        }
    }

    public class LxWebAccess : IDisposable
    {
        public LxWebSession CreateSession(IntPtr parentWindow, CreateSessionFlags flags)
        {
            return new LxWebSession(flags);
        }

        public void Dispose()
        {
        }
    }
}
