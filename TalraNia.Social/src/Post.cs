/*
 * Base type for a social post that raises change notifications for its sender, title, message,
 * media address and creation time. Each of these setters notifies only when the new value differs
 * from the stored one. Title and message are trimmed, and blank text is stored as null. SetData
 * copies displayed content from another post through these setters, so listeners see only the
 * values that changed. PostType is recomputed on every read from MediaType and the message.
 */
using System;
using System.ComponentModel;

namespace TalraNia.Social
{
    public abstract class Post : INotifyPropertyChanged, ICollectable
    {
        public enum MEDIA_TYPE
        {
            NULL,
            IMAGE,
            VIDEO,
            WEB,
            PREVIEW,
            AUDIO
        }

        public enum POST_FLAG
        {
            NULL,
            NEW,
            READ,
            UPDATE,
            DELETE
        }

        public enum POST_TYPE {
            NULL,
            MEDIA_AND_TEXT,
            TEXT,
            MESSAGE,
            MEDIA
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Passes the property name to attached handlers and does nothing when none are attached.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public string Id { get; set; }

        private Account _From;

        public Account From
        {
            get
            {
                return _From;
            }
            set
            {
                if (value != _From)
                {
                    _From = value;
                    NotifyPropertyChanged("From");
                }
            }
        }

        /// <summary>
        /// A plain field, so changing it raises no notification even though PostType depends on it.
        /// </summary>
        public MEDIA_TYPE MediaType;
        private Uri _DisplayMedia;

      
        public virtual Uri DisplayMedia {
            get
            {
                return _DisplayMedia;
            }

            set
            {
                if (value != _DisplayMedia)
                {
                    _DisplayMedia = value;
                    NotifyPropertyChanged("DisplayMedia");
                }
            }
        }


        public Account Account;
        
       
        private string _DisplayTitle;
        private string _DisplayMessage;

        public virtual string DisplayTitle
        {
            get
            {
                return _DisplayTitle;
            }

            set
            {
                // The check compares the untrimmed value, so with "Hi" stored, assigning " Hi "
                // passes the check, stores "Hi" again and still notifies.
                if (value != _DisplayTitle)
                {
                    _DisplayTitle = (!string.IsNullOrWhiteSpace(value)) ? value.Trim():null;
                    NotifyPropertyChanged("DisplayTitle");
                }
            }
        }

        public virtual string DisplayMessage { 
            get
            {
                return _DisplayMessage;
            }

            set
            {
                // Follows the same trimming rule as DisplayTitle, so this stored length is what
                // CalculatePostType measures.
                if (value != _DisplayMessage)
                {
                    _DisplayMessage = (!string.IsNullOrWhiteSpace(value)) ? value.Trim() : null;
                    NotifyPropertyChanged("DisplayMessage");
                }
            }
        }

          private DateTime _Creation;

        public DateTime Creation
        {
            get { return _Creation; }
            set
            {
                // Returning early keeps repeated assignments of the same time from notifying
                // listeners.
                if(_Creation == value) {return;}
                _Creation = value;
                NotifyPropertyChanged("Creation");
            }
        }

        /// <summary>
        /// Computed on every read rather than stored.
        /// </summary>
        public POST_TYPE PostType
        {
            get
            {
               return CalculatePostType();
            }
        }

        public virtual POST_FLAG PostFlag { get; set; }

        public Post()
        {
            // Every constructed post starts as NEW until a caller changes PostFlag.
            PostFlag = POST_FLAG.NEW;

        }

        /// <summary>
        /// Compares Id and displayed content only, so From, Account, MediaType and PostFlag are
        /// ignored; a non-Post argument falls back to the base comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            Post post;
            if ((post = obj as Post) == null)
            {
                return base.Equals(obj);
            }

            if (Id == post.Id &&
                string.Equals(DisplayTitle, post.DisplayTitle) &&
                string.Equals(DisplayMessage, post.DisplayMessage) &&
                DisplayMedia == post.DisplayMedia &&
                Creation == post.Creation)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies only displayed content and creation time, leaving Id, From, MediaType and
        /// PostFlag unchanged.
        /// </summary>
        public virtual void SetData(Post post)
        {
            DisplayTitle = post.DisplayTitle;
            DisplayMessage = post.DisplayMessage;
            DisplayMedia = post.DisplayMedia;
            Creation = post.Creation;
        }

        /// <summary>
        /// Posts without media (NULL or PREVIEW) are MESSAGE when the message is blank or under 100
        /// characters, otherwise TEXT; a 150-character message with MediaType NULL gives TEXT. With
        /// media, VIDEO, WEB, AUDIO or a blank message give MEDIA, so only IMAGE with text reaches
        /// MEDIA_AND_TEXT.
        /// </summary>
        protected virtual POST_TYPE CalculatePostType()
        {
            if (MediaType == MEDIA_TYPE.NULL || MediaType == MEDIA_TYPE.PREVIEW)
            {
                if(string.IsNullOrWhiteSpace(DisplayMessage) || DisplayMessage.Length<100){
                    return POST_TYPE.MESSAGE;
                }
                return POST_TYPE.TEXT;
            }

            if (string.IsNullOrWhiteSpace(DisplayMessage) || 
                MediaType == MEDIA_TYPE.VIDEO || 
                MediaType == MEDIA_TYPE.WEB ||
                MediaType == MEDIA_TYPE.AUDIO)
            {
                return POST_TYPE.MEDIA;
            }

            return POST_TYPE.MEDIA_AND_TEXT;
        }

    }
}
