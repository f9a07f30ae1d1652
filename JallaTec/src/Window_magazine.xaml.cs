/*
 * Main window of the magazine editor and player. It binds routed commands for files, the
 * clipboard, undo and tree-view cell actions to the shared Project.Instance. It follows the
 * project's PropertyChanged events to switch the layout between editing and playing. The
 * constructor sets the static Instance, builds the cursor manager and then the project, whose
 * property replay needs that manager; the Loaded handler then wires the window, registers the
 * commands and opens a file named on the command line. InputType switches between four cursor
 * services. Two-step picks, one for a cell's tap target and one for a chain between grids, keep
 * their pending first choice in window fields between command calls.
 */
using TalraNia.Multitouch.core;
using TalraNia.Multitouch.WPF;
using Microsoft.Expression.Interactivity.Layout;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace JallaTec
{
	/// <summary>
	/// Lógica de interacción para Window_magazine.xaml
	/// </summary>
	public partial class Window_magazine : Window
	{
		/// <summary>
		/// First grid of a pending chain pick. The first chain command on an unchained grid sets
		/// it, and the second consumes it by linking its grid to this one.
		/// </summary>
		private MagazineGrid MGToChain;
		private CellAvatarEditable _TmpActionTapCell;
		/// <summary>
		/// Cell waiting for the second half of a tap-target pick. Setting null puts the held cell
		/// back to NONE, and setting a cell marks it TRY. Callers copy the value to a local before
		/// clearing it, because clearing drops the reference.
		/// </summary>
		private CellAvatarEditable TmpActionTapCell
		{
			get { return _TmpActionTapCell; }
			set
			{
				if (_TmpActionTapCell != null && value == null) { _TmpActionTapCell.ActionStateTap = CellAvatarEditable.ACTION_STATE.NONE; }
				_TmpActionTapCell = value;
				if (_TmpActionTapCell != null) { _TmpActionTapCell.ActionStateTap = CellAvatarEditable.ACTION_STATE.TRY; }
			}
		}
		/// <summary>
		/// Tree item found by walking up the visual parents of the first pick's source; every path
		/// that ends a pick clears it.
		/// </summary>
		private System.Windows.Controls.TreeViewItem TmpActionTapTreeViewItem;

		/// <summary>
		/// Binds the standard application commands to this window's handlers and adds a private
		/// debug command. The Loaded handler runs it.
		/// </summary>
		private void InitWindowCommand()
		{
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, DeleteExecuted, DeleteCanExecute));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, CutExecuted, CutCanExecute));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, CopyExecuted, CopyCanExecute));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, PasteExecuted, PasteCanExecute));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, SaveExecuted, SaveCanExecute));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, OpenExecuted, OpenCanExecute));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.New, NewExecuted, NewCanExecute));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, UndoExecuted, UndoCanExecute));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, RedoExecuted, RedoCanExecute));

			// The debug command has no static field, so it is published as the window resource
			// MyDebug for markup to reach.
			RoutedCommand CommandDebug = new RoutedCommand();
			CommandBindings.Add(new CommandBinding(CommandDebug, DebugExecuted, DebugCanExecute));
			Resources.Add("MyDebug", CommandDebug);
		}

		#region Save/Open
		private void SaveExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Project.Instance.Save(true);
			e.Handled = true;
		}
		private void SaveCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Saving needs the editor and a project that exists and has finished loading.
			e.CanExecute = Project.Instance.PlayMode == Project.PLAY_MODE.EDITOR && Project.Instance.State != Project.STATE.NULL && Project.Instance.State != Project.STATE.LOADING;
			e.Handled = true;
		}
		private void OpenExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Project.Instance.Load();
			e.Handled = true;
		}
		private void OpenCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Project.Instance.PlayMode == Project.PLAY_MODE.EDITOR;
			e.Handled = true;
		}
		private void NewExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Project.Instance.New();
			e.Handled = true;
		}
		private void NewCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Project.Instance.PlayMode == Project.PLAY_MODE.EDITOR;
			e.Handled = true;
		}

		#endregion

		#region cell winfow command

		/// <summary>
		/// Two-step pick of the cell that a tap on another cell leads to. With nothing pending, a
		/// cell that already has a target loses it; otherwise it becomes pending. Invoking the
		/// pending cell again cancels the pick and clears its target, and any other cell completes
		/// the pick. Example: invoke on A, which has no target, then on B. A first shows TRY, then
		/// is reset to NONE, and A.ActionCellTap becomes B.
		/// </summary>
		private void CellSetActionTapExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			CellAvatarEditable cell = e.Parameter as CellAvatarEditable;
			if (cell == null) { return; }
			if (TmpActionTapCell == cell || (TmpActionTapCell == null && cell.ActionCellTap != null))
			{
				cell.ActionCellTap = null;
				TmpActionTapTreeViewItem = null;
				TmpActionTapCell = null;
			}
			else if (TmpActionTapCell == null)
			{
				TmpActionTapTreeViewItem = IIUtilWPF.FindVisualParent<System.Windows.Controls.TreeViewItem>(e.OriginalSource as DependencyObject);
				TmpActionTapCell = cell;
			}
			else
			{

				// Kept in a local because clearing the property drops the field. Clearing first
				// resets the TRY state before the target is set.
				CellAvatarEditable pendingCell = TmpActionTapCell;
				TmpActionTapCell = null;
				pendingCell.ActionCellTap = cell;
				TmpActionTapTreeViewItem = null;
			}

			e.Handled = true;
		}

		private void CellSetActionTapCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Project.Instance.PlayMode == Project.PLAY_MODE.EDITOR;
			e.Handled = true;
		}

		/// <summary>
		/// Two-step link between grids, chosen by the grid's TypeChain. An unchained grid becomes
		/// the pending TO_CHAIN grid when none is pending, or is linked to the pending grid when
		/// one is. Invoking a grid that is pending or chained undoes it and drops any pending pick.
		/// </summary>
		private void CellChainExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			MagazineGrid magGrid = e.Parameter as MagazineGrid;
			if (magGrid != null)
			{
				switch (magGrid.TypeChain)
				{
					case MagazineGrid.TYPE_CHAIN.NO_CHAIN:
						if (MGToChain == magGrid)
						{
							magGrid.GridInChain = null;
							MGToChain = null;
						}
						else if (MGToChain == null)
						{
							MGToChain = magGrid;
							magGrid.TypeChain = MagazineGrid.TYPE_CHAIN.TO_CHAIN;
						}
						else
						{
							// The second grid's GridInChain points back to the first grid picked.
							magGrid.GridInChain = MGToChain;
							MGToChain = null;
						}
						break;
					case MagazineGrid.TYPE_CHAIN.CHAINED:
					case MagazineGrid.TYPE_CHAIN.TO_CHAIN:
						// This also forgets MGToChain, even when it holds a different grid.
						magGrid.TypeChain = MagazineGrid.TYPE_CHAIN.NO_CHAIN;
						magGrid.GridInChain = null;
						MGToChain = null;
						break;
				}
			}
			e.Handled = true;
		}
		private void CellChainCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Project.Instance.PlayMode == Project.PLAY_MODE.EDITOR;
			e.Handled = true;
		}

		/// <summary>
		/// The parameter may be a grid, which becomes the grid in edit, or an editable cell, which
		/// is passed to its parent grid's GotoCellChildVisible. Both checks run independently.
		/// </summary>
		private void CellInEditExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			MagazineGrid magGrid = e.Parameter as MagazineGrid;
			if (magGrid != null)
			{
				Project.Instance.GridInEdit = magGrid;
			}
			CellAvatarEditable cell = e.Parameter as CellAvatarEditable;
			if (cell != null)
			{
				cell.ParentGrid.GotoCellChildVisible(cell);
			}
			e.Handled = true;
		}
		private void CellInEditCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Project.Instance.PlayMode == Project.PLAY_MODE.EDITOR;
			e.Handled = true;
		}

		/// <summary>
		/// Selects the cell when it sits in a grid, and also settles a pending tap-target pick. The
		/// pending cell is always released. It takes the parameter as its target unless the
		/// parameter is not a cell or is the pending cell itself. The target, unlike the selection,
		/// needs no parent grid.
		/// </summary>
		private void CellSelectExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			ICellMagazine cell = e.Parameter as ICellMagazine;
			if (cell != null && cell.ParentGrid != null)
			{
				Project.Instance.CellSelect = cell;
			}
			if (TmpActionTapCell != null)
			{
				ICellMagazine cellSelected = e.Parameter as ICellMagazine;
				CellAvatarEditable pendingCell = TmpActionTapCell;
				TmpActionTapCell = null;
				TmpActionTapTreeViewItem = null;
				if (cellSelected != null && cellSelected != pendingCell)
				{
					pendingCell.ActionCellTap = cellSelected;
				}
			}
			e.Handled = true;
		}
		private void CellSelectCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Project.Instance.PlayMode == Project.PLAY_MODE.EDITOR;
			e.Handled = true;
		}

		private void DebugExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			MessageBox.Show(e.Parameter.ToString());
			e.Handled = true;
		}
		private void DebugCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Always enabled, in both the editor and the player.
			e.CanExecute = true;
			e.Handled = true;
		}

		#endregion


		#region TreeVies Context Menu

		/// <summary>
		/// Collects, depth first, the data items of tree nodes whose ChkSelect box is checked, and
		/// unchecks each box it counts so a later call starts clean. The box is found through the
		/// DataTemplate that TreeTest's resources register for the item's data type, applied to the
		/// node's PART_Header presenter. Only nodes with generated containers are visited, because
		/// ContainerFromIndex returns null for the rest.
		/// </summary>
		private void GetSelected<T>(List<T> selected, System.Windows.Controls.ItemsControl cntItems) where T : class
		{
			System.Windows.Controls.ContentPresenter header = cntItems.Template.FindName("PART_Header", cntItems) as System.Windows.Controls.ContentPresenter;
			if (header != null)
			{
				DataTemplateKey dck = new DataTemplateKey(cntItems.DataContext.GetType());
				DataTemplate dt = TreeTest.FindResource(dck) as DataTemplate;
				System.Windows.Controls.CheckBox chk = dt.FindName("ChkSelect", header) as System.Windows.Controls.CheckBox;
				T cell = cntItems.DataContext as T;
				// An item whose data is not a T is not added, but its children are still searched.
				if (chk != null && chk.IsChecked == true && cell != null)
				{
					selected.Add(cell);
					chk.IsChecked = false;
				}
			}
			int cnt = cntItems.Items.Count;
			for (int i = 0; i < cnt; i++)
			{
				System.Windows.Controls.ItemsControl container = cntItems.ItemContainerGenerator.ContainerFromIndex(i) as System.Windows.Controls.ItemsControl;
				if (container != null) { GetSelected<T>(selected, container); }
			}
		}

		/// <summary>
		/// Removes the parameter cell after confirmation. Only an explicit false from the dialog
		/// stops it, and in that case the event stays unhandled.
		/// </summary>
		private void DeleteExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			DialogConfirm dialog = new DialogConfirm { Title = " Delete Cell", Message = "Are you sure?", LabelButtonOk = "Yes", LabelButtonCancel = "No" };
			if (dialog.ShowDialog() == false) { return; }
			Project.ActionRemoveCell(e.Parameter as ICellMagazine);
			e.Handled = true;
		}

		private void DeleteCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			ICellMagazine cell = e.Parameter as ICellMagazine;
			e.CanExecute = cell != null;
			e.Handled = true;
		}

		/// <summary>
		/// Copies the cell as XML text, which Paste parses back into a cell.
		/// </summary>
		private void CopyExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			ICellMagazine cell = e.Parameter as ICellMagazine;
			if (cell != null && cell.ParentGrid != null)
			{
				Clipboard.SetText(Project.ConvertCellToXMLString(cell));
			}
			e.Handled = true;
		}

		private void CopyCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			ICellMagazine cell = e.Parameter as ICellMagazine;
			// Enabled for any clonable cell, but CopyExecuted also needs a parent grid and
			// otherwise does nothing.
			e.CanExecute = cell != null && cell.IsClonable;
			e.Handled = true;
		}

		/// <summary>
		/// Uses the same serialization as Copy, then removes the cell from its grid.
		/// </summary>
		private void CutExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			ICellMagazine cell = e.Parameter as ICellMagazine;
			if (cell != null && cell.ParentGrid != null)
			{
				Clipboard.SetText(Project.ConvertCellToXMLString(cell));
				Project.ActionRemoveCell(cell);
			}
			e.Handled = true;
		}

		private void CutCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			ICellMagazine cell = e.Parameter as ICellMagazine;
			e.CanExecute = cell != null && cell.IsClonable;
			e.Handled = true;
		}

		/// <summary>
		/// Replaces the target cell with a cell parsed from clipboard text, at the target's column
		/// and row in its parent grid. Text that fails to parse is ignored, and the event stays
		/// unhandled.
		/// </summary>
		private void PasteExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			ICellMagazine cell = e.Parameter as ICellMagazine;
			if (cell == null || cell.ParentGrid == null) { return; }
			if (!Clipboard.ContainsText()) { return; }
			ICellMagazine copy = null;
			try
			{
				copy = Project.ConvertXMLStringToCell(Clipboard.GetText(), true) as ICellMagazine;
			}
			catch (Exception)
			{
				return;
			}

			Project.ActionSetCell(cell.ParentGrid as MagazineGrid, cell.PositionCol, cell.PositionRow, copy);
			e.Handled = true;
		}

		/// <summary>
		/// Only checks for a cell and some text. Whether the text parses is learned in
		/// PasteExecuted.
		/// </summary>
		private void PasteCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			ICellMagazine cell = e.Parameter as ICellMagazine;
			if (cell == null) { e.CanExecute = false; }
			else if (!Clipboard.ContainsText()) { e.CanExecute = false; }
			else { e.CanExecute = true; }
			e.Handled = true;
		}

		#endregion

		#region Undo Redo

		/// <summary>
		/// Steps the action history back, then asks the main grid to update.
		/// </summary>
		private void UndoExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			ManagerAtomActions.Undo();
			Project.Instance.GridMain.UpdateGrid();
			e.Handled = true;
		}
		private void UndoCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Outside the editor, CanExecute keeps its default of false and the event stays
			// unhandled, so Undo is disabled there.
			if (Project.Instance.PlayMode != Project.PLAY_MODE.EDITOR) { return; }
			e.CanExecute = true;
			e.Handled = true;
		}
		/// <summary>
		/// Foward replays the next action of the same history, then the main grid updates.
		/// </summary>
		private void RedoExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			ManagerAtomActions.Foward();
			Project.Instance.GridMain.UpdateGrid();
			e.Handled = true;
		}
		private void RedoCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (Project.Instance.PlayMode != Project.PLAY_MODE.EDITOR) { return; }
			e.CanExecute = true;
			e.Handled = true;
		}
		#endregion


		/// <summary>
		/// Each input flag owns one cursor service. Turning a flag on builds a new service and adds
		/// it to the cursor manager; turning it off removes that service by name. The equality
		/// guard stops a repeated set from adding a second service or removing one that is absent.
		/// </summary>
		public bool IsInputMouseEnabled
		{
			get { return _IsInputMouseEnabled; }
			set
			{
				if (_IsInputMouseEnabled == value) { return; }
				_IsInputMouseEnabled = value;
				if (_IsInputMouseEnabled)
				{
					ServiceMouse = new InputMouse();
					CursorManager.AddService(ServiceMouse);
				}
				else
				{
					CursorManager.RemoveService(ServiceMouse.Name);
				}
			}
		}
		private bool _IsInputMouseEnabled;
		private IService ServiceMouse;

		/// <summary>
		/// Multi-mouse hides the system cursor while it is on and restores the cursor when it is
		/// turned off.
		/// </summary>
		public bool IsInputMultiMouseEnabled
		{
			get { return _IsInputMultiMouseEnabled; }
			set
			{
				if (_IsInputMultiMouseEnabled == value) { return; }
				_IsInputMultiMouseEnabled = value;
				if (_IsInputMultiMouseEnabled)
				{
					ServiceMultiMouse = new InputMultiMouse();
					CursorManager.AddService(ServiceMultiMouse);
					Mouse.OverrideCursor = Cursors.None;
				}
				else
				{
					CursorManager.RemoveService(ServiceMultiMouse.Name);
					Mouse.OverrideCursor = null;
				}
			}
		}
		private bool _IsInputMultiMouseEnabled;
		private IService ServiceMultiMouse;

		public bool IsInputTUIOEnabled
		{
			get { return _IsInputTUIOEnabled; }
			set
			{
				if (_IsInputTUIOEnabled == value) { return; }
				_IsInputTUIOEnabled = value;
				if (_IsInputTUIOEnabled)
				{
					ServiceTUIO = new InputTUIO();
					CursorManager.AddService(ServiceTUIO);
				}
				else
				{
					CursorManager.RemoveService(ServiceTUIO.Name);
				}
			}
		}
		private bool _IsInputTUIOEnabled;
		private IService ServiceTUIO;

		/// <summary>
		/// Windows touch input. InitCursorManager turns this service on when it builds the cursor
		/// manager.
		/// </summary>
		public bool IsInputWin7Enabled
		{
			get { return _IsInputWin7Enabled; }
			set
			{
				if (_IsInputWin7Enabled == value) { return; }
				_IsInputWin7Enabled = value;
				if (_IsInputWin7Enabled)
				{
					ServiceWin7 = new InputWindow7();
					CursorManager.AddService(ServiceWin7);
				}
				else
				{
					CursorManager.RemoveService(ServiceWin7.Name);
				}
			}
		}
		private bool _IsInputWin7Enabled;
		private IService ServiceWin7;


		private Project.INPUT_TYPE _InputType;
		/// <summary>
		/// Turns on the service for the chosen type and turns off the other three; the chosen
		/// service comes on before the others go off. A value outside the four cases stores the
		/// type but leaves the services as they were.
		/// </summary>
		public Project.INPUT_TYPE InputType
		{
			get { return _InputType; }
			set
			{
				_InputType = value;
				switch (_InputType)
				{
					case Project.INPUT_TYPE.MOUSE:
						IsInputMouseEnabled = true;
						IsInputMultiMouseEnabled = false;
						IsInputTUIOEnabled = false;
						IsInputWin7Enabled = false;
						break;
					case Project.INPUT_TYPE.MULTIMOUSE:
						IsInputMouseEnabled = false;
						IsInputMultiMouseEnabled = true;
						IsInputTUIOEnabled = false;
						IsInputWin7Enabled = false;
						break;
					case Project.INPUT_TYPE.TUIO:
						IsInputMouseEnabled = false;
						IsInputMultiMouseEnabled = false;
						IsInputTUIOEnabled = true;
						IsInputWin7Enabled = false;
						break;
					case Project.INPUT_TYPE.W7:
						IsInputMouseEnabled = false;
						IsInputMultiMouseEnabled = false;
						IsInputTUIOEnabled = false;
						IsInputWin7Enabled = true;
						break;
				}
			}
		}


		public static Window_magazine Instance { get; set; }

		/// <summary>
		/// The cursor manager is built before the project, because InitProject replays PlayMode,
		/// which sets InputType, which adds services to the manager.
		/// </summary>
		public Window_magazine()
		{
			Instance = this;
			InitializeComponent();
			this.WindowStyle = WindowStyle.None;
			this.WindowState = WindowState.Maximized;
			InitCursorManager();
			InitProject();
			Closed += Window_multitouch_Closed;

			this.Loaded += Window_multitouch_Loaded;
		}

		public CursorsManagerWPF CursorManager;
		/// <summary>
		/// Touch cursors are drawn in RootTouch and hit-tested against RootHitTest.
		/// </summary>
		private void InitCursorManager()
		{
			CursorManager = new CursorsManagerWPF();
			CursorManager.VisualRoot = RootTouch;
			CursorManager.VisualRootForHitTest = RootHitTest;
			IsInputWin7Enabled = true;
		}

		private Project CurrentProject;

		/// <summary>
		/// Hooks the project's change events and the player's long-press events to this window. The
		/// four PropertyChanged calls at the end replay the current values, because the
		/// subscription is made after the project is built. The PlayMode replay runs before the
		/// Loaded handler creates DtShowDemo, which is why that case checks the timer for null.
		/// </summary>
		private void InitProject()
		{
			CurrentProject = new Project();
			GrdControls.DataContext = Project.Instance;
			GrdButtonOverlay.DataContext = Project.Instance;
			CurrentProject.CntBack = CmmBack;
			CurrentProject.PropertyChanged += CurrentProject_PropertyChanged;
			// In the player the touchless cursor shows a long press: green at the touch while it
			// is held, red when it fires, hidden when it is aborted or ends.
			CurrentProject.GestureInPlay.OnStartPersistence += TouchlessCursorStart;
			CurrentProject.GestureInPlay.OnStopPersistence += CntTouchlessCursor.ActionStopPersistence;
			CurrentProject.GestureInPlay.OnPersistence += CntTouchlessCursor.ActionSelect;
			// A long press that navigates detaches its touch, so no stop follows it: the lift of
			// its cursor hides the marker.
			CursorManager.OnRemoveCursor += tp => { if (tp == TouchlessPoint) CntTouchlessCursor.ActionStopPersistence(); };
			// A media that the Media expander makes for a selected cell without one becomes the
			// cell's; tabs added to or removed from the cell's media reach it through that media.
			CntCellMedia.EvnAddItemMedia += () =>
			{
				CellAvatarEditable cell = Project.Instance.CellSelect as CellAvatarEditable;
				// Nothing happens when no editable cell is selected or the cell already has this
				// media. Otherwise the cell takes the media and its magazine updates.
				if (cell == null || cell.Media == CntCellMedia.Media) { return; }
				cell.Media = CntCellMedia.Media;
				cell.ParentMagazine.UpdateGrid();
			};
			CurrentProject_PropertyChanged(null, new PropertyChangedEventArgs("State"));
			CurrentProject_PropertyChanged(null, new PropertyChangedEventArgs("GridInEdit"));
			CurrentProject_PropertyChanged(null, new PropertyChangedEventArgs("CellSelect"));
			CurrentProject_PropertyChanged(null, new PropertyChangedEventArgs("PlayMode"));
		}

		/// <summary>
		/// Touch that started the current long press, kept so the cursor-removed handler can tell
		/// when that touch lifts.
		/// </summary>
		private TangiblePoint TouchlessPoint;

		/// <summary>
		/// The cursor is centred on the touch that started the long press, on whichever grid holds
		/// it.
		/// </summary>
		private void TouchlessCursorStart(TangiblePoint tp)
		{
			TouchlessPoint = tp;
			// A null touch still starts the marker, at its last position.
			if (tp != null)
			{
				// Example: a touch at X 300 and a marker 80 wide put the marker's left edge at
				// 260, which centres it on the touch.
				System.Windows.Controls.Canvas.SetLeft(CntTouchlessCursor, tp.PointCurrent.Location.X - CntTouchlessCursor.Width / 2);
				System.Windows.Controls.Canvas.SetTop(CntTouchlessCursor, tp.PointCurrent.Location.Y - CntTouchlessCursor.Height / 2);
			}
			CntTouchlessCursor.ActionStartPersistence();
		}

		private MouseDragElementBehavior _CmmBackMouseDrag;
		/// <summary>
		/// Built once and reused, so each switch to the editor attaches, and each switch to the
		/// player detaches, the same drag behaviour on the back button.
		/// </summary>
		private MouseDragElementBehavior CmmBackMouseDrag
		{
			get
			{
				if (_CmmBackMouseDrag == null) { _CmmBackMouseDrag = new MouseDragElementBehavior(); }
				return _CmmBackMouseDrag;
			}
		}

		/// <summary>
		/// Keeps the window in step with the project one property name at a time. Names with no
		/// case are ignored.
		/// </summary>
		private void CurrentProject_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "WorkAreaSize":
					GrdWorkArea.Width = CurrentProject.WorkAreaSize.Width;
					GrdWorkArea.Height = CurrentProject.WorkAreaSize.Height;
					break;
				case "PlayMode":
					// The demo timer stops on every mode change and restarts only on entering the
					// player.
					if (DtShowDemo != null) { DtShowDemo.Stop(); }
					System.Windows.Controls.ColumnDefinition ComDef = Root.ColumnDefinitions[2];
					switch (Project.Instance.PlayMode)
					{
						case Project.PLAY_MODE.EDITOR:
							GrdControls.Visibility = Visibility.Visible;
							this.WindowStyle = WindowStyle.SingleBorderWindow;
							GrdScroll.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
							GrdScroll.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
							InputType = Project.INPUT_TYPE.MOUSE;
							// Restores the toolbar column width saved on entering the player;
							// before the first switch the width is Auto.
							ComDef.Width = LastToolbarColumnWidth;
							GrdSplitter.Visibility = Visibility.Visible;
							CmmBackMouseDrag.Attach(CmmBack);
							Mouse.OverrideCursor = null;
							break;
						case Project.PLAY_MODE.PLAYER:
							// The window goes back to Normal before the style change and is then
							// maximized again, so the borderless window is maximized afresh.
							WindowState = WindowState.Normal;
							this.WindowStyle = WindowStyle.None;
							WindowState = WindowState.Maximized;
							GrdControls.Visibility = Visibility.Collapsed;
							GrdScroll.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
							GrdScroll.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
							InputType = Project.Instance.InputTypeInPlay;
							if (DtShowDemo != null) { DtShowDemo.Start(); }
							// The width is saved before it is set to zero star, which collapses
							// the toolbar column, so the editor can restore it.
							LastToolbarColumnWidth = ComDef.Width;
							ComDef.Width = new GridLength(0, GridUnitType.Star);
							GrdSplitter.Visibility = Visibility.Collapsed;
							CmmBackMouseDrag.Detach();
							// The system cursor stays hidden in the player unless the project asks
							// to show it.
							if (!Project.Instance.ShowCursor)
							{ Mouse.OverrideCursor = Cursors.None; }
							break;
					}
					ButtonBackUpdate();
					break;
				case "State":
					// Play and export need a project that exists and has finished loading. The
					// splash screen shows only when there is no project.
					BttExp.IsEnabled = BttPlay.IsEnabled =
						Project.Instance.State == Project.STATE.NULL ||
						Project.Instance.State == Project.STATE.LOADING ? false : true;
					GrdSlpash.Visibility = Project.Instance.State == Project.STATE.NULL ? Visibility.Visible : Visibility.Collapsed;
					break;
				case "GridMain":
					// Re-reads the tree's ItemsSource binding so the tree shows the new main grid.
					TreeTest.GetBindingExpression(System.Windows.Controls.ItemsControl.ItemsSourceProperty).UpdateTarget();
					break;
				case "GridInEdit":
					// The property and footer panels need a grid in edit. The back button works
					// only below the root, and the root marker shows only at the root.
					GrdProp.Visibility = GrdFoot.Visibility = Project.Instance.GridInEdit == null ? Visibility.Collapsed : Visibility.Visible;
					BttGridBack.IsEnabled = Project.Instance.GridInEdit != Project.Instance.GridMain;
					RctRootSelect.Visibility = Project.Instance.GridInEdit == Project.Instance.GridMain ? Visibility.Visible : Visibility.Hidden;
					break;
				case "CellSelect":
					// Hidden first, so it stays hidden when nothing is selected, when the cell is
					// not editable or when the cell has no media.
					ExpMediaProperties.Visibility = Visibility.Collapsed;
					if (Project.Instance.CellSelect != null)
					{
						CellAvatarEditable cell = Project.Instance.CellSelect as CellAvatarEditable;
						if (cell != null && cell.Media != null) { ExpMediaProperties.Visibility = Visibility.Visible; }
					}
					break;
				case "CellInShow":
					ButtonBackUpdate();
					break;
				case "MainFile":
					this.Title = string.Format("Magazine : {0}", Project.Instance.MainFile.FullName);
					break;
				case "ColorBackground":
					RootHitTest.Background = new System.Windows.Media.SolidColorBrush(Project.Instance.ColorBackground);
					break;
			}
		}
		
		#region BackButton State

		private bool _IsButtonBackVisible = true;
		/// <summary>
		/// Every set plays the show or hide visual state of Root with a transition, even when the
		/// value is unchanged.
		/// </summary>
		private bool IsButtonBackVisible
		{
			get { return _IsButtonBackVisible; }
			set
			{
				_IsButtonBackVisible = value;
				if (_IsButtonBackVisible) { VisualStateManager.GoToElementState(Root, "ButtonBackShowState", true); }
				else { VisualStateManager.GoToElementState(Root, "ButtonBackHideState", true); }
			}
		}
		/// <summary>
		/// The back button hides only in the player while the main grid is on show; in the editor
		/// it always shows.
		/// </summary>
		private void ButtonBackUpdate()
		{
			if (Project.Instance.CellInShow == Project.Instance.GridMain && Project.Instance.PlayMode == Project.PLAY_MODE.PLAYER)
			{ IsButtonBackVisible = false; }
			else
			{ IsButtonBackVisible = true; }
		}
		#endregion

		/// <summary>
		/// Setup run from the Loaded handler: wheel zoom on the touch root, the back button as a
		/// touch tangible, a close guard and the demo timer.
		/// </summary>
		private void InitWindow()
		{

			RootTouch.MouseWheel += Window_grid_edit_MouseWheel;
			this.CursorManager.AddTangible(CmmBack.Tangible);
			CmmBack.Click += CmmBack_Click;
			// Closing is cancelled whenever the project's Close returns false.
			Closing += (s, e) => { e.Cancel = !Project.Instance.Close(); };
			// The demo popup starts hidden, with no transition.
			VisualStateManager.GoToElementState(Root, "PopUpDemoHideState", false);

			// The demo popup appears after 60 seconds. Only the player starts this timer.
			DtShowDemo = new DispatcherTimer();
			DtShowDemo.Interval = TimeSpan.FromSeconds(60);
			DtShowDemo.Tick += DtShowDemo_Tick;

		}

		private DispatcherTimer DtShowDemo;
		/// <summary>
		/// Each tick stops the timer, shows the popup and waits for a mouse press on the window.
		/// The handler is removed before it is added, so there is at most one subscription.
		/// </summary>
		private void DtShowDemo_Tick(object sender, EventArgs e)
		{
			DtShowDemo.Stop();
			VisualStateManager.GoToElementState(Root, "PopUpDemoShowState", true);
			this.MouseDown -= AfterTimer_MouseDown;
			this.MouseDown += AfterTimer_MouseDown;
		}

		/// <summary>
		/// The first mouse press hides the popup and unhooks this handler. The countdown restarts
		/// only if the player is still active.
		/// </summary>
		void AfterTimer_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.MouseDown -= AfterTimer_MouseDown;
			VisualStateManager.GoToElementState(Root, "PopUpDemoHideState", true);
			if (Project.Instance.PlayMode == Project.PLAY_MODE.PLAYER)
			{
				DtShowDemo.Start();
			}
		}


		private void CmmBack_Click(CommandControl button)
		{
			Project.Instance.ShowBack(true);
		}

		/// <summary>
		/// The wheel transforms the main grid about the pointer, whose position is mapped into the
		/// cursor manager's area. With Left Ctrl held it rotates by one unit per notch, in the
		/// wheel's direction. Otherwise it scales by 10 percent, or by 1 percent with Left Shift
		/// held. Example: with Shift, a notch up gives a scale of 1.01 and a notch down gives 0.99.
		/// </summary>
		private void Window_grid_edit_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Marked handled before the grid check, so the wheel event stops routing here even
			// when no grid is loaded.
			e.Handled = true;
			if (Project.Instance.GridMain == null) { return; }
			Point location = CursorManager.PointTrasformGlobalToManagerArea(Mouse.GetPosition(this));
			if (Keyboard.IsKeyDown(Key.LeftCtrl))
			{
				double r = e.Delta > 0 ? 1 : -1;
				Project.Instance.GridMain.SetNextTransformContentOffset(new GridTransform() { Rotation = r, Center = location });
			}
			else
			{
				double s;
				if (Keyboard.IsKeyDown(Key.LeftShift)) { s = e.Delta > 0 ? 1.01 : 0.99; }
				else { s = e.Delta > 0 ? 1.1 : 0.9; }
				Project.Instance.GridMain.SetNextTransformContentOffset(new GridTransform() { Scale = s, Center = location });
			}
			Project.Instance.GridMain.InvalidateUpdateContentChild = true;
		}

		/// <summary>
		/// F5 toggles between the editor and the player. F8 turns on multi-mouse input, and no key
		/// here turns it off. Escape in the editor climbs one grid level, and in the player it
		/// returns to the editor.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			switch (e.Key)
			{
				case Key.F5:
					if (Project.Instance.PlayMode == Project.PLAY_MODE.EDITOR) { Project.Instance.PlayMode = Project.PLAY_MODE.PLAYER; }
					else{ Project.Instance.PlayMode = Project.PLAY_MODE.EDITOR;}
					break;
				case Key.F8:
					IsInputMultiMouseEnabled = true;
					break;
				case Key.Escape:
					if (Project.Instance.PlayMode == Project.PLAY_MODE.EDITOR) { BttGridBack_Click(null, new RoutedEventArgs()); }
					else{ Project.Instance.PlayMode = Project.PLAY_MODE.EDITOR; }
					break;
			}
		}

		private void BttGridRootBack_Click(object sender, RoutedEventArgs e)
		{
			if (Project.Instance.GridInEdit == Project.Instance.GridMain) { return; }
			Project.Instance.GridInEdit = Project.Instance.GridMain;
		}

		/// <summary>
		/// Moves editing up to the parent grid. At the main grid it does nothing.
		/// </summary>
		private void BttGridBack_Click(object sender, RoutedEventArgs e)
		{
			if (Project.Instance.GridInEdit == Project.Instance.GridMain) { return; }
			Project.Instance.GridInEdit = Project.Instance.GridInEdit.ParentGrid as MagazineGrid;
		}


		private void BttLast_Click(object sender, RoutedEventArgs e)
		{
			Project.Instance.LoadLast();
		}

		private void BttPlay_Click(object sender, RoutedEventArgs e)
		{
			Project.Instance.PlayMode = Project.PLAY_MODE.PLAYER;
		}


		/// <summary>
		/// Runs the setup, then loads the first command-line argument as a project file. Element 0
		/// is the program path.
		/// </summary>
		void Window_multitouch_Loaded(object sender, RoutedEventArgs e)
		{
			InitWindow();
			InitWindowCommand();
			string[] arg = Environment.GetCommandLineArgs();
			if (arg.Length > 1)
			{
				Project.Instance.Load(arg[1]);
			}
		}

		void Window_multitouch_Closed(object sender, EventArgs e)
		{
			// Clears the cursor manager's services once the window has closed.
			CursorManager.ClearService();
		}


		public static DirectoryInfo LastDirectory;
		/// <summary>
		/// Shows an open dialog in the last folder used, falling back to the main file's folder and
		/// then the Desktop. It returns the picked files, or null on cancel. It remembers the first
		/// file's folder when that file exists. LastDirectory is static, so every dialog shares it.
		/// </summary>
		public static FileInfo[] OpenFileDialog(string filename, string defaultExt, string filter, bool multiselect = false)
		{
			if (LastDirectory == null && Project.Instance.MainFile != null)
			{ LastDirectory = Project.Instance.MainFile.Directory; }
			if (LastDirectory == null)
			{ LastDirectory = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop)); }

			OpenFileDialog dlg = new OpenFileDialog
			{
				Title = "Select file/s",
				Multiselect = multiselect,
				InitialDirectory = LastDirectory.FullName,
				FileName = filename,
				DefaultExt = defaultExt,
				Filter = filter
			};
			if (dlg.ShowDialog() == true)
			{
				List<FileInfo> result = new List<FileInfo>();
				foreach (var item in dlg.FileNames) { result.Add(new FileInfo(item)); }
				if (result[0].Exists) { LastDirectory = result[0].Directory; }
				return result.ToArray();
			}
			return null;
		}

		/// <summary>
		/// Toolbar column width saved on entering the player.
		/// </summary>
		GridLength LastToolbarColumnWidth = GridLength.Auto;

	}
}
