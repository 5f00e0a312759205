namespace Norveren.Event
{
    public delegate void EventCallback(GameEvent evt);

    public interface IEventDispatcher
    {
        void AddListener(string type, EventCallback callback);

        void AddUniqueListener(string type, EventCallback callback);

        void RemoveListener(string type, EventCallback callback);

        void RemoveAllListener(string type);

        void Dispatch(string type, GameEvent evt);
    }
}
