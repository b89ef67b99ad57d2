/*
 * Pairs a HotAction with a Windows Forms key, and data-contract serialization stores both public
 * fields.
 */
using System.Windows.Forms;
using System.Runtime.Serialization;
using UPC2.Controls.HotActions;

namespace UPC2
{
    [DataContract]
    public class HotKeyContainer
    {
        [DataMember]
        public HotAction CurrentAction;
        [DataMember]
        public Keys Key;

    }
}
