namespace Norveren.Social
{
    public class SocialComponent : NorverenMonoBehaviour
    {
        public virtual void Init()
        { }
    }
}
