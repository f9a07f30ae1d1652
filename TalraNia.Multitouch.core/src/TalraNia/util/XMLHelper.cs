/*
 * Converts WPF vectors, points, quaternions, sizes, colors, fonts, positions and primitive values
 * to XML attribute text and parses that text back. Each kind has a Write method and a Read method.
 * Most kinds also have a ReadOrDefault that returns the caller's default only when the attribute
 * is absent, and a Nullable variant that returns null in that case. Numbers are written with
 * invariant culture, so a file reads the same under any locale. Composite values are split on ';'
 * and must keep the part order their Write method uses. Doubles pass through DoubleToString and
 * StringToDouble, which store the extremes as "max" and "min".
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Text;
using System.Xml;
using System.Globalization;
using TalraNia.Multitouch.core;

namespace TalraNia.util
{
	/// <summary>
	/// Has no state. Each method takes an attribute name plus the XmlWriter, or the XmlReader whose
	/// current node's attributes are read.
	/// </summary>
	public class XMLHelper
	{
		/// <summary>
		/// Writes "X;Y" with full precision, e.g. (1.5, -2) becomes "1.5;-2".
		/// </summary>
		public static void VectorWrite(string att, Vector vector, XmlWriter writer)
		{
			writer.WriteAttributeString(
				att, string.Format(CultureInfo.InvariantCulture, "{0};{1}", vector.X, vector.Y
				));
		}
		
		/// <summary>
		/// def is returned only when the attribute is absent. A present but unparseable value still
		/// gives VectorRead's (0,0), not def.
		/// </summary>
		public static Vector VectorReadOrDefault(string att, XmlReader reader, Vector def)
		{
			if (reader[att] == null) return def;
			return VectorRead(att, reader);
		}
		
		public static Vector VectorRead(string att, XmlReader reader)
		{
			Vector value = new Vector(0, 0);
			if (reader[att] != null)
			{
				// Part 0 is X and part 1 is Y, matching VectorWrite. Any parts after the second
				// are ignored.
				var strings = reader[att].Split(';');
				double x, y;
				// Both parts must parse before the vector changes, so "3;abc" reads as (0,0), not
				// (3,0).
				if (double.TryParse(strings[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
				    double.TryParse(strings[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
				{
					value = new Vector(x, y);
				}
			}
			return value;
		}
		
		/// <summary>
		/// Null tells an absent attribute apart from a present one that reads as (0,0).
		/// </summary>
		public static Vector? VectorReadNullable(string att, XmlReader reader)
		{
			if (reader[att] == null) return null;
			return VectorRead(att, reader);
		}
		
		
		
		/// <summary>
		/// Uses the same scheme as VectorWrite with a third part for Z: "X;Y;Z".
		/// </summary>
		public static void Vector3DWrite(string att, Vector3D vector, XmlWriter writer)
		{
			writer.WriteAttributeString(
				att, string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", vector.X, vector.Y, vector.Z
				));
		}

		public static Vector3D Vector3DReadOrDefault(string att, XmlReader reader, Vector3D def)
		{
			if (reader[att] == null) return def;
			return Vector3DRead(att, reader);
		}
		
		/// <summary>
		/// Parses "X;Y;Z". All three parts must parse, or the result stays the zero vector.
		/// </summary>
		public static Vector3D Vector3DRead(string att, XmlReader reader)
		{
			Vector3D value = new Vector3D(0, 0, 0);
			if (reader[att] != null)
			{
				var strings = reader[att].Split(';');
				double x, y, z;
				if (
					double.TryParse(strings[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
				    double.TryParse(strings[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y) &&
				    double.TryParse(strings[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
				{
					value = new Vector3D(x, y, z);
				}
			}
			return value;
		}
		
		public static Vector3D? Vector3DReadNullable(string att, XmlReader reader)
		{
			if (reader[att] == null) return null;
			return Vector3DRead(att, reader);
		}

		
		
		
		/// <summary>
		/// Writes ten parts in a fixed order: location X, Y, Z; rotation X, Y, Z, W; then ScaleX,
		/// ScaleY, ScaleZ. Position3DRead depends on exactly this order.
		/// </summary>
		public static void Position3DWrite(string att, Position3D pos, XmlWriter writer)
		{
			writer.WriteAttributeString(
				att,
				string.Format(
					CultureInfo.InvariantCulture,
					"{0};{1};{2};{3};{4};{5};{6};{7};{8};{9}", 
					pos.Location.X, pos.Location.Y, pos.Location.Z,
					pos.Rotation.X, pos.Rotation.Y, pos.Rotation.Z, pos.Rotation.W,
					pos.ScaleX, pos.ScaleY, pos.ScaleZ
				)
			);
		}
		
		public static Position3D Position3DReadOrDefault(string att, XmlReader reader, Position3D def)
		{
			if (reader[att] == null) return def;
			return Position3DRead(att, reader);
		}

		public static Position3D Position3DRead(string att, XmlReader reader)
		{
			// Returned as constructed when the attribute is absent or any of the ten parts fails
			// to parse.
			Position3D value = new Position3D();
			if (reader[att] != null)
			{
				var strings = reader[att].Split(';');
				double x, y, z;
				double rx, ry, rz, rw;
				double sx, sy, sz;
				// All ten parts must parse before any member is assigned, so a partly valid string
				// never gives a half-filled position.
				if (
					double.TryParse(strings[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
				    double.TryParse(strings[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y) &&
				    double.TryParse(strings[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z) &&
				    double.TryParse(strings[3], NumberStyles.Float, CultureInfo.InvariantCulture, out rx) &&
				    double.TryParse(strings[4], NumberStyles.Float, CultureInfo.InvariantCulture, out ry) &&
				    double.TryParse(strings[5], NumberStyles.Float, CultureInfo.InvariantCulture, out rz) &&
				    double.TryParse(strings[6], NumberStyles.Float, CultureInfo.InvariantCulture, out rw) &&
				    double.TryParse(strings[7], NumberStyles.Float, CultureInfo.InvariantCulture, out sx) &&
				    double.TryParse(strings[8], NumberStyles.Float, CultureInfo.InvariantCulture, out sy) &&
				    double.TryParse(strings[9], NumberStyles.Float, CultureInfo.InvariantCulture, out sz))
				{
					value.Location = new Point3D(x, y, z);
					value.Rotation = new Quaternion(rx, ry, rz, rw);
					// The three scale parts are stored together through ScaleV.
					value.ScaleV = new Vector3D(sx, sy, sz);
				}
			}
			return value;
		}
		
		
		/// <summary>
		/// Writes five parts: location X, location Y, a single rotation number, ScaleX and ScaleY.
		/// </summary>
		public static void PositionWrite(string att, Position pos, XmlWriter writer)
		{
			// A null position writes no attribute, so a later PositionReadOrDefault returns its
			// default and PositionRead returns a new Position.
			if (pos == null)
				return;
			writer.WriteAttributeString(
				att,
				string.Format(
					CultureInfo.InvariantCulture,
					"{0};{1};{2};{3};{4}", 
					pos.Location.X, pos.Location.Y,
					pos.Rotation,
					pos.ScaleX, pos.ScaleY
				)
			);
		}
		
		public static Position PositionReadOrDefault(string att, XmlReader reader, Position def)
		{
			if (reader[att] == null) return def;
			return PositionRead(att, reader);
		}

		/// <summary>
		/// Parses the five-part form written by PositionWrite. Members are set only when all five
		/// parts parse.
		/// </summary>
		public static Position PositionRead(string att, XmlReader reader)
		{
			Position value = new Position();
			if (reader[att] != null)
			{
				var strings = reader[att].Split(';');
				double x, y;
				double rotation;
				double sx, sy;
				if (
					double.TryParse(strings[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
				    double.TryParse(strings[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y) &&
				    double.TryParse(strings[2], NumberStyles.Float, CultureInfo.InvariantCulture, out rotation) &&
				    double.TryParse(strings[3], NumberStyles.Float, CultureInfo.InvariantCulture, out sx) &&
				    double.TryParse(strings[4], NumberStyles.Float, CultureInfo.InvariantCulture, out sy)
				   )
				{
					value.Location = new Point(x, y);
					value.Rotation = rotation;
					value.ScaleX = sx;
					value.ScaleY = sy;
				}
			}
			return value;
		}

		
		/// <summary>
		/// Components are written in X;Y;Z;W order, which is the order QuaternionRead expects.
		/// </summary>
		public static void QuaternionWrite(string att, Quaternion quaternion, XmlWriter writer)
		{
			writer.WriteAttributeString(
				att, string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3}", quaternion.X, quaternion.Y, quaternion.Z, quaternion.W
				));
		}
		
		public static Quaternion QuaternionReadOrDefault(string att, XmlReader reader, Quaternion def)
		{
			if (reader[att] == null) return def;
			return QuaternionRead(att, reader);
		}

		public static Quaternion QuaternionRead(string att, XmlReader reader)
		{
			// A zero-angle rotation about the X axis is the identity quaternion (0,0,0,1). It is
			// the result when the attribute is absent or any component fails to parse.
			Quaternion value = new Quaternion(new Vector3D(1, 0, 0), 0);
			if (reader[att] != null)
			{
				var strings = reader[att].Split(';');
				double x, y, z, w;
				if (
					double.TryParse(strings[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
				    double.TryParse(strings[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y) &&
				    double.TryParse(strings[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z) &&
				    double.TryParse(strings[3], NumberStyles.Float, CultureInfo.InvariantCulture, out w))
				{
					value = new Quaternion(x, y, z, w);
				}
			}
			return value;
		}
		
		public static Quaternion? QuaternionReadNullable(string att, XmlReader reader)
		{
			if (reader[att] == null) return null;
			return QuaternionRead(att, reader);
		}
		
		
		
		/// <summary>
		/// Points use the same "X;Y" form as vectors, so the attribute text of the two kinds is
		/// interchangeable.
		/// </summary>
		public static void PointWrite(string att, Point point, XmlWriter writer)
		{
			writer.WriteAttributeString(
				att, string.Format(CultureInfo.InvariantCulture, "{0};{1}", point.X, point.Y
				));
		}
		
		public static Point PointReadOrDefault(string att, XmlReader reader, Point def)
		{
			if (reader[att] == null) return def;
			return PointRead(att, reader);
		}
		
		/// <summary>
		/// Falls back to (0,0) when the attribute is missing or either part fails to parse.
		/// </summary>
		public static Point PointRead(string att, XmlReader reader)
		{
			Point value = new Point(0, 0);
			if (reader[att] != null)
			{
				var strings = reader[att].Split(';');
				double x, y;
				if (double.TryParse(strings[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
				    double.TryParse(strings[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
				{
					value = new Point(x, y);
				}
			}
			return value;
		}
		
		public static Point? PointReadNullable(string att, XmlReader reader)
		{
			if (reader[att] == null) return null;
			return PointRead(att, reader);
		}
		
		

		
		
		
		/// <summary>
		/// For an sRGB color, ToString gives the #AARRGGBB hex form, which ColorConverter parses
		/// back in ColorRead.
		/// </summary>
		public static void ColorWrite(string att, Color color, XmlWriter writer)
		{
			writer.WriteAttributeString(att, color.ToString());
		}
		
		public static Color ColorReadOrDefault(string att, XmlReader reader, Color def)
		{
			if (reader[att] == null) return def;
			return ColorRead(att, reader);
		}
		
		public static Color ColorRead(string att, XmlReader reader)
		{
			// Red appears only when ColorRead is called directly on an absent attribute.
			// ColorReadOrDefault and ColorReadNullable check for absence first and never reach
			// this fallback.
			Color value = Colors.Red;
			if (reader[att] != null)
			{
				// ColorConverter also accepts named colors such as "Blue". Text it cannot convert
				// is not caught here.
				value = (Color)ColorConverter.ConvertFromString(reader[att]);
			}
			return value;
		}
		
		public static Color? ColorReadNullable(string att, XmlReader reader)
		{
			if (reader[att] == null) return null;
			return ColorRead(att, reader);
		}
		
		
		
		/// <summary>
		/// An Empty size writes nothing. It therefore reads back as Empty through SizeRead, and as
		/// null rather than Empty through SizeReadNullable.
		/// </summary>
		public static void SizeWrite(string att, Size size, XmlWriter writer)
		{
			if (!size.IsEmpty)
				writer.WriteAttributeString(
					att, string.Format(CultureInfo.InvariantCulture, "{0};{1}", size.Width, size.Height
					));
		}
		
		public static Size SizeReadOrDefault(string att, XmlReader reader, Size def)
		{
			if (reader[att] == null) return def;
			return SizeRead(att, reader);
		}
		
		public static Size SizeRead(string att, XmlReader reader)
		{
			// Empty is the result both for an absent attribute and for unparseable text, which
			// agrees with SizeWrite omitting an Empty size.
			Size value = Size.Empty;
			if (reader[att] != null)
			{
				var strings = reader[att].Split(';');
				double w, h;
				if (double.TryParse(strings[0], NumberStyles.Float, CultureInfo.InvariantCulture, out w) &&
				    double.TryParse(strings[1], NumberStyles.Float, CultureInfo.InvariantCulture, out h))
				{
					value = new Size(w, h);
				}
			}
			return value;
		}
		
		public static Size? SizeReadNullable(string att, XmlReader reader)
		{
			if (reader[att] == null) return null;
			return SizeRead(att, reader);
		}
		
		
		
		
		
		/// <summary>
		/// Exemplo: b:1;d:0.432;s:a
		/// </summary>
		public static void ArrayWrite(string att, object[] da, XmlWriter writer)
		{
			// An empty array writes no attribute. ArrayReadOrDefault then returns its default and
			// ArrayRead returns null.
			if (da.Length > 0)
			{
				StringBuilder data = new StringBuilder();
				bool isFirst = true;
				foreach (object o in da)
				{
					// Segments are separated by ';' and each starts with a one-letter type tag and
					// ':'. For example, {true, 0.4324, "a"} becomes "b:true;d:0.432;s:a".
					if (isFirst) isFirst = false; else data.Append(";");
					if (o is bool)
					{
						data.Append("b:");
						// Written in lower case so that ArrayRead's exact comparison with "true"
						// matches.
						data.Append(((bool)o) == true ? "true" : "false");
					}
					else if (o is double)
					{
						data.Append("d:");
						// Doubles are rounded to three decimals here, and double.MaxValue and
						// double.MinValue become the "max" and "min" sentinels.
						data.Append(DoubleToString((double)o));
					}
					else if (o is string)
					{
						data.Append("s:");
						data.Append((string)o);
					}
					else
					{
						// Any other element, such as an int, is written as a double when its text
						// is a number, else as a string, so the reader finds a type in every segment.
						string text = Convert.ToString(o, CultureInfo.InvariantCulture);
						double number;
						if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) data.Append("d:").Append(DoubleToString(number));
						else data.Append("s:").Append(text);
					}
				}
				writer.WriteAttributeString(att, data.ToString());
			}
		}
		
		/// <summary>
		/// def is returned when the attribute is absent, and also when ArrayRead meets an unknown
		/// tag and returns null.
		/// </summary>
		public static object[] ArrayReadOrDefault(string att, XmlReader reader, object[] def)
		{
			object[] value = null;
			if (reader[att] != null)
			{
				value = ArrayRead(att, reader);
			}
			return value==null? def : value;
		}
		
		public static object[] ArrayRead(string att, XmlReader reader)
		{
			object[] value = null;
			if (reader[att] != null)
			{
				// Each element is restored by its tag: b to bool, d to double, s to string.
				var strings = reader[att].Split(';');
				value = new object[strings.Length];
				for (int i = 0; i < strings.Length; i++)
				{
					var ds = strings[i].Split(':');
					// An unrecognised tag aborts the whole read with null and discards the
					// elements already parsed.
					if (ds[0] == "b")
					{
						// Only the exact text "true" gives true. Any other text, including "True",
						// gives false.
						value[i] = ds[1]=="true";
					}
					else if (ds[0] == "d")
					{
						double number = 0;
						// The success flag is ignored, so an unparseable number reads as 0.
						StringToDouble(ds[1], out number);
						value[i] = number;
					}
					else if (ds[0] == "s")
					{
						value[i] = ds[1];
					}
					else return null;
				}
			}
			return value;
		}
		
		
		/// <summary>
		/// Null writes nothing. int.MaxValue is written as the sentinel "max", and any other value
		/// as plain decimal text.
		/// </summary>
		public static void IntWrite(string att, int? value, XmlWriter writer)
		{
			if (value == null) return;
			if (value == int.MaxValue)
			{
				writer.WriteAttributeString(att, "max");
				return;
			}
			writer.WriteAttributeString(att, value.ToString());
		}
		
		/// <summary>
		/// def is returned only when the attribute is absent. IntRead reports success even for
		/// unparseable text, so "abc" gives 0 here, not def.
		/// </summary>
		public static int IntReadOrDefault(string att, XmlReader reader, int def = 0)
		{
			int value;
			if (IntRead(att, reader, out value)) return value;
			return def;
		}
		
		public static bool IntRead(string att, XmlReader reader, out int value)
		{
			value = 0;
			if (reader[att] == null) return false;
			// "max" maps back to int.MaxValue, reversing IntWrite.
			if (reader[att] == "max") value = int.MaxValue;
			else
			if (!int.TryParse(reader[att], out value)) value = 0;
			// Returns true whenever the attribute exists, even when parsing failed and value was
			// reset to 0.
			return true;
		}
		
		/// <summary>
		/// Returns null only for an absent attribute. Unparseable text gives 0.
		/// </summary>
		public static int? IntReadNullable(string att, XmlReader reader)
		{
			int value;
			if (IntRead(att, reader, out value)) return value;
			return null;
		}
		
		
		/// <summary>
		/// Utilizar 3 casas decimais
		/// </summary>
		public static void DoubleWrite(string att, double value, XmlWriter writer)
		{
			// Passes through DoubleToString, so the extreme values are stored as "max" and "min".
			writer.WriteAttributeString(att, DoubleToString(value));
		}
		
		/// <summary>
		/// Unlike IntReadOrDefault, unparseable text also gives def, because DoubleRead returns
		/// false when parsing fails.
		/// </summary>
		public static double DoubleReadOrDefault(string att, XmlReader reader, double def = 0)
		{
			double value;
			if (DoubleRead(att, reader, out value)) return value;
			return def;
		}
		
		/// <summary>
		/// Returns false for an absent attribute and for bad text. "max" and "min" return true with
		/// the extreme values.
		/// </summary>
		public static bool DoubleRead(string att, XmlReader reader, out double value)
		{
			return StringToDouble(reader[att], out value);
		}
		
		public static double? DoubleReadNullable(string att, XmlReader reader)
		{
			double value;
			if (DoubleRead(att, reader, out value)) return value;
			return null;
		}
		
		/// <summary>
		/// Uses a fixed three-decimal format, e.g. 2.71828 becomes "2.718" and 5 becomes "5.000",
		/// so extra precision is lost on a round trip.
		/// </summary>
		private static string DoubleToString(double value)
		{
			// The extremes are checked before formatting, so they are stored as short sentinels
			// that StringToDouble maps back exactly.
			if (value == double.MaxValue) return "max";
			if (value == double.MinValue) return "min";
			return string.Format(CultureInfo.InvariantCulture, "{0:0.000}", value);
		}
		
		/// <summary>
		/// Reverses DoubleToString. Null gives false, "max" and "min" give the extremes with true,
		/// and other text is parsed with invariant culture and returns the parse result.
		/// </summary>
		private static bool StringToDouble(string str, out double d)
		{
			d = 0;
			if (str == null) return false;
			if (str == "max") d = double.MaxValue;
			else if (str == "min") d = double.MinValue;
			else
			{
				return double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
			}
			return true;
		}
		
		
		/// <summary>
		/// Guarda o booleano em string
		/// </summary>
		public static void BoolWrite(string att, bool? value, XmlWriter writer)
		{
			// A null value writes no attribute, so BoolReadOrDefault then returns its default.
			if (value == null) return;
			writer.WriteAttributeString(att, string.Format(CultureInfo.InvariantCulture, "{0:0.00}", value));
		}
		
		/// <summary>
		/// def is returned only when the attribute is absent.
		/// </summary>
		public static bool BoolReadOrDefault(string att, XmlReader reader, bool def = false)
		{
			bool value;
			if (BoolRead(att, reader, out value)) return value;
			return def;
		}
		
		/// <summary>
		/// Returns false only when the attribute is absent. Otherwise bool.Parse accepts "true" or
		/// "false" in any letter case and throws on any other text.
		/// </summary>
		public static bool BoolRead(string att, XmlReader reader, out bool value)
		{
			value = false;
			if (reader[att] == null) return false;
			value = bool.Parse(reader[att]);
			return true;
		}
		
		public static bool? BoolReadNullable(string att, XmlReader reader)
		{
			bool value;
			if (BoolRead(att, reader, out value)) return value;
			return null;
		}
		
		
		/// <summary>
		/// The value is written verbatim, and XmlWriter escapes any characters an attribute cannot
		/// hold.
		/// </summary>
		public static void StringWrite(string att, string value, XmlWriter writer)
		{
			writer.WriteAttributeString(att, value);
		}
		
		public static string StringReadOrDefault(string att, XmlReader reader, string def = null)
		{
			string value;
			if (StringRead(att, reader, out value)) return value;
			return def;
		}
		
		/// <summary>
		/// An existing attribute returns true with its raw text, whatever that text contains.
		/// </summary>
		public static bool StringRead(string att, XmlReader reader, out string value)
		{
			value = null;
			if (reader[att] == null) return false;
			value = reader[att];
			return true;
		}
		
		/// <summary>
		/// Método auxiliar para evitar na propriedade Config um tipo desconhecido para
		/// serializar e desserializar
		/// </summary>
		/// <param name="typeface"></param>
		/// <param name="font"></param>
		/// <param name="fTypeface"></param>
		public static void TypefaceToFamily(Typeface typeface, out FontFamily font, out FamilyTypeface fTypeface)
		{
			// A null typeface gives null for both outputs.
			if (typeface == null)
			{
				font = null;
				fTypeface = null;
				return;
			}
			else
			{
				font = typeface.FontFamily;
				// Only style, weight and stretch are copied. FamilyTypeface carries them next to
				// the family.
				fTypeface = new FamilyTypeface() { Style = typeface.Style, Weight = typeface.Weight, Stretch = typeface.Stretch };
			}

		}

		public static Typeface FamilyToTypeface(FontFamily font, FamilyTypeface fTypeface)
		{
			// Without style data the typeface is built from the family name alone, so style,
			// weight and stretch take Typeface's defaults.
			if (fTypeface == null) return new Typeface(font.Source);
			return new Typeface(font, fTypeface.Style, fTypeface.Weight, fTypeface.Stretch);
		}
		
		public static void FontWrite(string att, Typeface typeface, XmlWriter writer)
		{
			// Each part is turned into text by its WPF type converter, and FontRead uses the
			// matching converters in the same order.
			var familyConverter = new FontFamilyConverter();
			string family = familyConverter.ConvertToString(typeface.FontFamily);

			var styleConverter = new FontStyleConverter();
			string style = styleConverter.ConvertToString(typeface.Style);

			var weightConverter = new FontWeightConverter();
			string weight = weightConverter.ConvertToString(typeface.Weight);

			var stretchConverter = new FontStretchConverter();
			string stretch = stretchConverter.ConvertToString(typeface.Stretch);


			// Stored as "family;style;weight;stretch", e.g. "Arial;Italic;Bold;Normal".
			writer.WriteAttributeString(
				att,
				string.Format(
					CultureInfo.InvariantCulture,
					"{0};{1};{2};{3}",
					family, style, weight, stretch
				)
			);
		}

		public static Typeface FontReadOrDefault(string att, XmlReader reader, Typeface def = null)
		{
			Typeface value;
			if (FontRead(att, reader, out value)) return value;
			return def;
		}

		public static bool FontRead(string att, XmlReader reader, out Typeface typeface)
		{
			typeface = null;
			if (reader[att] != null)
			{
				var strings = reader[att].Split(';');
				// Exactly four parts are required. Any other count leaves typeface null and
				// returns false, so FontReadOrDefault falls back to def.
				if (strings.Length == 4)
				{
					var familyConverter = new FontFamilyConverter();
					FontFamily family = (FontFamily)familyConverter.ConvertFromString(strings[0]);

					var styleConverter = new FontStyleConverter();
					FontStyle style = (FontStyle)styleConverter.ConvertFromString(strings[1]);

					var weightConverter = new FontWeightConverter();
					FontWeight weight = (FontWeight)weightConverter.ConvertFromString(strings[2]);

					var stretchConverter = new FontStretchConverter();
					FontStretch stretch = (FontStretch)stretchConverter.ConvertFromString(strings[3]);

					typeface = new Typeface(family, style, weight, stretch);
					return true;
				}
			}
			// Reached when the attribute is absent or has the wrong number of parts.
			return false;
		}
		
		
		
		
	}
}
