using System;
using System.Windows;
using System.Windows.Threading;

namespace TalraNia.Multitouch.core
{
    /// <summary>
    /// Turns cursor events dispatched by the parent element into gesture events (first/last touch,
    /// add/remove, tap, long press, flip, rollover/rollout) and drives the long-press timer.
    /// </summary>
    public class GestureEvent : GestureBase
    {
        public static int DEFAULT_PERSISTENCE_TIMER_DELAY = 600;
        public static int DEFAULT_PERSISTENCE_MAX_PATH_LENGTH = 1000;
        public static int DEFAULT_PERSISTENCE_TOLLERANCE_ERROR = 800;

        /// <summary>
        /// Static, so changing these affects every GestureEvent instance; a value of zero or less
        /// skips the per-point movement check in OnUpdateCursors.
        /// </summary>
        public static int PersistenceError = DEFAULT_PERSISTENCE_TOLLERANCE_ERROR;
        public static double PersistanceTimeMillisec = DEFAULT_PERSISTENCE_TIMER_DELAY;
        public static int PersistenceMaxDist = DEFAULT_PERSISTENCE_MAX_PATH_LENGTH;

        public static int DEFAULT_TAP_TIMER_MIN = 20;
        public static int DEFAULT_TAP_TIMER_MAX = 600;
        public static int DEFAULT_TAP_TOLLERANCE = 30;

        public static int DEFAULT_FLIP_DIST_MIN = 50;
        public static int DEFAULT_FLIP_DIST_MAX = 350;
        public static double DEFAULT_FLIP_SPEED_MIN = 0.6;

        public enum DIRECTION{ NOTHING, RIGHT_TO_LEFT, LEFT_TO_RIGHT, TOP_TO_BOTTOM, BOTTOM_TO_TOP };

        private DispatcherTimer _DtPersistence = null;
        private DispatcherTimer DtPersistence
        {
            get
            {
                if (_DtPersistence == null)
                {
                    _DtPersistence = new DispatcherTimer();
                    // The handler is attached once, when the timer is first created, so the
                    // long-press event can fire at most once per timer start.
                    _DtPersistence.Tick += (sender, e) =>
                    {
                        // Cleared before dispatching so later updates stop the timer instead of
                        // restarting it until a new touch re-enables it.
                        IsPersistenceTmpEnable = false;
                        DtPersistence.Stop();
                        Parent.DispatchEventGesture(new EventGesturePersistance(Parent,LastPointTouch));
                    };
                }
                return _DtPersistence;
            }
        }

        TangiblePoint LastPointTouch;

        public GestureEvent()
        {
        }

        /// <summary>
        /// Reset to true on each touch added to the parent; set to false once the long press fires
        /// or the path grows too long.
        /// </summary>
        bool IsPersistenceTmpEnable = true;

        /// <summary>
        /// A partire dal tocco, un evento tocco viene interpretato come TAP solo se il punto non si sposta 
        /// oltre il valore di tolleranza
        /// </summary>
        double _TolleranceTap = DEFAULT_TAP_TOLLERANCE;
        public double TolleranceTap { get { return _TolleranceTap; } set { _TolleranceTap = value; NotifyPropertyChanged("TolleranceTap"); } }

        double _TapValidMillisecMax = DEFAULT_TAP_TIMER_MAX;
        public double TapValidMillisecMax { get { return _TapValidMillisecMax; } set { _TapValidMillisecMax = value; NotifyPropertyChanged("TapValidMillisecMax"); } }

        double _TapValidMillisecMin = DEFAULT_TAP_TIMER_MIN;
        public double TapValidMillisecMin { get { return _TapValidMillisecMin; } set { _TapValidMillisecMin = value; NotifyPropertyChanged("TapValidMillisecMin"); } }


        public double FlipSpeedMin = DEFAULT_FLIP_SPEED_MIN;
        public double FlipDistMin = DEFAULT_FLIP_DIST_MIN;
        public double FlipDistMax = DEFAULT_FLIP_DIST_MAX;
        bool _IsFlipEnabled = true;
        public bool IsFlipEnabled { get { return _IsFlipEnabled; } set { _IsFlipEnabled = value; NotifyPropertyChanged("IsFlipEnabled"); } }
        public bool IsParentFire{get{

            if (Parent == null || Parent.ParentTangible == null)
                return false;
            
            return Parent.ParentTangible.IsGestureChildFire;
        }}

        /// <summary>
        /// Returns the ancestor that wants child gestures: the direct parent tangible first, then
        /// the parent grid when Parent is a TangibleGrid, otherwise null.
        /// </summary>
        TangibleBase ParentFire{ get {
        
            if (Parent == null)
                return null;

            if (Parent.ParentTangible != null && Parent.ParentTangible.IsGestureChildFire)
                return Parent.ParentTangible;

            TangibleGrid grid = Parent as TangibleGrid;
            if (grid != null && grid.ParentGrid!=null && grid.ParentGrid.IsGestureChildFire)
                return grid.ParentGrid;

            
            return null;
        } }
        
        public delegate void OnTangiblePointGesture2(TangibleBase source, TangibleBase dest);
        public delegate void OnTangiblePointGesture3(TangibleBase source, TangibleBase dest, TangiblePoint point);
        public delegate void OnTangiblePointGesture4(TangibleBase source, TangibleBase dest, TangiblePoint point, EventGestureCursor.PARAM par);
        public delegate void OnTangiblePointGestureFlip(TangibleBase source, TangibleBase dest, TangiblePoint point, DIRECTION dir);
        /// <summary>
        /// Evento associato al tocco più recente sull'elemento. Un elemento di tipo TangibleGrid può essere toccato dall'alto verso il basso, e viceversa.
        /// Il valore OnFistTouch viene dato al tocco che è stato effettuato più velocemente nel tempo
        /// </summary>
        public event OnTangiblePointGesture3 OnFirstTouch;

        /// <summary>
        /// Evento associato al rilascio del tocco più vecchio sull'elemento. Un elemento di tipo TangibleGrid può essere toccato dall'alto verso il basso, e viceversa.
        /// Il valore OnFistTouch viene dato al tocco che è stato effettuato più velocemente nel tempo
        /// </summary>
        public event OnTangiblePointGesture4 OnLastTouch;
        /// <summary>
        /// Evento che viene scaturito quando il tocco su un elemento di tipo TangibleBase avviene in un tempo compreso tra: TapValidMillisecMin e TapValidMillisecMax. Inoltre
        /// l'evento viene scaturito solo se la distanza spaziale tra TMIN del tocco e il rilascio sono minori della tolleranza TolleranceTap
        /// </summary>
        public event OnTangiblePointGesture3 OnTap;
        /// <summary>
        /// Evento che viene scaturito quando l'utente effettua un tocco su un elemento di tipo TangibleBase definendo un tempo definito in: PersistanceTimeMillisec.
        /// L'evento Persistence viene scatenato solo se la distanza del movimento tra tmin e tMax non supera PersistenceMaxDist
        /// </summary>
        public event OnTangiblePointGesture3 OnPersistence;
        public event Action OnStartPersistence;
        /// <summary>
        /// Evento che viene scaturito quando un tocco su un elemento di tipo TangibleBase viene rilasciato e il valore medio del vettore spaziale rispeta alcuni settaggi: FlipSpeedMin -
        /// FlipDistMin/Max. Il DIR segnala il valore angolare del vettore, impostato nel sistema di riferimento cartesiano piano (destra, sx, basso, alto - parametro DIRECTION).
        /// </summary>
        public event OnTangiblePointGestureFlip OnFlip;

        /// <summary>
        /// Evento che viene scatenato quando un nuovo tocco viene effettuato sull'elemento di tipo TangibleBase ma NON viene eseguito come primo tocco in assoluto. 
        /// </summary>
        public event OnTangiblePointGesture3 OnAddTouch;

        /// <summary>
        /// Evento che viene scatenato quando un nuovo tocco viene rilasciato sull'elemento di tipo TangibleBase ma NON viene eseguito come ultimo rilascio in assoluto. 
        /// </summary>
        public event OnTangiblePointGesture4 OnRemoveTouch;  

        /// <summary>
        /// Evento che viene scatenato ad ogni nuovo rilevamento della posizione dei tocchi su un tangibile
        /// </summary>
        public event OnTangiblePointGesture2 OnUpdateTouch;

        /// <summary>
        /// Evento che viene scatenato solo quando il tocco supera il confine geometrico del corpo dell'elemento la prima volta. Viene scatenato solo quando viene effettuato il primo tocco.
        /// </summary>
        public event OnTangiblePointGesture3 OnRolloverTouch;

        /// <summary>
        /// Evento che viene scatenato solo quando il tocco qualunque supera nuovamente il confine geometrico del corpo dell'elemento. Viene scatenato solo quando non vi sono altri tocchi attivi.
        /// Il secondo parametro Destination comunica la direzione dal quale viene scatenato l'evento: TangibleGridCell se l'evento e' stato scatenato in entrata dall'evento precedente, TangibleGrid
        /// se l'evento e' stato scatenato alla fine sull'elemento Grid
        /// </summary>
        public event OnTangiblePointGesture4 OnRolloutTouch;

        /// <summary>
        /// Evento che viene come <OnUpdateTouch> quando il tocco supera il confine geometrico del corpo dell'elemento. Viene scatenato su ogni update dei singoli punti che hanno scatenato l'evento <OnRolloverTouch>.
        /// Solo quando viene effettuato il primo tocco.
        /// </summary>
        public event OnTangiblePointGesture2 OnUpdateRolloverTouch;

      

        /// <summary>
        /// Evento DispatchGesture dalla classe TangibleGrid
        /// </summary>
        public override void FiredEvent(EventGestureBase e)
        {
            // The flip check must come first, since only the most specific type should be routed
            // here and the method returns after the first match.
            if (e is EventGestureCursorFlip)
            {
                EventGestureCursorFlip ee = e as EventGestureCursorFlip;
                if (OnFlip != null)
                    OnFlip(ee.Source, Parent, ee.TangiblePoint, ee.Direction);
                return;
            }
            if (e is EventGestureCursor)
            {
                EventGestureCursor ee = e as EventGestureCursor;

                switch (ee.Type)
                {
                    case EventGestureCursor.TYPE.ADD: OnAddCursor(ee.Source, ee.TangiblePoint); break;
                    case EventGestureCursor.TYPE.REMOVE: OnRemoveCursor(ee.Source,ee.TangiblePoint,ee.Param); break;
                    case EventGestureCursor.TYPE.UPDATE: OnUpdateCursors(ee.Source); break;
                    case EventGestureCursor.TYPE.FIRST_TOUCH: if (OnFirstTouch != null) OnFirstTouch(ee.Source, Parent, ee.TangiblePoint); break;
                    case EventGestureCursor.TYPE.LAST_TOUCH: if (OnLastTouch != null) OnLastTouch(ee.Source, Parent, ee.TangiblePoint,ee.Param); break;
                    case EventGestureCursor.TYPE.TAP: if (OnTap != null) OnTap(ee.Source, Parent, ee.TangiblePoint); break;
                    case EventGestureCursor.TYPE.ROLLOVER: if (OnRolloverTouch != null) OnRolloverTouch(ee.Source, Parent, ee.TangiblePoint); break;
                    case EventGestureCursor.TYPE.ROLLOUT: if (OnRolloutTouch != null) OnRolloutTouch(ee.Source, Parent, ee.TangiblePoint, ee.Param); break;
                    case EventGestureCursor.TYPE.UPDATE_ROLLOVER: if (OnUpdateRolloverTouch != null) OnUpdateRolloverTouch(ee.Source, Parent); break;
                }
                return;
            }
            if (e is EventGesturePersistance)
            {
                EventGesturePersistance ee = e as EventGesturePersistance;
                switch (ee.Type)
                {
                    case EventGesturePersistance.GESTURE_TYPE.PERSISTENCE: if (OnPersistence != null) OnPersistence(e.Source, Parent, ee.LastPointTouch); break;
                }
            }
        }

   

        void OnAddCursor(TangibleBase origin, TangiblePoint tpoint)
        {
            if (origin == Parent)
            {
                // Every new touch on the parent restarts the long-press timer from that point.
                if (Parent.TangiblePoints.Count > 0)
                {
                    LastPointTouch = tpoint;
                    IsPersistenceTmpEnable = true;
                    StartTimerPersistence();
                }

                // FIRST_TOUCH is dispatched only when this point is the sole touch on the touched
                // element.
                if (tpoint.TangibleTouched.TangiblePoints.Count == 1)
                    Parent.DispatchEventGesture(new EventGestureCursor(Parent,
                                                                        EventGestureCursor.TYPE.FIRST_TOUCH,
                                                                        tpoint,
                                                                        EventGestureCursor.PARAM.DEFAULT));
            }

                // OnAddTouch is raised for any origin, including touches on other elements whose
                // events reach here.
                if (OnAddTouch != null)
                    OnAddTouch(origin, Parent, tpoint);
            
        }
        void OnRemoveCursor(TangibleBase origin, TangiblePoint tp, EventGestureCursor.PARAM par)
        {
            // Gesture analysis runs only when the last remaining touch on the parent is released;
            // other releases only raise OnRemoveTouch.
            if (origin == Parent && tp.TangibleTouched.TangiblePoints.Count == 1)
            {
                StopTimerPersistence();
                /*
                   * Il rilascio di un tocco intercetta anche il caso in cui il tocco si sia spostato
                   * lungo una traiettoria che soddisfa le caratteristiche spaziali per la definizione
                   * di un flip. Vengono qui verificate le qualita' necessarie
                   */
                bool isFlipDetected = false;

                if (IsFlipEnabled)
                {
                    // Il tocco viene analizzato come flip?
                    Vector v1;

                    isFlipDetected = tp.Flip(out v1, FlipSpeedMin, FlipDistMin, FlipDistMax);

                    if (isFlipDetected)
                    {
                        // For grids the flip vector is mapped back through the inverse grid matrix
                        // so the direction is measured in the grid's own unrotated axes.
                        if (Parent is TangibleGrid)
                        {
                            TangibleGrid grid = Parent as TangibleGrid;
                            v1 = grid.GridMatrixInv.Transform(v1);
                        }

                        // The signed angle is taken from the positive X axis, in the range -180 to
                        // 180 degrees.
                        double a_deg = Vector.AngleBetween(new Vector(1, 0), v1);

                        DIRECTION ddir = GetDirectionWithAngle(a_deg);


                        /*
                         * La condizione che scatena FLIP e' duplice: oltre a essere vera la condizione 
                         * che rileva il movimento specifico, occorre anche detenere almeno un evento
                         * rilevatore attivo
                         */
                        isFlipDetected = OnFlip != null;

                        Parent.DispatchEventGesture(new EventGestureCursorFlip(Parent, tp, ddir));
                    }
                }

                /*
                 * Se il tocco viene rilasciato e il movimento non corrisponde a uno particolare (come il FLIP)
                 * verifico se puo' rientrare per forza di cose nel TAP
                 */
                Parent.DispatchEventGesture(new EventGestureCursor(Parent,
                                                                        EventGestureCursor.TYPE.LAST_TOUCH,
                                                                        tp,par));


                // A tap needs no flip, a move from the first contact below TolleranceTap, and the
                // default parameter; the duration must lie strictly between the min and max.
                if (!isFlipDetected &&
                    tp.GetLinearDistanceFromFirstTouch() < TolleranceTap &&
                     par == EventGestureCursor.PARAM.DEFAULT)
                {

                    // Example: with the defaults, a touch held 300 ms counts as a tap, while one
                    // held 15 or 700 ms does not.
                    double deltams = (DateTime.Now - tp.PointFirst.Time).TotalMilliseconds;

                    if (deltams > TapValidMillisecMin &&
                        deltams < TapValidMillisecMax)
                    {
                        /*
                            * Se il dito ha toccato l'elemento in un tempo lecito il tap e' avvenuto
                            */
                        Parent.DispatchEventGesture(new EventGestureCursor(Parent,
                                                                            EventGestureCursor.TYPE.TAP,
                                                                            LastPointTouch,EventGestureCursor.PARAM.DEFAULT));
                    }
                }
            }


            if (OnRemoveTouch != null)
                OnRemoveTouch(origin, Parent,tp,par);
        }

        public override bool OnUpdateCursorsPreview()
        {
          
            return true;
        }

        void OnUpdateCursors(TangibleBase origin)
        {
            /*
             * Gestione eventi di persistenza
             */
            if (origin == Parent)
            {
               

                // Once the long press has fired or has been disabled, each update keeps the timer
                // stopped.
                if (IsPersistenceTmpEnable == false)
                {
                    DtPersistence.Stop();
                }
                else if (Parent.TangiblePoints.Count > 0)
                {
                    bool keepPersistence = true;

                    /*
                     * Se il tempo minimo e' scaduto ed entro i millisec di timer
                     * tutti i punti permangono su una posizione di tocco costante, il timer scatena
                     * l'evento di persistenza
                     */
                    if (PersistenceError > 0)
                    {
                        // If any point moves more than PersistenceError since its previous
                        // position, the timer is stopped for now; a path longer than
                        // PersistenceMaxDist disables the long press until the next touch.
                        foreach (var p in Parent.TangiblePoints)
                        {
                            var point = p.Value;

                            // Verifica se ha la distanza dallo spostamento precedente supera la soglia di tolleranza. Se lo fa non pui essere persistenza
                            if (point.GetIsInMovement(PersistenceError))
                                keepPersistence = false;

                            // se la distanza percorsa dall'inizio del timer di persistenza supera la soglia, stoppa tutto. Non puo' più essere persistenza
                            if (point.PathLength > PersistenceMaxDist)
                            {
                                IsPersistenceTmpEnable = false;
                                keepPersistence = false;
                                break;

                            }


                        }
                    }

                    if (!keepPersistence)
                    {
                        if (DtPersistence.IsEnabled)
                            StopTimerPersistence();
                    }
                    else
                    {
                        // Restarting resets the full interval, so the long press fires only after
                        // PersistanceTimeMillisec of stillness.
                        if (!DtPersistence.IsEnabled)
                            StartTimerPersistence();
                    }


                }


            }


            if (OnUpdateTouch != null)
                OnUpdateTouch(origin, Parent);
        }

        // Utility -----------------------------------------------------------------------

       

        void StartTimerPersistence()
        {
            // The interval is read at each start, so changes to the static delay apply from the
            // next start.
            DtPersistence.Interval = TimeSpan.FromMilliseconds(PersistanceTimeMillisec);
            DtPersistence.Start();
            // START carries the touch that started the long press.
            Parent.DispatchEventGesture(new EventGesturePersistance(Parent,LastPointTouch) { Type = EventGesturePersistance.GESTURE_TYPE.START });
        }

        void StopTimerPersistence()
        {
            DtPersistence.Stop(); 
            Parent.DispatchEventGesture(new EventGesturePersistance(Parent,EventGesturePersistance.GESTURE_TYPE.ABORT));
        }

        /// <summary>
        /// Maps an angle to a direction: (-45,45) right-to-left, (45,135) bottom-to-top, (-135,-45)
        /// top-to-bottom; anything else, including exactly ±45 and ±135, becomes LEFT_TO_RIGHT.
        /// </summary>
        static DIRECTION GetDirectionWithAngle(double angle)
        {
            angle = NormalizeDegrees(angle);

            DIRECTION dir;

            if (angle < 45 && angle > -45)
            {
                dir = DIRECTION.RIGHT_TO_LEFT;
            }
            else if (angle < 135 && angle > 45)
            {
                dir = DIRECTION.BOTTOM_TO_TOP;
            }
            else if (angle < -45 && angle > -135)
            {
                dir = DIRECTION.TOP_TO_BOTTOM;
            }
            else
            {
                dir = DIRECTION.LEFT_TO_RIGHT;
            }

            return dir;
        }


        /// <summary>
        /// Folds an angle into [-180,180]; for example, 270 becomes -90 and -200 becomes 160.
        /// </summary>
        static double NormalizeDegrees(double angle)
        {
            angle = angle % 360;

            if (angle > 180)
                return angle - 360;

            if (angle < -180)
                return angle + 360;

            return angle;

        }

        
    }


}
