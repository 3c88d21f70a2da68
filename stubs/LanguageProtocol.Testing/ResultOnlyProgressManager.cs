// Stand-in for the client-side progress manager that OmniSharp's LanguageClient exposes as
// ProgressManager (its own is internal), written for this project. The protocol's request
// extension methods (RequestCompletion, RequestCodeAction, RequestSemanticTokensFull, ...) call
// MonitorUntil; here it sends the request through the client and waits for the whole result,
// without partial-result streaming: the request goes out without a partial-result token, so the
// server answers in full. Awaiting the returned observable gives that result; subscribing gives
// it once, as an item where it can be turned into one.
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using MediatR;
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.JsonRpc;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Progress;

namespace OmniSharp.Extensions.LanguageProtocol.Testing;

internal sealed class ResultOnlyProgressManager(IResponseRouter router) : IProgressManager
{
    public IScheduler Scheduler => DefaultScheduler.Instance;

    // Partial-result "$/progress" notifications are never asked for, so any that come are dropped.
    public Task<Unit> Handle(ProgressParams request, CancellationToken cancellationToken) => Unit.Task;

    /// <summary>
    /// The factory is ignored, and with no reverse factory Subscribe emits nothing, so only
    /// awaiting gives the response; the library instead applies it to partial results as they
    /// stream in.
    /// </summary>
    IRequestProgressObservable<TItem, TResult> IProgressManager.MonitorUntil<TItem, TResult>(
        IPartialItemRequest<TResult, TItem> request, Func<TItem, TResult> factory, CancellationToken cancellationToken) =>
        Send<TItem, TResult>(request, null, cancellationToken);

    IRequestProgressObservable<TItem, TResult> IProgressManager.MonitorUntil<TItem, TResult>(
        IPartialItemRequest<TResult, TItem> request, Func<TResult, TItem, TResult> reducer, CancellationToken cancellationToken) =>
        Send<TItem, TResult>(request, null, cancellationToken);

    IRequestProgressObservable<TItem, TResult> IProgressManager.MonitorUntil<TItem, TResult>(
        IPartialItemRequest<TResult, TItem> request, Func<TItem, TResult> factory, Func<TResult, TItem> reverseFactory,
        CancellationToken cancellationToken) =>
        Send(request, reverseFactory, cancellationToken);

    IRequestProgressObservable<TItem, TResult> IProgressManager.MonitorUntil<TItem, TResult>(
        IPartialItemRequest<TResult, TItem> request, Func<TResult, TItem, TResult> reducer, Func<TResult, TItem> reverseFactory,
        CancellationToken cancellationToken) =>
        Send(request, reverseFactory, cancellationToken);

    /// <summary>
    /// The reducer is ignored, because no partial results arrive to fold into the initial value;
    /// the library folds each partial result into that value with it.
    /// </summary>
    IRequestProgressObservable<TItem, TResult> IProgressManager.MonitorUntil<TItem, TResult>(
        IPartialItemWithInitialValueRequest<TResult, TItem> request, Func<TResult, TItem, TResult> reducer,
        CancellationToken cancellationToken) =>
        Send<TItem, TResult>(request, null, cancellationToken);

    IRequestProgressObservable<IEnumerable<TItem>, TResponse> IProgressManager.MonitorUntil<TResponse, TItem>(
        IPartialItemsRequest<TResponse, TItem> request, Func<IEnumerable<TItem>, TResponse> factory,
        CancellationToken cancellationToken) =>
        Send<IEnumerable<TItem>, TResponse>(request, r => r as IEnumerable<TItem> ?? [], cancellationToken);

    IRequestProgressObservable<IEnumerable<TItem>, TResponse> IProgressManager.MonitorUntil<TResponse, TItem>(
        IPartialItemsWithInitialValueRequest<TResponse, TItem> request, Func<TResponse, IEnumerable<TItem>, TResponse> reducer,
        CancellationToken cancellationToken) =>
        Send<IEnumerable<TItem>, TResponse>(request, r => r as IEnumerable<TItem> ?? [], cancellationToken);

    IRequestProgressObservable<TItem> IProgressManager.MonitorUntil<TItem>(
        IPartialItemsRequest<Container<TItem>, TItem> request, CancellationToken cancellationToken)
        => new ItemsResult<TItem>(router.SendRequest(request, cancellationToken));

    private Result<TItem, TResult> Send<TItem, TResult>(
        IRequest<TResult> request, Func<TResult, TItem>? toItem, CancellationToken cancellationToken)
        => new Result<TItem, TResult>(router.SendRequest(request, cancellationToken), toItem);

    private class Result<TItem, TResult>(Task<TResult> response, Func<TResult, TItem>? toItem)
        : IRequestProgressObservable<TItem, TResult>
    {
        /// <summary>
        /// This is null here, whereas the library's observable carries the partial-result token
        /// that it sets on the request.
        /// </summary>
        public ProgressToken ProgressToken => null!;
        public Type ParamsType => typeof(TItem);
        public Task<TResult> AsTask() => response;
        public System.Runtime.CompilerServices.TaskAwaiter<TResult> GetAwaiter() => response.GetAwaiter();

        public IDisposable Subscribe(IObserver<TItem> observer) =>
            Observable.FromAsync(() => response)
                .SelectMany(result => toItem == null || result == null ? [] : new[] { toItem(result) })
                .Subscribe(observer);
    }

    private sealed class ItemsResult<TItem>(Task<Container<TItem>> response)
        : Result<IEnumerable<TItem>?, Container<TItem>?>(response!, items => items), IRequestProgressObservable<TItem>;

    // ---- Used only on the server side of the real library ----

    IProgressObservable<T> IProgressManager.Monitor<T>(ProgressToken token) => throw new NotSupportedException();
    IProgressObservable<T> IProgressManager.Monitor<T>(ProgressToken token, Func<JToken, T> factory) => throw new NotSupportedException();
    IProgressObserver<T> IProgressManager.For<T>(ProgressToken token, CancellationToken cancellationToken) => throw new NotSupportedException();

    IProgressObserver<TItem> IProgressManager.For<TResponse, TItem>(IPartialItemRequest<TResponse, TItem> request,
        CancellationToken cancellationToken) => throw new NotSupportedException();

    IProgressObserverWithInitialValue<TInitial, TItem> IProgressManager.For<TInitial, TItem>(
        IPartialItemWithInitialValueRequest<TInitial, TItem> request, CancellationToken cancellationToken) =>
        throw new NotSupportedException();

    IProgressObserver<IEnumerable<TItem>> IProgressManager.For<TResponse, TItem>(IPartialItemsRequest<TResponse, TItem> request,
        CancellationToken cancellationToken) => throw new NotSupportedException();

    IProgressObserverWithInitialValue<TInitial, IEnumerable<TItem>> IProgressManager.For<TInitial, TItem>(
        IPartialItemsWithInitialValueRequest<TInitial, TItem> request, CancellationToken cancellationToken) =>
        throw new NotSupportedException();
}
