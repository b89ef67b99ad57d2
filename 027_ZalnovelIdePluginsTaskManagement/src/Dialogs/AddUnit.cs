/*
 * Dialog for a new unit goal, loaded from an embedded dialog description. Besides building the
 * goal descriptor, it exposes the protocol name, the protocol id and four option flags read from
 * the form.
 */
using System.Reflection;
using Zalnovel.Dialogs;

namespace Zalnovel.Ide.Plugins.TaskManagement.Dialogs
{
    public class AddUnit : DescriptorEditor
    {
        public AddUnit()
            : base(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.TaskManagement.MetaText.addunit.dialog", "Добавить модуль", "Добавить новую цель по разработке модуля", 600, 450)
        {
        }

        public string Id
        {
            get { return FData.QueryNode("Id").KeyValue; }
            set { FData.QueryNode("Id").KeyValue = value; }
        }

        public string Protocol
        {
            get { return FData.QueryNode("ProtocolName").KeyValue; }
            set { FData.QueryNode("ProtocolName").KeyValue = value; }
        }

        /// <summary>
        /// Each flag here and below is true only when the node text is exactly "True"; any other
        /// text, including lower-case "true", reads as false.
        /// </summary>
        public bool MakeProtocolDocumentation
        {
            get { return FData.QueryNode("MakeProtocolDocumentation").KeyValue == "True"; }
        }

        public bool MakeUnitDocumentation
        {
            get { return FData.QueryNode("MakeUnitDocumentation").KeyValue == "True"; }
        }

        public bool CreateUnitTemplate
        {
            get { return FData.QueryNode("CreateUnitTemplate").KeyValue == "True"; }
        }

        public bool CreateProtocolTemplate
        {
            get { return FData.QueryNode("CreateProtocolTemplate").KeyValue == "True"; }
        }

        public string ProtocolId
        {
            get { return FData.QueryNode("ProtocolId").KeyValue; }
        }

        /// <summary>
        /// Builds a goal in Initial status with the lead as its single author; the component name
        /// is taken from the UnitName node.
        /// </summary>
        internal GoalDescriptor QueryGoalDescriptor()
        {
            return new GoalDescriptor
            {
                Id = Id,
                Name = FData.QueryNode("Name").KeyValue,
                Status = GoalStatus.Initial,
                Customer = FData.QueryNode("Customer").KeyValue,
                Authors = { new GoalAuthor(FData.QueryNode("Lead").KeyValue) },
                Description = FData.QueryNode("Goal").KeyValue,
                SuccessCriterio = FData.QueryNode("SuccessCriteria").KeyValue,
                ComponentName = FData.QueryNode("UnitName").KeyValue,
            };
        }

    }
}
