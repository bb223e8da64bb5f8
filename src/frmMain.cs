using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace CYVOLOR
{
    /// <summary>
    /// The main window: the user builds the program step by step, sees each step in plain English,
    /// and compiles it to PBASIC and downloads it to the BASIC Stamp 2. Its controls are made in code.
    /// </summary>
    public partial class frmMain : Form
    {
        internal CommandList myProgram = new CommandList(); //the program being built
        private Stack<CommandList> undoList = new Stack<CommandList>(); //the program as it was before each change
        private List<SCommand.ConditionTypes> condTypes = new List<SCommand.ConditionTypes>(); //the type of each entry of cboCond

        //the motor presets, by the names SpitTextDesc gives them, with their left and right wheel pulses
        private static readonly string[] MotorNames = { "Move Forward", "Move Back", "Turn Left", "Turn Right", "Spin Left", "Spin Right", "Stop" };
        private static readonly int[] MotorLeft = { 2500, 1500, 2500, 3000, 1000, 3000, 2000 };
        private static readonly int[] MotorRight = { 2500, 1500, 3000, 2500, 3000, 1000, 2000 };

        /// <summary>
        /// The declarations every program starts with. The pins are those of the robot the program
        /// is written for; ResetCount counts the runs since the download in EEPROM, so the first
        /// run after a download sees 0.
        /// </summary>
        private const string PBASICHeader =
            "' {$STAMP BS2}\n" +
            "' {$PBASIC 2.5}\n" +
            "IrRecRight PIN 0\n" +
            "LedRight PIN 1\n" +
            "IrLedRight PIN 2\n" +
            "LightRight PIN 3\n" +
            "Speaker PIN 4\n" +
            "LightCenter PIN 5\n" +
            "LightLeft PIN 6\n" +
            "LineLeft PIN 7\n" +
            "LineRight PIN 8\n" +
            "IrLedLeft PIN 9\n" +
            "IrRecLeft PIN 10\n" +
            "LedCenter PIN 11\n" +
            "MotorRight PIN 12\n" +
            "MotorLeft PIN 13\n" +
            "LedLeft PIN 14\n" +
            "Stall PIN 15\n" +
            "line_left VAR Bit\n" +
            "line_right VAR Bit\n" +
            "object_left VAR Bit\n" +
            "object_right VAR Bit\n" +
            "light_left_value VAR Word\n" +
            "light_center_value VAR Word\n" +
            "light_right_value VAR Word\n" +
            "CoinFlip VAR Word\n" +
            "ResetCount VAR Byte\n" +
            "ResetData DATA 0\n" +
            "READ ResetData, ResetCount\n" +
            "WRITE ResetData, ResetCount + 1\n";

        /// <summary>
        /// The subroutines that the steps GOSUB, each ending in RETURN.
        /// </summary>
        private const string PBASICSubroutines =
            "SenseLight:\n" +
            "HIGH LightLeft\n" +
            "HIGH LightCenter\n" +
            "HIGH LightRight\n" +
            "PAUSE 3\n" +
            "RCTIME LightLeft, 1, light_left_value\n" +
            "RCTIME LightCenter, 1, light_center_value\n" +
            "RCTIME LightRight, 1, light_right_value\n" +
            "RETURN\n" +
            "SenseObs:\n" +
            "FREQOUT IrLedLeft, 1, 38500\n" +
            "object_left = ~IrRecLeft\n" +
            "FREQOUT IrLedRight, 1, 38500\n" +
            "object_right = ~IrRecRight\n" +
            "RETURN\n" +
            "SenseLine:\n" +
            "line_left = LineLeft\n" +
            "line_right = LineRight\n" +
            "RETURN\n" +
            "GenerateRand:\n" +
            "RANDOM CoinFlip\n" +
            "RETURN\n";

        internal ListBox lstProgram = new ListBox { Dock = DockStyle.Left, Width = 380 };
        private FlowLayoutPanel pnlSteps = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
        private FlowLayoutPanel pnlAdvMotor = new FlowLayoutPanel { AutoSize = true, Margin = Padding.Empty };
        private FlowLayoutPanel pnlAdvCond = new FlowLayoutPanel { AutoSize = true, Margin = Padding.Empty };
        internal ComboBox cboMotor = Combo(MotorNames);
        internal NumericUpDown nudMotorTime = Num(0, 60, 1, 1);
        internal NumericUpDown nudLeftSpeed = Num(-100, 100, 0, 0);
        internal NumericUpDown nudRightSpeed = Num(-100, 100, 0, 0);
        private ComboBox cboLedLeft = Combo("ON", "OFF", "NO CHANGE");
        private ComboBox cboLedCenter = Combo("ON", "OFF", "NO CHANGE");
        private ComboBox cboLedRight = Combo("ON", "OFF", "NO CHANGE");
        private NumericUpDown nudPause = Num(0, 65, 1, 1);
        private NumericUpDown nudSoundTime = Num(0, 65, 1, 1);
        private NumericUpDown nudFreq1 = Num(0, 32767, 2000, 0);
        private NumericUpDown nudFreq2 = Num(0, 32767, 0, 0);
        internal ComboBox cboCond = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 280 };
        internal CheckBox chkNot = new CheckBox { Text = "Not", AutoSize = true };
        internal ComboBox cboCompare = Combo("more than or equal to", "less than or equal to", "exactly");
        internal NumericUpDown nudPresses = Num(0, 255, 1, 0);
        internal NumericUpDown nudLoopCount = Num(0, 65535, 0, 0);

        public frmMain()
        {
            Text = "CYVOLOR";
            ClientSize = new System.Drawing.Size(1000, 420);
            Controls.Add(pnlSteps);
            Controls.Add(lstProgram);
            AddRow(pnlSteps, Lbl("Motor"), cboMotor, Lbl("for seconds (0 = indefinitely)"), nudMotorTime, Btn("Add Motor", btnMotor_Click));
            AddRow(pnlAdvMotor, Lbl("Left wheel %"), nudLeftSpeed, Lbl("Right wheel %"), nudRightSpeed, Btn("Add Wheel Speeds", btnWheels_Click));
            AddRow(pnlSteps, pnlAdvMotor);
            AddRow(pnlSteps, Lbl("LEDs left"), cboLedLeft, Lbl("center"), cboLedCenter, Lbl("right"), cboLedRight, Btn("Add LEDs", btnLED_Click));
            AddRow(pnlSteps, Lbl("Pause seconds"), nudPause, Btn("Add Pause", btnPause_Click));
            AddRow(pnlSteps, Lbl("Sound seconds"), nudSoundTime, Lbl("Hz"), nudFreq1, Lbl("and Hz (0 = one tone)"), nudFreq2, Btn("Add Sound", btnSound_Click));
            AddRow(pnlSteps, Lbl("Condition"), cboCond, chkNot);
            AddRow(pnlAdvCond, Lbl("Button pressed"), cboCompare, nudPresses, Lbl("times"));
            AddRow(pnlSteps, pnlAdvCond);
            AddRow(pnlSteps, Btn("If", btnIf_Click), Btn("Else", btnElse_Click), Btn("End If", btnEndIf_Click), Btn("Loop While", btnLoopWhile_Click));
            AddRow(pnlSteps, Lbl("Loop times (0 = forever)"), nudLoopCount, Btn("Loop", btnLoop_Click), Btn("End Loop", btnEndLoop_Click), Btn("End", btnEnd_Click));
            AddRow(pnlSteps, Btn("Undo", btnUndo_Click), Btn("Open", btnOpen_Click), Btn("Save", btnSave_Click), Btn("Options", btnOptions_Click), Btn("Download", btnDownload_Click));
            cboCompare.Width = 160;
            // The reset button condition's description carries the presses and the comparison.
            cboCompare.SelectedIndexChanged += FillConditions;
            nudPresses.ValueChanged += FillConditions;
            ApplySettings();
        }

        /// <summary>
        /// Converts a wheel pulse width to a percent of full speed: 2000 is stop, 3000 full forward
        /// (100) and 1000 full reverse (-100).
        /// </summary>
        public static int ConvertPWtoPer(int pw)
        {
            return (pw - 2000) / 10;
        }

        /// <summary>
        /// Converts a motor time pulse to seconds, on the (pw - 1000) x 2.5 ms scale of the PAUSE
        /// that SCommand.SpitPBASIC emits.
        /// </summary>
        public static double ConvertPWtoSec(int pw)
        {
            return (pw - 1000) * 2.5 / 1000;
        }

        /// <summary>
        /// The whole program as PBASIC for a BASIC Stamp 2: the declarations, each step in order,
        /// END, then the subroutines that the steps GOSUB.
        /// </summary>
        public static string CompilePBASIC(CommandList prog)
        {
            string curcode = PBASICHeader;
            foreach (SCommand cmd in prog.myCommands)
            {
                string stepcode = cmd.SpitPBASIC();
                // Block markers give no code and add no line.
                if (stepcode != "")
                {
                    curcode += stepcode + "\n";
                }
            }
            return curcode + "END\n" + PBASICSubroutines;
        }

        /// <summary>
        /// Shows the wheel speed and reset button inputs and the advanced conditions only when
        /// their settings are on.
        /// </summary>
        internal void ApplySettings()
        {
            pnlAdvMotor.Visible = Program.EnableAdvancedMotor;
            pnlAdvCond.Visible = Program.EnableAdvancedCond;
            FillConditions(null, EventArgs.Empty);
        }

        /// <summary>
        /// Lists the conditions that can be picked by their descriptions; stall, coin toss and reset
        /// button only when Advanced conditions is on.
        /// </summary>
        private void FillConditions(object sender, EventArgs e)
        {
            int idx = cboCond.SelectedIndex;
            cboCond.Items.Clear();
            condTypes.Clear();
            foreach (SCommand.ConditionTypes typ in Enum.GetValues(typeof(SCommand.ConditionTypes)))
            {
                // NoStall, YesStall, Toss and Reset stand together in ConditionTypes.
                if (Program.EnableAdvancedCond || typ < SCommand.ConditionTypes.NoStall || typ > SCommand.ConditionTypes.Reset)
                {
                    condTypes.Add(typ);
                    cboCond.Items.Add(MakeCondition(typ).SpitTextDesc());
                }
            }
            cboCond.SelectedIndex = Math.Max(0, Math.Min(idx, cboCond.Items.Count - 1));
        }

        /// <summary>
        /// A condition of the given type; Reset takes the presses and the comparison entered.
        /// </summary>
        private SCommand.Condition MakeCondition(SCommand.ConditionTypes typ)
        {
            SCommand.Condition cond = new SCommand.Condition(typ);
            if (typ == SCommand.ConditionTypes.Reset)
            {
                cond.Args = new List<int> { (int)nudPresses.Value, cboCompare.SelectedIndex };
            }
            return cond;
        }

        /// <summary>
        /// A step of the given type and arguments.
        /// </summary>
        private static SCommand Step(SCommand.SCommandTypes typ, params int[] args)
        {
            SCommand cmd = new SCommand();
            cmd.CommandType = typ;
            cmd.CommandArgs = new List<int>(args);
            return cmd;
        }

        /// <summary>
        /// A step of the given type and arguments that tests the picked condition.
        /// </summary>
        private SCommand CondStep(SCommand.SCommandTypes typ, params int[] args)
        {
            SCommand cmd = Step(typ, args);
            cmd.Conditions = new List<SCommand.Condition> { MakeCondition(condTypes[cboCond.SelectedIndex]) };
            return cmd;
        }

        /// <summary>
        /// Keeps the program for Undo, appends the steps at its end and lists it again.
        /// </summary>
        private void AddSteps(params SCommand[] steps)
        {
            undoList.Push(new CommandList(myProgram.myCommands));
            myProgram.myCommands.AddRange(steps);
            ListProgram();
        }

        private void ListProgram()
        {
            lstProgram.Items.Clear();
            foreach (SCommand cmd in myProgram.myCommands)
            {
                lstProgram.Items.Add(cmd.SpitTextDesc());
            }
        }

        /// <summary>
        /// The motor time pulse for the seconds entered; 0 gives 1000, which runs indefinitely.
        /// </summary>
        private int MotorTime()
        {
            return 1000 + (int)(nudMotorTime.Value * 400);
        }

        private void btnMotor_Click(object sender, EventArgs e)
        {
            AddSteps(Step(SCommand.SCommandTypes.Motor, MotorTime(), MotorLeft[cboMotor.SelectedIndex], MotorRight[cboMotor.SelectedIndex]));
        }

        private void btnWheels_Click(object sender, EventArgs e)
        {
            // A wheel speed in percent is 10 pulse units a percent around stop (2000).
            AddSteps(Step(SCommand.SCommandTypes.Motor, MotorTime(), 2000 + (int)nudLeftSpeed.Value * 10, 2000 + (int)nudRightSpeed.Value * 10));
        }

        private void btnLED_Click(object sender, EventArgs e)
        {
            // The entries stand in the order of the values: 0 ON, 1 OFF, 2 NO CHANGE.
            AddSteps(Step(SCommand.SCommandTypes.LED, cboLedLeft.SelectedIndex, cboLedCenter.SelectedIndex, cboLedRight.SelectedIndex));
        }

        private void btnPause_Click(object sender, EventArgs e)
        {
            AddSteps(Step(SCommand.SCommandTypes.Pause, (int)(nudPause.Value * 1000)));
        }

        private void btnSound_Click(object sender, EventArgs e)
        {
            // A second frequency of -1 plays one tone only.
            int freq2 = nudFreq2.Value == 0 ? -1 : (int)nudFreq2.Value;
            AddSteps(Step(SCommand.SCommandTypes.Sound, (int)(nudSoundTime.Value * 1000), (int)nudFreq1.Value, freq2));
        }

        private void btnIf_Click(object sender, EventArgs e)
        {
            AddSteps(CondStep(SCommand.SCommandTypes.If, chkNot.Checked ? 1 : 0), Step(SCommand.SCommandTypes.BeginBlockIf));
        }

        private void btnElse_Click(object sender, EventArgs e)
        {
            AddSteps(Step(SCommand.SCommandTypes.BeforeElse), Step(SCommand.SCommandTypes.Else), Step(SCommand.SCommandTypes.AfterElse));
        }

        private void btnEndIf_Click(object sender, EventArgs e)
        {
            AddSteps(Step(SCommand.SCommandTypes.EndIf));
        }

        private void btnLoop_Click(object sender, EventArgs e)
        {
            // A count of 0 loops forever.
            AddSteps(Step(SCommand.SCommandTypes.Loop, 0, (int)nudLoopCount.Value), Step(SCommand.SCommandTypes.BeginBlockLoop));
        }

        private void btnLoopWhile_Click(object sender, EventArgs e)
        {
            // [1] of 0 loops while the condition holds, 1 while it does not.
            AddSteps(CondStep(SCommand.SCommandTypes.Loop, 1, chkNot.Checked ? 1 : 0), Step(SCommand.SCommandTypes.BeginBlockLoop));
        }

        private void btnEndLoop_Click(object sender, EventArgs e)
        {
            AddSteps(Step(SCommand.SCommandTypes.EndLoop));
        }

        private void btnEnd_Click(object sender, EventArgs e)
        {
            AddSteps(Step(SCommand.SCommandTypes.End));
        }

        private void btnUndo_Click(object sender, EventArgs e)
        {
            if (undoList.Count > 0)
            {
                myProgram = undoList.Pop();
                ListProgram();
            }
        }

        /// <summary>
        /// Writes the program's steps to a file.
        /// </summary>
        internal void SaveProgram(string path)
        {
            using (FileStream fs = File.Create(path))
            {
                new BinaryFormatter().Serialize(fs, myProgram.myCommands);
            }
        }

        /// <summary>
        /// Reads a program written by SaveProgram in place of the current one, which Undo gives back;
        /// a file that is not a program throws and the current program stays.
        /// </summary>
        internal void OpenProgram(string path)
        {
            List<SCommand> opened;
            using (FileStream fs = File.OpenRead(path))
            {
                opened = (List<SCommand>)new BinaryFormatter().Deserialize(fs);
            }
            undoList.Push(myProgram);
            myProgram = new CommandList();
            myProgram.myCommands = opened;
            ListProgram();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            RunFileDialog(new SaveFileDialog(), SaveProgram);
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            RunFileDialog(new OpenFileDialog(), OpenProgram);
        }

        /// <summary>
        /// Asks for a program file and acts on it; an error is shown and the program stays.
        /// </summary>
        private void RunFileDialog(FileDialog dlg, Action<string> act)
        {
            dlg.Filter = "CYVOLOR programs (*.cyv)|*.cyv|All files (*.*)|*.*";
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    act(dlg.FileName);
                }
                catch (Exception ex)
                {
                    Program.ErrorShow(ex);
                }
            }
        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
            if (new frmOptions().ShowDialog(this) == DialogResult.OK)
            {
                ApplySettings();
            }
        }

        /// <summary>
        /// Writes the program to CYVOLOR.bs2 beside the exe and downloads it to the board through
        /// the Stamp editor; in Edit mode the editor opens the file instead.
        /// </summary>
        private void btnDownload_Click(object sender, EventArgs e)
        {
            string bs2Path = Program.ExeFolder + @"\CYVOLOR.bs2";
            try
            {
                string COMPort = "";
                if (!Program.EnableEditMode)
                {
                    COMPort = SCommand.IdentifyCOMPort(Program.StampEditorPath);
                    if (COMPort == "")
                    {
                        MessageBox.Show("The BASIC Stamp was not found. Check that it is connected and switched on.", "CYVOLOR", MessageBoxButtons.OK);
                        return;
                    }
                }
                File.WriteAllText(bs2Path, CompilePBASIC(myProgram));
                if (Program.EnableEditMode)
                {
                    Process.Start(Program.StampEditorPath, "\"" + bs2Path + "\"");
                    return;
                }
                Process DL_Proc = new Process();
                DL_Proc.StartInfo.UseShellExecute = false;
                DL_Proc.StartInfo.RedirectStandardOutput = true;
                DL_Proc.StartInfo.FileName = Program.StampEditorPath;
                DL_Proc.StartInfo.Arguments = "/Download /NoPrompts /" + COMPort + " \"" + bs2Path + "\"";
                DL_Proc.Start();
                string said = DL_Proc.StandardOutput.ReadToEnd();
                DL_Proc.WaitForExit();
                string result = DL_Proc.ExitCode == 0 ? "The program was downloaded." : "The download failed.";
                DL_Proc.Dispose();
                MessageBox.Show(result + "\n" + said, "CYVOLOR", MessageBoxButtons.OK);
            }
            catch (Exception ex)
            {
                Program.ErrorShow(ex);
            }
        }

        /// <summary>
        /// Adds the controls to the panel as one row.
        /// </summary>
        internal static void AddRow(FlowLayoutPanel pnl, params Control[] ctls)
        {
            pnl.Controls.AddRange(ctls);
            pnl.SetFlowBreak(ctls[ctls.Length - 1], true);
        }

        internal static Label Lbl(string text)
        {
            return new Label { Text = text, AutoSize = true, Margin = new Padding(3, 7, 3, 0) };
        }

        internal static Button Btn(string text, EventHandler click)
        {
            Button btn = new Button { Text = text, AutoSize = true };
            btn.Click += click;
            return btn;
        }

        internal static NumericUpDown Num(decimal min, decimal max, decimal val, int decimals)
        {
            return new NumericUpDown { Minimum = min, Maximum = max, DecimalPlaces = decimals, Increment = decimals == 0 ? 1 : 0.1m, Value = val, Width = 70 };
        }

        private static ComboBox Combo(params string[] items)
        {
            ComboBox cbo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            cbo.Items.AddRange(items);
            cbo.SelectedIndex = 0;
            return cbo;
        }
    }
}
