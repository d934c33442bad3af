// Part of the stand-in for Azure.ResourceManager.Automation: the replies that the in-process service
// hands back in the shapes the SDK uses (Response, Response<T>, ArmOperation, AsyncPageable<T>,
// RequestFailedException), since no HTTP call is made.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;

namespace Azure.ResourceManager.Automation
{
    internal sealed class StandInResponse : Response
    {
        public StandInResponse(int status, string reasonPhrase = "OK")
        {
            Status = status;
            ReasonPhrase = reasonPhrase;
        }

        public override int Status { get; }
        public override string ReasonPhrase { get; }
        public override Stream ContentStream { get; set; }
        public override string ClientRequestId { get; set; } = Guid.NewGuid().ToString("D");
        public override void Dispose() { }
        /// <summary>
        /// Every header lookup fails in this stub, unlike a Response read from the service, which
        /// carries the HTTP headers the service sent.
        /// </summary>
        protected override bool TryGetHeader(string name, out string value) { value = null; return false; }
        protected override bool TryGetHeaderValues(string name, out IEnumerable<string> values) { values = null; return false; }
        protected override bool ContainsHeader(string name) => false;
        protected override IEnumerable<HttpHeader> EnumerateHeaders() => Enumerable.Empty<HttpHeader>();
    }

    /// <summary>A finished long-running operation with a result.</summary>
    internal sealed class StandInOperation<T> : ArmOperation<T>
    {
        private readonly Response _response = new StandInResponse(200);

        public StandInOperation(T value) { Value = value; }

        public override string Id { get; } = Guid.NewGuid().ToString("D");
        public override T Value { get; }
        public override bool HasValue => Value != null;
        /// <summary>
        /// The operation is complete from the start, and UpdateStatus just returns the stored 200
        /// reply, unlike the SDK's ArmOperation, which polls the service until the operation ends.
        /// </summary>
        public override bool HasCompleted => true;
        public override Response GetRawResponse() => _response;
        public override Response UpdateStatus(CancellationToken cancellationToken = default) => _response;
        public override ValueTask<Response> UpdateStatusAsync(CancellationToken cancellationToken = default) => new ValueTask<Response>(_response);
    }

    /// <summary>A finished long-running operation without a result.</summary>
    internal sealed class StandInOperation : ArmOperation
    {
        private readonly Response _response = new StandInResponse(200);

        public override string Id { get; } = Guid.NewGuid().ToString("D");
        public override bool HasCompleted => true;
        public override Response GetRawResponse() => _response;
        public override Response UpdateStatus(CancellationToken cancellationToken = default) => _response;
        public override ValueTask<Response> UpdateStatusAsync(CancellationToken cancellationToken = default) => new ValueTask<Response>(_response);
    }

    internal static class Reply
    {
        public static Response Ok() => new StandInResponse(200);

        public static Response<T> Ok<T>(T value) => Response.FromValue(value, new StandInResponse(200));

        public static Task<Response<T>> OkAsync<T>(T value) => Task.FromResult(Ok(value));

        public static ArmOperation<T> Done<T>(T value) => new StandInOperation<T>(value);

        public static ArmOperation Done() => new StandInOperation();

        /// <summary>
        /// One page holding every item, as the service answers small lists; the items are read when the
        /// pageable is enumerated, as the SDK sends its request then.
        /// </summary>
        public static AsyncPageable<T> Pages<T>(Func<IEnumerable<T>> items) => AsyncPageable<T>.FromPages(OnePage(items));

        private static IEnumerable<Page<T>> OnePage<T>(Func<IEnumerable<T>> items)
        {
            yield return Page<T>.FromValues(items().ToList(), null, new StandInResponse(200));
        }

        public static RequestFailedException NotFound(string what, string name)
            => new RequestFailedException(404, $"The {what} '{name}' was not found.", "ResourceNotFound", null);

        public static RequestFailedException BadRequest(string message)
            => new RequestFailedException(400, message, "BadRequest", null);
    }
}
