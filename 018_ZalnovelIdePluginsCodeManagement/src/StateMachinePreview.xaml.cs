/*
 * Shows a prebuilt PNG picture of a state machine as a read-only tab. Setting FileName derives the
 * image path from the machine file and loads the image if it exists, and OnStartImport blanks it.
 * The view reports no changes, never needs validation and can always close.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Zalnovel.Docking.Layout;
using Zalnovel.Ide.Core;
using Zalnovel.Meta;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
    /// <summary>
    /// Panel for machine preview.
    /// </summary>
    public partial class StateMachinePreview : IIdeEditorView, IMetaTextLoggingStream
    {
        private string FName;

        public StateMachinePreview()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Name for tab page.
        /// </summary>
        public string ViewName { get { return "Предварительный просмотр"; } }

        /// <summary>
        /// View isn't modified view.
        /// </summary>
        public bool IsChanged { get { return false; } set { } }

        /// <summary>
        /// Always can close.
        /// </summary>
        public bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// If document is not modified then must not validate document.
        /// </summary>
        public bool ValidationNeeded { get { return false; } }

        /// <summary>
        /// Editor of this view.
        /// </summary>
        private IIdeEditor FEditor;
        public IIdeEditor Editor
        {
            get
            {
                return FEditor;
            }
            set
            {
                FEditor = value;
            }
        }

        public void ConnectObserver(IIdeObserver observer)
        {
            
        }

        /// <summary>
        /// Notification of status change.
        /// </summary>
        public event Action<bool> ModificationStateChanged;

        public event Action BeforeSave;

        public event Action AfterSave;

        public void Validate(IMetaTextLoggingStream log, bool force = false)
        {
        }

        public void Save()
        {
        }

        public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix)
        {
        }

        public void RegisterMessage(Severity s, int line, int start, int stop, string error, params IQuickFixAction[] quickFix)
        {
        }

        public void RegisterMessage(Severity s, string error, params IQuickFixAction[] quickFix)
        {
        }

        public void RegisterMarker(int line, string message)
        {
        }

        public void RegisterRegion(int line, string message)
        {
        }

        /// <summary>
        /// Имя описателя машины состояний.
        /// </summary>
        public string FileName
        {
            get
            {
                return FName;
            }
            set
            {
                FName = value;
                // The PNG sits in the same directory and is named after the file without its
                // extension. The framework-kernel namespace prefix is shortened to Kernel, and the
                // other prefix in the Replace calls is dropped; for dir/A.B.sm, the path is
                // dir/A.B.png.
                var pngname = Path.GetFileNameWithoutExtension(FName);
                pngname = Path.GetDirectoryName(value) + "/" + pngname
                    .Replace("Eldavel.Framework.Kernel", "Kernel")
                    .Replace("Eldavel.", "");
                pngname += ".png";
                // When no image exists at that path, the previously shown image stays in place.
                if (File.Exists(pngname))
                {
                    var bi = new BitmapImage();
                    bi.BeginInit();
                    // A relative file name makes this absolute Uri constructor throw, so the
                    // machine file name is expected to be a full path.
                    bi.UriSource = new Uri(pngname, UriKind.Absolute);
                    // OnLoad reads the whole image during EndInit, so the file is not held open.
                    // IgnoreImageCache forces a fresh read, so a PNG rewritten at the same path
                    // shows its new content.
                    bi.CacheOption = BitmapCacheOption.OnLoad;

                    bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bi.EndInit();
                    imPreview.Source = bi;
                }
            }
        }

        internal void OnStartImport()
        {
            // Clearing the source empties the preview; only a later FileName assignment fills it
            // again.
            imPreview.Source = null;
        }

        #region Implementation of IIdeViewBase

        /// <summary>
        /// Ссылка (корневой узел в дереве окон).
        /// </summary>
        public LayoutDocument Page { get; set; }

        /// <summary>
        /// Связана с закрытием окна.
        /// </summary>
        public event Action CloseRequest;

        #endregion
    }
}
