/*
 * Hosts a Windows Forms machine designer inside WPF as the graphical view of a state machine file.
 * Before showing it, the code brings the designer layout in line with the machine text.
 * LoadFromFile parses both the machine file and its sibling .designer file. VerifyDesignerData
 * then appends a numbered layout entry for each machine state and transition the layout lacks,
 * using FindState, FindLink and SimplifyLinkName to detect what already exists. Change tracking is
 * delegated to the hosted designer.
 */
using System;
using System.IO;
using System.Windows.Forms.Integration;
using Zalnovel.Controls.MachineEditor;
using Zalnovel.Docking.Layout;
using Zalnovel.Ide.Core;
using Zalnovel.Meta;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
    public class StateMachineConstructor : WindowsFormsHost, IIdeEditorView, IMetaTextLoggingStream
    {
        private readonly MachineDesigner FDesigner = new MachineDesigner();

        public StateMachineConstructor()
        {
            // Assigning the designer as Child is what places it in the WPF visual tree.
            Child = FDesigner;
        }

        #region Implementation of IIdeViewBase

        public string ViewName
        {
            get { return "Дизайнер"; }
        }

        public bool IsChanged
        {
            get
            {
                return FDesigner.IsChanged;
            }
            set
            {
                FDesigner.IsChanged = value;
            }
        }

        /// <summary>
        /// Closing is refused while the designer reports unsaved changes, and ValidationNeeded
        /// follows the same flag.
        /// </summary>
        public bool CanClose()
        {
            return !FDesigner.IsChanged;
        }

        public bool ValidationNeeded
        {
            get { return FDesigner.IsChanged; }
        }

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

        public event Action<bool> ModificationStateChanged;

        public event Action BeforeSave;

        public event Action AfterSave;

        public void Validate(IMetaTextLoggingStream log, bool force = false)
        {
        }

        public void Save()
        {
        }

        public void RegisterMessage(Severity s, int line, int start, int stop, string error, params IQuickFixAction[] quickFix)
        {
        }

        public void RegisterMessage(Severity s, string error, params IQuickFixAction[] quickFix)
        {
        }

        #endregion

        public string FileName
        {
            get;
            set;
        }

        public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix)
        {
        }

        public void RegisterMarker(int line, string message)
        {
        }

        public void RegisterRegion(int line, string message)
        {
        }

        /// <summary>
        /// FileName must be set first, since both parsed paths derive from it. The machine's root
        /// node is looked up by the file name without its extension, so Door.sm is expected to
        /// contain a Door node. Layout reconciliation runs only when that node exists. The designer
        /// tree, possibly extended in memory, is loaded either way and is not written back to disk
        /// here.
        /// </summary>
        internal void LoadFromFile()
        {
            var machineName = Path.GetFileNameWithoutExtension(FileName);
            var designer = MetaTextParser.ParseFile(FileName + ".designer", null);
            var machine = MetaTextParser.ParseFile(FileName, null);
            var machineData = machine.QueryNode(machineName);
            if (machineData != null)
            {
                // A designer file without a Machine node gets one added, so reconciliation always
                // has a target.
                var node = designer.QueryNode("Machine") ?? designer.AddNode("Machine");
                VerifyDesignerData(node, machineData);
            }
            FDesigner.LoadStoredData(designer);
        }

        /// <summary>
        /// Returns the Protocol node's value, or an empty string when that node is absent.
        /// </summary>
        private static string QueryProtocol(MetaTextLine designer)
        {
            var protocol = designer.QueryNode("Protocol");
            return protocol != null ? protocol.KeyValue : "";
        }

        /// <summary>
        /// Merges machine data into the designer layout, appending only missing states and links
        /// and leaving existing entries untouched. The code needs the following, or a Parse, Add,
        /// dictionary lookup or member access throws: each stored designer state key parses as an
        /// integer, stored Names are unique, the machine has Options with StartState, every machine
        /// state has IsEndState, and every transition target names a known state.
        /// </summary>
        private static void VerifyDesignerData(MetaTextLine designer, MetaTextLine machineData)
        {
            var mstates = machineData.QueryNode("States");
            var dstates = designer.QueryNode("States") ?? designer.AddNode("States");
            var dlinks = designer.QueryNode("Links") ?? designer.AddNode("Links");
            var mainProtocol = QueryProtocol(designer);
            // Maps each state name to its numeric designer id so transitions can become links
            // between ids. It is filled first from stored states, then from each newly added one.
            var statesDict = new System.Collections.Generic.Dictionary<string, int>();
            foreach (MetaTextLine state in dstates.Nodes)
            {
                var nameNode = state.QueryNode("Name");
                if (nameNode != null)
                    statesDict.Add(nameNode.KeyValue, int.Parse(state.Key));
            }

            var initialState = machineData.QueryNode("Options").QueryNode("StartState").KeyValue;

            int order = 0;
            // New ids continue from the current state count and are padded to three digits: with
            // two stored states, the next one is 003.
            int maxId = dstates.Nodes.Count;
            foreach (MetaTextLine state in mstates.Nodes)
            {
                if (!FindState(dstates, state.Key))
                {
                    maxId++;
                    var dstate = dstates.AddNode(maxId.ToString().PadLeft(3, '0'));
                    dstate.AddChildren("Name", state.Key);
                    // States named end or idle, in any letter case, get fixed positions. All
                    // others are placed on a circle of radius 300 around (400, 400), with order as
                    // the angle in degrees.
                    switch (state.Key.ToLower())
                    {
                        case "end":
                            dstate.AddChildren("X", 800);
                            dstate.AddChildren("Y", 800);
                            break;
                        case "idle":
                            dstate.AddChildren("X", 50);
                            dstate.AddChildren("Y", 50);
                            break;
                        default:
                            dstate.AddChildren("X", 400 + 300 * Math.Cos(order * Math.PI / 180));
                            dstate.AddChildren("Y", 400 + 300 * Math.Sin(order * Math.PI / 180));
                            // The step is integer division by the current state count, which
                            // already includes the state just added. With three stored states, the
                            // first new one sits at angle 0, (700, 400), and moves order to 90.
                            // The next, with five states, sits at (400, 700) and adds 72.
                            order += 360 / dstates.Nodes.Count;
                            break;
                    }
                    // The end-state check comes first, so a state that is both an end state and
                    // the start state gets Kind End.
                    if (state.QueryNode("IsEndState").KeyValue == "True")
                        dstate.AddChildren("Kind", "End");
                    else
                        if (state.Key == initialState)
                            dstate.AddChildren("Kind", "Initial");
                        else
                            dstate.AddChildren("Kind", "Intermidiate");
                    dstate.AddChildren("W", 100);
                    dstate.AddChildren("H", 100);
                    var transitions = state.QueryNode("Transitions");
                    // IsPostpone is recorded only when a Transitions node exists, and is true when
                    // its value is 1.
                    if (transitions != null)
                        dstate.AddChildren("IsPostpone", transitions.KeyValue == "1");
                    statesDict.Add(state.Key, maxId);
                }
            }

            // Link ids restart from the link count and are numbered the same way as state ids.
            maxId = dlinks.Nodes.Count;
            foreach (MetaTextLine state in mstates.Nodes)
            {
                var transitions = state.QueryNode("Transitions");
                if (transitions != null)
                {
                    // Each transition's key is the event name, and its value is the target state
                    // name.
                    foreach (var transition in transitions.Nodes)
                    {
                        var ename = transition.Key;
                        var target = statesDict[transition.KeyValue];
                        var from = statesDict[state.Key];
                        // A link counts as present if it is stored either with the full event name
                        // or with the main protocol prefix stripped, so short-named stored links
                        // are not duplicated. New links always store the full name.
                        if (!FindLink(dlinks, ename, from, target)
                         && !FindLink(dlinks, SimplifyLinkName(ename, mainProtocol), from, target))
                        {
                            maxId++;
                            var link = dlinks.AddNode(maxId.ToString().PadLeft(3, '0'));
                            link.AddChildren("F", from);
                            link.AddChildren("T", target);
                            link.AddChildren("X", 0.5);
                            link.AddChildren("Y", 0.5);
                            link.AddChildren("EventName", ename);
                            // Kernel.Stop links are gray, events ending in .Fail or .Error are
                            // firebrick, and all others are royal blue.
                            if (ename == "Kernel.Stop")
                                link.AddChildren("C", "Gray");
                            else
                                if (ename.EndsWith(".Fail") || ename.EndsWith(".Error"))
                                    link.AddChildren("C", "FireBrick");
                                else
                                    link.AddChildren("C", "RoyalBlue");
                            var points = link.AddNode("Points");
                            // A self-transition gets one intermediate point at (0.6, 0.6) and
                            // different VpF and VpTo values than a link between two distinct
                            // states.
                            if (from == target)
                            {
                                var p1 = points.AddNode("001");
                                p1.AddChildren("X", 0.6);
                                p1.AddChildren("Y", 0.6);
                                link.AddChildren("VpF", 10);
                                link.AddChildren("VpTo", 30);
                            }
                            else
                            {
                                link.AddChildren("VpF", 0);
                                link.AddChildren("VpTo", 180);
                            }
                            // A Handler on the transition is copied onto the link as a declarative
                            // handler name.
                            var handlerNode = transition.QueryNode("Handler");
                            if (handlerNode != null)
                            {
                                link.AddChildren("H", "Declarative");
                                link.AddChildren("HN", handlerNode.KeyValue);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches on source id, target id and exact event name. Every stored link must have F, T
        /// and EventName nodes, with integer F and T values, or parsing fails.
        /// </summary>
        private static bool FindLink(MetaTextLine dlinks, string evtname, int from, int target)
        {
            foreach (MetaTextLine dl in dlinks.Nodes)
            {
                var f = dl.QueryNode("F");
                var t = dl.QueryNode("T");
                var e = dl.QueryNode("EventName");
                if (int.Parse(f.KeyValue) == from && int.Parse(t.KeyValue) == target && e.KeyValue == evtname)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Compares against each entry's Name value; entries without a Name are skipped.
        /// </summary>
        private static bool FindState(MetaTextLine dstates, string p)
        {
            foreach (MetaTextLine ds in dstates.Nodes)
            {
                var nameNode = ds.QueryNode("Name");
                if (nameNode != null)
                {
                    if (nameNode.KeyValue == p)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Strips the protocol and the one character after it: protocol Net and event Net.Open give
        /// Open. Names that do not start with the protocol come back unchanged.
        /// </summary>
        private static string SimplifyLinkName(string evtname, string mainProtocol)
        {
            return evtname.StartsWith(mainProtocol) ? evtname.Substring(mainProtocol.Length + 1) : evtname;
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
