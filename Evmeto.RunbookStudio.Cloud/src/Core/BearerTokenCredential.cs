/*
 * Supplies a fixed, already obtained access token to Azure SDK clients. GetToken and GetTokenAsync
 * both ignore the requested scopes and the cancellation token and return the same token and expiry
 * given to the constructor, so no refresh happens here.
 */
using Azure.Core;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Cloud.Core
{
    /// <summary>
    /// Wraps existing credential information in a format usable by the Azure API
    /// </summary>
    public sealed class BearerTokenCredential : TokenCredential
    {
        private readonly string _bearerToken;

        private readonly DateTimeOffset _expires;

        public BearerTokenCredential(string bearerToken, DateTimeOffset expires)
        {
            // Neither value is checked; a null token or a past expiry is stored as given.
            _bearerToken = bearerToken;
            _expires = expires;
        }

        public override AccessToken GetToken(TokenRequestContext requestContext, CancellationToken cancellationToken)
        {
            return new AccessToken(_bearerToken, _expires);
        }

        public override ValueTask<AccessToken> GetTokenAsync(TokenRequestContext requestContext, CancellationToken cancellationToken)
        {
            // Completes synchronously: the ValueTask wraps a Task that has already finished.
            return new ValueTask<AccessToken>(Task.FromResult(new AccessToken(_bearerToken, _expires)));
        }
    }
}
