/*
 * Dialog for a new product goal, built from a dialog description embedded in this assembly and
 * shown at 600 by 450. QueryGoalDescriptor turns the form into a goal in Initial status, with the
 * lead as its only author.
 */
using Zalnovel.Dialogs;
using System.Reflection;

namespace Zalnovel.Ide.Plugins.TaskManagement.Dialogs
{
    public class AddProduct : DescriptorEditor
    {
        public AddProduct()
            : base(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.TaskManagement.MetaText.addproduct.dialog", "Добавить продукт", "Добавить новую цель по разработке продукта", 600, 450)
        {
        }

        public string Id
        {
            get { return FData.QueryNode("Id").KeyValue; }
            set { FData.QueryNode("Id").KeyValue = value; }
        }

        /// <summary>
        /// Each field is read by node name, so these names must match the ones in the embedded
        /// dialog description.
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
                ComponentName = FData.QueryNode("ComponentName").KeyValue
            };
        }

    }
}
