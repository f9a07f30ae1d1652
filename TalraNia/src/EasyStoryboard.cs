/*
 * Drives a WPF Storyboard to any target time, playing forward or, through its auto-reversing half,
 * backward, and stops it when it arrives. gotoAnimation records the target and the direction, can
 * first wait out a one-shot delay on a DispatcherTimer, and then plays and seeks.
 * onCurrentTimeInvalidated watches each tick and fires the time-marked callbacks crossed since the
 * previous tick. When a tick passes the target, it pins the storyboard there with gotoImmediatly
 * and raises the completion handlers. tsCurrent, tsOld, tsFinal and tsOffset carry the move
 * between these steps, and _state makes the tick handler count only PLAY ticks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

using System.Windows.Media;


using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace TalraNia {
    // ATTENZIONE SI CORRE IL RISCHIO DI UN CICLO INFINITO QUANDO LE CALLBACK SONO ON COMPLETED E SI USA GOTO ANIMATIONE END e per il resto in tutti i casi dove si ha uno stato instabile

    public class EasyStoryboard {
        #region Signs
        /// <summary>
        /// A callback tied to a storyboard time; it runs on any PLAY tick whose span from the
        /// previous tick's time to the current one includes that time, in either direction and with
        /// both bounds included.
        /// </summary>
        private struct Sign {
            public TimeSpan time;
            public EventHandler callback;
            public Sign(TimeSpan time, EventHandler callback) {
                this.time = time;
                this.callback = callback;
            }
        }

        private List<Sign> signs;
        public event EventHandler onComplete;
        public event EventHandler onBegin;
        #endregion

        #region Valori Usati da Fuori
        /// <summary>
        /// GRAPHIC is the default value; MEDIA marks a storyboard that GetDuration left without
        /// AutoReverse because a MediaTimeline sits directly in it.
        /// </summary>
        public enum Type { GRAPHIC, MEDIA }
        public Type type {
            get { return _type; }
            // Assignments are discarded; the type is fixed by the constructor.
            set { }
        }
        private Type _type;
        public enum Position { BEGIN, MIDDLE, END }
        /// <summary>
        /// Becomes BEGIN or END only when the time equals zero or tsTotalAnimation exactly; it is
        /// set to MIDDLE on each PLAY tick that does not end the move.
        /// </summary>
        public Position positionCurrent;
        public enum State { NULL, STOP, PAUSE, PLAY }
        private State _state;
        public State state {
            get { return _state; }
            // Assignments are discarded; _state changes only through play, stop, pause and
            // onCompleteAnimation.
            set { }
        }
        /// <summary>
        /// Length of one forward pass, from GetDuration or setTimeTotalAnimation; it is the END
        /// target and converts a backward start point into a seek inside the reverse half.
        /// </summary>
        public TimeSpan tsTotalAnimation;
        #endregion

        #region Valori Privati
        /// <summary>
        /// Storyboard time read on the last PLAY tick or set by gotoImmediatly; the next
        /// gotoAnimation measures its offset from it.
        /// </summary>
        private TimeSpan tsCurrent;
        private EventHandler cbOnComplete;
        private EventHandler cbOnBegin;
        private Storyboard str;
        private FrameworkElement elem;
        private FrameworkTemplate elemTemplate;
        private TimeSpan tsFinal;
        private TimeSpan tsTolleranceFinal = new TimeSpan(0, 0, 0, 0, 100);
        /// <summary>
        /// tsFinal minus the start time; its sign is the direction the tick handler checks for
        /// overshoot.
        /// </summary>
        private TimeSpan tsOffset;
        /// <summary>
        /// Time seen on the previous tick: one bound of the window that decides which Sign
        /// callbacks fire.
        /// </summary>
        private TimeSpan tsOld;
        #endregion

        public EasyStoryboard(Storyboard str, FrameworkElement elem, FrameworkTemplate elemTemplate) {
            // A frozen storyboard throws on property writes, so a clone is taken before
            // AutoReverse and the keyframe edits of applyDoubleOffset change it.
            if (str.IsFrozen) this.str = str.Clone(); else this.str = str;
            // Gives a non-media storyboard a reverse half, which gotoAnimation uses to play toward
            // an earlier time.
            this.str.AutoReverse = true;

            this.elem = elem;
            this.elemTemplate = elemTemplate;
            // GetDuration may turn AutoReverse off again, and the check below reads that.
            // .TimeSpan throws if the result is Automatic or Forever, so the storyboard needs a
            // finite length.
            this.tsTotalAnimation = GetDuration(this.str).TimeSpan;
            if (!this.str.AutoReverse) {
                _type = Type.MEDIA;
            }

            this.tsCurrent = new TimeSpan();

            this.str.CurrentTimeInvalidated += onCurrentTimeInvalidated;
            this.str.Completed += onCompleteAnimation;

            dtDelay = new DispatcherTimer();
            dtDelay.Interval = TimeSpan.Zero;

            // The handler calls gotoAnimation while isInWaitDelay is still true, so the delayed
            // call takes the immediate branch. It then sets the interval back to zero, so a delay
            // applies once.
            dtDelay.Tick += new EventHandler(delegate(object sender, EventArgs arg) {
                dtDelay.Stop();
                dtDelay.Interval = TimeSpan.Zero;
                gotoAnimation(tsTempDelay);
                tsTempDelay = TimeSpan.Zero;
                isInWaitDelay = false;
            });

            signs = new List<Sign>();

        }

        public EasyStoryboard(Storyboard str, FrameworkElement elem)
            : this(str, elem, null) {
        }
        public EasyStoryboard(string str, FrameworkElement elem)
            : this((Storyboard)elem.FindResource(str), elem) {
        }
        public EasyStoryboard(string str, FrameworkElement elem, FrameworkTemplate elemTemplate)
            : this((Storyboard)elem.FindResource(str), elem, elemTemplate) {
        }




        #region Funzione ausiliaria
        /// <summary>
        /// Longest end time among the children. A keyframe animation gives its largest KeyTime,
        /// which must be a TimeSpan key time or KeyTime.TimeSpan throws. Other animations and media
        /// give their Duration, and groups recurse. BeginTime is not added. Example: keyframes at
        /// 0.2 s and 0.5 s plus a 0.4 s animation give 0.5 s.
        /// </summary>
        public static Duration GetDuration(TimelineGroup story) {
            Duration duration = TimeSpan.Zero;

            foreach (Timeline t in story.Children) {
                if (t is AnimationTimeline) {
                    if (t is IKeyFrameAnimation) {
                        IKeyFrameAnimation namimation = (IKeyFrameAnimation)t;
                        foreach (IKeyFrame kf in namimation.KeyFrames) {
                            duration = GetMaxDuration(duration, kf.KeyTime.TimeSpan);
                        }
                    } else
                        duration = GetMaxDuration(duration, t.Duration);
                } else if (t is TimelineGroup) {
                    duration = GetMaxDuration(duration, GetDuration((TimelineGroup)t));

                } else if (t is MediaTimeline) {
                    // Changes the group being scanned; in a recursive call that is the nested
                    // group, so only a MediaTimeline directly in the top storyboard makes it
                    // MEDIA.
                    story.AutoReverse = false;           // può avere senso o no se metto false AutoReverse .. il problema è che se sono nella condizione SONO dentro un TimelineGroup 
                    duration = GetMaxDuration(duration, ((MediaTimeline)t).Duration);
                }
            }
            return duration;
        }

        /// <summary>
        /// Forever wins, Automatic gives way to any other value, and otherwise the larger wins:
        /// (Automatic, 300 ms) gives 300 ms, (Forever, 300 ms) gives Forever.
        /// </summary>
        private static Duration GetMaxDuration(Duration dur1, Duration dur2) {
            if (dur1 == Duration.Forever || dur2 == Duration.Forever) {
                return Duration.Forever;
            }
            if (dur1 == Duration.Automatic && dur2 == Duration.Automatic) {
                return Duration.Automatic;
            }
            if (dur1 == Duration.Automatic) {
                return dur2;
            }
            if (dur2 == Duration.Automatic) {
                return dur1;
            }
            if (dur1 > dur2) {
                return dur1;
            }

            return dur2;
        }
        #endregion


        //METODI PUBBLICI
        // Sono per la maggior parte tutti change .. quindi restituiscono il *this* e così possono essere chianmati in ordine una dopo l'altro con sintassi: end.gotoBegin().callbackOnTime(duration.FromMilliseconds(10), null);

        private Position getPositionFromTime(TimeSpan ts) {
            if (ts == tsTotalAnimation) return Position.END;
            if (ts == TimeSpan.Zero) return Position.BEGIN;
            return Position.MIDDLE;
        }


        // Da come è fatto per EasyStoryboard è un suicidio chiamarlo
        public EasyStoryboard setSpeed(double speed) {
            str.SpeedRatio = speed;
            return this;
        }
        /// <summary>
        /// Changes only the recorded length, not the storyboard's timing; gotoEnd,
        /// gotoAnimationEnd, backward seeks and END detection all read it.
        /// </summary>
        public EasyStoryboard setTimeTotalAnimation(double milliseconds) {
            tsTotalAnimation = TimeSpan.FromMilliseconds(milliseconds);
            return this;
        }
        public EasyStoryboard callbackOnTime(TimeSpan time, EventHandler callback) {
            signs.Add(new Sign(time, callback));
            return this;
        }
        public EasyStoryboard removeCallbackOnTime(TimeSpan time) {
            // Removes only the first sign at that time; others at the same time stay.
            int index = signs.FindIndex(delegate(Sign s) { return s.time == time; });
            if (index >= 0)
                signs.RemoveAt(index);
            return this;
        }

        /// <summary>
        /// Replaces any earlier callback; fireEventsOnComplete clears it after one call, while the
        /// onComplete event fires every time.
        /// </summary>
        public EasyStoryboard callback(EventHandler cbOnComplete) {
            this.cbOnComplete = cbOnComplete;
            return this;
        }

        public EasyStoryboard callbackOnBegin(EventHandler callback) {
            cbOnBegin = callback;
            return this;
        }

        private TimeSpan tsTempDelay;
        private DispatcherTimer dtDelay;
        public EasyStoryboard delay(TimeSpan tsDelay) {
            dtDelay.Interval = tsDelay;
            return this;
        }

        public EasyStoryboard changeTargetName(string targetName) {
            // Only direct children are retargeted; timelines inside nested groups keep their
            // names.
            foreach (Timeline tl in str.Children) {
                Storyboard.SetTargetName(tl, targetName);
            }
            return this;
        }

        public EasyStoryboard applyDoubleOffset(DependencyProperty propertyToApply, double offset) {
            foreach (Timeline tl in str.Children) {
                // Each direct child needs a TargetProperty path. A child whose path uses the
                // property must be a DoubleAnimationUsingKeyFrames holding only
                // SplineDoubleKeyFrame frames, or the casts throw. An offset of 10 turns frame
                // values 0 and 50 into 10 and 60.
                foreach (DependencyProperty dp in ((PropertyPath)tl.GetValue(Storyboard.TargetPropertyProperty)).PathParameters) {
                    if (dp == propertyToApply) {
                        foreach (SplineDoubleKeyFrame doubleFrame in ((DoubleAnimationUsingKeyFrames)tl).KeyFrames) {
                            doubleFrame.Value += offset;
                        }
                    }
                }
            }
            return this;
        }

        public EasyStoryboard applyTranslation3DOffset(Vector3D v3d) {
            applyDoubleOffset(TranslateTransform3D.OffsetXProperty, v3d.X);
            applyDoubleOffset(TranslateTransform3D.OffsetYProperty, v3d.Y);
            applyDoubleOffset(TranslateTransform3D.OffsetZProperty, v3d.Z);
            return this;
        }


        public EasyStoryboard gotoImmediatly(TimeSpan ts) {

            positionCurrent = getPositionFromTime(ts);
            // Sets PAUSE, so the tick handler ignores the jump and no Sign callbacks fire for the
            // skipped span; it also begins a never-run storyboard, so the seek has a clock.
            pause();
            this.str.SeekAlignedToLastTick(elem, ts, TimeSeekOrigin.BeginTime);
            this.tsCurrent = ts;

            return this;
        }
        public EasyStoryboard gotoImmediatly(int millisec) {
            return gotoImmediatly(new TimeSpan(0, 0, 0, 0, millisec));
        }
        public EasyStoryboard gotoBegin() {
            return gotoImmediatly(TimeSpan.Zero);
        }
        public EasyStoryboard gotoEnd() {
            return gotoImmediatly(tsTotalAnimation);
        }

        private bool isInWaitDelay = false;
        public EasyStoryboard gotoAnimation(TimeSpan ts) {


            if (!isInWaitDelay && dtDelay.Interval != TimeSpan.Zero) {
                tsTempDelay = ts;
                isInWaitDelay = true;
                dtDelay.Start();
            } else {
                if (cbOnBegin != null) {
                    cbOnBegin(this, null);
                    cbOnBegin = null;
                }
                if (onBegin != null) onBegin(this, null);


                tsFinal = ts;
                // Example: from 700 ms to 200 ms gives −500 ms, a backward move.
                tsOffset = tsFinal.Subtract(this.tsCurrent);
                tsOld = tsCurrent;
                if (tsOffset < TimeSpan.Zero && type != Type.MEDIA) {
                    play();
                    // The offset counts from the end of one forward pass. With a total of 1000 ms
                    // and a current time of 700 ms, the seek lands 300 ms into the reverse half,
                    // where the time reads 700 ms and falls.
                    TimeSpan tsToGoBack = tsTotalAnimation.Subtract(tsCurrent);
                    this.str.SeekAlignedToLastTick(elem, tsToGoBack, System.Windows.Media.Animation.TimeSeekOrigin.Duration);// se ho un autoreverse devo fare questo .. se cosi non fosse potrei butarmi nel caso successivo
                } else if (tsOffset > TimeSpan.Zero) {
                    play();
                    // play() may have begun a graphic storyboard from zero, so it is seeked back
                    // to tsCurrent; a media one resumes where it paused.
                    if (type != Type.MEDIA)
                        this.str.SeekAlignedToLastTick(elem, tsCurrent, TimeSeekOrigin.BeginTime);
                } else if (tsOffset == TimeSpan.Zero) {
                    pause();
                    fireEventsOnComplete();

                }
            }
            return this;
        }
        public EasyStoryboard gotoAnimation(int millisec) {
            return gotoAnimation(new TimeSpan(0, 0, 0, 0, millisec));
        }
        public EasyStoryboard gotoAnimationBegin() {
            return gotoAnimation(TimeSpan.Zero);
        }
        public EasyStoryboard gotoAnimationEnd() {
            return gotoAnimation(tsTotalAnimation);
        }



        public void play() {

            if (_state == State.STOP || _state == State.NULL) {
                storyboardBegin();
            }

            if (_state == State.PAUSE) {
                // A graphic storyboard is begun anew and seeked to the paused time, which places
                // it in the forward pass even if it paused in the reverse half.
                TimeSpan tsDiff = this.str.GetCurrentTime(elem).GetValueOrDefault();
                if (type == Type.MEDIA) {
                    this.str.Resume(elem);
                } else {
                    storyboardBegin();
                    this.str.SeekAlignedToLastTick(elem, tsDiff, System.Windows.Media.Animation.TimeSeekOrigin.BeginTime);
                }
            }

            _state = State.PLAY;
        }

        public void stop() {
            // Stop and Pause need a running clock, so a never-begun storyboard is begun first.
            if (_state == State.NULL) {
                storyboardBegin();
            }
            if (_state != State.STOP) {
                _state = State.STOP;
                this.str.Stop(elem);
            }
        }

        public void pause() {
            if (_state == State.NULL) {
                storyboardBegin();
            }
            _state = State.PAUSE;
            this.str.Pause(elem);
        }


        //METODI PRIVATI DI SUPPORTO
        private void storyboardBegin() {
            // true makes the storyboard controllable, which Pause, Resume, Stop and
            // SeekAlignedToLastTick on elem require; the template overload resolves target names
            // inside elemTemplate.
            if (elemTemplate != null) {
                this.str.Begin(elem, elemTemplate, true);
            } else {
                this.str.Begin(elem, true);
            }
        }

        private void onCurrentTimeInvalidated(object sender, EventArgs e) {
            if (_state == State.PLAY) {

                tsCurrent = this.str.GetCurrentTime(elem).GetValueOrDefault();
                TimeSpan tsPartial = tsFinal.Subtract(tsCurrent).Duration();// diff
                TimeSpan tsDFather = tsCurrent.Subtract(tsOld);



                foreach (Sign s in signs) {
                    // Previous time 100 ms and current 180 ms fire signs at 100, 150 and 180 ms; a
                    // backward tick uses the same span reversed.
                    if ((s.time >= tsOld && s.time <= tsCurrent) || (s.time >= tsCurrent && s.time <= tsOld)) {
                        if (s.callback != null)
                            s.callback(this, null);
                    }
                }


                tsOld = tsCurrent;


                bool exitCondition = false;
                // Overshoot in the direction of travel ends the move: forward to 600 with a tick
                // at 640 ends it, and so does backward to 200 with a tick at 150.
                if ((tsOffset > TimeSpan.Zero && tsCurrent > tsFinal) || (tsOffset < TimeSpan.Zero && tsCurrent < tsFinal)) {
                    exitCondition = true;
                } else if (tsOffset > TimeSpan.Zero && tsDFather < TimeSpan.Zero) {
                    exitCondition = true;
                } else {
                    exitCondition = false;
                    positionCurrent = Position.MIDDLE;
                }


                if (exitCondition) {
                    // Snaps to the exact target and pauses, which also keeps later ticks from
                    // re-entering here.
                    gotoImmediatly(tsFinal);
                    fireEventsOnComplete();
                }
            }
        }


        private void onCompleteAnimation(object sender, EventArgs e) {
            // Completion counts only while playing; a move already ended by the tick handler is
            // paused and skipped.
            if (_state == State.PLAY) {
                _state = State.STOP;
                positionCurrent = getPositionFromTime(tsCurrent);

                fireEventsOnComplete();
            }
        }

        private void fireEventsOnComplete() {
            if (onComplete != null) onComplete(this, null);

            if (cbOnComplete != null) {
                EventHandler cb = cbOnComplete;
                cbOnComplete = null;   // nel caso si usi gotoAnimationEnd  .. senno si crea ciclo infinito
                cb(this, null);
            }
        }
    }
}
