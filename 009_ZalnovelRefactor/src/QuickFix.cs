/*
 * Provides a base quick fix holding a name, icon and target line, and a per-type singleton factory
 * that builds a fix of type T for a line by reflection.
 */
using Zalnovel.Model;
using System;

namespace Zalnovel.Refactor
{
    public class QuickFix : IQuickFixAction, IEntity
    {
        public string Icon { get; protected set; }

        /// <summary>
        /// The base class does nothing here, so derived fixes supply the edit.
        /// </summary>
        public virtual void Run(ITextDocumentController controller)
        {
        }

        public QuickFix(string name, MetaTextLine line)
        {
            Name = name;
            Line = line;
        }

        public string Name { get; set; }

        public MetaTextLine Line { get; set; }
    }

    public class QuickFixFactory<T>: IQuickFixActionFactory where T : IQuickFixAction
    {
        /// <summary>
        /// Each closed type gets its own static instance.
        /// </summary>
        private static readonly QuickFixFactory<T> FInstance = new QuickFixFactory<T>();

        public static QuickFixFactory<T> Instance
        {
            get
            {
                return FInstance;
            }
        }

        public Model.IQuickFixAction Create(Model.MetaTextLine root)
        {
            var _type = typeof(T);
            // T needs a public constructor taking one MetaTextLine, or this throws at runtime.
            var _result = (T)Activator.CreateInstance(_type, new object[] { root });
            return _result;
        }
    }
}
