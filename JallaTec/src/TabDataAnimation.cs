/*
 * Holds the playback settings of an animation or video resource and pushes them onto whichever
 * media object the parent's drawing frame currently shows. Each setter stores its value first.
 * When a parent exists and its current media has the matching type, the setter copies the value
 * across, then raises a change notification. Show, Visible, Invisible and OnShowComplete drive the
 * playing state of that current media. The XML overrides save and load the six settings, with read
 * defaults equal to the field initializers.
 */
using System.Xml;
using TalraNia.util;

namespace JallaTec
{
    public class TabDataAnimation : TabDataResource
    {
        private int _FrameRate = 30;
        /// <summary>
        /// 影片播放速度
        /// </summary>
        public int FrameRate
        {
            get { return _FrameRate; }
            set
            {
                _FrameRate = value;

                // Only a MediaAni receives the rate. With any other media type or no parent, only
                // the stored value changes, and Show pushes it onto the media later.
                MediaAni media = null;
                if (Parent != null)
                    media = Parent.FrmDraw.Current as MediaAni;

                if (media != null)
                    media.FrameRate = value;

                NotifyPropertyChanged("FrameRate");
            }
        }

        private double _Speed = 1;
        /// <summary>
        /// 影片的播放速度
        /// </summary>
        public double Speed
        {
            get { return _Speed; }
            set
            {
                _Speed = value;

                // Speed and Volume go only to a MediaVideo, while FrameRate targets a MediaAni.
                MediaVideo media = null;
                if (Parent != null)
                    media = Parent.FrmDraw.Current as MediaVideo;

                if (media != null)
                    media.Speed = value;
                NotifyPropertyChanged("Speed");
            }
        }

        /// <summary>
        /// By default numbering, PLAY_AND_STOP is 0 and LOOP is 1, which are the integers written
        /// to and read from loop_type.
        /// </summary>
        public enum LOOP_TYPE
        {
            PLAY_AND_STOP,
            LOOP
        }

        private LOOP_TYPE _LoopType = LOOP_TYPE.LOOP;
        /// <summary>
        /// 重複播放的模式
        /// </summary>
        public LOOP_TYPE LoopType
        {
            get { return _LoopType; }
            set
            {
                _LoopType = value;
                NotifyPropertyChanged("LoopType");
            }
        }

        private bool _IsAutomaticPlay = true;
        /// <summary>
        /// 是否自動放映
        /// </summary>
        public bool IsAutomaticPlay
        {
            get { return _IsAutomaticPlay; }
            set
            {
                _IsAutomaticPlay = value;
                NotifyPropertyChanged("IsAutomaticPlay");
            }
        }

        /// <summary>
        /// 在停下其他影片
        /// </summary>
        private bool _InStopOtherVideo = false;
        /// <summary>
        /// 在播放時是否停止其他影片播放
        /// </summary>
        public bool InStopOtherVideo
        {
            get { return _InStopOtherVideo; }
            set
            {
                _InStopOtherVideo = value;
                NotifyPropertyChanged("InStopOtherVideo");
            }
        }
     
        private double _Volume = 1;
        /// <summary>
        ///  影片的音量
        /// </summary>
        public double Volume
        {
            get { return _Volume; }
            set
            {
                _Volume = value;

                MediaVideo media = null;
                if (Parent != null)
                    media = Parent.FrmDraw.Current as MediaVideo;

                if (media != null)
                    media.Volume = value;
                NotifyPropertyChanged("Volume");
            }
        }

        public TabDataAnimation()
        {
            // These are assigned through the setters, so each default also raises its change
            // notification.
            IsAutomaticPlay = true;
            InStopOtherVideo = false;
            LoopType = LOOP_TYPE.LOOP;
        }
        public override void OnShowComplete()
        {
            switch (LoopType)
            {
                //播放一次就停止
                case LOOP_TYPE.PLAY_AND_STOP:
                    base.OnShowComplete();
                    break;
                //不停迴圈播放
                case LOOP_TYPE.LOOP:
                    {
                        // In the looping case base.OnShowComplete is not called. A loop_type value
                        // read from XML that lies outside the enum matches neither case, so
                        // nothing happens.
                        MediaBase media = Parent.FrmDraw.Current;
                        if (media != null)
                        {
                            //先停止，再繼續，才可從頭再播
                            media.Stop();
                            media.InPlay = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 不在畫面上
        /// </summary>
        private bool? TmpIsInPlay = null;

        /// <summary>
        /// 刷新顯示
        /// </summary>
        public override void Visible()
        {
            base.Visible();
            if (IsAutomaticPlay)
            {
                // TmpIsInPlay stays null until the first Invisible call, so before any hide the
                // current state is kept. After a hide, the saved state returns: a clip that was
                // playing when hidden resumes, and a paused one stays paused.
                Parent.FrmDraw.Current.InPlay = TmpIsInPlay ?? Parent.FrmDraw.Current.InPlay;
            }
        }
        /// <summary>
        /// 隱藏
        /// </summary>
        public override void Invisible()
        {
            base.Invisible();
            if (IsAutomaticPlay)
            {
                // Saves whether the media was playing before the forced pause, so that Visible can
                // restore it.
                TmpIsInPlay = Parent.FrmDraw.Current.InPlay;
                Parent.FrmDraw.Current.InPlay = false;
            }
        }

        public override void Show()
        {
            base.Show();
            // This runs after base.Show. The self-assignments below send the stored rate, speed
            // and volume to the current media through the setters and raise the notifications
            // again.
            Parent.FrmDraw.Current.InPlay = true;

            FrameRate = _FrameRate;
            Speed = _Speed;
            Volume = _Volume;
        }

        protected override void WriteCreationXML(XmlWriter writer)
        {
            writer.WriteStartElement("DATA_ANI");
        }

        protected override void WriteAttributeXML(XmlWriter writer)
        {
            XMLHelper.IntWrite("loop_type", (int)LoopType, writer);
            // The IsAutomaticPlay flag is stored under the in_pause_when_invisible attribute, and
            // the reader uses the same key.
            XMLHelper.BoolWrite("in_pause_when_invisible", IsAutomaticPlay, writer);
            XMLHelper.BoolWrite("in_stop_other_video", InStopOtherVideo, writer);
            XMLHelper.IntWrite("frame_rate", FrameRate, writer);
            XMLHelper.DoubleWrite("speed", Speed, writer);
            XMLHelper.DoubleWrite("volume", Volume, writer);

            // This class's attributes are written before the base attributes and read after them.
            base.WriteAttributeXML(writer);
        }

        protected override void ReadAttributeXML(XmlReader reader)
        {
            base.ReadAttributeXML(reader);
            // Each fallback equals the field's initial value, so missing attributes give the same
            // settings as a new instance.
            LoopType = (LOOP_TYPE)XMLHelper.IntReadOrDefault("loop_type", reader, (int)LOOP_TYPE.LOOP);
            IsAutomaticPlay = XMLHelper.BoolReadOrDefault("in_pause_when_invisible", reader, true);
            InStopOtherVideo = XMLHelper.BoolReadOrDefault("in_stop_other_video", reader, false);
            FrameRate = XMLHelper.IntReadOrDefault("frame_rate", reader, 30);
            Speed = XMLHelper.DoubleReadOrDefault("speed", reader, 1);
            Volume = XMLHelper.DoubleReadOrDefault("volume", reader, 1);
        }
    }
}
