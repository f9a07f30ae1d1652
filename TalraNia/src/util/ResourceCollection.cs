/*
 * Keeps a numbered library of media resources, each copied or converted into a working folder, and
 * decides how each is loaded and when its files are deleted. Create copies a source into the
 * folder under the next free id and registers it through Add, which raises AddResource. A usage
 * flag set by WriteAttributeId or SetUsed and cleared by ResourcesAllUnused decides what WriteXml
 * and GetJson write out and what Clean removes from the library and the disk. ManageMem sorts
 * resources by viewer probability, disposing some and loading the rest, and ManageMemAsync runs
 * that pass on a background STA thread. The library dictionary is shared with that thread under a
 * lock.
 */
namespace TalraNia.util {
    using TalraNia.Multitouch.WPF;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.XPath;
    using System.Xml.Xsl;

    public class ResourceCollection {
        public enum FILE_MEDIA_TYPE
        {
            UNKNOW=0,
            IMAGE=1,
            VIDEO=2,
            MODEL3D=3,
            SWF=4,
            WEB=5,
            DIRECTORY=6,
            XAML=7
        }

		public enum FILE_TYPE
		{
			DEFAULT,
			IGNORE_EXTEND
		}

        static string[] EXT_IMAGES = new string[] { ".jpg", ".png", ".tif", ".tiff" };
        static string[] EXT_VIDEO = new string[] { ".avi", ".mov", ".mp4", ".wmv" };
        static string[] EXT_VECTOR = new string[] { ".xaml", ".svg" };
        static string[] EXT_MODEL3D = new string[] { ".3ds", ".obj", ".objz", ".lwo", ".stl", ".off" };

        /// <summary>
        /// Checks extensions first and the file system second, so a folder named "x.png" is
        /// reported as IMAGE. For example "Photo.JPG" lowers to ".jpg" and gives IMAGE. A path with
        /// no known extension gives DIRECTORY if it exists as a folder, otherwise WEB if it parses
        /// as a relative or absolute URI, otherwise UNKNOW.
        /// </summary>
        public static ResourceCollection.FILE_MEDIA_TYPE GetFileMediaType(String path) {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if(EXT_IMAGES.FirstOrDefault(s => s == ext) != null)
                return FILE_MEDIA_TYPE.IMAGE;
            if(EXT_VIDEO.FirstOrDefault(s => s == ext) != null)
                return FILE_MEDIA_TYPE.VIDEO;
            if(EXT_MODEL3D.FirstOrDefault(s => s == ext) != null)
                return FILE_MEDIA_TYPE.MODEL3D;
            if(ext == ".swf")
                return FILE_MEDIA_TYPE.SWF;
            if(EXT_VECTOR.FirstOrDefault(s => s == ext) != null)
                return FILE_MEDIA_TYPE.XAML;
            if(Directory.Exists(path))
                return FILE_MEDIA_TYPE.DIRECTORY;
            if(Uri.IsWellFormedUriString(path, UriKind.RelativeOrAbsolute))
                return FILE_MEDIA_TYPE.WEB;
            return FILE_MEDIA_TYPE.UNKNOW;
        }

        Action<Resource> OnRemoveResource;
        public event Action<Resource> RemoveResource {
            add { OnRemoveResource += value; }
            remove { OnRemoveResource -= value; }
        }

        Action<Resource> OnAddResource;
        public event Action<Resource> AddResource {
            add { OnAddResource += value; }
            remove { OnAddResource -= value; }
        }

        /// <summary>
        /// Root of the working copies; each resource's working file or folder is named after its id
        /// below this directory.
        /// </summary>
        public Uri ResourcesDir;
        Dictionary<int, Resource> Library;
        /// <summary>
        /// Id that the next Create uses for its working path and its Resource; Add moves it past
        /// the highest id in the library.
        /// </summary>
        int NextId;
        /// <summary>
        /// Gates both memory passes: a pass returns at once while it is false and sets it to false
        /// when it finishes.
        /// </summary>
        public bool InvalidateFreeMem = true;

        public ResourceCollection(string path) {
            this.ResourcesDir = new Uri(path);
            // Creates the working directory if it is missing, so later copies have a target.
            new DirectoryInfo(path).Create();
            this.Library = new Dictionary<int, Resource>();
            this.NextId = 0;
        }

        Action ManageMemLoadingErrorHandler;
        public event Action OnManageMemLoadingError {
            add { ManageMemLoadingErrorHandler += value; }
            remove { ManageMemLoadingErrorHandler -= value; }
        }

        public void ManageMemAsync(double limitProbability, double limitOptScale) {
            if(!InvalidateFreeMem) return;

            // Only one memory pass runs at a time. A pass still in progress is aborted before the
            // new one starts, and a pass that ends clears the reference only while it is its own.
            if(ThrFreeMem != null) {
                ThrFreeMem.Abort();
                ThrFreeMem = null;
            }

            ThrFreeMem = new Thread(() => {
                this.ManageMem(limitProbability, limitOptScale);
                Interlocked.CompareExchange(ref ThrFreeMem, null, Thread.CurrentThread);
            });
            ThrFreeMem.SetApartmentState(ApartmentState.STA);
            ThrFreeMem.Start();
        }

        Thread ThrFreeMem;
        /// <summary>
        /// Only resources whose OptimizationType is neither NONE nor NO_CACHE take part. After
        /// UpdateViewersData, a resource whose MinProbabilityViewers is at most limitProbability is
        /// kept and loaded, and any other is disposed. With a limit of 0.5, a resource at 0.3 is
        /// loaded and one at 0.7 is disposed.
        /// </summary>
        public void ManageMem(double limitProbability, double limitOptScale) {
            if(!InvalidateFreeMem) return;

            List<Resource> goodResources = new List<Resource>();
            List<Resource> badResources = new List<Resource>();
            // The pass may run on its own thread: it walks a copy, taken under the lock that
            // Add, Remove and Clean hold while they change the library.
            Resource[] library;
            lock(Library) library = this.Library.Values.ToArray();
            foreach(Resource res in library) {
                if(res.OptimizationType != Resource.OPTIMIZ_TYPE.NONE &&
                    res.OptimizationType != Resource.OPTIMIZ_TYPE.NO_CACHE) {
                    res.UpdateViewersData(limitProbability);
                    if(res.MinProbabilityViewers <= limitProbability) {
                        goodResources.Add(res);
                    } else {
                        badResources.Add(res);
                    }
                }
            }
            badResources.ForEach(r => r.Dispose());
            // Kept resources load in ascending probability, so the ones with the lowest
            // MinProbabilityViewers get memory before any OutOfMemoryException hits the later
            // ones.
            var calcResources = goodResources.OrderBy(r => r.MinProbabilityViewers).ToArray();
            foreach(Resource res in calcResources) {
                res.OptimizationType = res.MinProbabilityViewers > limitOptScale ?
                    Resource.OPTIMIZ_TYPE.PROBABILITY : Resource.OPTIMIZ_TYPE.RESOLUTION;
                res.OptimizationType = Resource.OPTIMIZ_TYPE.PROBABILITY_AND_RESOLUTION;
                try {
                    res.LoadSource();
                } catch(OutOfMemoryException) {
                    // A resource that runs out of memory while loading is disposed and the
                    // handlers are told, and the loop goes on with the next resource.
                    this.ManageMemLoadingError(res);
                }
            }
            GC.Collect();
            InvalidateFreeMem = false;
        }

        /// <summary>
        /// Disposes the failed resource first, then raises OnManageMemLoadingError with no
        /// argument, so handlers do not learn which resource failed.
        /// </summary>
        internal void ManageMemLoadingError(Resource res) {
            res.Dispose();
            if(ManageMemLoadingErrorHandler != null)
                ManageMemLoadingErrorHandler();
        }

        public Resource Get(int id) {
            Resource res = null;
            Library.TryGetValue(id, out res);
            return res;
        }

        /// <summary>
        /// Returns the first resource whose original or working URI equals the path, or whose
        /// working file sits directly in the folder the path names. Folder-based resources, such as
        /// a copied model in ResourcesDir/5, therefore also match the folder itself, and Clean
        /// relies on this to keep such folders.
        /// </summary>
        public Resource Get(Uri path) {
            foreach(Resource r in Library.Values) {
                if(r.SourceOriginal == path || r.SourceWork == path) return r;

                string dir = Path.GetDirectoryName(r.SourceWork.LocalPath);
                if(dir.Equals(path.LocalPath, StringComparison.InvariantCulture)) return r;
            }
            return null;
        }

        /// <summary>
        /// The working copy is chosen by kind. A folder is copied whole to ResourcesDir/NextId,
        /// replacing any older folder there. A .3ds or .obj under DEFAULT gets its own folder
        /// holding the model and the texture files the model lists. An .svg is turned into
        /// NextId.xaml. Any other file is copied as NextId plus its extension, so with NextId 5
        /// "pic.PNG" becomes "5.PNG". Returns null when the source file or folder does not exist.
        /// </summary>
        public Resource Create(Uri uriOrigin, FILE_TYPE fileType = FILE_TYPE.DEFAULT) {
            String sourcePath = uriOrigin.LocalPath;
            System.IO.FileAttributes attr = File.GetAttributes(sourcePath);

            //detect whether its a directory or file
            Uri uriWork = null;
            if((attr & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory) {
                //--> (Directory)
                DirectoryInfo infoDir = new DirectoryInfo(sourcePath);
                if(!infoDir.Exists)
                    return null;

                DirectoryInfo infoDirWork = new DirectoryInfo(Path.Combine(ResourcesDir.LocalPath, NextId.ToString()));
                if(infoDirWork.Exists)
                    infoDirWork.Delete(true);
                IIUtil.CopyDir(infoDir, infoDirWork);

                uriWork = new Uri(infoDirWork.FullName);
            } else {
                //--> (File)
                FileInfo info = new FileInfo(sourcePath);
                if(!info.Exists)
                    return null;

				string fileExtension = info.Extension.ToLowerInvariant();
				if(fileType == FILE_TYPE.DEFAULT
						&& (fileExtension == ".3ds" || fileExtension == ".obj"))
				{
					String destPath = Path.Combine(ResourcesDir.LocalPath, NextId.ToString());
					DirectoryInfo destInfo = new DirectoryInfo(destPath);
					if(destInfo.Exists)
						destInfo.Delete(true);
					destInfo.Create();

					// The model is loaded only to list its texture files; the folder receives the
					// model file itself plus each listed texture that exists.
					System.Windows.Media.Media3D.Model3DGroup model3DGroup = HelixToolkit.Wpf.ModelImporter.Load(sourcePath);
					string[] resList = ExtractTextFrom3DModel.ExtractTexture(model3DGroup);

					string destFile = Path.Combine(destPath, info.Name);
					info.CopyTo(destFile);
					uriWork = new Uri(destFile);

					foreach(string str in resList)
					{
						FileInfo resInfo = new FileInfo(str);
						if(resInfo.Exists)
							File.Copy(str, Path.Combine(destPath, resInfo.Name));
					}
				}
				else if(fileExtension == ".svg")
				{
					uriWork = new Uri(ResourcesDir, String.Format("{0}.xaml", NextId.ToString()));
					XslTransform svg2xaml = new XslTransform();
					svg2xaml.Load("./SVG_XAML/svg2xaml.xsl");
					// DTDs in the SVG are parsed, but with no resolver external entities and DTDs
					// are not fetched, and expansion is limited to 10,000,000 characters.
					XmlReaderSettings svgSettings = new XmlReaderSettings();
					svgSettings.DtdProcessing = DtdProcessing.Parse;
					svgSettings.XmlResolver = null;
					svgSettings.MaxCharactersFromEntities = 10000000;
					using(XmlReader svgReader = XmlReader.Create(info.FullName, svgSettings))
					using(FileStream xamlStream = new FileStream(uriWork.LocalPath, FileMode.Create))
					{
						svg2xaml.Transform(new XPathDocument(svgReader), null, xamlStream, null);
					}
				}
				else
				{
					uriWork = new Uri(ResourcesDir,
						String.Format("{0}{1}", NextId.ToString(), info.Extension));
					info.CopyTo(uriWork.LocalPath, true);
				}
            }

            Resource newResource = new Resource(NextId, uriOrigin, uriWork);
            Add(newResource);
            return newResource;
        }
        /// <summary>
        /// An id already in the library is ignored, with no event raised. Otherwise NextId becomes
        /// the highest id plus one: with ids 0, 3 and 7 it becomes 8, even if the new one was 3.
        /// </summary>
        public void Add(Resource resource) {
            if(!Library.ContainsKey(resource.Id)) {
                lock(Library) Library.Add(resource.Id, resource);
                resource.Parent = this;
                NextId = Library.Values.Max(x => x.Id) + 1;
                if(OnAddResource != null)
                    OnAddResource(resource);
            }
        }
        /// <summary>
        /// First step of a usage sweep: after this, only resources marked again by WriteAttributeId
        /// or SetUsed survive WriteXml, GetJson and Clean.
        /// </summary>
        public void ResourcesAllUnused() {
            foreach(Resource r in Library.Values)
                r.IsUsed = false;
        }
        /// <summary>
        /// On success it detaches the resource, deletes its working file, clears SourceWork and
        /// raises RemoveResource with it. It returns null and changes nothing when the id is not in
        /// the library.
        /// </summary>
        public Resource Remove(Resource resource) {
            bool removed;
            lock(Library) removed = Library.Remove(resource.Id);
            if(removed) {
                resource.Parent = null;

                //Delete Files
                new FileInfo(resource.SourceWork.LocalPath).Delete();
                resource.SourceWork = null;
                if(this.OnRemoveResource != null)
                    this.OnRemoveResource(resource);
                return resource;
            }
            return null;
        }
        /// <summary>
        /// Runs in two steps. Every unused resource is dropped from the library and RemoveResource
        /// is raised for it. Then every entry in the working directory that Get no longer matches
        /// to a resource is deleted, which takes in the files of the resources just dropped.
        /// </summary>
        public void Clean() {
            KeyValuePair<int, Resource>[] unusedRes = Library.Where(
                kpv => kpv.Value.IsUsed == false).ToArray();
            foreach(var unused in unusedRes) {
                lock(Library) Library.Remove(unused.Key);
                if(OnRemoveResource != null)
                    OnRemoveResource(unused.Value);
            }

            //Clean files

            DirectoryInfo infoDir = new DirectoryInfo(ResourcesDir.LocalPath);
            IEnumerable<FileSystemInfo> lInfoFiles = infoDir.EnumerateFileSystemInfos();
            foreach(FileSystemInfo info in lInfoFiles) {
                Resource r = Get(new Uri(info.FullName));
                if(r == null) {
                    if((info.Attributes & FileAttributes.Directory) == FileAttributes.Directory) {
                        DirectoryInfo infoDir2 = info as DirectoryInfo;
                        if(infoDir2 != null)
                            infoDir2.Delete(true);
                    } else {
                        FileInfo infoDir3 = info as FileInfo;
                        if(infoDir3 != null) {
                            if(infoDir3.Directory.Parent.Parent == infoDir.Parent) {
                                infoDir3.Directory.Delete(true);
                            } else {
                                info.Delete();
                            }
                        }
                    }
                }
            }
        }

        #region XML
        /// <summary>
        /// Writes only resources flagged IsUsed, so references written with WriteAttributeId or
        /// marked with SetUsed must come before this call.
        /// </summary>
        public void WriteXml(XmlWriter writer) {
            writer.WriteStartElement("RESOURCES");

            foreach(Resource res in Library.Values) {
                if(res.IsUsed)
                    res.WriteXml(writer);
            }

            writer.WriteEndElement();
        }
        /// <summary>
        /// Reads each child element of a non-empty RESOURCES element through
        /// Resource.ReadXmlAndAdd, which is given this collection; reading stops at the first node
        /// after the children that is not an element.
        /// </summary>
        public void ReadXml(XmlReader reader) {
            if(reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "RESOURCES"
                && !reader.IsEmptyElement)
                while(reader.Read() && reader.MoveToContent() == XmlNodeType.Element) {
                    Resource.ReadXmlAndAdd(reader, this);
                }
        }
        /// <summary>
        /// Writes the id of the resource under the given attribute name and flags the resource
        /// used, so it is kept by WriteXml and Clean. Null writes nothing.
        /// </summary>
        public void WriteAttributeId(Resource resource, String nameAttribute, XmlWriter writer) {
            if(resource != null) {
                writer.WriteAttributeString(nameAttribute, resource.Id.ToString());
                resource.IsUsed = true;
            }
        }
        /// <summary>
        /// Gives null when the attribute is missing, when it holds -1, when the text is not an
        /// integer, and when no resource has that id.
        /// </summary>
        public Resource ReadAttributeId(String nameAttribute, XmlReader reader) {
            try {
                int id = reader[nameAttribute] == null ? -1 : Int32.Parse(reader[nameAttribute]);
                if(id == -1)
                    return null;
                return Get(id);
            } catch(Exception) {
                return null;
            }
        }
        public int SetUsed(Resource resource) {
            resource.IsUsed = true;
            return resource.Id;
        }
        #endregion

        #region JSON
        /// <summary>
        /// Like WriteXml, includes only resources flagged IsUsed.
        /// </summary>
        public object GetJson() {
            return new { resources = Library.Values.Where(r=>r.IsUsed).Select(r=>r.GetJson()) };
        }

        /// <summary>
        /// Expects a dictionary whose "resources" entry is an array; each element is handed to
        /// Resource.CreateAndAddFromJson with this collection.
        /// </summary>
        public void SetJson(object j) {
            IDictionary<string, object> dic = j as IDictionary<string, object>;
            if(dic.ContainsKey("resources") ) {
                object[] resj = dic["resources"] as object[];
                foreach(var rj in resj)
                    Resource.CreateAndAddFromJson(rj, this);
            }
        }
        #endregion




    }
}
