/*
 * Keeps an ordered list of callbacks for each event type string, and calls them in that order when
 * that type is dispatched.
 */
using System.Collections.Generic;

namespace Norveren.Event
{
    public class EventDispatcher : IEventDispatcher
    {
        private readonly Dictionary<string, List<EventCallback>> _listeners =
            new Dictionary<string, List<EventCallback>>();

        public EventDispatcher()
        { }

        public void AddListener(string type, EventCallback callback)
        {
            // Any callback whose Target is the same object as the new one's is dropped first, so
            // each object holds at most one callback per type. Static methods all have a null
            // Target, so they replace each other.
            if (_listeners.ContainsKey(type))
            {
                _listeners[type].RemoveAll(x => x.Target == callback.Target);
                _listeners[type].Add(callback);
            }
            else
            {
                List<EventCallback> list = new List<EventCallback>();
                list.Add(callback);

                _listeners.Add(type, list);
            }
        }

        public void AddUniqueListener(string type, EventCallback callback)
        {
            RemoveAllListener(type);
            AddListener(type, callback);
        }

        public void RemoveListener(string type, EventCallback callback)
        {
            if (_listeners.ContainsKey(type))
            {
                _listeners[type].Remove(callback);
            }
        }

        public void RemoveAllListener(string type)
        {
            if (_listeners.ContainsKey(type))
            {
                _listeners[type].RemoveAll(x => true);
            }
        }

        public void Dispatch(string type, GameEvent evt) {
            if (!_listeners.ContainsKey(type))
            {
                return;
            }

            // Count is read on every pass, so callbacks added during dispatch also run. A listener
            // that calls StopPropagation ends the loop for the rest.
            for (int i = 0; i < _listeners[type].Count; i++)
            {
                if (!evt.IsPropagated())
                {
                    break;
                }

                try
                {
                    EventCallback call = _listeners[type][i];
                    call(evt);
                }
                catch
                {
                    if (_listeners [type].Count == 0)
                    {
                        break;
                    }
                    // A callback that throws is removed and the index is stepped back, so the next
                    // listener, now at the same index, still runs.
                    _listeners[type].RemoveAt(i);
                    i--;
                }
            }
        }
    }
}
