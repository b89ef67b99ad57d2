namespace Zalnovel.Controls.MachineEditor.Properties {
    /// <summary>
    ///   The designer's images, read from Resources.resx.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Zalnovel.Controls.MachineEditor.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Drawing.Bitmap eventProcessor {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("eventProcessor"); }
        }
        
        internal static global::System.Drawing.Bitmap move {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("move"); }
        }
        
        internal static global::System.Drawing.Bitmap protocol {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("protocol"); }
        }
        
        internal static global::System.Drawing.Bitmap thunder {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("thunder"); }
        }
    }
}
