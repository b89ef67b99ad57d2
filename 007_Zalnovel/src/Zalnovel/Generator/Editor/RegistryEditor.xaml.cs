/*
 * Shows the generator's registry in the tRegistry tree view, adding one top-level node per mounted
 * root and filling its children through TreeKeyRow. Load stores the generator and must run first,
 * since LoadAllRoots, Mount_Click and UpdateMountPoint(string) all read its Repository.
 */
using System.Diagnostics;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using Zalnovel.Diagnostics;
using Zalnovel.Generator.Core;
using Zalnovel.Meta;

namespace Zalnovel.Generator.Editor
{
    public partial class RegistryEditor
    {
        private GeneratorBase FGenerator;

        public RegistryEditor()
        {
            InitializeComponent();
        }

        public void Load(GeneratorBase generator, ILoggingStream log)
        {
            FGenerator = generator;
            log.RegisterMessage(Severity.Debug, "Подготовка редактора реестра");
        }

        public void LoadAllRoots(ILoggingStream log)
        {
            UpdateRegistryTree(FGenerator.Repository, log);
        }

        private void UpdateRegistryTree(Registry registry, ILoggingStream log)
        {
            foreach (var root in registry.Roots)
            {
                log.RegisterMessage(Severity.Debug, "attach to: " + root.Key);
                // The root's key is used as the storage name shown in the node header.
                UpdateMountPoint(root.Key, root.Value, tRegistry);
            }
        }

        private void Mount_Click(object sender, RoutedEventArgs e)
        {
            // An existing root is reused, so only an unknown name calls Mount; each click still
            // appends a new tree node, and mounting the same name twice shows it twice.
            var item = FGenerator.Repository.QueryRoot(edMount.Text);
            if (item == null)
            {
                FGenerator.Repository.Mount(edMount.Text);
                item = FGenerator.Repository.QueryRoot(edMount.Text);
            }

            UpdateMountPoint(edMount.Text, item, tRegistry);
        }

        private static void UpdateMountPoint(string storage, IRegistryKey data, ItemsControl view)
        {
            // For storage "main" the header reads "mount point: [main]"; Tag holds the key object
            // itself.
            var item = new TreeViewItem {Header = "mount point: [" + storage + "]", Tag = data};
            view.Items.Add(item);
            TreeKeyRow.LoadDataToTreeView(item, data, 0);
        }

        public void UpdateMountPoint(string mountPoint)
        {
            UpdateMountPoint(mountPoint, FGenerator.Repository.QueryRoot(mountPoint), tRegistry);
        }

        public void SetMountText(string x)
        {
            if (Dispatcher.CheckAccess())
            {
                edMount.Text = x;
            }
            else
            {
                // Invoke runs synchronously on the UI thread and re-enters this method, where
                // CheckAccess now succeeds, so a caller on another thread waits until the text is
                // set.
                Dispatcher.Invoke(new System.Action<string>(SetMountText), x);
            }
        }
    }
}
