/*
 * Tests ResourceCollection, which keeps the project's media as working copies in a _resources
 * folder and decides each file's media kind, plus two small math helpers from util. Each test gets
 * its own random temp folder, which xUnit's per-test instance and Dispose create and remove. The
 * resource tests load the collection from RESOURCES XML, then check which working files it copies
 * back, writes out or deletes.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using TalraNia.util;
using Xunit;
using MT = TalraNia.util.ResourceCollection.FILE_MEDIA_TYPE;

namespace TalraNia.Tests
{
	/// <summary>
	/// The project's resources: the kind of a media file, and the working copies in its
	/// _resources folder as the project is opened, saved and cleaned. (Creating a resource and
	/// the media classes touch PresentationCore, so they cannot load under Mono.)
	/// </summary>
	public class ResourceCollectionTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so each test works in a fresh folder that
		/// Dispose deletes.
		/// </summary>
		readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		/// <summary>
		/// The collection is given the _resources path with a trailing separator.
		/// </summary>
		string Res { get { return Path.Combine(Dir, "_resources") + Path.DirectorySeparatorChar; } }

		public void Dispose()
		{
			Directory.Delete(Dir, true);
		}

		[Fact]
		public void FileKindComesFromTheExtensionThenFolderThenWebAddress()
		{
			// The extension is matched without regard to case, and an SVG counts as XAML.
			Assert.Equal(MT.IMAGE, ResourceCollection.GetFileMediaType("a/b.JPG"));
			Assert.Equal(MT.VIDEO, ResourceCollection.GetFileMediaType("b.wmv"));
			Assert.Equal(MT.MODEL3D, ResourceCollection.GetFileMediaType("b.obj"));
			Assert.Equal(MT.SWF, ResourceCollection.GetFileMediaType("b.swf"));
			Assert.Equal(MT.XAML, ResourceCollection.GetFileMediaType("b.svg"));
			// An existing folder with no extension is a directory, and an http address with no
			// known extension is web content.
			Assert.Equal(MT.DIRECTORY, ResourceCollection.GetFileMediaType(Dir));
			Assert.Equal(MT.WEB, ResourceCollection.GetFileMediaType("http://example.org/page"));
		}

		ResourceCollection Read(string xml)
		{
			var rc = new ResourceCollection(Res);
			using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
				rc.ReadXml(reader);
			return rc;
		}

		[Fact]
		public void OpeningCopiesAMissingWorkingFileBackFromItsOriginal()
		{
			string orig = Path.Combine(Dir, "photo.png");
			File.WriteAllText(orig, "png");
			// path_orig is relative to the _resources folder, so "../photo.png" names the file
			// written just above; resource 5 has neither an original nor a working copy.
			var rc = Read("<RESOURCES><RESOURCE id=\"3\" path_orig=\"../photo.png\" path_work=\"3.png\"/>"
				+ "<RESOURCE id=\"5\" path_orig=\"../gone.png\" path_work=\"5.png\"/></RESOURCES>");

			// Getting resource 3 copies its original into the missing working file 3.png.
			Resource r = rc.Get(3);
			Assert.Equal("png", File.ReadAllText(Path.Combine(Res, "3.png")));
			// Looking up by the original's absolute URI finds the same Resource object.
			Assert.Same(r, rc.Get(new Uri(orig)));
			Assert.Null(rc.Get(5));
		}

		[Fact]
		public void SavingWritesTheUsedResourcesAndCleanDeletesTheRest()
		{
			Directory.CreateDirectory(Path.Combine(Res, "1"));
			File.WriteAllText(Path.Combine(Res, "1", "f0.png"), "frame");
			File.WriteAllText(Path.Combine(Res, "0.png"), "png");
			File.WriteAllText(Path.Combine(Res, "7.png"), "stray");
			var rc = Read("<RESOURCES><RESOURCE id=\"0\" path_work=\"0.png\"/><RESOURCE id=\"1\" path_work=\"1\"/></RESOURCES>");

			// Every resource is marked unused, then only those written as attribute ids count as
			// used again.
			rc.ResourcesAllUnused();
			var xml = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				writer.WriteStartElement("PROJECT");
				writer.WriteStartElement("CELL");
				rc.WriteAttributeId(rc.Get(0), "res", writer);
				writer.WriteEndElement();
				rc.WriteXml(writer);
				writer.WriteEndElement();
			}
			// The same export as JSON, of a resource read without an original path.
			Assert.Equal("{ id = 0, path_orig = , path_work = 0.png }", rc.Get(0).GetJson().ToString());
			// Clean deletes the stray 7.png and the unused frame folder 1 and drops resource 1
			// from the collection, while 0.png stays.
			rc.Clean();

			// Only resource 0 is written to RESOURCES, since the cell refers to nothing else.
			Assert.Equal("<PROJECT><CELL res=\"0\" /><RESOURCES><RESOURCE id=\"0\" path_work=\"0.png\" /></RESOURCES></PROJECT>", xml.ToString());
			Assert.True(File.Exists(Path.Combine(Res, "0.png")));
			Assert.False(File.Exists(Path.Combine(Res, "7.png")));
			Assert.False(Directory.Exists(Path.Combine(Res, "1")));
			Assert.Null(rc.Get(1));
		}
	}

	/// <summary>
	/// The small math helpers of util: a line's direction and a range's distance.
	/// </summary>
	public class UtilMathTests
	{
		[Fact]
		public void FromPointMovesAlongTheLinesDirection()
		{
			var line = new FuncLine2D();
			line.Define(new System.Windows.Vector(3, 4));
			// The direction (3,4) has length 5, so moving 5 from (1,1) adds exactly (3,4), giving
			// (4,5); the nine-digit precision allows for rounding.
			var p = line.FromPoint(new System.Windows.Point(1, 1), 5);
			Assert.Equal(4, p.X, 9);
			Assert.Equal(5, p.Y, 9);
		}

		[Fact]
		public void DistFarAboveAMaxOnlyRangeStaysPositive()
		{
			// A range with no lower bound and an upper bound of 10 must give int.MaxValue for 40,
			// not a negative number.
			Assert.Equal(int.MaxValue, new IntegerRange(null, 10).dist(40));
		}
	}
}
