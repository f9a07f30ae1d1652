/*
 * Represents a Facebook user account whose profile fields and feed are filled from the Graph API
 * through its server's Service. LoadPosts first loads profile info if it is not loaded yet, then
 * fetches up to 50 feed entries and reconciles each one with the shared FacebookPost collector. It
 * then sends the requests from FacebookImage.CollectorUpdateBatch in chunks and passes each
 * response to FacebookImage.Update. UpdateComments and UpdateLikes replace a post's lists only
 * when the post's display counts differ from the lists it holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook;

namespace TalraNia.Social
{
    public class FacebookAccount : Account
    {
        /// <summary>
        /// Store of accounts shared by all instances and keyed by Id; UpdateLikes reuses its
        /// entries, so a liker seen on several posts maps to one object.
        /// </summary>
        static public Collector<FacebookAccount> Collector = new Collector<FacebookAccount>();

        public string FirstName;
        public string LastName;
        public Uri Home;
        public string Email;
        public long Timezone;
        public Gender Gender = Gender.UNKNOW;
        public string Locale;
        public bool Verified;

        public FacebookServer ServerFacebook
        {
            get { return Server as FacebookServer; }
            set { Server = value; }
        }

        public override string Id
        {
            set
            {
                base.Id = value;
                DisplayUriPicture = new Uri(String.Format("https://graph.facebook.com/{0}/picture?type={1}", Id, "square"));
            }
        }

        public FacebookAccount()
            : base()
        {
        }

        /// <summary>
        /// The finalizer takes this account out of the shared collector when it is the one stored
        /// under its Id.
        /// </summary>
        ~FacebookAccount()
        {
            Collector.Remove(this);
        }

        public override void LoadInfo()
        {
            base.LoadInfo();
            // Requests the account's own Id; a failure here propagates to the caller, unlike the
            // feed request in LoadPosts.
            dynamic result = ServerFacebook.Service.Get(Id);
            SetData(result);
        }

        private void SetData(dynamic result)
        {
            // Missing text fields become empty strings rather than null.
            DisplayName = result.name != null ? result.name : String.Empty;
            FirstName = result.first_name != null ? result.first_name : String.Empty;
            LastName = result.last_name != null ? result.last_name : String.Empty;

            if (result.link != null)
            {
                // An unparsable link is swallowed and leaves Home at its previous value.
                try
                {
                    Home = new Uri((string)result.link);
                }
                catch { }
            }

            // Any gender value other than "male" maps to FEMALE.
            if (result.gender != null)
                Gender = ((string)result.gender == "male") ? Gender.MALE : Gender.FEMALE;
            else
                Gender = Gender.UNKNOW;
            Email = result.email != null ? result.email : String.Empty;
            // A missing timezone defaults to 1, not 0.
            Timezone = result.timezone != null ? (long)result.timezone : 1;
            Locale = result.locale != null ? result.locale : String.Empty;
        }

        public override void LoadPosts(out Post[] nPost, out Post[] cPost, out Post[] dPost)
        {
            if (!IsLoaded)
                LoadInfo();

            List<Post> posts = new List<Post>();
            dynamic results;
            try
            {
                results = ServerFacebook.Service.Get(String.Format("/{0}/feed?limit=50", Id));
            }
            catch (Exception)
            {
                // If the feed request fails, all three outputs are null and nothing is added.
                nPost = cPost = dPost = null;
                return;
            }
            // Iterates the first element of the feed response.
            foreach (dynamic result in results[0])
            {
                if ((result != null) && (result.id != null))
                {
                    FacebookPost post = null;
                    // When GetOrCreate returns true, the post is filled from the full entry and
                    // dropped from the collector if SetData rejects it; otherwise only its likes
                    // and comments are refreshed.
                    if (FacebookPost.Collector.GetOrCreate(result.id, out post) == true)
                    {
                        // Delete post
                        if (post.SetData(result) == false)
                        {
                            FacebookPost.Collector.Remove(result.id);
                            continue;
                        }
                    }
                    else
                    {
                        post.SetDataLikes(result);
                        post.SetDataComments(result);
                    }
                    // Only posts for which AddPost returns null are returned in nPost.
                    if (AddPost(post) == null)
                        posts.Add(post);
                }
            }
            List<FacebookBatchParameter> updatePhoto = FacebookImage.CollectorUpdateBatch();
            if (updatePhoto.Count > 0)
            {
                int batchSize = 50;
                int start = 0;
                do
                {
                    // Trims the last chunk; for example, 120 requests are sent as chunks of 50, 50
                    // and 20.
                    if (start + batchSize > updatePhoto.Count)
                        batchSize = updatePhoto.Count - start;
                    List<FacebookBatchParameter> request = updatePhoto.GetRange(start, batchSize);
                    dynamic result = ServerFacebook.Service.Batch(request.ToArray());
                    FacebookImage.Update(result);
                    start += batchSize;
                }
                while (start < updatePhoto.Count);
            }
            // cPost and dPost are always null on this path.
            cPost = dPost = null;
            nPost = posts.ToArray();
        }

        // Take comments
        public void UpdateComments(FacebookPost post)
        {
            // Any changes
            if ((post != null) && (post.DisplayNumComments == post.Comments.Count))
                return;

            dynamic results;
            List<FacebookComment> newComments = new List<FacebookComment>();
            try
            {
                results = ServerFacebook.Service.Get(String.Format("/{0}/comments", post.Id));
            }
            catch (Exception)
            {
                // A failed fetch leaves the post's comments and count unchanged.
                return;
            }
            FacebookComment comment;
            foreach (dynamic result in results.data)
            {
                comment = new FacebookComment(result);
                newComments.Add(comment);
            }
            // Replaces the list wholesale and syncs the count, so later calls return early until
            // DisplayNumComments changes again.
            post.Comments = newComments;
            post.DisplayNumComments = post.Comments.Count;
        }

        // Take likes
        public void UpdateLikes(FacebookPost post)
        {
            // Any changes
            if ((post != null) && (post.DisplayLikes == post.Likes.Count))
                return;

            dynamic results;
            List<FacebookAccount> howlike = new List<FacebookAccount>();
            try
            {
                // Only the first 100 likes are requested.
                results = ServerFacebook.Service.Get(String.Format("/{0}/likes?limit=100", post.Id));
            }
            catch (Exception)
            {
                return;
            }
            FacebookAccount account;
            foreach (dynamic result in results.data)
            {
                // Only a newly created account takes its DisplayName from this entry; an existing
                // one keeps its own.
                if (Collector.GetOrCreate(result.id, out account) == true)
                    account.DisplayName = result.name;
                howlike.Add(account);
            }
            post.Likes = howlike;
        }
    }
}
