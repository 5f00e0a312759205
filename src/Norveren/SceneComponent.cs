namespace Norveren
{
    public class SceneComponent : NorverenMonoBehaviour
    {
        private void Awake()
        {
            OnInit();
        }

        private void Start()
        {
            OnStart();
        }

        public virtual void OnInit()
        { }

        public virtual void OnStart()
        { }
    }
}
