using System;
using Facebook.Unity;

namespace Norveren.Social
{
    public class ShareFacebookComponent : FacebookComponent
    {
        public void ShareLinkWithText(string text, FacebookDelegate<IShareResult> callback)
        {
            FB.ShareLink(new Uri(Game.Constants.GetAppLink()), Game.Constants.APP_NAME, text,
                new Uri(Game.Constants.GetAppPicture()), callback);
        }
    }
}
