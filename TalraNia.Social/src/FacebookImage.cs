/*
 * Keeps Facebook photos and videos in one shared static Collector under their Id, and fills in
 * photo details from Graph data. A caller asks CollectorUpdateBatch for one batch request per
 * unfinished photo, sends it, and passes the results to Update. Update finds each image by id and
 * calls SetData, which marks the image complete and raises OnComplete.
 */
using System;
using System.Collections.Generic;
using Facebook;
using System.Dynamic;

namespace TalraNia.Social
{   
    public class FacebookMedia : ICollectable
    {
        public enum TYPE { PHOTO, VIDEO }

        public bool IsComplete;
        public DateTime TimeCreate;
        public DateTime TimeUpdate;
        public bool IsDisponible = true;

        public string Id { get; set; }
        public TYPE Type { get; set; }
        public Uri Source { get; set; }
       
        public static Collector<FacebookMedia> Collector = new Collector<FacebookMedia>();

        /// <summary>
        /// Finalizer drops the item from the shared Collector when the object is collected, if it is
        /// the one stored under its Id.
        /// </summary>
        ~FacebookMedia()
        {
            Collector.Remove(this);
        }

        public virtual void SetData(dynamic data) { }
    }

    public class FacebookImage : FacebookMedia
    {
        public ImageInfo ImageStandard;
        public List<ImageInfo> Images;

        public override void SetData(dynamic data)
        {
            // Without a source the image stays incomplete, so CollectorUpdateBatch puts it into
            // the next batch again.
            if (data.source == null) return;

            this.ImageStandard = ImageInfo.CreateFromData(data);
            // Each successful call builds a new list, so images from an earlier call are not kept.
            Images = new List<ImageInfo>();
            foreach (dynamic img in data.images)
            {
                Images.Add(ImageInfo.CreateFromData(img));
            }

            // IsComplete is set before the handlers run, so they see the finished state.
            IsComplete = true;
            if(_OnComplete!=null) _OnComplete(this);
        }

        private Action<FacebookImage> _OnComplete;
        public event Action<FacebookImage> OnComplete
        {
            add { _OnComplete += value; }
            remove { _OnComplete -= value; }
        }

        public static List<FacebookBatchParameter> CollectorUpdateBatch()
        {
            List<FacebookBatchParameter> batch = new List<FacebookBatchParameter>();
            // A media item is added only if it is available, is a photo and is not yet complete.
            foreach (FacebookMedia media in Collector.GetEnumerable())
            {
                if (media.IsDisponible == false) continue;
                if (media.Type != FacebookMedia.TYPE.PHOTO) continue;
                if (media.IsComplete == true) continue;
                batch.Add(new FacebookBatchParameter(media.Id));
            }
            return batch;
        }
        public static void Update(dynamic result)
        {
            foreach (dynamic item in result)
            {
                // Boolean entries carry no image data and are skipped.
                if(item is bool) continue;
                
                // The Id from the batch request comes back as item.id, which links the result to
                // its stored image.
                FacebookImage image = FacebookMedia.Collector.Get(item.id) as FacebookImage;
                image.SetData(item);
            }            
        }
    }
}
