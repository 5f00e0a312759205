/*
 * A GameEvent that carries an error text, set with SetText and read back with GetText.
 */
namespace Norveren.Event
{
    public class ErrorEvent : GameEvent
    {
        public const string ERROR = "ERROR";

        private string _errorText;

        public ErrorEvent()
        { }

        public string GetText()
        {
            return _errorText;
        }

        public void SetText(string text)
        {
            _errorText = text;
        }
    }
}
