/*
 * Creates editors of type T through one shared instance per T. Each editor is built with the
 * controller and then loads the given file.
 */
using System;

namespace Zalnovel.Ide.Core
{
    public class EditorFactory<T> : IIdeEditorFactory where T : IIdeEditor
    {
        static readonly EditorFactory<T> FInstance = new EditorFactory<T>();
        public static EditorFactory<T> Instance
        {
            get
            {
                return FInstance;
            }
        }

        public IIdeEditor Edit(IIdeController controller, string fileName)
        {
            // T needs a public constructor that accepts the controller.
            var result = (T)Activator.CreateInstance(typeof(T), controller);
            result.LoadFile(fileName);
            return result;
        }
    }
}
