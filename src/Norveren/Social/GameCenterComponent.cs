namespace Norveren.Social
{
    public class GameCenterComponent : SocialComponent
    { }
}
