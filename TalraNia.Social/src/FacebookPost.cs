/*
 * Builds a post from one dynamic data object and works out the values a view shows for it. SetData
 * reads the post type. It looks up or creates the author, application and media by id through the
 * static collectors, then fills the like and comment counts. It then chooses DisplayTitle,
 * DisplayMessage, DisplayMedia and MediaType in that order, because each choice reads fields set
 * by the steps before it. For photo posts, DisplayMedia is set again when the image raises
 * OnComplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalraNia.Social
{
    public class FacebookPost : Post
    {
        public enum FACEBOOK_POST_TYPE
        {
            PHOTO,
            STATUS,
            VIDEO,
            LINK
        }

        /// <summary>
        /// Shared by all posts; the finalizer removes each instance from it.
        /// </summary>
        public static Collector<FacebookPost> Collector = new Collector<FacebookPost>();
        /// <summary>
        /// When not null, SetData returns false for any post whose author id differs from this
        /// value.
        /// </summary>
        public static string FLAG_ID_MONOUSER = null;

        /// <summary>
        /// Stays at its default, PHOTO, when data.type matches none of the four strings SetData
        /// checks.
        /// </summary>
        public FACEBOOK_POST_TYPE FacebookType;

        public Uri Link;

        public string IDObject;

        public string Caption;

        public string Description;

        public string Name;

        public string Message;

        public FacebookApp Application;
        public FacebookMedia Media;
        public Uri Picture;

        private int _DisplayLikes;
        public virtual int DisplayLikes
        {
            get { return _DisplayLikes; }
            set
            {
                // Only a real change stores the value and raises the change notification, so
                // assigning the same count again does nothing.
                if (value != _DisplayLikes)
                {
                    _DisplayLikes = value;
                    NotifyPropertyChanged("DisplayLikes");
                }
            }
        }

        private int _DisplayNumComments;
        public virtual int DisplayNumComments
        {
            get { return _DisplayNumComments; }
            set
            {
                if (value != _DisplayNumComments)
                {
                    _DisplayNumComments = value;
                    NotifyPropertyChanged("DisplayNumComments");
                }
            }
        }

        public List<FacebookComment> Comments = new List<FacebookComment>();
        public List<FacebookAccount> Likes = new List<FacebookAccount>();

        public DateTime TimeUpdate;

        public FacebookPost()
        {
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the post, so the removal from Collector
        /// happens at a time the code does not control.
        /// </summary>
        ~FacebookPost()
        {
            Collector.Remove(this);
        }

        /// <summary>
        /// Returns false when the author check fails, or when a video source has an unknown host
        /// and no .mp4 or .avi in its path. Every other path returns true.
        /// </summary>
        internal bool SetData(dynamic data)
        {
            this.Id = data.id;

            // Get type of post
            if (data.type == "photo")
            {
                FacebookType = FACEBOOK_POST_TYPE.PHOTO;
            }
            else if (data.type == "status")
            {
                FacebookType = FACEBOOK_POST_TYPE.STATUS;
            }
            else if (data.type == "video")
            {
                FacebookType = FACEBOOK_POST_TYPE.VIDEO;
            }
            else if (data.type == "link")
            {
                FacebookType = FACEBOOK_POST_TYPE.LINK;
            }

            // Get post owner
            #region Author
            if (data.from != null && !string.IsNullOrWhiteSpace(data.from.id))
            {
                FacebookAccount from = null;
                // The display name is copied from data.from.name only when GetOrCreate returns
                // true.
                if (FacebookAccount.Collector.GetOrCreate(data.from.id, out from))
                {
                    from.DisplayName = data.from.name;
                }
                this.From = from;

                // Comprobamos main user;
                if (FLAG_ID_MONOUSER != null && !this.From.Id.Equals(FLAG_ID_MONOUSER))
                {
                    return false;
                }
            }
            #endregion
            // Get application where post was performed
            #region Application
            if (data.application != null)
            {

                FacebookApp appFrom;
                if (FacebookApp.Collector.GetOrCreate(data.application.id, out appFrom))
                {
                    appFrom.Name = data.application.name;
                }
                this.Application = appFrom;
            }
            #endregion
            // GEt media information
            #region Get object media (img or video id)
            if (this.FacebookType == FACEBOOK_POST_TYPE.VIDEO || this.FacebookType == FACEBOOK_POST_TYPE.PHOTO)
            {
                FacebookMedia.TYPE mediatype = (this.FacebookType == FACEBOOK_POST_TYPE.VIDEO) ? FacebookMedia.TYPE.VIDEO : FacebookMedia.TYPE.PHOTO;
                bool monoMedia = true;
                string mediaId = data.object_id;
                // Without an object_id the media is keyed by "@" plus the post id, so post "1_2"
                // gives "@1_2", and IsDisponible becomes false.
                if (string.IsNullOrWhiteSpace(mediaId))
                {
                    mediaId = "@" + this.Id;
                    monoMedia = false;
                }
                if (mediatype == FacebookMedia.TYPE.PHOTO)
                {
                    // Photo media get no data here; FacebookPost_OnComplete updates DisplayMedia
                    // once the image raises OnComplete.
                    FacebookMedia.Collector.GetOrCreate<FacebookImage>(mediaId, out Media);
                    FacebookImage image = Media as FacebookImage;
                    if (image != null)
                        image.OnComplete += FacebookPost_OnComplete;
                }
                else if (mediatype == FacebookMedia.TYPE.VIDEO)
                {
                    FacebookMedia.Collector.GetOrCreate<FacebookVideo>(mediaId, out Media);
                    // The video reads its own fields from the same post data, including the Source
                    // checked further down.
                    Media.SetData(data);
                }
                this.Media.Type = mediatype;
                this.Media.IsDisponible = monoMedia;

            }
            #endregion
            // Get answer's number information
            #region Comments and Likes
            SetDataLikes(data);
            SetDataComments(data);
            #endregion
            // Store picture and link of post
            #region Picture Location
            if (!string.IsNullOrWhiteSpace(data.picture))
            {
                this.Picture = new Uri(data.picture);
            }
            #endregion
            #region Dates
            if (!string.IsNullOrWhiteSpace(data.created_time))
            {
                this.Creation = DateTime.Parse(data.created_time);
            }
            if (!string.IsNullOrWhiteSpace(data.updated_time))
            {
                this.TimeUpdate = DateTime.Parse(data.updated_time);
            }
            #endregion
            #region Media
            this.Name = data.name;
            this.Caption = data.caption;
            this.Description = data.description;
            this.Message = data.message;
            this.Link = !string.IsNullOrWhiteSpace(data.link) ? new Uri(data.link) : null;
            #endregion
            // Get Format results
            this.DisplayTitle = SelectNotNullString(new string[] { Name, Caption, Description, Message });
            if (this.FacebookType == FACEBOOK_POST_TYPE.LINK)
            {
                // Link posts prefer Description over Message; other types prefer Message.
                this.DisplayMessage = SelectNotNullString(new string[] { Description, Message });
            }
            else
            {
                this.DisplayMessage = SelectNotNullString(new string[] { Message, Description });
            }
            if (DisplayTitle == DisplayMessage)
            {
                DisplayMessage = null;
            }

            // Reset before choosing, so a repeated call does not keep an earlier media choice.
            DisplayMedia = null;
            MediaType = Post.MEDIA_TYPE.NULL;
            if (Media != null)
            {
                if (Media.Type == FacebookMedia.TYPE.VIDEO && Media.Source != null)
                {
                    if (Media.Source.DnsSafeHost.Equals("vimeo.com", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string url = Media.Source.AbsoluteUri;
                        int index = url.IndexOf("&");
                        if (index != -1)
                        {
                            url = url.Substring(0, index);
                        }
                        url += "&autoplay=0";
                        DisplayMedia = new Uri(url);
                        MediaType = Post.MEDIA_TYPE.WEB;
                        return true;
                    }
                    if (Media.Source.DnsSafeHost.Equals("www.youtube.com", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string url = Media.Source.AbsoluteUri;
                        int index = -1;
                        if ((index = url.IndexOf("?")) > 0)
                        {
                            url = url.Substring(0, index) + "?autohide=1&autoplay=0";
                        }
                        else if ((index = url.IndexOf("&")) > 0)
                        {
                            url = url.Substring(0, index) + "?autohide=1&autoplay=0";
                        }
                        DisplayMedia = new Uri(url);
                        MediaType = Post.MEDIA_TYPE.WEB;
                        return true;
                    }
                    if (Media.Source.DnsSafeHost.Equals("player.soundcloud.com", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // SoundCloud player URLs are passed through unchanged and marked as audio.
                        DisplayMedia = Media.Source;
                        MediaType = Post.MEDIA_TYPE.AUDIO;
                        return true;
                    }
                    // Any other host is treated as a direct video file. When the path has neither
                    // extension, false is returned, but DisplayMedia and MediaType stay set.
                    DisplayMedia = Media.Source;
                    MediaType = Post.MEDIA_TYPE.VIDEO;
                    if (DisplayMedia.AbsolutePath.LastIndexOf(".mp4") == -1 && DisplayMedia.AbsolutePath.LastIndexOf(".avi") == -1)
                    {
                        return false;
                    }
                }
                else if (Media.Type == FacebookMedia.TYPE.PHOTO)
                {
                    // Photos show the post's Picture until the image's OnComplete handler replaces
                    // it.
                    DisplayMedia = Picture;
                    MediaType = Post.MEDIA_TYPE.IMAGE;
                }
            }
            // For link posts, Picture overrides the media choice. When there is no picture,
            // DisplayMedia becomes null and MediaType keeps the value set above.
            if (this.FacebookType == FACEBOOK_POST_TYPE.LINK)
            {
                DisplayMedia = Picture;
                if (DisplayMedia != null)
                {
                    MediaType = Post.MEDIA_TYPE.PREVIEW;
                }
            }
            return true;
        }

        /// <summary>
        /// The count comes from comments.count. The list is replaced only when comments.data is
        /// present, with one FacebookComment built for each item.
        /// </summary>
        public void SetDataComments(dynamic data)
        {
            FacebookComment comment;
            if (data != null && data.comments != null)
            {
                this.DisplayNumComments = (int)data.comments.count;
            }
            if (data.comments != null && data.comments.data != null)
            {
                Comments = new List<FacebookComment>();
                foreach (var commentData in data.comments.data)
                {
                    comment = new FacebookComment(commentData);
                    Comments.Add(comment);
                }
            }
        }

        public void SetDataLikes(dynamic data)
        {
            // A missing likes object gives 0. Only the count is set here; the Likes list is left
            // as it is.
            this.DisplayLikes = (data != null && data.likes != null) ? (int)data.likes.count : 0;
        }

        /// <summary>
        /// Will try to store most valuable data
        /// </summary>
        private string SelectNotNullString(string[] strings)
        {
            // Returns null when every entry is null, empty or whitespace.
            return strings.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));
        }
        /// <summary>
        /// Store a few information to use later
        /// </summary>
        private void FacebookPost_OnComplete(FacebookImage fimg)
        {
            // Unsubscribes first, so later OnComplete events from this image no longer reach this
            // post. It then switches DisplayMedia to the standard image source and calls
            // CalculatePostType.
            fimg.OnComplete -= FacebookPost_OnComplete;
            this.DisplayMedia = fimg.ImageStandard.Source;
            CalculatePostType();
        }
    }
}
