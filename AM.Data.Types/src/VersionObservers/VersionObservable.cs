/*
 * Keeps a list of observers and calls Notify on each, in registration order, when NotifyObservers
 * runs.
 */
using System.Collections.Generic;

namespace BraviDor.Data.VersionObservers
{
    public class VersionObservable
    {
        private List<IVersionObserver> observers;

        public VersionObservable()
        {
            observers = new List<IVersionObserver>();
        }

        public void RegisterObserver(IVersionObserver obs)
        {
            // Duplicates are allowed: an observer added twice is notified twice and needs two
            // unregister calls.
            observers.Add(obs);
        }

        public void UnregisterObserver(IVersionObserver obs)
        {
            if (observers.Contains(obs))
            {
                observers.Remove(obs);
            }
        }

        public void NotifyObservers()
        {
            // An observer that registers or unregisters during Notify changes the list
            // mid-iteration, which makes the foreach throw InvalidOperationException.
            foreach (IVersionObserver n in observers)
            {
                n.Notify();
            }
        }
    }
}
