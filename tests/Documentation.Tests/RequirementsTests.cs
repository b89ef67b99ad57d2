/*
 * Tests for requirement groups, run against folders made under the temp path and files written in
 * code page 1251. One test has the AddRequirement dialog propose ids for a group created from the
 * template. It then checks that RequirementsDescriptor loads the stored ids back. The other tests
 * cover a group file with no prefix, and a parent folder that holds a group without being one.
 * They also find a test case by the requirement tag it lists.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Plugins.ProductManagement;
using Zalnovel.Ide.Plugins.RequirementsManagement;
using Zalnovel.Ide.Plugins.RequirementsManagement.Dialogs;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Documentation.Tests
{
    public class RequirementsTests
    {
        static string Write(string root, string relative, string text)
        {
            var file = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Writes in Windows-1251, so the Cyrillic names in these files take one byte per
            // character.
            File.WriteAllText(file, text, Encoding.GetEncoding(1251));
            return file;
        }

        static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void NewGroupAndTheIdsItsDialogProposes_LoadBackForCoverage()
        {
            var root = NewFolder();
            var group = Path.Combine(root, "Payments");
            Directory.CreateDirectory(group);
            TemplateGenerator.CreateRequirementsIndex(group, "Payments", "Платежи", "RQ");
            var file = Path.Combine(group, "requirements.utx");
            // Each pass builds a new dialog and stores the group before the next one opens. The
            // second dialog therefore sees the first number as used and proposes the next one.
            var ids = Enumerable.Range(0, 2).Select(i =>
            {
                var dialog = new AddRequirement();
                dialog.SetGroup(file);
                dialog.StoreGroup(file);
                return dialog.Id;
            }).ToList();
            // Ids are the group prefix, a dash and an eight-digit number padded with zeros.
            Assert.Equal(new[] { "RQ-00000001", "RQ-00000002" }, ids);

            var rd = new RequirementsDescriptor();
            rd.Load(root);
            var loaded = Assert.Single(rd.Children);
            Assert.Equal("Платежи", loaded.Name);
            // Rebuilds each id from the group prefix and the stored node key, so this matches only
            // if the keys are the bare numbers the dialog proposed.
            Assert.Equal(ids, loaded.RequirementsList.Nodes.Select(n => loaded.Prefix + "-" + n.Key));
        }

        [Fact]
        public void GroupWithoutPrefix_ProposesNoId()
        {
            // The group has a "Group" name and requirements but no "Prefix" line, so the dialog
            // has nothing to build an id from.
            var file = Write(NewFolder(), "requirements.utx", "Group: Платежи\r\nRequirements\r\n  00000001 : Оплата\r\n");
            var dialog = new AddRequirement();
            dialog.SetGroup(file);
            Assert.Equal("", dialog.Id);
        }

        [Fact]
        public void Coverage_KeepsGroupsForTheirChildrenAndFindsTestsByRequirement()
        {
            var root = NewFolder();
            // The group lies two folders below Requirements, so "Shop" is loaded as a parent with
            // no requirements file of its own.
            Write(root, "Requirements/Shop/Payments/requirements.utx", "Group: Платежи\r\nPrefix: RQ\r\nRequirements\r\n  1 : Оплата\r\n  2 : Возврат\r\n");
            var test = Write(root, "TestCases/t1.utx", "T1 : Оплата картой\r\n  Tags : x64\r\n  Requirements : RQ-1, RQ-3\r\n");

            var rd = new RequirementsDescriptor();
            rd.Load(Path.Combine(root, "Requirements"));
            var shop = Assert.Single(rd.Children);
            Assert.Null(shop.RequirementsList);
            // HaveRequirement still answers for the parent through its child: RQ-2 is in the
            // nested group, while RQ-3 is in no group.
            Assert.True(shop.HaveRequirement(MetaTextParser.Parse("Requirements\r\n  RQ-2\r\n", Terminator.Instance).QueryNode("Requirements")));
            Assert.False(shop.HaveRequirement(MetaTextParser.Parse("Requirements\r\n  RQ-3\r\n", Terminator.Instance).QueryNode("Requirements")));

            var tests = new[] { MetaTextParser.Load<TestDescriptor>(test, Terminator.Instance) };
            // The test case lists RQ-1 and RQ-3, so RQ-1 finds it. No test case lists RQ-2, so
            // that search is empty.
            Assert.Equal("T1", Assert.Single(RequirementsDescriptorExtensions.FindByRequirementTag(tests, "RQ-1")).Id);
            Assert.Empty(RequirementsDescriptorExtensions.FindByRequirementTag(tests, "RQ-2"));
        }
    }
}
