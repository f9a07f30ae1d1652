/*
 * Holds one media file (an image, a directory of images, a 3D model, a video or XAML) and loads it
 * into ResourceData when asked. UpdateViewersData turns the attached viewers' render sizes into
 * DesideredSize, and LoadSource or LoadSourceAsync pass the work to LoadSourceCore, which branches
 * on the media type. Images are decoded at the desired size and resized later only when the
 * desired size moves far enough from CurrentSize. After new data arrives, viewers are told through
 * LoadResourceMem. ThreadLoadSync makes a synchronous load wait for a background load that is
 * still running. XML and JSON persistence store paths relative to the collection's ResourcesDir
 * and copy the original file to the work path when the work copy is missing.
 */
#region USING_DIRECTIVES

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using HelixToolkit.Wpf;
using System.Windows.Controls.Primitives;
using TalraNia.Multitouch.WPF;

#endregion USING_DIRECTIVES

namespace TalraNia.util
{
    /// <summary>
    /// Resource for the library of resources. As a Image, Bitmap Image, 2d Sprites, etc...
    /// </summary>
    public class Resource : IDisposable
    {

        /// <summary>
        /// Resources are IDisposable so Dispose this is a good thing!!!. Also, leave a NULL reference. 
        /// </summary>
        /// <param name="res">Resource to dispose and set to null</param>
        static public void Dispose(ref Resource res)
        {
            // Disposes the resource when it is not null, then clears the caller's variable.
            if (res != null)
                res.Dispose();

            res = null;
        }

        /// <summary>
        /// Utility to Dispose the resource
        /// </summary>
        /// <param name="res">Resource to dispose!!!</param>
        static public void Dispose(Resource res)
        {
            // Same as the ref overload, but the caller's variable keeps its value.
            if (res != null)
                res.Dispose();
        }

        /// <summary>
        /// True if the resource is used
        /// </summary>
        public bool IsUsed;

        /// <summary>
        /// Get the minimum data from an image file, for RenderOptions.BitmapScalingMode = NearestNeighbor; in WPF
        /// </summary>
        /// <param name="path">Source of image file</param>
        /// <returns>Size with Width and Height from Image File</returns>
        static public Size GetBitmapDimension(string path)
        {
            //get stream
            System.IO.Stream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read); //brand new
            // create the decoder object
            BitmapDecoder decoder = BitmapDecoder.Create(
                stream,
                BitmapCreateOptions.DelayCreation,
                BitmapCacheOption.None);

            // no frames no pictures
            if (decoder.Frames.Count == 0)
                return Size.Empty;

            //calculate dpi
            double pixelWidth = decoder.Frames[0].Width / 96 * decoder.Frames[0].DpiX;  //width pixel
            // Frame Width and Height are in 1/96-inch units, so dividing by 96 and multiplying by
            // the DPI gives pixels. For example, a 300-pixel-wide image at 72 DPI reports Width
            // 400, and 400 / 96 * 72 = 300.
            double pixelHeight = decoder.Frames[0].Height / 96 * decoder.Frames[0].DpiY; //height pixel
            //close stream
            stream.Close();
            decoder = null;

            //return
            return new Size(pixelWidth, pixelHeight);
        }

        #region PROPERTIES
        
        /// <summary>
        /// Id is -1 when the persisted data had no id.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Source Original
        /// </summary>
        public Uri SourceOriginal { get; private set; }

        /// <summary>
        /// Source Guardado de trabajo en local, resulenta de un proceso de optimizaci?n
        /// </summary>
        public Uri SourceWork { get; set; }

        /// <summary>
        /// ResourceLibrary Parent
        /// </summary>
        public ResourceCollection Parent { get; set; }

        /// <summary>
        /// The Resource Data, loaded from file
        /// </summary>
        public object ResourceData { get; protected set; }

        /// <summary>
        /// The Viewers connected with this resource
        /// </summary>
        public List<IResourceViewer> Viewers { get; protected set; }

        #endregion PROPERTIES

        #region CONSTRUCTORS

        /// <summary>
        /// Chains to the Uri constructor, which sets SourceOriginal and creates the empty viewer
        /// list.
        /// </summary>
        public Resource(int id, Uri path_orig, Uri path_work = null) :
            this(path_orig)
        {
            this.Id = id;
            this.SourceWork = path_work;
        }

        #endregion CONSTRUCTORS
 
        #region FIELDS

        /// <summary>
        /// Source dimensions of image
        /// </summary>
        public Size OriginalSize = Size.Empty;

        /// <summary>
        /// Desidered Size Bitmap image
        /// </summary>
        public Size DesideredSize = Size.Empty;

        /// <summary>
        /// Size Used for image
        /// </summary>
        private Size CurrentSize = Size.Empty;

        /// <summary>
        /// Syncronous Thread Load
        /// </summary>
        private ManualResetEvent ThreadLoadSync = new ManualResetEvent(true);

        /// <summary>
        /// Method to optimize the resource on load
        /// </summary>
        public OPTIMIZ_TYPE OptimizationType = OPTIMIZ_TYPE.PROBABILITY_AND_RESOLUTION;

        /// <summary>
        /// Thread to Load
        /// </summary>
        private Thread ThreadLoad;

        #endregion FIELDS

        #region CONSTRUCTORS

        public Resource(Uri path)
        {
            this.SourceOriginal = path;
            this.Viewers = new List<IResourceViewer>();
        }

        #endregion CONSTRUCTORS

        #region FUNCTIONS

        /// <summary>
        /// Return Min Probability Of Viewers
        /// </summary>
        public double MinProbabilityViewers { get; protected set; }

        /// <summary>
        /// Return Min Size Viewers
        /// </summary>
        public Size MinSizeViewers { get; protected set; }

        /// <summary>
        /// Update Viewers Data
        /// </summary>
        /// <param name="filterProbability">Filter Viewers</param>
        public void UpdateViewersData(double filterProbability = double.MaxValue)
        {
            // minProbability starts at MaxValue and is lowered by every viewer, filtered or not.
            // Only viewers at or below filterProbability add to the size.
            double minProbability = double.MaxValue;
            // Starts at 0 by 0, so with no qualifying viewer the desired size is 0 by 0.
            // Size.IsEmpty does not treat that as empty.
            Size maxSize = new Size(0, 0);

            double showProbability;
            Size showSize;

            foreach (var v in this.Viewers)
            {
                showProbability = v.ProbabilityShow;

                if (minProbability > showProbability) minProbability = showProbability;

                if (showProbability <= filterProbability)
                {
                    showSize = v.RenderSizeResource;

                    if (!showSize.IsEmpty)
                    {
                        // Width and height are maximized separately. With viewers (0.2, 300x100)
                        // and (0.8, 100x400) and a filter of 0.5, the result is a minimum
                        // probability of 0.2 and a desired size of 300x100.
                        if (maxSize.Width < showSize.Width) maxSize.Width = showSize.Width;

                        if (maxSize.Height < showSize.Height) maxSize.Height = showSize.Height;
                    }
                }
            }

            this.MinProbabilityViewers = minProbability;
            this.DesideredSize = maxSize;
        }

        /// <summary>
        /// OnLoadSource Event
        /// </summary>
        public event Action<Resource, bool> OnLoadSource;
        
        /// <summary>
        /// No need to load in memory
        /// </summary>
        public bool IsNoNeedLoad
        {
            get
            {
                // True when data is loaded and a reload would change nothing: either resolution
                // tracking is off, or both axes are within 50 pixels. With CurrentSize 800x600, a
                // desired 830x600 needs no reload, but 860x600 does.
                return this.ResourceData != null &&
                    (
                        this.OptimizationType != OPTIMIZ_TYPE.PROBABILITY_AND_RESOLUTION ||
                        (
                            this.OptimizationType == OPTIMIZ_TYPE.PROBABILITY_AND_RESOLUTION &&
                            Math.Abs(this.DesideredSize.Width - this.CurrentSize.Width) < 50 &&
                            Math.Abs(this.DesideredSize.Height - this.CurrentSize.Height) < 50
                        )
                    );
            }
        }

        /// <summary>
        /// Async Resource Loader
        /// </summary>
        /// <param name="type">Resource Type</param>
        /// <param name="opt">Optimmization Type</param>
        public void LoadSourceAsync(ResourceCollection.FILE_MEDIA_TYPE type, OPTIMIZ_TYPE? opt = null)
        {
            // When nothing needs loading, OnLoadSource is raised right away on the calling thread
            // with no error.
            if(this.IsNoNeedLoad)
            {
                if (this.OnLoadSource != null)
                    this.OnLoadSource(this, false);

                return;
            }

            // A background load still running is aborted before a new one starts.
            if (this.ThreadLoad != null)
            {
                this.ThreadLoad.Abort();
                this.ThreadLoad = null;
            }

            // Closes the gate, so a synchronous LoadSource waits until the worker calls Set.
            this.ThreadLoadSync.Reset();

            // Keeps the caller's dispatcher so the completion event is raised on the calling
            // thread and not on the worker.
            var dis = Dispatcher.CurrentDispatcher;
            this.ThreadLoad = new Thread(() =>
            {
                bool error = false;

                try
                {
                    this.LoadSourceCore(type, opt);
                }
                catch (Exception)
                {
                    // Any exception, including the OutOfMemoryException thrown for tiny images, is
                    // reported as error = true instead of ending the thread.
                    error = true;
                }

                this.ThreadLoadSync.Set();

                this.ThreadLoad = null;

                if (this.OnLoadSource != null)
                    dis.Invoke((Action)(() => this.OnLoadSource(this, error)));

            });
            
            this.ThreadLoad.Start();
        }

        /// <summary>
        /// Load Source
        /// </summary>
        public object LoadSource(ResourceCollection.FILE_MEDIA_TYPE type, OPTIMIZ_TYPE? opt = null, bool forceReload = false)
        {
            // Returns the cached data unless a reload is forced.
            if(this.IsNoNeedLoad && !forceReload)
            {
                return this.ResourceData;
            }

            // Forcing a reload sets the desired size back to the original, so an image is decoded
            // again at full resolution.
            if (forceReload)
                this.DesideredSize = this.OriginalSize;

            // Waits for any background load to finish before loading on this thread.
            this.ThreadLoadSync.WaitOne();

            // Exceptions from LoadSourceCore reach the caller, so OnLoadSource is raised here only
            // on success.
            var r = this.LoadSourceCore(type, opt);

            if (this.OnLoadSource != null)
                this.OnLoadSource(this, false);

            return r;
        }

        /// <summary>
        /// Load Source guessing media Type
        /// </summary>
        public void LoadSource()
        {
            // Loads with the type found from the file, without waiting on the async gate and
            // without raising OnLoadSource.
            this.LoadSourceCore(this.MediaType);
        }

        /// <summary>
        /// Get Resource Media Type
        /// </summary>
        public ResourceCollection.FILE_MEDIA_TYPE MediaType
        {
            get 
            {
                // Without a work path the type cannot be found and UNKNOW is returned.
                if (this.SourceWork == null)
                    return ResourceCollection.FILE_MEDIA_TYPE.UNKNOW;

                // The type is found from the path once and cached. The setter can replace it, and
                // setting it back to UNKNOW makes it be found again.
                if (_MediaType == ResourceCollection.FILE_MEDIA_TYPE.UNKNOW)
                    _MediaType = ResourceCollection.GetFileMediaType(this.SourceWork.LocalPath);

                return _MediaType;
            }
            set { _MediaType = value; }
        }
        private ResourceCollection.FILE_MEDIA_TYPE _MediaType = ResourceCollection.FILE_MEDIA_TYPE.UNKNOW;

        /// <summary>
        /// Loadd and convert if needed
        /// </summary>
        /// <param name="type">MediaType of resource</param>
        /// <param name="opt">Optimization</param>
        private object LoadSourceCore(ResourceCollection.FILE_MEDIA_TYPE type, OPTIMIZ_TYPE? opt = null)
        {
            // An explicit optimization replaces OptimizationType for this load and for later ones.
            if (opt != null)
                this.OptimizationType = (OPTIMIZ_TYPE)opt;

            switch (type)
            {
                case ResourceCollection.FILE_MEDIA_TYPE.IMAGE:

                    this.LoadBitmapSource();

                    break;

                case ResourceCollection.FILE_MEDIA_TYPE.MODEL3D:

                    // A model is imported once and kept while ResourceData is set.
                    if (this.ResourceData == null)
                        this.ResourceData = ModelImporter.Load(this.SourceWork.LocalPath);

                    break;

                case ResourceCollection.FILE_MEDIA_TYPE.VIDEO:

                    // Video is never cached: ResourceData stays null, so IsNoNeedLoad stays false
                    // and every call opens a new MediaPlayer, which is returned instead of
                    // ResourceData.
                    this.OptimizationType = OPTIMIZ_TYPE.NO_CACHE;
                    this.ResourceData = null;

                    MediaPlayer mp = new MediaPlayer();
                    mp.Open(this.SourceWork);

                    return mp;

                case ResourceCollection.FILE_MEDIA_TYPE.DIRECTORY:

                    this.LoadBitmapSequence();

                    break;

                case ResourceCollection.FILE_MEDIA_TYPE.XAML:

                    if (this.ResourceData == null)
                    {
                        
                        using (System.IO.StreamReader mysr = new System.IO.StreamReader(this.SourceWork.LocalPath))
                        {
                            try
                            {
                                // XamlReader runs on the application dispatcher so the parsed
                                // objects belong to the UI thread, even when this method runs on a
                                // worker.
                                Application.Current.Dispatcher.Invoke((Action)(() =>
                                    {
                                        this.ResourceData = System.Windows.Markup.XamlReader.Load(mysr.BaseStream);
                                    }));

                                // Viewers are told about the new visual, and optimization is
                                // turned off so later loads return it as it is.
                                this.NotifyChangeResouceData();

                                this.OptimizationType = OPTIMIZ_TYPE.NONE;
                            }
                            catch (Exception) { }
                        }
                    }

                    break;
            }

            return this.ResourceData;
        }

        /// <summary>
        /// Hace el dispose de todos los recursos pero no del objeto, para que pueda ser recargado
        /// </summary>
        public void Dispose()
        {
            // XAML resources are never released here, so the parsed visual survives Dispose.
            ResourceCollection.FILE_MEDIA_TYPE mediaType = this.MediaType;

            if (mediaType == ResourceCollection.FILE_MEDIA_TYPE.XAML)  return;

            foreach (var v in this.Viewers)
            {
                // Viewers drop their use of the data before it is disposed.
                v.UnloadResourceMem();
            }

            if (this.ResourceData != null && this.ResourceData is IDisposable)
            {
                (this.ResourceData as IDisposable).Dispose();
            }

            // Only the data is released; the paths and sizes stay, so the same object can be
            // loaded again.
            this.ResourceData = null;
            
        }

        /// <summary>
        /// Notificar a todos los visualizadores de que hay un nuevo recurso
        /// </summary>
        private void NotifyChangeResouceData()
        {
            // Nothing is sent when there is no data to show.
            if (this.ResourceData != null)
            {
                foreach (var v in this.Viewers)
                {
                    v.LoadResourceMem();
                }
            }
        }

        /// <summary>
        /// Cargar una secuencia de fotografias
        /// </summary>
        private void LoadBitmapSequence()
        {
            // Sequences use PROBABILITY, so once loaded, IsNoNeedLoad is true whatever the desired
            // size.
            this.OptimizationType = OPTIMIZ_TYPE.PROBABILITY;
        
            if (ResourceData == null)
            {
                DirectoryInfo direc = new DirectoryInfo(this.SourceWork.LocalPath);

                // A missing directory, or one with no .jpg or .png files, leaves ResourceData
                // null.
                if (!direc.Exists) return;

                // Extensions are compared in lower case and frames are ordered by file name, so
                // the file names set the playback order.
                FileInfo[] fileInfos = direc.EnumerateFiles().Where(f =>
                    f.Extension.ToLowerInvariant() == ".jpg" ||
                    f.Extension.ToLowerInvariant() == ".png").OrderBy(f => f.Name).ToArray();

                if (fileInfos.Length == 0) return;

                List<BitmapSource> bitmapsLoaded = new List<BitmapSource>(fileInfos.Length);

                foreach (var fileInfo in fileInfos)
                {
                    if (!fileInfo.Exists)
                        continue;

                    // Passing 0 by 0 decodes every frame at its full size.
                    BitmapImage bitmap = this.loadBitmapImage(new Uri(fileInfo.FullName), 0, 0);
                    bitmapsLoaded.Add(bitmap);
                }

                if (bitmapsLoaded.Count > 0)
                {
                    // Both sizes come from the first frame only; the other frames are assumed to
                    // match it.
                    this.OriginalSize = new Size(bitmapsLoaded[0].PixelWidth, bitmapsLoaded[0].PixelHeight);
                    this.CurrentSize = this.OriginalSize;
                }
                else
                {
                    this.OriginalSize = Size.Empty;
                    this.CurrentSize = Size.Empty;
                }

                ResourceData = bitmapsLoaded.ToArray(); ;
            }
        }

        /// <summary>
        /// Cargar un bitmap
        /// </summary>
        private void LoadBitmapSource()
        {
            // With optimization off, the image is decoded at full size when there is no data yet,
            // or when either axis of the desired size differs from the current one by more than 10
            // pixels.
            if (this.OptimizationType == OPTIMIZ_TYPE.NONE)
            {
                if (this.ResourceData != null)
                {
                    if (Math.Abs(this.DesideredSize.Width - this.CurrentSize.Width) > 10 ||
                        Math.Abs(this.DesideredSize.Height - this.CurrentSize.Height) > 10)
                    {
                        this.LoadBitmapImageCore(0, 0);
                    }
                }
                else
                {
                    this.LoadBitmapImageCore(0, 0);
                }

                return;
            }

            // Reads only the header dimensions, once, without decoding the pixels.
            if (this.OriginalSize.IsEmpty)
                this.OriginalSize = GetBitmapDimension(this.SourceWork.LocalPath);

            // The desired size falls back to the original when resolution tracking is off, when it
            // is empty, or when either axis is larger than the original. For example, with an
            // original of 1920x1080 and a desired 2000x500, the result is 1920x1080.
            if (this.OptimizationType != OPTIMIZ_TYPE.PROBABILITY_AND_RESOLUTION ||
                this.DesideredSize.IsEmpty ||
                this.DesideredSize.Width > this.OriginalSize.Width ||
                this.DesideredSize.Height > this.OriginalSize.Height)
            {
                this.DesideredSize = this.OriginalSize;
            }

            if (this.ResourceData == null)
            {
                // The first load is decoded straight at the desired size.
                this.LoadBitmapImageCore(this.DesideredSize);
            }
            else
            {

                // Sizes within 50 pixels on both axes keep the current bitmap, which avoids
                // repeated reloads for small changes.
                if (Math.Abs(this.DesideredSize.Width - this.CurrentSize.Width) > 50 ||
                    Math.Abs(this.DesideredSize.Height - this.CurrentSize.Height) > 50)
                {

                    // The held bitmap is smaller than needed on some axis, so the file is decoded
                    // again to get the extra detail.
                    if (this.DesideredSize.Width > this.CurrentSize.Width ||
                        this.DesideredSize.Height > this.CurrentSize.Height)
                    {
                        this.LoadBitmapImageCore(this.DesideredSize);
                    }
                    else
                    {
                        BitmapSource bs = this.ResourceData as BitmapSource;

                        Action action = new Action(() =>
                        {
                            TransformedBitmap tb = new TransformedBitmap();

                            tb.BeginInit();
                            tb.Source = bs;
                            // Shrinks the bitmap in memory by the ratio of desired to current
                            // size. With current 1000x800 and desired 500x400, both scale factors
                            // are 0.5.
                            tb.Transform = new ScaleTransform(this.DesideredSize.Width / this.CurrentSize.Width,
                                                                  this.DesideredSize.Height / this.CurrentSize.Height);
                            tb.EndInit();

                            // OnLoad renders the scaled pixels now, and Freeze lets the result be
                            // used from any thread.
                            CachedBitmap cb = new CachedBitmap(tb, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                            this.ResourceData = cb;
                            cb.Freeze();
                            this.NotifyChangeResouceData();

                            this.CurrentSize = this.DesideredSize;

                        });

                        // When the bitmap belongs to another thread's dispatcher, the resize is
                        // queued there, so ResourceData and CurrentSize change after this method
                        // returns. Otherwise it runs right away.
                        if (bs.Dispatcher != null && bs.Dispatcher != Dispatcher.CurrentDispatcher)
                        {
                            bs.Dispatcher.BeginInvoke(action);
                        }
                        else
                        {
                            action();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load BitmapImage from url def and with a desidered size
        /// </summary>
        /// <param name="uri">uri</param>
        /// <param name="desideredWidth">desidered width</param>
        /// <param name="desideredHeight">desidered height</param>
        /// <returns>Loaded bitmap</returns>
        private BitmapImage loadBitmapImage(Uri uri, int desideredWidth, int desideredHeight)
        {
            BitmapImage bitmapImage = new BitmapImage();
            
            bitmapImage.BeginInit();
            
            bitmapImage.UriSource = uri;
            // OnLoad reads the whole file during EndInit, so the file is not held open afterward.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            // A width and height of 0 decode the image at its native size. Non-zero values decode
            // it to exactly those dimensions.
            bitmapImage.DecodePixelWidth = desideredWidth;
            bitmapImage.DecodePixelHeight = desideredHeight;
                
            bitmapImage.EndInit();
            // Freezing lets the bitmap be used outside the thread that loaded it, such as the
            // async load thread.
            bitmapImage.Freeze();

            return bitmapImage;
        }

        private void LoadBitmapImageCore(int desideredWidth, int desideredHeight)
        {
            BitmapImage bi = this.loadBitmapImage(this.SourceWork, desideredWidth, desideredHeight);

            // CurrentSize is taken from the decoded pixels, not from the requested size.
            this.CurrentSize = new Size(bi.PixelWidth, bi.PixelHeight);

            // A 0 by 0 request is a native-size decode, so its size is also the original size.
            if (desideredWidth == 0 && desideredHeight == 0)
                this.OriginalSize = this.CurrentSize;

            // A decode under 2 pixels on either axis counts as a failure. The exception is thrown
            // after CurrentSize is set but before ResourceData is replaced.
            if (bi.PixelWidth < 2 || bi.PixelHeight < 2)
                throw new OutOfMemoryException();

            this.ResourceData = bi;
            this.NotifyChangeResouceData();
        }

        /// <summary>
        /// Evita la excepcion: INDEX NEGATIVE
        /// </summary>
        /// <param name="size"></param>
        private void LoadBitmapImageCore(Size size)
        {
            // Size.Empty has negative-infinity dimensions, and neither that nor NaN gives a usable
            // int. Both become 0 by 0, which means native size.
            if (size.IsEmpty || double.IsNaN(size.Width) || double.IsNaN(size.Height))
            {
                size.Width = 0;
                size.Height = 0;
            }

            this.LoadBitmapImageCore((int)size.Width, (int)size.Height);
        }

        #endregion FUNCTIONS

        #region XML READ/WRITE
        /// <summary>
        /// Writes one RESOURCE element with the id and the paths relative to Parent.ResourcesDir,
        /// so Parent must be set. path_orig is left out when there is no original source.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // 1. BEGIN THE STARTING NODE
            writer.WriteStartElement("RESOURCE");
            writer.WriteAttributeString("id", this.Id.ToString());

            if (this.SourceOriginal != null)
                writer.WriteAttributeString("path_orig", this.Parent.ResourcesDir.MakeRelativeUri(this.SourceOriginal).OriginalString);

            writer.WriteAttributeString("path_work", this.Parent.ResourcesDir.MakeRelativeUri(this.SourceWork).OriginalString);

            // 3. END ELEMENT  
            writer.WriteEndElement();            
                        
        }

        public static Resource ReadXmlAndAdd(XmlReader reader, ResourceCollection library)
        {
            // 2. READ THE VALUES (IF THERE ARE ANY)
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "RESOURCE")
            {
                // A missing id becomes -1; a badly formed id makes int.Parse throw.
                int    id        = reader["id"] == null ? -1 : int.Parse(reader["id"]);

                Uri path_orig = null;
                // path_orig is optional, and a value that cannot be resolved leaves it null.
                if (!string.IsNullOrEmpty(reader["path_orig"]))
                    Uri.TryCreate(library.ResourcesDir, reader["path_orig"], out path_orig);
                
                // path_work is required and is resolved against ResourcesDir.
                Uri path_work = new Uri(library.ResourcesDir, reader["path_work"]);

                //Buscar repositorio
                if (!File.Exists(path_work.LocalPath) && !Directory.Exists(path_work.LocalPath))
                {
                    //Copy
                    try
                    {
                        // A missing work copy is restored only when its path lies inside
                        // ResourcesDir. With no path_orig, reading LocalPath throws, and the catch
                        // returns null.
                        if (!library.ResourcesDir.IsBaseOf(path_work))
                            return null;

                        FileInfo fileOrigin = new FileInfo(path_orig.LocalPath);

                        if (fileOrigin.Exists)
                            fileOrigin.CopyTo(path_work.LocalPath, true);
                        else
                            return null;
                    }
                    catch { return null; }
                }                

                // The new resource is added to the library before it is returned.
                Resource newResource = new Resource(id, path_orig, path_work);

                library.Add(newResource);

                return newResource;
            }

            // Returns null when the reader is not on a RESOURCE element.
            return null;
        }
        #endregion

        #region json
        /// <summary>
        /// Gives the same id and relative paths as WriteXml, as an anonymous object.
        /// </summary>
        public object GetJson()
        {
            string path_orig = this.SourceOriginal == null ? null : this.Parent.ResourcesDir.MakeRelativeUri(this.SourceOriginal).OriginalString;
            return new { id = this.Id, 
                         path_orig = path_orig,
                         path_work = this.Parent.ResourcesDir.MakeRelativeUri(this.SourceWork).OriginalString };
        }

        public static Resource CreateAndAddFromJson(object j, ResourceCollection library)
        {
            // Expects a string-keyed dictionary whose id is a boxed int and whose paths are
            // strings.
            var r = j as IDictionary<string, object>;
            int         id          = r.ContainsKey("id") ? (int)r["id"] : -1;
            
            Uri         path_orig   = null;
            if (r.ContainsKey("path_orig"))
                Uri.TryCreate(library.ResourcesDir, (string)r["path_orig"], out path_orig);
                
            Uri         path_work   = new Uri(library.ResourcesDir, (string)r["path_work"]);

            //Buscar repositorio
            if (!File.Exists(path_work.LocalPath) && !Directory.Exists(path_work.LocalPath))
            {
                // Unlike the XML reader, this checks for a missing original explicitly before
                // trying to restore the work copy.
                if (path_orig == null)
                    return null;

                if (!library.ResourcesDir.IsBaseOf(path_work))
                    return null;

                //Copy
                FileInfo fileOrigin = new FileInfo(path_orig.LocalPath);

                if (fileOrigin.Exists)
                {
                    try
                    {
                        fileOrigin.CopyTo(path_work.LocalPath, true);
                    }
                    catch { return null; }
                }
                else
                    return null;
            }

            Resource nr = new Resource(id, path_orig, path_work);
            library.Add(nr);

            return nr;
        }
        #endregion

        /// <summary>
        /// Optimization Types of Media
        /// </summary>
        public enum OPTIMIZ_TYPE
        {
            /// <summary>
            /// NONE is set for XAML and makes images decode at full size.
            /// </summary>
            NONE,
            /// <summary>
            /// PROBABILITY_AND_RESOLUTION is the default and lets the viewers' render sizes decide
            /// the decoded resolution.
            /// </summary>
            PROBABILITY_AND_RESOLUTION,
            /// <summary>
            /// PROBABILITY is used for image sequences, which are kept at full size once loaded.
            /// </summary>
            PROBABILITY,
            /// <summary>
            /// NO_CACHE is set for video, which is never kept in ResourceData.
            /// </summary>
            NO_CACHE,
            RESOLUTION
        }

    }
}
