/*
 * A button that can't take focus and never draws the dotted focus rectangle.
 */
using System.Windows.Forms;

namespace XMLSync {
    public class CustomButton : Button {
        public CustomButton() {
            SetStyle(ControlStyles.Selectable, false);
        }
        protected override bool ShowFocusCues {
            get {
                return false;
            }
        }
    }
}
