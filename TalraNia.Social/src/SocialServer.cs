using System;
using System.Collections.Generic;

namespace TalraNia.Social
{
    //Defines a server in the social context of the application -- the parent type of all
    //classes related to a third party social networking platform
    public abstract class SocialServer
    {
        protected SocialServer()
        {
        }
    }

    //Facebook implementation of the Server class
    public class FacebookServer : SocialServer
    {
        private FacebookApp Application;
        private string[] _extendedPermissions = new[] { "user_about_me", "publish_stream", "read_stream", "user_photo_video_tags", "friends_photo_video_tags", "user_photos", "friends_photos", "user_videos", "friends_videos" };
        internal Facebook.FacebookClient Service;

        public FacebookServer(FacebookApp app)
        {
            Application = app;
        }

        public Uri LogInGetUri()
        {
            var parameters = new Dictionary<string, object>();
            // Asks for the access token itself in the returned address, which LogInParseResponse
            // reads back; no code exchange follows.
            parameters["response_type"] = "token";
            parameters["display"] = "popup";

            // The null leaves the redirect address to the library's default.
            return Facebook.FacebookOAuthClient.GetLoginUrl(Application.Id, null, _extendedPermissions, parameters);
        }

        /// <summary>
        /// Returns null when the address is not an OAuth result (for example an intermediate page),
        /// true on sign-in, false when the sign-in came back with an error, so callers must test
        /// for null before the flag.
        /// </summary>
        public bool? LogInParseResponse(Uri uri)
        {
            Facebook.FacebookOAuthResult result;
            if (Facebook.FacebookOAuthResult.TryParse(uri, out result))
            {
                if (result.IsSuccess)
                {
                    //it is authentication, then add the token to a container of this class and use it for further requests
                    Service = new Facebook.FacebookClient(result.AccessToken);
                }

                return result.IsSuccess;
            }

            return null;
        }
    }
}
