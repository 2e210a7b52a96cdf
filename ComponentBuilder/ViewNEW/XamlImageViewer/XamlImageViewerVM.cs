/*
 * Live preview of a XAML image file. The chosen file is parsed with XamlReader, wrapped in a
 * Viewbox sized to the selected preset, and rendered into a bitmap at that size. A
 * FileSystemWatcher on the file restarts a two-second timer on each change, so a burst of saves
 * causes one reload after two quiet seconds. Picking a size reloads the file, and a view resize
 * only re-renders the bitmap.
 */
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ComponentBuilder.ViewNEW.XamlImageViewer
{
    /// <summary>
    /// Wraps one preset size; ToString gives text such as 16x16 for display in the size list.
    /// </summary>
    public class SizeVM
    {
        public Size Size { get; set; }
        public SizeVM(Size size)
        {
            this.Size = size;
        }
        public override string ToString()
        {
            return Size.Width.ToString() + "x" + Size.Height.ToString();
        }
    }

    public class XamlImageViewerVM : ServiceProviderVM
    {

        /// <summary>
        /// Stays null until a file is chosen; LoadImage does nothing while it is null.
        /// </summary>
        FileInfo currentFile = null;
        FileSystemWatcher currentFileWatcher = null;
        /// <summary>
        /// Dispatcher of the constructing thread; the timer is created on it, so its ticks and the
        /// reload run on that thread.
        /// </summary>
        Dispatcher dispatcher;
        DispatcherTimer timer;
        public ICommand OpenCommand { get; private set; }

        public List<SizeVM> Sizes { get; private set; }
        private SizeVM selectedSize;
        public SizeVM SelectedSize { get => selectedSize;
            set
            {
                selectedSize = value;
                this.NotifyPropertyChanged("SelectedSize");
                // Changing the size re-reads and re-parses the file, not just the bitmap.
                LoadImage();
            }
        }

        private ImageSource pixelImage;
        public ImageSource PixelImage
        {
            get => pixelImage;
            private set
            {
                pixelImage = value;
                NotifyPropertyChanged("PixelImage");
            }
        }


        private object imageContent;
        public object ImageContent
        {
            get => imageContent;
            set
            {
                imageContent = value;
                NotifyPropertyChanged("ImageContent");
            }
        }


        public XamlImageViewerVM(IServicesProvider serviceProvider) : base(serviceProvider)
        {
            Sizes = new List<SizeVM>()
            {
                new SizeVM(new Size(16,16)),
                new SizeVM(new Size(24,24)),
                new SizeVM(new Size(32,32)),
                new SizeVM(new Size(48,48)),
                new SizeVM(new Size(64,64)),
                new SizeVM(new Size(128,128)),
                new SizeVM(new Size(256,256))
            };

            // Assigned before the timer exists; this works because LoadImage returns early while
            // no file has been chosen.
            SelectedSize = Sizes[0];

            this.dispatcher = Dispatcher.CurrentDispatcher;

            this.timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher);
            this.timer.Interval = new TimeSpan(0, 0, 2);
            this.timer.Tick += Timer_Tick;


            this.OpenCommand = new SIMULTAN.Util.LCommand(x =>
            {
                OnOpenCommand();
            });
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping makes each burst of changes cause a single reload.
            timer.Stop();
            LoadImage();
        }

        void OnOpenCommand()
        {
            var file = this.ServiceProvider.GetService<IOpenFileService>().OpenFile("Select Xaml file", "Xaml Image (*.xaml)|*.xaml|All Files (*.*)|*.*");
            if (file != null)
            {
                this.currentFile = file;

                if (this.currentFileWatcher != null) { this.currentFileWatcher.Changed -= CurrentFileWatcher_Changed; }

                // The watcher covers only this file name in the file's directory.
                currentFileWatcher = new FileSystemWatcher(currentFile.Directory.FullName, currentFile.Name);
                currentFileWatcher.Changed += CurrentFileWatcher_Changed;
                currentFileWatcher.EnableRaisingEvents = true;
                LoadImage();
            }
        }

        private void CurrentFileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Stop then Start restarts the two-second interval; changes at 0 s and 1.5 s give one
            // reload at about 3.5 s.
            timer.Stop();
            timer.Start();
        }

        void LoadImage()
        {
            try
            {
                if (this.currentFile != null)
                {
                    object image;
                    using (var stream = new FileStream(this.currentFile.FullName, FileMode.Open, FileAccess.Read))
                    {
                        image = System.Windows.Markup.XamlReader.Load(stream);
                    }
                    // A root that is not a Viewbox gets wrapped in one; a root that is not a
                    // UIElement leaves the Viewbox with no child.
                    if (!(image is Viewbox))
                    {

                        image = new Viewbox()
                        {
                            Child = image as UIElement,
                            UseLayoutRounding = true,
                            SnapsToDevicePixels = true
                        };
                    }

                    // Viewbox roots from the file keep their own settings but are resized to the
                    // selected preset.
                    if (image is Viewbox viewBox)
                    {
                        viewBox.Width = this.selectedSize.Size.Width;
                        viewBox.Height = this.selectedSize.Size.Height;
                    }

                    this.ImageContent = image;

                    this.RenderPixelImage(this.SelectedSize.Size);

                    Console.WriteLine("Reload done");
                }
            }
            catch (Exception ex)
            {
                // Read or parse errors are only written to the console; ImageContent keeps the
                // last image that loaded.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Renders ImageContent at 96 DPI into a bitmap of the given size, dropping fractions
        /// through the int cast; content that is not a Visual, or any failure, clears PixelImage.
        /// </summary>
        private void RenderPixelImage(Size size)
        {
            try
            {
                if (imageContent is Visual imageVisual)
                {
                    RenderTargetBitmap rtb = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
                    rtb.Render(imageVisual);
                    PixelImage = rtb;
                }
                else
                {
                    this.PixelImage = null;
                }
            }
            catch (Exception)
            {
                this.PixelImage = null;
            }
        }

        /// <summary>
        /// Re-renders the current content without reading the file again.
        /// </summary>
        public void Resized()
        {
            RenderPixelImage(SelectedSize.Size);
        }
    }
}
