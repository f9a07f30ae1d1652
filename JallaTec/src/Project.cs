/*
 * Holds the one open magazine project and drives both the editor and the player. The constructor
 * publishes itself as the static Instance and hooks the WPF frame event, which redraws the main
 * grid at most about once every 11 ms. Opening a project first calls Close, then resets all
 * per-project state through the private New(file), then builds a fresh MagazineGrid in
 * InitMainGrid; Load then fills that grid from XML, and Save writes it back. The setters of
 * PlayMode, CellInShow, GridInEdit and CellSelect push flags across the whole tree of nested
 * grids, so the order in which they run matters. Edits made through the static Action methods are
 * recorded by ManagerAtomActions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Media.Animation;
using TalraNia.Multitouch.WPF;
using TalraNia.Multitouch.core;
using System.Windows;
using System.Xml;
using System.IO;
using JallaTec.Properties;
using System.Windows.Media;
using TalraNia.util;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;

namespace JallaTec
{
    /// <summary>
    /// Bindings watch these properties through PropertyChanged. The setters of PlayMode, State,
    /// CellInShow and GridInEdit return early when the value is unchanged. The other setters notify
    /// on every assignment.
    /// </summary>
    public class Project : INotifyPropertyChanged
    {
        /// <summary>
        /// Save stores this enum as its integer under "input", and Load casts that integer back.
        /// The numbers below therefore carry meaning inside existing project files.
        /// </summary>
        public enum INPUT_TYPE
        {
            [Description("Mouse")]
            MOUSE = 0,
            [Description("TUIO")]
            TUIO = 1,
            [Description("W7")]
            W7 = 2,
            [Description("Multi mouse")]
            MULTIMOUSE = 3,
        }

        /// <summary>
        /// _PlayMode starts at its default, EDITOR (0). Assigning EDITOR to a fresh project
        /// therefore hits the early return and runs none of the mode switch.
        /// </summary>
        public enum PLAY_MODE
        {
            [Description("Editor")]
            EDITOR = 0,
            [Description("Player")]
            PLAYER = 1,
        }

        /// <summary>
        /// NULL means no project is open, and Close then skips its prompt. New(file) sets NEW. Load
        /// sets LOADING while it parses and SAVED on success. Save sets SAVED.
        /// </summary>
        public enum STATE
        {
            NULL = 0,
            NEW = 1,
            SAVED = 2,
            LOADING = 3,
        }

        /// <summary>
        /// The constructor assigns this, so the last Project created wins. The static action
        /// lambdas and several handlers reach the project only through it.
        /// </summary>
        public static Project Instance { get; private set; }

        /// <summary>
        /// These values are frame counts for GridMain.GotoAnimationFrames. ShowCell and ShowBack
        /// choose the click or pinch value separately, even though the values are equal.
        /// </summary>
        private const double FramesPlayerZoomInClick = 20;
        private const double FramesPlayerZoomInPinch = 20;
        private const double FramesPlayerZoomOutClick = 20;
        private const double FramesPlayerZoomOutPinch = 20;
        private const double FramesPlayerInMain = 30;

        public const double FramesPlayeResetCell = 15;
        public const double FramesEditorDefault = 15;

        /// <summary>
        /// Each easing is a single static instance, shared by every animation that uses it.
        /// </summary>
        private static EasingFunctionBase EasingPlayerZoomInClick = new ExponentialEase() { Exponent = 5, EasingMode = EasingMode.EaseInOut };
        private static EasingFunctionBase EasingPlayerZoomInPinch = new ExponentialEase() { Exponent = 5, EasingMode = EasingMode.EaseInOut };
        private static EasingFunctionBase EasingPlayerZoomOutClick = new ExponentialEase() { Exponent = 5, EasingMode = EasingMode.EaseInOut };
        private static EasingFunctionBase EasingPlayerZoomOutPinch = new ExponentialEase() { Exponent = 5, EasingMode = EasingMode.EaseInOut };
        private static EasingFunctionBase EasingPlayerInMain = new ExponentialEase() { Exponent = 5, EasingMode = EasingMode.EaseInOut };

        /// <summary>
        /// ShowCell() uses this easing and frame count to snap back onto the cell in show.
        /// </summary>
        public static EasingFunctionBase EasingPlayeResetCell = new CircleEase() { EasingMode = EasingMode.EaseInOut };
        public static EasingFunctionBase EasingEditorDefault = new CircleEase() { EasingMode = EasingMode.EaseInOut };

        /// <summary>
        /// Each filter string follows the Windows file dialog format: label|patterns pairs
        /// separated by "|", with the patterns of one pair joined by ";". The first "all" entry
        /// lists every extension of the later groups.
        /// </summary>
        public static string DIALOG_FILE_FILTER_MEDIA = "all|*.jpg;*.png;*.tif;*.tiff;*.xaml;*.svg;*.avi;*.mov;*.mp4;*.wmv;*.swf;*.3ds;*.obj;*.objz;*.lwo;*.stl;*.off|images|*.jpg;*.png;*.tif;*.tiff|vector|*.xaml;*.svg|video|*.avi;*.mov;*.mp4;*.wmv|flash|*.swf|3d|*.3ds;*.obj;*.objz;*.lwo;*.stl;*.off";
        public static string DIALOG_FILE_FILTER_IMAGES = "all|*.jpg;*.png;*.tif";
        private static string DIALOG_MESSAGE_CONFIRM_CLEAR_PROJECT = "Do you want to save changes before close?";

        /// <summary>
        /// The static defaults for AvatarVisual and TangibleGrid are set before anything else. No
        /// grid exists yet, so the render handler must cope with a null GridMain until InitMainGrid
        /// runs.
        /// </summary>
        public Project()
        {
            AvatarVisual.CloneMode = AvatarVisual.CLONE_MODE.BORDER_VISUAL_BRUSH;
            TangibleGrid.DEFAULT_SMOOTH_TRANSLATE = Settings.Default.SmoothTranslate;
            TangibleGrid.DEFAULT_SMOOTH_SCALE = Settings.Default.SmoothScale;
            Instance = this;
            StartRendering();
        }

        #region ATOM_ACTIONS

        /// <summary>
        /// A null cell is ignored. The action clears the slot at the cell's own column and row in
        /// its parent grid and then lays that grid out again. It does nothing if the parent is not
        /// a MagazineGrid.
        /// </summary>
        public static void ActionRemoveCell(ICellMagazine cm)
        {
            if (cm == null)
                return;

            ManagerAtomActions.AddAction(new AtomActionSavePartialBase(cm, cell =>
            {
                ICellMagazine c = cell as ICellMagazine;
                if (c != null)
                {
                    MagazineGrid parent = c.ParentGrid as MagazineGrid;
                    if (parent != null)
                    {
                        parent.SetCell(c.PositionCol, c.PositionRow, null);
                        parent.UpdateGrid();
                    }
                }
            }));
        }

        /// <summary>
        /// Each run builds a new media object from path. If the result is not an ItemMedia, the run
        /// stops. An editable cell receives the media through MediaDisposeAndSet, and a magazine
        /// grid receives it as MediaPreview. The parent grid is then laid out again and the
        /// selection is cleared.
        /// </summary>
        public static void ActionSetMedia(ICellMagazine cell, string path)
        {
            ManagerAtomActions.AddAction(new AtomActionSavePartialBase(cell, c =>
            {
                if (c == null)
                    return;

                ItemMedia media = ItemMediaBase.CreateFromPath(path) as ItemMedia;
                if (media == null)
                    return;

                CellAvatarEditable cae = c as CellAvatarEditable;
                if (cae != null)
                    cae.MediaDisposeAndSet(media);

                MagazineGrid mg = c as MagazineGrid;
                if (mg != null)
                    mg.MediaPreview = media;

                MagazineGrid parent = c.ParentGrid as MagazineGrid;
                if (parent != null)
                    parent.UpdateGrid();

                Instance.CellSelect = null;
            }));
        }

        /// <summary>
        /// A null parent is ignored.
        /// </summary>
        public static void ActionSetCell(MagazineGrid parent, int col, int row, ICellMagazine newCell)
        {
            if (parent == null)
                return;

            parent.GetCellNormalizedNoLink(col, row);
            // Writing the cell gives it and the cells inside it their ids, so that the cell of
            // every run has the same ones and the steps after this one find them again.
            string xml = ConvertCellToXMLString(newCell);
            // The action is recorded on the parent slot (col, row). If newCell is null,
            // ConvertCellToXMLString returns null, and ConvertXMLStringToCell(null) also returns
            // null. Every run then empties the slot.
            ManagerAtomActions.AddAction(new AtomActionSavePartialBase(parent, col, row, c =>
            {
                // The first run sets newCell. Undo destroys it, so each later run sets a cell read
                // again from its XML, in the grid that holds the cell now (Undo may have rebuilt
                // the one given).
                MagazineGrid grid = c.ParentGrid as MagazineGrid;
                grid.SetCell(col, row, newCell ?? ConvertXMLStringToCell(xml));
                newCell = null;
                grid.UpdateGrid();
            }));
        }

        #endregion

        #region MEMORY

        /// <summary>
        /// Starts at 10. ManageMem adds one when more than 1000 MB are free and subtracts one when
        /// less than 50 MB are free. The loading-error handler lowers it further.
        /// </summary>
        private int _CoeffLevel = 10;
        public int CoeffLevel
        {
            get { return _CoeffLevel; }
            set { _CoeffLevel = value; }
        }

        /// <summary>
        /// This only sets a flag on the resource collection. Before the first project exists there
        /// is no collection, and the call does nothing. Scale changes and CellInShow changes call
        /// it.
        /// </summary>
        public void InvalidateManageMem()
        {
            if( Resources != null)
                Resources.InvalidateFreeMem = true;

        }

        private const int MEM_FREE_MAX = 1000;
        private const int MEM_FREE_MIN = 50;

        /// <summary>
        /// Reads the system "Memory / Available MBytes" counter and adjusts CoeffLevel. It then
        /// derives the minimum coefficient: -1 for levels 1 and 2, 0 for level 3, and level × 0.7
        /// otherwise. Example: level 10 with 1200 MB free becomes 11, so lvl = 11 and c_min = 7.7.
        /// isSync chooses the blocking or the async variant of the resource pass.
        /// </summary>
        public void ManageMem(bool isSync)
        {
            
            if (Resources == null)
                return;
            PerformanceCounter counter = new PerformanceCounter("Memory", "Available MBytes");
            float av_mem = counter.NextValue();
           
            if (av_mem > MEM_FREE_MAX)
                CoeffLevel++;
            else if (av_mem < MEM_FREE_MIN)
                CoeffLevel--;

            double lvl = CoeffLevel;
            double c_min =
                CoeffLevel == 1 ? -1 :
                CoeffLevel == 2 ? -1 :
                CoeffLevel == 3 ? 0 :
                CoeffLevel * 0.7;

            if (isSync)
                this.Resources.ManageMem(lvl, c_min);
            else
                this.Resources.ManageMemAsync(lvl, c_min);

            // Clearing the reference makes the next scale change in Grid_OnChangeScale the new
            // base for the large-zoom check. This allows one memory pass per large zoom.
            OldScaleRemem = null;
        }

        /// <summary>
        /// The resource collection raises this handler after New(file) subscribes it. Levels above
        /// 4 drop straight to 2, and lower levels fall by one, except level 1, which stays.
        /// Example: 10 becomes 2, 3 becomes 2, 2 becomes 1, and 1 stays 1.
        /// </summary>
        void Resources_OnManageMemLoadingError()
        {
            if (CoeffLevel == 1)
            {
            }
            else if (CoeffLevel > 4)
                CoeffLevel = 2;
            else
                CoeffLevel--;
        }
        #endregion

        #region RULERS
        /// <summary>
        /// The setter writes the value through to GridInEdit, so set it only while a grid is in
        /// edit. In player mode GridInEdit is null.
        /// </summary>
        private bool _IsRulersVisible = true;
        public bool IsRulersVisible
        {
            get { return _IsRulersVisible; }
            set
            {
                _IsRulersVisible = value;
                GridInEdit.IsRulersVisible = value;
                NotifyPropertyChanged("IsRulersVisible");
            }
        }
        #endregion

        #region GRIDS
        /// <summary>
        /// These fields back CellInShow, CellSelect and GridInEdit, whose setters are in the
        /// COMMON_PR region.
        /// </summary>
        private ICell _CellInShow;
        private ICellMagazine _CellSelect;

        private MagazineGrid _GridInEdit;      
        #endregion

        private Resource _ResCmdBack;
        public Resource ResCmdBack
        {
            get { return _ResCmdBack; }
            set
            {
                _ResCmdBack = value;
                NotifyPropertyChanged("ResCmdBack");
            }
        }


        private PLAY_MODE _PlayMode;
        public PLAY_MODE PlayMode
        {
            get { return _PlayMode; }
            set
            {
                if (_PlayMode == value)
                    return;
                _PlayMode = value;

                // In EDITOR mode the player gesture handler is detached. Assigning GridInEdit
                // animates to the main grid and sets CellInShow, and autoscroll is turned off in
                // every nested magazine grid. In PLAYER mode, leaving edit first clears InEditMode
                // and the graphs, the main grid becomes the cell in show, and autoscroll is turned
                // on everywhere.
                switch (_PlayMode)
                {
                    case PLAY_MODE.EDITOR:                       
                        GridMain.GestureGrid = null;
                        GridInEdit = GridMain;
                        // istanza editor
                        GridMain.UpdateGraphEnabled(true);

                        GridMain.ForAllCell<MagazineGrid>(
                            mg => mg.GestureAutoScroll.IsEnabled = false
                        , true);
                        break;
                    case PLAY_MODE.PLAYER:                        
                        GridMain.GestureGrid = GestureInPlay;
                        GridInEdit = null;
                        CellInShow = GridMain;
                        // istanza player
                        GridMain.UpdateGraphEnabled(true);
                        GridMain.ForAllCell<MagazineGrid>(
                            mg => mg.GestureAutoScroll.IsEnabled = true
                        , true);
                         break;
                }
                // Both modes end in the same state: the content transform is reset, every editable
                // cell's media drops its tab data, children are flagged for a content update, the
                // selection is cleared and the grid is laid out again.
                GridMain.ResetTransformContent(true);

                GridMain.ForAllCell<CellAvatarEditable>(
                    cae => {
                        if(cae.Media !=null)
                            cae.Media.ResetTabData();
                    }
                , false);
                GridMain.InvalidateUpdateContentChild = true;
                   
                CellSelect = null;
                GridMain.UpdateGrid();

                NotifyPropertyChanged("PlayMode");
            }
        }

        /// <summary>
        /// Starts as Size.Empty. The setter lays out GridMain at the new size, so GridMain must
        /// exist first; InitMainGrid creates it before setting 1024×768. If a loaded file has no
        /// ENVIROMENT element, Load assigns Size.Empty.
        /// </summary>
        private Size _WorkAreaSize = Size.Empty;
        public Size WorkAreaSize
        {
            get { return _WorkAreaSize; }
            set
            {
                _WorkAreaSize = value;
                GridMain.UpdateGrid(_WorkAreaSize);

                NotifyPropertyChanged("WorkAreaSize");
            }
        }


        /// <summary>
        /// This is null until the first New(file) creates a collection for the project's resource
        /// folder. Each later project replaces it.
        /// </summary>
        public ResourceCollection Resources;

        //------------
        private long lastTicks = 0;
        private Thread Thr;
        private static bool KillThr = false;

        /// <summary>
        /// WPF calls this once per rendered frame. Work runs only when more than 110000 ticks have
        /// passed since the last run; at 100 ns per tick that is 11 ms. At 60 Hz, frames come about
        /// 16.7 ms apart, so every frame qualifies. lastTicks advances even when no grid is drawn.
        /// </summary>
        void CompositionTarget_Rendering(Object sender, EventArgs e)
        {
            long thisTick = DateTime.Now.Ticks;
            if (thisTick - lastTicks > 110000)
            {
                if (IsGridRender && GridMain != null)
                {

                    GridMain.Manager.RefreshAllTangiblePoints();
                    GridMain.RenderContent();
                }
                lastTicks = thisTick;

            }

        }

        /// <summary>
        /// This must be assigned before New(file), Save or Load runs. New clears its image, Save
        /// writes it, and Load reads a BUTTON element into it.
        /// </summary>
        public CommandControl CntBack;

        private INPUT_TYPE _InputTypeInPlay;
        /// <summary>
        /// Save persists this as "input", and Load restores it with MOUSE (0) as the default.
        /// </summary>
        public INPUT_TYPE InputTypeInPlay
        {
            get { return _InputTypeInPlay; }
            set
            {
                _InputTypeInPlay = value;
                NotifyPropertyChanged("InputTypeInPlay");
            }
        }

        /// <summary>
        /// This handler is created on first access and kept across projects. Load overwrites its
        /// settings from each file, and PLAYER mode attaches it to GridMain.
        /// </summary>
        private GestureGridMagazine _GestureInPlay;
        public GestureGridMagazine GestureInPlay
        {
            get
            {
                if (_GestureInPlay == null)
                    _GestureInPlay = new GestureGridMagazine();

                return _GestureInPlay;
            }
        }

        private MagazineGrid _GridMain;
        public MagazineGrid GridMain
        {
            get { return _GridMain; }
            set
            {
                _GridMain = value;


                NotifyPropertyChanged("GridMain");
            }
        }

        /// <summary>
        /// The previous grid is destroyed, emptied and released before the new one is built. The
        /// new grid allows touch rotation and scaling, with a minimum scale of 1. It is subscribed
        /// to its own events, registered with the window's cursor manager, and given an identity
        /// transform. Setting WorkAreaSize then lays it out at 1024×768.
        /// </summary>
        public void InitMainGrid()
        {

            if (GridMain != null)
            {
                GridMain.Destroy();
                GridMain.ClearAllCell(true);
                GridMain.Child.Clear();
                GridMain = null;
            }

            GridMain = new MagazineGrid();
            GridMain.IsTouchRotateEnable = true;
            GridMain.IsTouchScaleEnable = true;
            GridMain.MinScale = 1;
            GridMain.Name = "Main";

            GridMain.OnQuiet += GridMain_OnQuiet;
            // Removing the handler before adding it keeps a grid from holding Grid_OnChangeScale
            // twice.
            GridMain.OnChangeScale -= Grid_OnChangeScale;
            GridMain.OnChangeScale += Grid_OnChangeScale;

            GridMain.GotoAnimationEnded += GridMain_GotoAnimationEnded;
            Window_magazine.Instance.CursorManager.AddTangible(GridMain);

            GridMain.Update(Matrix.Identity);
            // Cambiare i valori area di lavoro qui!!
            WorkAreaSize = new Size(1024, 768);

            // This applies to the whole main window, so every bitmap in it is scaled in low
            // quality.
            RenderOptions.SetBitmapScalingMode(Application.Current.MainWindow, BitmapScalingMode.LowQuality);
        }



        /// <summary>
        /// Subscribed in InitMainGrid; the body is empty.
        /// </summary>
        void GridMain_GotoAnimationEnded(TangibleGrid grid)
        {
        }

        /// <summary>
        /// When the grid signals quiet, an async memory pass runs. In editor mode the grid is also
        /// laid out again.
        /// </summary>
        void GridMain_OnQuiet()
        {
            ManageMem(false);
            if (PlayMode == PLAY_MODE.EDITOR)
                GridMain.UpdateGrid();

        }

        /// <summary>
        /// OldScale is the base for invalidating the memory flag. OldScaleRemem is the base for
        /// running a full memory pass. Both start null, so the first scale change sets them.
        /// </summary>
        private double? OldScale = null;
        private double? OldScaleRemem = null;

        /// <summary>
        /// The first change records the scale and invalidates. After that, a ratio old/new outside
        /// 0.7–1.3 invalidates and moves the base. Example: base 1.0 and scale 1.5 give 0.667, so
        /// the flag is set and the base becomes 1.5.
        /// </summary>
        void Grid_OnChangeScale(TangibleGrid grid, double scale)
        {


            if (OldScale == null)
            {
                Project.Instance.InvalidateManageMem();
                OldScale = scale;
            }
            else
            {
                double d = OldScale.Value / scale;
                if (d < 0.7 || d > 1.3)
                {
                    Project.Instance.InvalidateManageMem();
                    OldScale = scale;
                }

            }

            // A larger jump triggers an immediate memory pass: a ratio below 0.3 or above 2 runs
            // ManageMem(false), which resets this base. Example: base 1.0 and scale 3.5 give
            // 0.286, and base 1.0 and scale 0.4 give 2.5; both trigger.
            if (OldScaleRemem == null)
                OldScaleRemem = scale;
            else
            {
                double d = OldScaleRemem.Value / scale;
                if (d < 0.3 || d > 2)
                {
                    ManageMem(false);

                }

            }

        }

        /// <summary>
        /// The path must be absolute, because new Uri(string) rejects relative paths. If the
        /// collection already holds this Uri, the user chooses: OK returns the existing resource,
        /// and Cancel or closing the dialog falls through to create the resource again.
        /// </summary>
        public Resource ResourceGetOrCreate(string path)
        {
            Uri uri = new Uri(path);
            Resource res = Resources.Get(uri);
            if (res != null)
            {
                DialogConfirm dialog = new DialogConfirm();
                dialog.Title = "Warning!";
                dialog.Message = "This file has been already used in the project. Do we reload that? Shall we use the same?";
                dialog.LabelButtonOk = "Use it again";
                dialog.LabelButtonCancel = "Reload";
                bool? result = dialog.ShowDialog();
                if (result == true && result != null)
                    return res;

                // re-load
            }

            return Resources.Create(uri, ResourceCollection.FILE_TYPE.DEFAULT);
        }



        #region ----
        /// <summary>
        /// This subscribes to the static CompositionTarget.Rendering event, and StopRendering
        /// unsubscribes. Each call adds the handler once more, so calls must pair with
        /// StopRendering.
        /// </summary>
        private void StartRendering()
        {
            KillThr = false;
            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }
        public void StopRendering()
        {
            KillThr = true;
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
        }
        private bool IsGridRender = true;


        #endregion


        #region FILE_AND_MANAGE


        /// <summary>
        /// Notifies only on a real change. Close tests this value against NULL.
        /// </summary>
        private STATE _State;
        public STATE State
        {
            get { return _State; }
            set
            {
                if (_State == value)
                    return;
                _State = value;
                NotifyPropertyChanged("State");

            }
        }

        /// <summary>
        /// Only New(file) assigns this. Save writes to this file, and Load reads from it.
        /// </summary>
        private FileInfo _MainFile;
        public FileInfo MainFile
        {
            get { return _MainFile; }
            private set
            {
                _MainFile = value;
                NotifyPropertyChanged("MainFile");
            }
        }

        /// <summary>
        /// Returns null for a null cell or one that does not implement IXmlSerializable. Otherwise
        /// it returns the cell's own element as text, without an XML declaration.
        /// </summary>
        public static string ConvertCellToXMLString(ICell icell)
        {

            IXmlSerializable xml = icell as IXmlSerializable;
            if (xml == null)
                return null;
            StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb))
            {
                using (XmlTextWriter xtw = new XmlTextWriter(sw))
                {
                    xml.WriteXml(xtw);

                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Blank input returns null, and DTDs are refused. The root element name chooses the type:
        /// GRID builds a MagazineGrid, CELL builds a CellAvatarEditable, and CELL_LINK builds a
        /// CellLink. Any other root returns null. With removeId, the grid's cells or the single
        /// cell get Id -1; links keep theirs.
        /// </summary>
        public static ICell ConvertXMLStringToCell(string xml, bool removeId = false)
        {
            if (String.IsNullOrWhiteSpace(xml))
                return null;

            using (StringReader sr = new StringReader(xml))
            {
                using (XmlTextReader xtr = new XmlTextReader(sr))
                {
                    xtr.DtdProcessing = DtdProcessing.Prohibit;

                    if (xtr.MoveToContent() == XmlNodeType.Element && xtr.LocalName == "GRID")
                    {

                        MagazineGrid grid = new MagazineGrid();
                        grid.ReadXml(xtr);
                        if (removeId)
                            grid.ForAllCell<ICellMagazine>((c) => c.Id = -1, true);
                        return grid;
                    }

                    if (xtr.MoveToContent() == XmlNodeType.Element && xtr.LocalName == "CELL")
                    {
                        CellAvatarEditable cell = new CellAvatarEditable();
                        cell.ReadXml(xtr);
                        if (removeId)
                            cell.Id = -1;
                        return cell;
                    }

                    if (xtr.MoveToContent() == XmlNodeType.Element && xtr.LocalName == "CELL_LINK")
                    {
                        CellLink link = new CellLink();
                        link.ReadXml(xtr);
                        return link;
                    }

                }
            }
            return null;

        }



        /// <summary>
        /// Resets every per-project field before anything is read, so leftovers from the previous
        /// project cannot leak in. The id counter restarts at 0, and the undo history is cleared.
        /// </summary>
        private void New(string file)
        {
            State = STATE.NEW;
            IsNeedSave = false;
            GridInEdit = null;
            CellInShow = null;
            CellSelect = null;
            LastId = 0;

            MainFile = new FileInfo(file);

            String name = Path.GetFileNameWithoutExtension(MainFile.FullName);
            // Detaching from the old collection stops it calling the error handler once it is
            // replaced.
            if (Resources != null)
                Resources.OnManageMemLoadingError -= Resources_OnManageMemLoadingError;
            // Resources live in a sibling folder named after the project, e.g. Mag.zentenor uses
            // Mag_resources.
            Resources = new ResourceCollection(Path.Combine(MainFile.Directory.FullName, name + "_resources\\"));
            Resources.OnManageMemLoadingError += Resources_OnManageMemLoadingError;
            // The Back button starts empty: its image is a resource of the previous project.
            CntBack.ResImage = null;

            ManagerAtomActions.Clear();
            
        }

        /// <summary>
        /// Does nothing if the user cancels Close. The save dialog starts in the current project's
        /// folder, or on the Desktop when there is none. After New(file) and InitMainGrid, making
        /// the main grid the one in edit animates to it and sets CellInShow.
        /// </summary>
        public void New()
        {
            if (!Close())
                return;
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = "Project";
            dialog.DefaultExt = ".zentenor";
            dialog.Filter = "project|*.zentenor";
            dialog.InitialDirectory = (Instance.MainFile == null ? System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) : Instance.MainFile.Directory.FullName);
            if (dialog.ShowDialog() == true)
            {
                String file = dialog.FileName;



                New(file);
                InitMainGrid();
                GridInEdit = GridMain;

            }
        }

      

        /// <summary>
        /// Resources are flagged unused first. The Back button and the whole grid are then
        /// serialized into a string, and only after that is the resource list written. The file
        /// reads PROJECT &gt; resources &gt; ENVIROMENT, but the grid is serialized before the
        /// resources.
        /// </summary>
        public void Save(bool clear = false)
        {
            State = STATE.SAVED;
            IsNeedSave = false;

            Resources.ResourcesAllUnused();

            StringWriter sw = new StringWriter();
            using (XmlTextWriter xtw = new XmlTextWriter(sw))
            {
                xtw.WriteStartElement("ENVIROMENT");
                XMLHelper.SizeWrite("workarea_size", WorkAreaSize, xtw);
                XMLHelper.IntWrite("input", (int)InputTypeInPlay, xtw);
                XMLHelper.BoolWrite("mouse_show", ShowCursor, xtw);

                XMLHelper.BoolWrite("input_inactivity_enable", GestureInPlay.IsInactivityEnabled, xtw);
                XMLHelper.IntWrite("input_inactivity_timeout", (int)GestureInPlay.InactivityTimeSec, xtw);

                XMLHelper.BoolWrite("input_pers_enable", GestureInPlay.IsPersistenceEnabled, xtw);
                XMLHelper.IntWrite("input_pers_time", (int)GestureInPlay.PersistanceTimeMillisec, xtw);
                XMLHelper.IntWrite("input_pers_err", GestureInPlay.PersistenceError, xtw);
                XMLHelper.IntWrite("input_pers_max_dist", GestureInPlay.PersistenceMaxDist, xtw);

                XMLHelper.BoolWrite("input_tap_enable", GestureInPlay.IsTapEnabled, xtw);
                XMLHelper.IntWrite("input_tap_err", (int)GestureInPlay.TolleranceTap, xtw);
                XMLHelper.IntWrite("input_tap_time_min", (int)GestureInPlay.TapValidMillisecMin, xtw);
                XMLHelper.IntWrite("input_tap_time_max", (int)GestureInPlay.TapValidMillisecMax, xtw);


                XMLHelper.ColorWrite("bg_color", ColorBackground, xtw);

                CntBack.WriteXml(xtw);
                GridMain.WriteXml(xtw);
                xtw.WriteEndElement(); // ENVIROMENT

            }

            // FileInfo.OpenWrite does not truncate an existing file. Deleting first keeps bytes
            // from a longer old file from trailing the new XML.
            MainFile.Delete();






            using (FileStream fs = MainFile.OpenWrite())
            {
                // A null encoding makes XmlTextWriter write UTF-8 without a declaration. WriteRaw
                // copies the environment string verbatim, without escaping.
                using (XmlTextWriter xtw = new XmlTextWriter(fs, null))
                {
                    xtw.WriteStartElement("PROJECT");
                    xtw.WriteAttributeString("version", "1.0");
                    Resources.WriteXml(xtw);
                    xtw.WriteRaw(sw.ToString());
                    xtw.WriteEndElement(); // PROJECT

                }
            }

            // Close passes true here, which releases resources and drops the undo history once the
            // project is saved.
            if (clear)
            {
                Resources.Clean();
                ManagerAtomActions.Clear();
            }

            // LoadLast opens this path on the next start.
            Settings.Default.Project_path_last = MainFile.FullName;
            Settings.Default.Save();
        }

        #region LOAD
        /// <summary>
        /// With no stored path, the open dialog is shown. Otherwise the stored project is tried
        /// first. Any false result, whether from a missing file, a cancelled save prompt or a parse
        /// error, falls back to the dialog.
        /// </summary>
        public bool LoadLast()
        {
            if (String.IsNullOrWhiteSpace(Settings.Default.Project_path_last))
                return Load();
            else
                return Load(Settings.Default.Project_path_last) || Load();

        }
        /// <summary>
        /// Asks the window's dialog for a single file. No selection returns false.
        /// </summary>
        public bool Load()
        {
            FileInfo[] info = Window_magazine.OpenFileDialog("Project",
                ".zentenor",
                "project|*.zentenor",
                false);

            string file = (info == null || info.Count() == 0) ? null : info[0].FullName;
            if (file == null)
                return false;

            return Load(info[0].FullName);

        }
        /// <summary>
        /// A missing file returns false before Close runs, so the open project stays.
        /// </summary>
        public bool Load(string file)
        {

            FileInfo fileInfo = new FileInfo(file);
            if (!fileInfo.Exists)
                return false;

            // Returning false here leaves the current project untouched.
            if (!Close())
                return false;

            // The current project is discarded here, before the file is parsed, so a failed load
            // leaves no project (NULL): nothing then offers to save the empty grid over this file.
            New(file);
            InitMainGrid();

            State = STATE.LOADING;


            try
            {

                // Skipping comments, processing instructions and whitespace makes each Read land
                // on the next element or end tag.
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreProcessingInstructions = true;
                settings.IgnoreWhitespace = true;

                Size size = Size.Empty;

                using (FileStream fs = MainFile.OpenRead())
                {
                    using (XmlReader xmlReader = XmlReader.Create(fs, settings))
                    {
                        // The expected layout is a PROJECT root, then the resources section, then
                        // ENVIROMENT. The version attribute is only printed to the console. The
                        // Read after it steps into the first child of the root.
                        if (!xmlReader.Read())
                            return false;

                        if (xmlReader.MoveToContent() == XmlNodeType.Element && xmlReader.LocalName == "PROJECT")
                        {
                            Console.WriteLine(xmlReader["version"]);
                        }
                        xmlReader.Read();

                        Resources.ReadXml(xmlReader);
                        xmlReader.Read();

                        // Every key read here matches a key written by Save. A missing key gets a
                        // default: a 1024×768 work area, MOUSE input, the cursor shown, inactivity
                        // off at 60 s, tap on, and a black background.
                        if (xmlReader.MoveToContent() == XmlNodeType.Element && xmlReader.LocalName == "ENVIROMENT" && !xmlReader.IsEmptyElement)
                        {
                            // default size work area
                            size = XMLHelper.SizeReadOrDefault("workarea_size", xmlReader, new Size(1024, 768));
                            InputTypeInPlay = (INPUT_TYPE)XMLHelper.IntReadOrDefault("input", xmlReader, 0);
                            ShowCursor = XMLHelper.BoolReadOrDefault("mouse_show", xmlReader, true);
                            GestureInPlay.IsInactivityEnabled = XMLHelper.BoolReadOrDefault("input_inactivity_enable", xmlReader, false);
                            GestureInPlay.InactivityTimeSec= XMLHelper.IntReadOrDefault("input_inactivity_timeout", xmlReader, 60);

                            GestureInPlay.IsPersistenceEnabled = XMLHelper.BoolReadOrDefault("input_pers_enable", xmlReader, false);
                            GestureInPlay.PersistanceTimeMillisec = XMLHelper.IntReadOrDefault("input_pers_time", xmlReader, GestureEvent.DEFAULT_PERSISTENCE_TIMER_DELAY);
                            GestureInPlay.PersistenceError = XMLHelper.IntReadOrDefault("input_pers_err", xmlReader, GestureEvent.DEFAULT_PERSISTENCE_TOLLERANCE_ERROR);
                            GestureInPlay.PersistenceMaxDist = XMLHelper.IntReadOrDefault("input_pers_max_dist", xmlReader, GestureEvent.DEFAULT_PERSISTENCE_MAX_PATH_LENGTH);


                            GestureInPlay.IsTapEnabled = XMLHelper.BoolReadOrDefault("input_tap_enable", xmlReader, true);
                            GestureInPlay.TolleranceTap = XMLHelper.IntReadOrDefault("input_tap_err", xmlReader, GestureEvent.DEFAULT_TAP_TOLLERANCE);
                            GestureInPlay.TapValidMillisecMin = XMLHelper.IntReadOrDefault("input_tap_time_min", xmlReader, GestureEvent.DEFAULT_TAP_TIMER_MIN);
                            GestureInPlay.TapValidMillisecMax = XMLHelper.IntReadOrDefault("input_tap_time_max", xmlReader, GestureEvent.DEFAULT_TAP_TIMER_MAX);


                            ColorBackground = XMLHelper.ColorReadOrDefault("bg_color", xmlReader, Colors.Black);


                            
                            // BUTTON elements go to the Back button, and non-empty GRID elements
                            // go to the main grid. Any other element is stepped over one node at a
                            // time. The loop ends at the first non-element node, the ENVIROMENT
                            // end tag, which the next Read consumes.
                            if (!xmlReader.IsEmptyElement)
                            {

                                xmlReader.Read();

                                while (xmlReader.MoveToContent() == XmlNodeType.Element)
                                {
                                    if (xmlReader.LocalName == "BUTTON")
                                        CntBack.ReadXml(xmlReader);
                                    else if (xmlReader.LocalName == "GRID" && !xmlReader.IsEmptyElement)
                                        GridMain.ReadXml(xmlReader);
                                    else
                                        xmlReader.Read(); // skip
                                }
                            }
                            xmlReader.Read();

                        }
                    }
                }
                // The work area is applied and the grid laid out before the grid goes into edit.
                // OnEndReadAllXML then runs on each magazine cell, once the whole tree has been
                // read.
                WorkAreaSize = size;
                State = STATE.SAVED;
                GridMain.UpdateGrid();

                GridInEdit = GridMain;


                GridMain.ForAllCell<ICellMagazine>(mg=> mg.OnEndReadAllXML() , true);

            }
            catch (Exception ex)
            {
                // A file that cannot be read or parsed is logged as the window logs the errors it
                // catches, leaves no project and returns false without storing the path.
                App.LogError(ex);
                State = STATE.NULL;
                return false;
            }

            // The path is stored only after a successful load.
            Settings.Default.Project_path_last = MainFile.FullName;
            Settings.Default.Save();
            return true;

        }
        #endregion

        /// <returns>true --> save or discard</returns>
        public bool Close()
        {

            // With no project open there is nothing to save.
            if (State == STATE.NULL)
                return true;

            DialogConfirm dialog = new DialogConfirm();
            dialog.Title = "Warning!";
            dialog.Message = DIALOG_MESSAGE_CONFIRM_CLEAR_PROJECT;
            dialog.LabelButtonOk = "Yes";
            dialog.LabelButtonCancel = "No";
            dialog.ShowDialog();

            // Yes saves, releasing resources, and allows the close. No discards the changes.
            // Cancel returns false, so callers keep the current project. Any other response allows
            // the close.
            switch (dialog.Response)
            {
                case DialogConfirm.RESPONSE.YES:
                    Save(true);
                    return true;
                case DialogConfirm.RESPONSE.NO:
                    return true;
                case DialogConfirm.RESPONSE.CANCEL:
                    return false;

                default:

                    return true;
            }
        }

        #endregion FILE


        #region ---NOTIFY PROPERTY CHANGED----

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This is public, so other code can raise change notifications for this object's
        /// properties.
        /// </summary>
        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
        }


        #endregion

        /// <summary>
        /// A static counter that New(file) resets to 0 for each project. Nothing else in this class
        /// changes it.
        /// </summary>
        public static int LastId = 0;

        /// <summary>
        /// Requires GridMain. The main grid itself is checked first; otherwise the search returns
        /// what ForAllCell yields for the cell whose Id equals id. Cells read with removeId carry
        /// -1.
        /// </summary>
        public T GetChildWithId<T>(int id) where T : class, ICellMagazine
        {
            if (GridMain.Id == id)
                return GridMain as T;

            return GridMain.ForAllCell<T>(cell => cell.Id == id);
        }

        #region UTILITY_METHOD

        #region GESTURE_GRID
        /// <summary>
        /// Animates GridMain back onto CellInShow, aligned top-left, with the 15-frame circle
        /// easing.
        /// </summary>
        public void ShowCell()
        {
            GridMain.GotoAnimationFrames = FramesPlayeResetCell;
            GridMain.GotoEasing = EasingPlayeResetCell;
            GridMain.GotoCell(CellInShow, true, true, TangibleGrid.CELL_HORIZZONTAL_ALLIGN.LEFT, TangibleGrid.CELL_VERTICAL_ALLIGN.TOP);
        }

        /// <summary>
        /// animazione pinc e sblocco max min scala per zoomare
        /// </summary>
        public bool ShowCell(Point point, bool isClick, Action callbackEndAnimation = null)
        {

            // Works only in player mode and while no goto animation is running. Any rejection
            // returns false and starts nothing.
            if (PlayMode == PLAY_MODE.EDITOR || GridMain.IsInGoto)
                return false;

            MagazineGrid mg = CellInShow as MagazineGrid;
            if (mg == null)
                return false;

            ICell cell = null;
            int row = 0, col = 0;

            // Returns true for magazine cells whose IsSelectable is false. Both lookups below
            // receive it.
            Predicate<ICell> onlyNotUnselectable = (ICell c) =>
            {
                ICellMagazine cm = c as ICellMagazine;
                return cm != null && !cm.IsSelectable;
            };

            // This first lookup only decides whether to start. An editable cell under the point
            // that has no media or is not selectable returns false.
            mg.ForAllCell(point, out col, out row, out cell,
                onlyNotUnselectable
                );

            {
                CellAvatarEditable cae = cell as CellAvatarEditable;
                if (cae != null)
                {
                    if (cae.Media == null || !cae.IsSelectable)
                        return false;
                }
            }
            // Runs when GotoCellForVisible invokes it. The hit cell becomes CellInShow, and a grid
            // stops passing out-of-limit updates to its parent. Click or pinch chooses the easing
            // and frames, and GridMain then zooms so the cell is centred, calling the caller's
            // callback at the end.
            Action action = () =>
            {

                CellAvatarEditable cae = cell as CellAvatarEditable;
                if (cae != null)
                {
                    if (!cae.IsSelectable) return;
                }


                CellInShow = cell;
                if (CellInShow is TangibleGrid)
                    ((TangibleGrid)CellInShow).IsUpdateOutLimitTrasmitParent = false;

                GridMain.GotoEasing = (isClick ? EasingPlayerZoomInClick : EasingPlayerZoomInPinch);
                GridMain.GotoAnimationFrames = (isClick ? FramesPlayerZoomInClick : FramesPlayerZoomInPinch);
                GridMain.GotoCallBackEnd = callbackEndAnimation;

                GridMain.GotoCell(CellInShow, col, row, true, true, TangibleGrid.CELL_HORIZZONTAL_ALLIGN.CENTER, TangibleGrid.CELL_VERTICAL_ALLIGN.CENTER,false);

            };

            // Animations left at rest are cleared before the zoom begins.
            Instance.GridMain.ClearAllAtRestAnimation();

          
            // The lambda above captures the locals cell, col and row, not their values.
            // GotoCellForVisible receives them as out arguments, so whatever it writes into them
            // is what the action sees when it runs.
            mg.GotoCellForVisible(point, out col, out row, out cell, action
                , onlyNotUnselectable
                );

            // Returns true once the request is handed off, whether or not the action later passes
            // its selectability check.
            return true;
        }



        /// <summary>
        /// Works only in player mode, with no goto running and the main grid not already shown. The
        /// walk climbs past parent grids that are not selectable. Example: a cell in selectable
        /// grid B goes to B. If B and its parent A are both unselectable, it goes to GridMain.
        /// </summary>
        public void ShowBack(bool isClick)
        {
            if (PlayMode == PLAY_MODE.EDITOR || GridMain.IsInGoto)
                return;


            if (CellInShow == GridMain)
                return;

            MagazineGrid mg = CellInShow.ParentGrid as MagazineGrid;
            while (mg != null && mg != GridMain && !mg.IsSelectable)
                mg = mg.ParentGrid as MagazineGrid;


            //pulisce alla fine dell'animazione
            GridMain.ClearAllAtRestAnimation();
            GridMain.GotoEasing = (isClick ? EasingPlayerZoomOutClick : EasingPlayerZoomOutPinch);
            GridMain.GotoAnimationFrames = (isClick ? FramesPlayerZoomOutClick : FramesPlayerZoomOutPinch);
            GridMain.GotoDisableMode = false;
            GridMain.GotoCell(mg, true, true, TangibleGrid.CELL_HORIZZONTAL_ALLIGN.CENTER, TangibleGrid.CELL_VERTICAL_ALLIGN.CENTER);
            // CellInShow is set after the animation starts, so its setter updates the grid flags
            // while the animation is under way.
            CellInShow = mg;
        }

        /// <summary>
        /// Same guards as ShowBack, but the target is always GridMain, using the click zoom-out
        /// easing.
        /// </summary>
        public void ShowHome()
        {
            if (PlayMode == PLAY_MODE.EDITOR || GridMain.IsInGoto)
                return;


            MagazineGrid mg = GridMain;

            //pulisce alla fine dell'animazione
            GridMain.ClearAllAtRestAnimation();
            GridMain.GotoEasing = EasingPlayerZoomOutClick;
            GridMain.GotoAnimationFrames = FramesPlayerZoomOutClick;
            GridMain.GotoDisableMode = false;
            GridMain.GotoCell(mg, true, true, TangibleGrid.CELL_HORIZZONTAL_ALLIGN.CENTER, TangibleGrid.CELL_VERTICAL_ALLIGN.CENTER);
            CellInShow = mg;
        }

        #endregion

        #endregion

        #region COMMON_PR
        public ICell CellInShow
        {
            get
            {
                return _CellInShow;
            }
            set
            {
                // Assigning the same cell does nothing, so the flag reset below does not run.
                if (_CellInShow == value)
                    return;

                //re-optimize resouce
                if (_CellInShow != null)
                {
                    // In player mode, the cell being left drops its media tab data.
                    CellAvatarEditable cae = _CellInShow as CellAvatarEditable;
                    if (cae != null && cae.Media != null)
                        if (PlayMode == PLAY_MODE.PLAYER)
                            cae.Media.ResetTabData();
                }



                // Every nested magazine grid first goes back to a neutral state: no flip,
                // out-of-limit updates passed to the parent, translation on, no preview and no
                // autoscroll.
                this.GridMain.ForAllCell<MagazineGrid>(tg =>
                    {
                        tg.FlipEnabled = false;
                        tg.IsUpdateOutLimitTrasmitParent = true;
                        tg.IsTouchTranslateEnable = true;
                        tg.PreviewFlag = false;
                        tg.GestureAutoScroll.IsEnabled = false;
                    }
                    , true);

                _CellInShow = value;
                if (this._CellInShow != null)
                {
                    MagazineGrid mg = _CellInShow as MagazineGrid;
                    if (mg != null)
                    {                       
                        // A grid being shown enables flip in its own subtree, and autoscroll there
                        // in player mode. Its parents stop passing updates upward, show a preview
                        // and lose translation, while the shown grid keeps its own. Example:
                        // showing C inside B inside Main leaves translation only on C.
                        mg.ForAllCell<MagazineGrid>(tg => 
                            {
                                tg.FlipEnabled = true;
                                if(Instance.PlayMode == PLAY_MODE.PLAYER)
                                    tg.GestureAutoScroll.IsEnabled = true;
                            }
                             , true);
                        mg.ForAllParent(tg =>
                        {
                            tg.IsUpdateOutLimitTrasmitParent = false;
                            tg.PreviewFlag = true;
                            if (tg != mg)
                                tg.IsTouchTranslateEnable = false;
                        });

                    }

                    CellAvatarEditable cae = _CellInShow as CellAvatarEditable;

                    // An editable cell disables translation on every grid in its parent chain.
                    if (cae != null)
                    {
                        cae.ParentGrid.ForAllParent(tg =>
                        {
                            tg.IsUpdateOutLimitTrasmitParent = false;
                            tg.PreviewFlag = true;
                            tg.IsTouchTranslateEnable = false;
                        });

                    }

                }


                // Changing the cell in show changes what must stay loaded, so memory management is
                // flagged.
                Project.Instance.InvalidateManageMem();

                NotifyPropertyChanged("CellInShow");
            }
        }

        /// <summary>
        /// Moves the editor's IsSelect flag from the old cell to the new one. Cells without an
        /// editor are skipped. Notifies even when the value is the same.
        /// </summary>
        public ICellMagazine CellSelect
        {
            get { return _CellSelect; }
            set
            {
                if (_CellSelect != null && _CellSelect.Editor != null)
                    _CellSelect.Editor.IsSelect = false;


                _CellSelect = value;
                if (_CellSelect != null && _CellSelect.Editor != null)
                    _CellSelect.Editor.IsSelect = true;

                NotifyPropertyChanged("CellSelect");
            }
        }

        public MagazineGrid GridInEdit
        {
            get { return _GridInEdit; }
            set
            {
                // An equal value returns early, so the animation does not restart.
                if (_GridInEdit == value)
                    return;

                if (_GridInEdit != null)
                    _GridInEdit.InEditMode = false;

                _GridInEdit = value;
                // Graphs are disabled across the whole tree. Below, they are turned back on only
                // for the grid in edit and its ancestors.
                GridMain.UpdateGraphEnabled(false);

                if (_GridInEdit != null)
                {


                    // A top-level grid uses the 30-frame exponential easing for the animation to
                    // it.
                    if (_GridInEdit.ParentGrid == null)
                    {
                        GridMain.GotoEasing = EasingPlayerInMain;
                        GridMain.GotoAnimationFrames = FramesPlayerInMain;
                    }

                    // The animation starts from the current CellInShow, which is read before the
                    // next assignment. InEditMode turns on only when the animation ends.
                    new GridAnimationToCell()
                    {
                        CellStart = CellInShow,
                        CellDest = _GridInEdit,
                        CallBackToEnd = () =>
                        {
                            _GridInEdit.InEditMode = true;
                        }
                    }.Start(GridMain);

                    CellInShow = _GridInEdit;
                    _GridInEdit.UpdateGraphEnabled(true);

                    MagazineGrid mg = _GridInEdit;
                    // The editor control of the grid and of every ancestor grid shows its graph.
                    do
                    {
                        CntEditor cnt = CntEditor.GetEditorFromCell(mg);
                        if (cnt != null)
                            cnt.IsGraphEnabled = true;


                        mg = mg.ParentGrid as MagazineGrid;
                    } while (mg != null);
                }
                // Setting null only leaves edit mode, disables the graphs and clears the
                // selection.
                CellSelect = null;
                NotifyPropertyChanged("GridInEdit");
            }
        }




        #endregion

        /// <summary>
        /// New(file) and Save clear this flag. Close does not read it.
        /// </summary>
        public bool IsNeedSave;

        /// <summary>
        /// Save persists this as "bg_color", and Load defaults it to black.
        /// </summary>
        private Color _ColorBackground = Colors.Black;
        public Color ColorBackground
        {
            get { return _ColorBackground; }
            set
            {
                _ColorBackground = value;
                NotifyPropertyChanged("ColorBackground");
            }
        }

        /// <summary>
        /// Save persists this as "mouse_show", and Load defaults it to true.
        /// </summary>
        private bool _ShowCursor = true;
        public bool ShowCursor
        {
            get { return _ShowCursor; }
            set
            {
                _ShowCursor = value;
                NotifyPropertyChanged("ShowCursor");
            }
        }

        }
}
