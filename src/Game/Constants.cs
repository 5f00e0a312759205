/*
 * Holds app-wide strings: store and share-picture links, analytics tracking ids, app name and
 * bundle data, scene names and store badge text. The three getters always return the Google Play
 * variants, whatever the platform, so callers get one fixed link, picture and badge label.
 */
namespace Game
{
    public class Constants
    {
        public const string APP_LINK_GOOGLE_PLAY = "http://vk.cc/4qpgWO";
        public const string APP_LINK_ITUNES_CENTER = "http://vk.cc/4qqb4O";

        public const string APP_LINK_PICTURE_GOOGLE_PLAY = "http://share.example/share_photo_landscape.png";
        public const string APP_LINK_PICTURE_ITUNES_CENTER = "http://share.example/share_photo_landscape.png";

        public const string GOOGLE_ANALYTICS_CODE_ANDROID = "YOUR_GOOGLE_ANALYTICS_TRACKING_ID";
        public const string GOOGLE_ANALYTICS_CODE_IOS = "YOUR_GOOGLE_ANALYTICS_TRACKING_ID";
        public const string GOOGLE_ANALYTICS_CODE_OTHER = "YOUR_GOOGLE_ANALYTICS_TRACKING_ID";

        public const string APP_NAME = "Mail Mania";
        public const string BUNDLE_IDENTIFIER = "com.obvatrogames.mailmania";
        public const string BUNDLE_VERSION = "1.1.0";

        public const string SCENE_NAME_MAIN = "Main";
        public const string SCENE_NAME_TUTORIAL = "Tutorial";

        public const string GET_IT_ON_GOOGLE_PLAY = "GET IT ON GOOGLE PLAY";
        public const string AVAILABLE_ON_THE_APP_STORE = "Available on the App Store";

        public static string GetAppLink() {
            return APP_LINK_GOOGLE_PLAY;
        }

        public static string GetAppPicture()
        {
            return APP_LINK_PICTURE_GOOGLE_PLAY;
        }


        public static string GetMarketSignatureForCurrentPlatform() {
            return GET_IT_ON_GOOGLE_PLAY;
        }
    }
} 
