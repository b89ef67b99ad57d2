/*
 * Builds a throwaway workspace once and loads it into the static WorkspaceData. The workspace
 * holds a component folder with module, protocol, test and data files, and a product found through
 * "../../.." from that component. The tests then query the shared data: node types and icons, and
 * protocol, message and enumeration lookups. They also cover module lookups, IdeCache reloading a
 * descriptor after its write time changes, and StatusCache statuses changing a test node's icon.
 * All of them read the same static state, and one moves the module file's write time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Meta;

namespace ProjectMetaData.Tests
{
    public class WorkspaceDataTests
    {
        // WorkspaceData is static, so the workspace is made and loaded once for all tests.
        static readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// "../../.." from this folder resolves back to Root, so the product ends up in
        /// Root/Products/Shop/x64.
        /// </summary>
        static readonly string Component = Path.Combine(Root, "Eldavel", "Kernel", "x64");
        /// <summary>
        /// Static fields are initialized in textual order, so Root and Component must stay above
        /// the fields that call Write; otherwise Component would still be null here.
        /// </summary>
        static readonly string Module = Write("modules/Kernel/module.utx",
            "<root> : Kernel\\Modules\r\nEldavel.Kernel\r\n  Properties\r\n    Port : mandatory\r\n      Type : int\r\n");
        /// <summary>
        /// Protocol "Kernel" has id 12. Enumeration Color lists Red 1 and Green 2 in generation 1,
        /// and generation 2 links to 1. Message Ping has code 5.
        /// </summary>
        static readonly string Protocol = Write("modules/Kernel/protocol.utx",
            "<root> : Kernel\\Protocols\r\nKernel : 12\r\n  Namespace : Eldavel\r\n" +
            "  Enumerations\r\n    Color\r\n      1 : 2\r\n        Red : 1\r\n        Green : 2\r\n      2 : @link 1\r\n" +
            "  Messages\r\n    Ping : 5\r\n      Priority : 1\r\n      1 : 1\r\n        Id : int\r\n");
        static readonly string Test = Write("tests/automatic/t1.utx", "Test\r\n");

        /// <summary>
        /// The static constructor body runs after all static field initializers, so the module,
        /// protocol and test files already exist when Load runs.
        /// </summary>
        static WorkspaceDataTests()
        {
            Write("component.config", "Component : Eldavel.Kernel\r\nGoal : x64\r\n");
            Write("tests/automatic/data/pool.utx", "Data\r\n");
            Write("tests/manual/TestEnvironment.utx", "Environment\r\n");
            Write("../../../Products/Shop/x64/component.config", "Component : Shop\r\nGoal : x64\r\n");
            Write("../../../Products/Shop/x64/product.requirements", "Name : Shop\r\nRequirements\r\n  R1\r\n");
            // No IDE controller: Mono cannot load IIdeController's WPF signatures.
            WorkspaceData.Load(null, Root, new Log());
        }

        static string Write(string relative, string text)
        {
            // GetFullPath resolves the ".." segments, and the slashes are changed to the platform
            // separator first.
            var file = Path.GetFullPath(Path.Combine(Component, relative.Replace('/', Path.DirectorySeparatorChar)));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text, Encoding.GetEncoding(1251));
            return file;
        }

        /// <summary>
        /// Builds the same path as Write for a relative path with no "..", without touching the
        /// disk.
        /// </summary>
        static string In(string relative)
        {
            return Path.Combine(Component, relative.Replace('/', Path.DirectorySeparatorChar));
        }

        [Fact]
        public void Load_BuildsTreeOfTypedNodes()
        {
            var component = WorkspaceData.Select(Component);
            Assert.IsType<ComponentElement>(component);
            Assert.Equal("component.png", component.Icon);
            // Ordinal order compares UTF-16 code units, so Latin "component.config" comes before
            // the Cyrillic titles, and "М" (0x41C) before "Т" (0x422).
            Assert.Equal(new[] { "component.config", "Модули", "Тесты" }, component.Nodes.Select(x => x.Title).OrderBy(x => x, StringComparer.Ordinal));
            Assert.IsType<Solution>(WorkspaceData.Select(In("modules/Kernel")));
            // Each entry is a path, the node type expected there and that node's icon.
            var expected = new[] {
                Tuple.Create(Module, typeof(ModuleDescriptorElement), "moduledescriptor.png"),
                Tuple.Create(Protocol, typeof(ProtocolElement), "protocol.png"),
                Tuple.Create(In("tests/automatic"), typeof(AutomaticTests), "automatic.png"),
                Tuple.Create(In("tests/automatic/data/pool.utx"), typeof(DataElement), "data.png"),
                Tuple.Create(In("tests/manual/TestEnvironment.utx"), typeof(TestEnvironmentElement), "testenvironment.png"),
                Tuple.Create(Path.Combine(Root, "Products", "Shop", "x64"), typeof(ProductElement), "product.png"),
            };
            foreach (var e in expected)
            {
                var item = WorkspaceData.Select(e.Item1);
                Assert.IsType(e.Item2, item);
                Assert.Equal(e.Item3, item.Icon);
            }
            // The modules folder's Parent is the very component node returned above.
            Assert.Same(component, WorkspaceData.Select(In("modules")).Parent);
            Assert.NotNull(WorkspaceData.Products.QueryHive(".Products.Shop"));
        }

        [Fact]
        public void LoadProtocol_FillsMessagesAndEnumerations()
        {
            // Names come from the protocol file, joined with dots: protocol, protocol.message,
            // protocol.enumeration.item.
            Assert.True(WorkspaceData.IsProtocol("Kernel"));
            Assert.True(WorkspaceData.IsMessage("Kernel.Ping"));
            Assert.True(WorkspaceData.IsEnumeration("Kernel.Color.Green"));
            // The message pattern matches only message names that were loaded, so "Kernel.Pong"
            // does not match.
            Assert.Matches(RegularExpressions.MessagesRe, "send Kernel.Ping");
            Assert.DoesNotMatch(RegularExpressions.MessagesRe, "send Kernel.Pong");

            var protocol = WorkspaceData.QueryProtocolDescriptor(Component, "Kernel");
            // The id 12 comes from "Kernel : 12", and the goal x64 from component.config.
            Assert.Equal(12, protocol.ProtocolId);
            Assert.Equal("x64", protocol.Goal);
            Assert.Equal(new[] { 1, 2 }, protocol.Generations);

            var message = WorkspaceData.QueryMessageDescriptor(Component, "Kernel.Ping");
            // The message code is Ping's 5, and ProtocolCode is the id 12 of the protocol that
            // holds it.
            Assert.Equal(5, message.Code);
            Assert.Equal(12, message.ProtocolCode);
            Assert.Equal("Id", message.Arguments.Single().Name);

            // Generation 2 is "@link 1" and takes the items of generation 1.
            var color = WorkspaceData.QueryEnumeration(Component, "Kernel", "Color", "", 2);
            // Value "2" resolves to Green, written as "<Kernel.Color.Green>".
            Assert.Equal("<Kernel.Color.Green>", color.QueryName("2"));
            Assert.Null(WorkspaceData.QueryProtocolDescriptor(Component, "Other"));
        }

        [Fact]
        public void QueryModuleDescriptor_FindsModuleByComponentContext()
        {
            var module = WorkspaceData.QueryModuleDescriptor(Component, "Eldavel.Kernel");
            Assert.Equal("x64", module.Goal);
            Assert.True(module.Properties["Port"].IsMandatory);
            // An empty context still finds the module and its goal.
            Assert.Equal("x64", WorkspaceData.QueryModuleGoal("", "Eldavel.Kernel"));
            Assert.Null(WorkspaceData.QueryModuleDescriptor(Component, "Eldavel.Other"));
        }

        [Fact]
        public void IdeCache_KeepsDescriptorUntilFileChanges()
        {
            var first = IdeCache.QueryDescriptor<ModuleDescriptor>(Module);
            // An unchanged file gives back the same descriptor object.
            Assert.Same(first, IdeCache.QueryDescriptor<ModuleDescriptor>(Module));
            File.SetLastWriteTimeUtc(Module, DateTime.UtcNow.AddMinutes(1));
            // After the write time moves forward, the descriptor is read again into a new object.
            Assert.NotSame(first, IdeCache.QueryDescriptor<ModuleDescriptor>(Module));
            // A missing file gives an empty node list rather than an exception.
            Assert.Empty(IdeCache.LoadMetaText(In("missing.utx"), null).Nodes);
        }

        [Fact]
        public void StatusCache_KeepsStatusPerFileAndUpdatesTheTest()
        {
            var test = WorkspaceData.Select(Test);
            Assert.Equal("test.png", test.Icon);
            StatusCache.Instance.SetStatus(Test, TestStatus.Failed);
            // The node fetched before SetStatus has its Icon changed, so statuses reach nodes
            // already in the tree.
            Assert.Equal("failed.png", test.Icon);
            Assert.Equal(TestStatus.Failed, StatusCache.Instance.GetStatus(Test));
            // A file never given a status reports Unknown.
            Assert.Equal(TestStatus.Unknown, StatusCache.Instance.GetStatus(Module));
            StatusCache.Instance.SetStatus(Test, TestStatus.Success);
            Assert.Equal("success.png", test.Icon);
        }

        /// <summary>
        /// Discards every message Load reports.
        /// </summary>
        class Log : ILoggingStream
        {
            public void RegisterMessage(Severity s, string message)
            {
            }
        }
    }
}
