/*
 * Holds a 2D placement in two forms, a WPF Matrix and separate location, rotation in degrees and
 * X/Y scale, and keeps them in step lazily through two staleness flags. Component setters mark the
 * matrix stale, so the Matrix getter rebuilds it with ToMatrix. Setting the matrix marks the
 * components stale, so component getters split it apart again through ValidatePosition. NaN marks
 * a component as undefined. Comparison, interpolation, arithmetic and equality helpers skip, carry
 * over or report unknown for undefined parts. Several operations change this and return it for
 * chaining, and XML read/write use the attributes x, y, rotation, scale_x and scale_y.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using TalraNia.util;

namespace TalraNia.Multitouch.core {
	/// <summary>
	/// Provides an abstracted position containing location, scale, and rotation.
	/// </summary>
	public class Position :ICloneable, INotifyPropertyChanged {
		#region fields
		/// <summary>
		/// degree to rad
		/// </summary>
		const double DegreesToRadian = Math.PI / 180.0;
		/// <summary>
		/// rad to degree
		/// </summary>
		const double RadianToDegrees = 180.0 / Math.PI;

		/// <summary>
		/// NaN in a component means undefined, so a new Position has every component undefined and
		/// an identity matrix.
		/// </summary>
		private Point _Location = new Point(double.NaN, double.NaN);
		private double _Rotation = double.NaN;
		private double _ScaleX = double.NaN;
		private double _ScaleY = double.NaN;
		private Matrix _Matrix = Matrix.Identity;
		/// <summary>
		/// True when _Matrix was assigned directly and the component fields have not yet been
		/// recomputed from it; only ValidatePosition clears it.
		/// </summary>
		private bool IsInvalidatePosition = false;
		/// <summary>
		/// True when a rotation or scale setter ran and _Matrix must be rebuilt on the next Matrix
		/// read; the Location setter writes offsets into _Matrix directly instead.
		/// </summary>
		private bool IsInvalidateMatrix = false;
		#endregion
		#region INotifyPropertyChanged Members
		/// <summary>
		/// PropertyChangedイベントを定義するinterface
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// プロパティに変更があったときに外部からの要求に応じて通知する
		/// </summary>
		private void NotifyPropertyChanged (String info) {
			if ( PropertyChanged != null ) {
				PropertyChanged(this , new PropertyChangedEventArgs(info));
			}
		}
		#endregion
		#region Properties
		#region static
		/// <summary>
		/// デフォルトオブジェクト（Scale->1, Location->(0, 0), Rotation->0）
		/// </summary>
		public static Position GetIdentity() {
			var identity = new Position();
			identity.Scale = 1;
			identity.Location = new Point(0, 0);
			identity.Rotation = 0;
			return identity;
		}
		public enum ConfrontResult {
			UNKNOW = 0,
			LESS = 1,
			EQUAL = 2,
			BIGGER =3,
		}
		/// <summary>
		/// Compares against pos.Scale, the larger axis, so scale 2 against ScaleX 1 and ScaleY 3
		/// gives LESS.
		/// </summary>
		public static ConfrontResult ConfronScale (double scale, Position pos) {
			if ( pos == null || !pos.IsScaleDefined ) { return ConfrontResult.UNKNOW; }
			return GetDoubleConfrontResult(scale , pos.Scale);
		}
		public static ConfrontResult ConfronScaleX (double scale, Position pos) {
			if ( pos == null || !pos.IsScaleDefined ) { return ConfrontResult.UNKNOW; }
			return GetDoubleConfrontResult(scale , pos.ScaleX);
		}
		public static ConfrontResult ConfronScaleY (double scale, Position pos) {
			if ( pos == null || !pos.IsScaleDefined ) { return ConfrontResult.UNKNOW; }
			return GetDoubleConfrontResult(scale , pos.ScaleY);
		}
		public static ConfrontResult ConfronLocationX (double x, Position pos) {
			if ( pos == null || !pos.IsLocationDefined ) { return ConfrontResult.UNKNOW; }
			return GetDoubleConfrontResult(x , pos.Location.X);
		}
		public static ConfrontResult ConfronLocationY (double y, Position pos) {
			if ( pos == null || !pos.IsLocationDefined ) { return ConfrontResult.UNKNOW; }
			return GetDoubleConfrontResult(y , pos.Location.Y);
		}
		public static ConfrontResult ConfronRotation (double rotation, Position pos) {
			if ( pos == null || !pos.IsRotationDefined ) { return ConfrontResult.UNKNOW; }
			return GetDoubleConfrontResult(rotation , pos.Rotation);
		}
		/// <summary>
		/// NaN on either side gives UNKNOW; otherwise BIGGER means value1 exceeds value2.
		/// </summary>
		private static ConfrontResult GetDoubleConfrontResult (double value1, double value2) {
			if ( double.IsNaN(value1) || double.IsNaN(value2) ) { return ConfrontResult.UNKNOW; }
			if ( value1 > value2 ) { return ConfrontResult.BIGGER; }
			if ( value1 < value2 ) { return ConfrontResult.LESS; }
			return ConfrontResult.EQUAL;
		}
		#endregion
		#region IsDefined
		/// <summary>
		/// Position.Locationが定義されているかどうか
		/// </summary>
		public bool IsLocationDefined {
			get {
				return !(double.IsNaN(Location.X) || double.IsNaN(Location.Y));
			}
		}
		/// <summary>
		/// Position.Rotationが定義されているかどうか
		/// </summary>
		public bool IsRotationDefined {
			get {
				return !double.IsNaN(Rotation);
			}
		}
		/// <summary>
		/// Position.Scaleが定義されているかどうか
		/// </summary>
		public bool IsScaleDefined {
			get {
				return !(double.IsNaN(ScaleX) || double.IsNaN(ScaleY));
			}
		}
		/// <summary>
		/// undefiendの場合はdefaultを返す
		/// </summary>
		public Point GetLocationOrDefault (Point def) {
			if ( !IsLocationDefined ) { return def; }
			return Location;
		}
		/// <summary>
		/// undefiendの場合はdefaultを返す
		/// </summary>
		public double GetRotationOrDefault (double def) {
			if ( !IsRotationDefined ) { return def; }
			return Rotation;
		}
		/// <summary>
		/// undefiendの場合はdefaultを返す
		/// </summary>
		public double GetScaleOrDefault (double def) {
			if ( !IsScaleDefined ) { return def; }
			return Scale;
		}
		#endregion
		#region public properties
		public Point Location {
			get {
				// Copies only the offsets and leaves the flag set, so rotation and scale are still
				// split out later by ValidatePosition.
				if ( IsInvalidatePosition == true ) {
					_Location.X = _Matrix.OffsetX;
					_Location.Y = _Matrix.OffsetY;
				}
				return _Location;
			}
			set {
				// Translation is written into _Matrix at once, so no rebuild is needed; a NaN
				// location also puts NaN offsets into _Matrix.
				_Location = value;
				_Matrix.OffsetX = value.X;
				_Matrix.OffsetY = value.Y;
				NotifyPropertyChanged("Location");
			}
		}
		public double Rotation {
			get { ValidatePosition(); return _Rotation; }
			set {
				// A current matrix is first split into components so the others reflect it before
				// it is marked for rebuild; this keeps at most one of the two flags true at a
				// time.
				if ( IsInvalidateMatrix == false ) { ValidatePosition(); }
				IsInvalidateMatrix = true;
				this._Rotation = value;
				NotifyPropertyChanged("Rotation");
			}
		}
		public double RotationRadian {
			get {
				// Reads through Rotation, so a stale matrix is split first; 90 degrees gives about
				// 1.5708.
				return Rotation * DegreesToRadian;
				}
			set { Rotation = value * RadianToDegrees; }
		}
		public double ScaleX {
			get {
				ValidatePosition();
				return _ScaleX;
			}
			set {
				if ( IsInvalidateMatrix == false ) { ValidatePosition(); }
				IsInvalidateMatrix = true;
				_ScaleX = value;
				NotifyPropertyChanged("ScaleX");
			}
		}
		public double ScaleY {
			get { ValidatePosition(); return _ScaleY; }
			set {
				if ( IsInvalidateMatrix == false ) { ValidatePosition(); }
				IsInvalidateMatrix = true;
				_ScaleY = value;
				NotifyPropertyChanged("ScaleY");
			}
		}
		public double Scale {
			// ScaleX 2 and ScaleY 3 read as 3, and writing Scale sets both axes to the same value.
			get { return Math.Max(ScaleX , ScaleY); }
			set { ScaleX = ScaleY = value; }
		}
		public Matrix Matrix {
			get {
				// The matrix is rebuilt once per change, then the cached value is returned until a
				// component setter marks it stale again.
				if ( IsInvalidateMatrix ) {
					_Matrix = ToMatrix();
					IsInvalidateMatrix = false;
				}
				return _Matrix;
			}
			set {
				_Matrix = value;
				// The component fields now lag the matrix until a getter calls ValidatePosition.
				IsInvalidatePosition = true;
				IsInvalidateMatrix = false;
				NotifyPropertyChanged("Matrix");
			}
		}
		/// <summary>
		/// NULLABLE
		/// </summary>
		public Point? LocationN {
			get {
				// Maps the NaN convention to null for callers; assigning null writes NaN back,
				// making the component undefined again.
				if ( !IsLocationDefined ) { return null; }// NaNではなんかまずい。
				return Location;
			}
			set {
				if ( value == null ) {
					Location = new Point(double.NaN , double.NaN);
					return;
				}
				Location = value.Value;
			}
		}
		public double? ScaleN {
			get {
				if ( !IsScaleDefined ) { return null; }// NaNではなんかまずい。
				return Scale;
			}
			set {
				if ( value == null ) {
					// Null makes both axes NaN through the Scale setter.
					Scale = (double.NaN);
					return;
				}
				Scale = value.Value;
			}
		}
		public double? RotationN {
			get {
				if ( !IsRotationDefined ) { return null; }// NaNではなんかまずい。
				return Rotation;
			}
			set {
				if ( value == null ) {
					Rotation = (double.NaN);
					return;
				}
				Rotation = value.Value;
			}
		}
		#endregion
		#region private properties
		#region private methods
		private void ValidatePosition () {
			if ( !IsInvalidatePosition ) { return; }

			// Works on a copy with translation removed, so only the linear part is analysed; the
			// removed offsets become the location.
			var mtx = _Matrix;
			_Location = new Point(mtx.OffsetX , mtx.OffsetY);
			mtx.OffsetX = 0;
			mtx.OffsetY = 0;

			var p0 = mtx.Transform(new Point(0 , 0));
			var p1 = mtx.Transform(new Point(1 , 0));

			// Rotation is the angle of the image of the unit X vector, from Atan2, so it lies
			// between -180 and 180 degrees.
			_Rotation = Math.Atan2(p1.Y - p0.Y , p1.X - p0.X) * RadianToDegrees;
			// Undoing the rotation leaves the scale part, because ToMatrix applies scale before
			// rotation. For a matrix built as Scale(2,3) then Rotate(90), (1,0) maps to (0,2),
			// which gives a rotation of 90. After Rotate(-90), (1,1) maps to (2,3), so ScaleX is 2
			// and ScaleY is 3.
			mtx.Rotate(-_Rotation);
			p0 = mtx.Transform(new Point(0 , 0));
			var p2 = mtx.Transform(new Point(1 , 1));
			_ScaleX = p2.X - p0.X;
			_ScaleY = p2.Y - p0.Y;

			IsInvalidatePosition = false;
		}
		private Matrix ToMatrix () {
			// Undefined components are left out, so a location alone yields a pure translation;
			// scale then rotation then offsets is the order ValidatePosition undoes.
			var m = new Matrix();
			if ( IsScaleDefined ) {
				m.Scale(ScaleX , ScaleY);
			}
			if ( IsRotationDefined ) {
				m.Rotate(Rotation);
			}
			if ( IsLocationDefined ) {
				m.OffsetX = Location.X;
				m.OffsetY = Location.Y;
			}
			return m;
		}
		#endregion





		#region 座標演算
		/// <summary>
		/// p0からp1にK割移動した位置を返す。
		/// pの各属性が定義済みでない場合は、
		/// 定義済みの属性の引き継ぎを行い、
		/// pの双方の属性が定義済みでない場合は、
		/// 消滅現象が起きる。
		/// </summary>
		public static Position Marge (Position p0, Position p1, double k) {
			Position returnvalue = new Position();

			// X and Y interpolate separately; at k 0.5, ScaleX values 1 and 3 give 2.
			if ( p0.IsScaleDefined && p1.IsScaleDefined ) {
				// 両方定義済み
				returnvalue.ScaleX = LinearInterpolation(p0.ScaleX , p1.ScaleX , k);
				returnvalue.ScaleY = LinearInterpolation(p0.ScaleY , p1.ScaleY , k);
			} else if ( p0.IsScaleDefined ) {
				// p0だけが定義済み
				returnvalue.ScaleX = p0.ScaleX;
				returnvalue.ScaleY = p0.ScaleY;
			} else if ( p1.IsScaleDefined ) {
				// p1だけが定義済み
				returnvalue.ScaleX = p1.ScaleX;
				returnvalue.ScaleY = p1.ScaleY;
			} else {
				// 両方が定義されていない。
			}

			if ( p0.IsLocationDefined && p1.IsLocationDefined ) {
				// 両方定義済み
				returnvalue.Location = new Point(LinearInterpolation(p0.Location.X,
					p1.Location.X , k) , LinearInterpolation(p0.Location.Y , p1.Location.Y , k));
			} else if ( p0.IsLocationDefined ) {
				// p0だけが定義済み
				returnvalue.Location = p0.Location;
			} else if ( p1.IsLocationDefined ) {
				// p1だけが定義済み
				returnvalue.Location = p1.Location;
			} else {
				// 両方が定義されていない。
			}

			if ( p0.IsRotationDefined && p1.IsRotationDefined ) {
				// Both angles are moved into 0 to 360, and one endpoint may be raised by 360 so
				// interpolation follows the shorter arc; the result is not normalised again and
				// can exceed 360.
				double c_r0 = NormalizeDegreesPositive(p0.Rotation);// 角度を正規化
				double c_r1 = NormalizeDegreesPositive(p1.Rotation);// 角度を正規化
				double t_r0 = 0, t_r1 = 0;
				if ( c_r0 > c_r1 ) {
					// With p0 at 350 and p1 at 10, l1 is 340 and l2 is 20, so the target becomes
					// 370 and k 0.5 yields 360 instead of 180.
					double l1 = c_r0 - c_r1;// c_r0とc_r1は0/360度の反対側にいる。
					double l2 = (360 - c_r0) + c_r1;
					if ( l1 < l2 ) {
						// c_r0から左回りでいったほうが近い
						t_r0 = c_r0;
						t_r1 = c_r1;
					} else {
						// c_r0から右回り、で行ったほうが近い（殆どの場合）
						t_r0 = c_r0;
						t_r1 = c_r0 + l2;
					}
				} else if ( c_r0 == c_r1 ) {
					t_r0 = c_r0;
					t_r1 = c_r1;
				} else if ( c_r0 < c_r1 ) {
					// With p0 at 10 and p1 at 350, the start becomes 370 and k 0.5 again yields
					// 360; when both arcs are 180 the else branch is taken.
					double l1 = c_r1 - c_r0;// c_r0とc_r1は0/360度の反対側にいる。
					double l2 = (360 - c_r1) + c_r0;
					if ( l1 < l2 ) {
						// c_r0から左回りでいったほうが近い
						t_r0 = c_r0;
						t_r1 = c_r1;
					} else {
						// c_r0から右回り、で行ったほうが近い（殆どの場合）
						t_r0 = c_r1 + l2;
						t_r1 = c_r1;
					}
				}

				returnvalue.Rotation = LinearInterpolation(t_r0 , t_r1 , k);
			} else if ( p0.IsRotationDefined ) {
				// p0だけが定義済み
				returnvalue.Rotation = p0.Rotation;
			} else if ( p1.IsRotationDefined ) {
				// p1だけが定義済み
				returnvalue.Rotation = p1.Rotation;
			} else {
				// 両方が定義されていない。
			}

			return returnvalue;
		}

		/// <summary>
		/// 角度を正規化 (0 ～ 359.999...)
		/// </summary>
		static double NormalizeDegreesPositive (double angle) {
			// The C# remainder keeps the dividend's sign, so -30 stays -30 here and becomes 330
			// below; 720 becomes 0.
			angle %= 360;
			if ( angle < 0 ) {
				return 360 + angle;
			}
			return angle;
		}
		/// <summary>
		/// 1次補完
		/// </summary>
		static double LinearInterpolation (double value0, double value1, double k) {
			// k values of 0 and 1 return the endpoints exactly; any other k, including one outside
			// 0 to 1, extrapolates linearly, so 2 to 4 at 0.25 gives 2.5.
			if ( k == 0 ) { return value0; }
			if ( k == 1 ) { return value1; }
			return k * (value1 - value0) + value0;
		}
		#endregion
		#region 演算



		/// <summary>
		/// このPosition から　posを引く。対象が定義されていないものは演算を行わない。
		/// この位置をpos^-1の位置に更新する。
		/// </summary>
		public Position Subtract (Position pos) {
			// Only components defined on this change; an undefined component in pos turns the
			// matching one into NaN.
			if ( IsLocationDefined ) {
				this.Location = new Point(
					this.Location.X - pos.Location.X ,
					this.Location.Y - pos.Location.Y
					);
			}
			if ( IsScaleDefined ) {
				// Both axes become the larger axis of this divided by the larger axis of pos, so
				// ScaleX 2 and ScaleY 3 divided by Scale 1.5 give 2 on both axes.
				this.Scale /= pos.Scale;
			}
			if ( IsRotationDefined ) {
				// Plain difference with no wrapping, so 10 minus 350 gives -340.
				this.Rotation -= pos.Rotation;
			}
			return this;
		}

		/// <summary>
		/// このPositionの位置がpointを通るように向き（Rotation）を修正する。
		/// </summary>
		public Position LookAt (Point point) {
			if ( IsLocationDefined ) {
				// Rotation is set from the Angle of the line defined by point and Location, read
				// as radians.
				var line = new FuncLine2D();
				var definedLine = line.Define(point , Location);
				RotationRadian = definedLine.Angle;
			}
			return this;
		}
		/// <summary>
		/// このPositionの座標(x, y)にx, yを加える
		/// </summary>
		public Position LocationOffset (double x, double y) {
			// An undefined location stays undefined because NaN plus any offset is NaN.
			this.Location = new Point(
				this.Location.X + x ,
				this.Location.Y + y
				);
			return this;
		}

		/// <summary>
		/// このPositionの座標(x, y)にx, yを加える
		/// </summary>
		public Position LocationOffset (Vector v) {
			this.Location += v;
			return this;
		}

		/// <summary>
		/// このPositionの位置にmtxを追加して返す。
		/// </summary>
		/// <param name="mtx">追加を行いたい変換</param>
		public Position Transform (Matrix mtx) {
			// The getter rebuilds the matrix if needed, and the product applies mtx after the
			// current transform; the setter then marks the components for splitting on the next
			// read.
			this.Matrix *= mtx;
			return this;
		}
		#endregion
		#region 操作
		/// <summary>
		/// this に　posをコピーして返す。
		/// </summary>
		public Position SetEqual (Position pos) {
			// Flags are copied first so only the side that is current in pos is copied; a stale
			// side is skipped and later recomputed from the copied side.
			IsInvalidateMatrix = pos.IsInvalidateMatrix;
			IsInvalidatePosition = pos.IsInvalidatePosition;
			if ( !IsInvalidatePosition ) {
				_Location = pos._Location;
				_Rotation = pos._Rotation;
				_ScaleX = pos._ScaleX;
				_ScaleY = pos._ScaleY;
			}
			if ( !IsInvalidateMatrix ) {
				_Matrix = pos._Matrix;
			}

			// Only a Matrix change is announced, even when components were copied.
			NotifyPropertyChanged("Matrix");
			return this;
		}

		/// <summary>
		/// このPositionの複製を返す。
		/// </summary>
		public Position GetDuplicate () {
			// The duplicate has its own fields and no event subscribers; Point and Matrix are
			// structs, so it shares no state with this.
			return (new Position()).SetEqual(this);
		}

		/// <summary>
		/// thisとposが重なっているかどうかを返す。
		/// 定義されていない値をもつ場合はfalseを返します。
		/// </summary>
		public bool IsEqual (Position pos) {
			// Every component must be defined on both sides and match exactly, with no tolerance
			// or angle wrapping, so rotations 0 and 360 compare unequal.
			if ( IsLocationDefined && pos.IsLocationDefined ) {
				if ( !Location.Equals(pos.Location) ) { return false; }
			} else { return false; }

			if ( IsRotationDefined && pos.IsRotationDefined ) {
				if ( Rotation != pos.Rotation ) { return false; }
			} else { return false; }

			if ( IsScaleDefined && pos.IsScaleDefined ) {
				if ( ScaleX != pos.ScaleX ) { return false; }
				if ( ScaleY != pos.ScaleY ) { return false; }
			} else { return false; }
			return true;
		}
		#endregion
		#endregion
		#endregion
		#region Clone
		public object Clone () {
			return GetDuplicate();
		}
		#endregion
		#region object set
		/// <summary>
		/// Xテキスト化
		/// </summary>
		public override string ToString () {
			// Doubles are concatenated using the current culture, and undefined components print
			// as NaN.
			return
				"L(" + Location.X + ";" + Location.Y + ")" +
				" R(" + Rotation + ")" +
				" S(" + ScaleX + ";" + ScaleY + ")";
		}

		/// <summary>
		/// Readerを現在のレベルを維持したままなメソッド
		/// </summary>
		public Position ReadXml (XmlReader reader) {
			// Reads only the attributes of the current element and does not advance past it; a
			// node that is not an element leaves this unchanged.
			if ( reader.MoveToContent() == XmlNodeType.Element ) {
				// Parsing uses the invariant culture to match WriteXml; a missing attribute makes
				// double.Parse throw, and the text NaN restores an undefined component.
				double x = double.Parse(reader["x"] , CultureInfo.InvariantCulture);
				double y = double.Parse(reader["y"] , CultureInfo.InvariantCulture);
				Location = new Point(x , y);
				// Each setter here raises its own PropertyChanged, with Location first.
				Rotation = double.Parse(reader["rotation"] , CultureInfo.InvariantCulture);
				ScaleX = double.Parse(reader["scale_x"] , CultureInfo.InvariantCulture);
				ScaleY = double.Parse(reader["scale_y"] , CultureInfo.InvariantCulture);

			}
			return this;
		}
		/// <summary>
		/// Writerを現在のレベルを維持したままなメソッド
		/// </summary>
		public void WriteXml (XmlWriter writer , string tagName = "POSITION") {
			// WriteValue formats doubles through XmlConvert, independent of culture, so ReadXml
			// can parse the output; undefined components are written as NaN.
			writer.WriteStartElement(tagName);
			writer.WriteStartAttribute("x");
			writer.WriteValue(Location.X);
			writer.WriteEndAttribute();
			writer.WriteStartAttribute("y");
			writer.WriteValue(Location.Y);
			writer.WriteEndAttribute();
			writer.WriteStartAttribute("rotation");
			writer.WriteValue(Rotation);
			writer.WriteEndAttribute();
			writer.WriteStartAttribute("scale_x");
			writer.WriteValue(ScaleX);
			writer.WriteEndAttribute();
			writer.WriteStartAttribute("scale_y");
			writer.WriteValue(ScaleY);
			writer.WriteEndAttribute();
			writer.WriteEndElement();
		}
		#endregion
	}
}
