// Replaces Utils' SubscribeHandleExceptions extension (subscriptions whose handler errors go to an error handler); only this member.
using System;
using System.Reactive;

namespace Utils
{
    public static class ObservableHandleExceptions
    {
        /// <summary>
        /// Subscribes the handler; an exception thrown by the handler, and an error of the source,
        /// go to onError instead of ending the subscription with an unhandled exception.
        /// </summary>
        public static IDisposable SubscribeHandleExceptions<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
        {
            return source.SubscribeHandleExceptions(Observer.Create<T>(onNext, ex => onError?.Invoke(ex)), onError);
        }

        /// <summary>
        /// Subscribes the observer; an exception thrown by one of its callbacks goes to onError.
        /// </summary>
        public static IDisposable SubscribeHandleExceptions<T>(this IObservable<T> source, IObserver<T> observer, Action<Exception> onError)
        {
            return source.Subscribe(Observer.Create<T>(
                value => Guard(() => observer.OnNext(value), onError),
                error => Guard(() => observer.OnError(error), onError),
                () => Guard(observer.OnCompleted, onError)));
        }

        static void Guard(Action action, Action<Exception> onError)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
            }
        }
    }
}
