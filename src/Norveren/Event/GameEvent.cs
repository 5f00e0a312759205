/*
 * Base event passed to dispatcher callbacks. It holds an optional target object and a propagation
 * flag that starts true and, once StopPropagation is called, stays false for that event.
 */
namespace Norveren.Event
{
    public class GameEvent
    {
        protected object target;

        private bool _isPropagated = true;

        public GameEvent()
        { }

        public GameEvent(IEventDispatcher target) { this.Target = target; }

        public GameEvent(object target) { this.Target = target; }

        public GameEvent(string target) { this.Target = target; }

        public object Target
        {
            get { return target; }
            set { target = value; }
        }

        public bool IsPropagated()
        {
            return _isPropagated;
        }

        public void StopPropagation()
        {
            _isPropagated = false;
        }
    }
}
