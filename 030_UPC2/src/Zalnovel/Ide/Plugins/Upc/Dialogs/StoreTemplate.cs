/*
 * Dialog that edits a descriptor loaded from an embedded resource of the running assembly,
 * exposing the value of its Name node as a string property.
 */
using System.Reflection;
using System.Windows;
using Zalnovel.Dialogs;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.Upc.Dialogs
{
    class StoreTemplate : DescriptorEditor
    {
        public StoreTemplate() : base(Assembly.GetExecutingAssembly(),
            "Zalnovel.Ide.Plugins.Upc.MetaText.storetemplate.dialog", "Сохранение команды в шаблон",
            "Введите название шаблона", 600, 450)
        {}

        public string Name
        {
            // FData is cast to a string-keyed node tree, and both accessors work on the KeyValue
            // of the child that QueryNode("Name") returns.
            get { return ((Node<string, MetaTextLine>)FData).QueryNode("Name").KeyValue; }
            set { ((Node<string, MetaTextLine>)FData).QueryNode("Name").KeyValue = value; }
        }
    }
}
