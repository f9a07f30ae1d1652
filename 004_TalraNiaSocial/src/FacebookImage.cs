using System;
using System.Collections.Generic;
using Facebook;
using System.Dynamic;

namespace TalraNia.Social
{   
    /// <summary>
    /// Base for photo and video items held in one shared Collector keyed by Id, so each item is
    /// loaded once.
    /// </summary>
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
            // Data without a source is ignored, so the image stays incomplete and no listener is
            // told.
            if (data.source == null) return;

            this.ImageStandard = ImageInfo.CreateFromData(data);
            Images = new List<ImageInfo>();
            foreach (dynamic img in data.images)
            {
                Images.Add(ImageInfo.CreateFromData(img));
            }

            // Set only after both picture fields are filled, so listeners see a full image.
            IsComplete = true;
            if(ac!=null) ac(this);
        }

        private Action<FacebookImage> ac;
        public event Action<FacebookImage> OnComplete
        {
            add { ac += value; }
            remove { ac -= value; }
        }

        public static List<FacebookBatchParameter> CollectorUpdateBatch()
        {
            List<FacebookBatchParameter> p = new List<FacebookBatchParameter>();
            // Collects one batch entry per available photo that still lacks details; videos are
            // skipped.
            foreach (FacebookMedia m in Collector.GetEnumerable())
            {
                if (m.IsDisponible == false) continue;
                if (m.Type != FacebookMedia.TYPE.PHOTO) continue;
                if (m.IsComplete == true) continue;
                p.Add(new FacebookBatchParameter(m.Id));
            }
            return p;
        }
        public static void Update(dynamic result)
        {
            foreach (dynamic x in result)
            {
                // Entries that come back as a bool carry no photo data and are skipped.
                if(x is bool) continue;
                
                FacebookImage p = FacebookMedia.Collector.Get(x.id) as FacebookImage;
                p.SetData(x);
            }            
        }
    }
}
