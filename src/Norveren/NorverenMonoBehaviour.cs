/*
 * Lets a Unity component act as an event dispatcher by forwarding every IEventDispatcher call to
 * its own private EventDispatcher. Each component instance therefore keeps a separate listener
 * table.
 */
using Norveren.Event;
using UnityEngine;

namespace Norveren
{
    public class NorverenMonoBehaviour : MonoBehaviour, IEventDispatcher
    {
        private readonly EventDispatcher _eventDispatcher = new EventDispatcher();

        public void AddListener(string type, EventCallback evnt)
        {
            _eventDispatcher.AddListener(type, evnt);
        }

        public void AddUniqueListener(string type, EventCallback evnt)
        {
            _eventDispatcher.AddUniqueListener(type, evnt);
        }

        public void RemoveListener(string type, EventCallback evnt)
        {
            _eventDispatcher.RemoveListener(type, evnt);
        }

        public void RemoveAllListener(string type)
        {
            _eventDispatcher.RemoveAllListener(type);
        }

        public void Dispatch(string type, GameEvent evnt)
        {
            _eventDispatcher.Dispatch(type, evnt);
        }
    }
}
