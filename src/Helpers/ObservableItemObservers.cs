/*
 * The observers of an IObservable<ObservableItem>: subscribing and unsubscribing, and telling each
 * of them which item changed, on the calling thread.
 */
using System;
using System.Collections.Generic;

namespace SetACL_Studio.Helpers
{
    public class ObservableItemObservers
    {
        private readonly List<IObserver<ObservableItem>> _observers = new List<IObserver<ObservableItem>>();

        /// <summary>
        /// Adds the observer once; disposing the result removes it.
        /// </summary>
        public IDisposable Subscribe(IObserver<ObservableItem> observer)
        {
            lock (_observers)
            {
                if (!_observers.Contains(observer))
                {
                    _observers.Add(observer);
                }
            }
            return new Unsubscriber(_observers, observer);
        }

        public void Notify(ObservableItem item)
        {
            List<IObserver<ObservableItem>> observers;
            lock (_observers)
            {
                observers = new List<IObserver<ObservableItem>>(_observers);
            }
            foreach (IObserver<ObservableItem> observer in observers)
            {
                observer.OnNext(item);
            }
        }

        /// <summary>
        /// Removes its observer from the list when disposed.
        /// </summary>
        private class Unsubscriber : IDisposable
        {
            private readonly List<IObserver<ObservableItem>> _observers;
            private readonly IObserver<ObservableItem> _observer;

            public Unsubscriber(List<IObserver<ObservableItem>> observers, IObserver<ObservableItem> observer)
            {
                _observers = observers;
                _observer = observer;
            }

            public void Dispose()
            {
                lock (_observers)
                {
                    _observers.Remove(_observer);
                }
            }
        }
    }
}
