using Facebook.Unity;

namespace Norveren.Social
{
    public class FacebookComponent : SocialComponent
    {
        public override void Init()
        {
            FB.Init();
        }
    }
}
