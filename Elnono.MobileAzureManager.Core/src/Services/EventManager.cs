/*
 * Runs each subscribe action at once and keeps its matching unsubscribe action, so Dispose can
 * undo every recorded subscription in one pass. After Dispose the list is null, so later Subscribe
 * calls undo themselves immediately instead of being recorded.
 */
using System;
using System.Collections.Generic;

namespace Elnono.MobileAzureManager.Core.Services
{
    public class EventManager : IDisposable
    {
        private IList<Action> _eventSubscriptions ;

        public EventManager()
        {
            _eventSubscriptions = new List<Action>();
        }

        public void Subscribe(Action subscriptionAction, Action unsubscriptionAction)
        {
            subscriptionAction();

            if (_eventSubscriptions != null)
                _eventSubscriptions.Add(unsubscriptionAction);
            else
            {
                if (unsubscriptionAction != null)
                    unsubscriptionAction();
            }
        }

        public void Dispose()
        {
            if (_eventSubscriptions == null)
                return;

            foreach (var action in _eventSubscriptions)
            {
                if (action != null)
                    action();
            }

            _eventSubscriptions.Clear();
            // Setting the list to null marks the manager as disposed, so a second Dispose returns
            // early and runs nothing twice.
            _eventSubscriptions = null;
        }
    }
}
