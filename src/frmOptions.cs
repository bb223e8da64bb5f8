/*
 * Lets the user change the three light thresholds and the Edit mode, Advanced motor and Advanced
 * conditions switches held in Program's static fields. Each control takes its value from those
 * fields when the dialog is built, so it opens on the current settings. Only OK copies the control
 * values back and calls Program.SaveSettings; the buttons' DialogResults close the dialog, and
 * after OK frmMain reapplies the settings.
 */
using System;
using System.Windows.Forms;

namespace CYVOLOR
{
    /// <summary>
    /// The options dialog: the three light thresholds and the Edit mode, Advanced motor and
    /// Advanced conditions switches. OK keeps them with Program.SaveSettings; Cancel changes nothing.
    /// </summary>
    public class frmOptions : Form
    {
        /// <summary>
        /// frmMain.Num builds these with no decimal places, so a threshold is a whole number from 0
        /// to 10000.
        /// </summary>
        internal NumericUpDown nudLeftLight = frmMain.Num(0, 10000, Program.LeftLightT, 0);
        internal NumericUpDown nudCenterLight = frmMain.Num(0, 10000, Program.CenterLightT, 0);
        internal NumericUpDown nudRightLight = frmMain.Num(0, 10000, Program.RightLightT, 0);
        internal CheckBox chkEditMode = new CheckBox { Text = "Edit mode (open the program in the Stamp editor)", AutoSize = true, Checked = Program.EnableEditMode };
        internal CheckBox chkAdvMotor = new CheckBox { Text = "Advanced motor (wheel speeds)", AutoSize = true, Checked = Program.EnableAdvancedMotor };
        internal CheckBox chkAdvCond = new CheckBox { Text = "Advanced conditions (stall, coin toss, reset button)", AutoSize = true, Checked = Program.EnableAdvancedCond };

        public frmOptions()
        {
            Text = "Options";
            ClientSize = new System.Drawing.Size(380, 220);
            FlowLayoutPanel pnl = new FlowLayoutPanel { Dock = DockStyle.Fill };
            Controls.Add(pnl);
            frmMain.AddRow(pnl, frmMain.Lbl("Left light threshold"), nudLeftLight);
            frmMain.AddRow(pnl, frmMain.Lbl("Center light threshold"), nudCenterLight);
            frmMain.AddRow(pnl, frmMain.Lbl("Right light threshold"), nudRightLight);
            frmMain.AddRow(pnl, chkEditMode);
            frmMain.AddRow(pnl, chkAdvMotor);
            frmMain.AddRow(pnl, chkAdvCond);
            Button btnOK = frmMain.Btn("OK", btnOK_Click);
            // Cancel needs no handler: its DialogResult alone closes the dialog and leaves
            // Program's fields as they were.
            Button btnCancel = frmMain.Btn("Cancel", null);
            // A click on either button also closes the dialog with that result, so after OK
            // frmMain sees DialogResult.OK and calls ApplySettings.
            btnOK.DialogResult = DialogResult.OK;
            btnCancel.DialogResult = DialogResult.Cancel;
            // Enter and Esc act as OK and Cancel.
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            frmMain.AddRow(pnl, btnOK, btnCancel);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The controls have no decimal places, so the casts to int lose nothing.
            Program.LeftLightT = (int)nudLeftLight.Value;
            Program.CenterLightT = (int)nudCenterLight.Value;
            Program.RightLightT = (int)nudRightLight.Value;
            Program.EnableEditMode = chkEditMode.Checked;
            Program.EnableAdvancedMotor = chkAdvMotor.Checked;
            Program.EnableAdvancedCond = chkAdvCond.Checked;
            Program.SaveSettings();
        }
    }
}
