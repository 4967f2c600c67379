// Stand-in for the managed EWS client library (namespace Microsoft.Exchange.WebServices.Data),
// which no package registry serves. It holds only the members the project calls. These are plain
// holders: the real library, too, only keeps these settings until a request is sent, and the
// project sends no request through it.
namespace Microsoft.Exchange.WebServices.Data
{
    using System;
    using System.Net;

    /// <summary>
    /// Request schema versions
    /// </summary>
    public enum ExchangeVersion
    {
        Exchange2007_SP1,
    }

    /// <summary>
    /// Error codes a server answers with; their numbers are the server's.
    /// </summary>
    public enum ServiceError
    {
    }

    /// <summary>
    /// User a service acts for
    /// </summary>
    public class ImpersonatedUserId
    {
        public ImpersonatedUserId(string pId)
        {
            this.Id = pId;
        }

        public string Id { get; private set; }
    }

    /// <summary>
    /// Connection settings of a managed EWS service
    /// </summary>
    public class ExchangeService
    {
        public ExchangeService(ExchangeVersion pRequestedServerVersion)
        {
            this.RequestedServerVersion = pRequestedServerVersion;
        }

        public ExchangeVersion RequestedServerVersion { get; private set; }

        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        public Uri Url { get; set; }

        public bool UseDefaultCredentials { get; set; }

        public ICredentials Credentials { get; set; }
    }

    /// <summary>
    /// A request the server answered with an error
    /// </summary>
    public class ServiceResponseException : Exception
    {
        public ServiceResponseException(ServiceError pErrorCode, string pMessage)
            : base(pMessage)
        {
            this.ErrorCode = pErrorCode;
        }

        public ServiceError ErrorCode { get; private set; }
    }
}
