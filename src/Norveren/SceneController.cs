namespace Norveren
{
    /// <summary>
    /// The controller of the loaded scene: the first one woken in the scene is the instance; a
    /// destroyed one (from the previous scene) counts as none.
    /// </summary>
    public class SceneController : NorverenMonoBehaviour
    {
        private static SceneController _instance;

        public static SceneController GetInstance()
        {
            return _instance;
        }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }

            OnInit();
        }

        private void Start()
        {
            OnStart();
        }

        protected virtual void OnInit()
        { }

        protected virtual void OnStart()
        { }
    }
}
