/*
 * Text box that shows a connection state through its background colour and a state label appended
 * to its text. Setting State picks the colour and label, then re-runs the Text setter on the
 * current text so that the label is added. Colour properties that are never set hold Color.Empty.
 */
using System.Drawing;
using System.Windows.Forms;

namespace UPC2.Controls
{
    public class StateTextbox : TextBox
    {
        public enum ConnectionStates
        {
            Disabled,
            Connecting,
            Connected,
            Error
        }

        public Color DisabledColor { get; set; }
        public Color ConnectingColor { get; set; }
        public Color ConnectedColor { get; set; }
        public Color ErrorColor { get; set; }

        private ConnectionStates FState = ConnectionStates.Disabled;
        /// <summary>
        /// Starts out matching the Disabled label, so the initial state and the text agree.
        /// </summary>
        private string FStateName = "Отключено";

        public StateTextbox()
        {
        }

        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // Appends ", " and the label unless the text already ends with it, so setting COM3
                // gives "COM3, " plus the label, and setting that result again leaves it
                // unchanged.
                if (!value.EndsWith(FStateName))
                    base.Text = value + ", " + FStateName;
                else
                    base.Text = value;
            }
        }

        public ConnectionStates State
        {
            get
            {
                return FState;
            }
            set
            {
                FState = value;
                switch (FState)
                {
                    case ConnectionStates.Disabled:
                        BackColor = DisabledColor;
                        FStateName = "Отключено";
                        break;
                    case ConnectionStates.Connecting:
                        BackColor = ConnectingColor;
                        FStateName = "Соединяемся";
                        break;
                    case ConnectionStates.Connected:
                        BackColor = ConnectedColor;
                        FStateName = "Соединено";
                        break;
                    case ConnectionStates.Error:
                        BackColor = ErrorColor;
                        FStateName = "Ошибка";
                        break;
                }
                Text = base.Text;
            }
        }
    }
}
