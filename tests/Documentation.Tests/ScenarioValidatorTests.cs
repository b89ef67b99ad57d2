/*
 * Tests ScenarioValidator, which checks a scenario text and builds a tree of goals: a numbered
 * goal lists sub-goals under Подцели, and each one must be defined elsewhere in the text. Recorder
 * keeps every message with its line, using -1 when none is given.
 */
using System.Collections.Generic;
using Xunit;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Plugins.DocumentationManagement;
using Zalnovel.Meta;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Documentation.Tests
{
    public class ScenarioValidatorTests
    {
        class Recorder : IMetaTextLoggingStream
        {
            public readonly List<(int Line, string Message)> Messages = new List<(int, string)>();
            /// <summary>
            /// A message about a node is recorded at that node's Index.
            /// </summary>
            public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix) => Messages.Add((node.Index, message));
            public void RegisterMessage(Severity s, int line, int start, int stop, string message, params IQuickFixAction[] quickFix) => Messages.Add((line, message));
            public void RegisterMessage(Severity s, string message, params IQuickFixAction[] quickFix) => Messages.Add((-1, message));
            public void RegisterMarker(int line, string message) { }
            public void RegisterRegion(int line, string message) { }
            public string FileName { get; set; }
        }

        const string Main = "<root> : Scenario\r\n  01 : Оплата\r\n    Описание : @nonutx\r\n      Клиент платит картой\r\n"
                          + "    Подцели:\r\n      01: Авторизация\r\n    Проверки:\r\n      01: Позитивная проверка\r\n";
        const string Sub = "  Авторизация\r\n    Описание : @nonutx\r\n      Терминал запрашивает банк\r\n";

        static Recorder Validate(ScenarioValidator validator, string text)
        {
            var log = new Recorder();
            validator.ValidateRoot(MetaTextParser.Parse(text, Terminator.Instance), log);
            return log;
        }

        [Fact]
        public void ValidScenario_BuildsTheGoalTreeWithoutMessages()
        {
            var validator = new ScenarioValidator();
            Assert.Empty(Validate(validator, Main + Sub).Messages);
            var main = validator.QueryTarget("Оплата");
            Assert.Equal(1, main.Line);
            Assert.Same(validator.QueryTarget("Авторизация"), Assert.Single(main.SubTargets));
            Assert.Equal(8, main.SubTargets[0].Line);

            // A sub-goal may also be a numbered goal of its own, declared after it is referenced.
            Assert.Empty(Validate(validator, Main + "  02 : Авторизация\r\n").Messages);
            Assert.Equal(8, validator.QueryTarget("Авторизация").Line);
        }

        [Fact]
        public void SubGoalNeverDefined_IsReported()
        {
            var log = Validate(new ScenarioValidator(), Main);
            // An undefined sub-goal is reported once, with no line.
            Assert.Equal((-1, "E08000012 Не раскрыта цель:Авторизация"), Assert.Single(log.Messages));
        }
    }
}
