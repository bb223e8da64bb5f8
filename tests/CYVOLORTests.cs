using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The forms and Program's settings fields are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CYVOLOR.Tests
{
    public class CYVOLORTests
    {
        /// <summary>
        /// Each test starts from the default settings and a settings file of its own.
        /// </summary>
        public CYVOLORTests()
        {
            // This path names a file that does not exist yet, so a test that loads settings starts
            // with no file.
            Program.ConfigPath = TempFile();
            Program.LeftLightT = Program.CenterLightT = Program.RightLightT = 9900;
            Program.EnableEditMode = Program.EnableAdvancedMotor = Program.EnableAdvancedCond = false;
        }

        private static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), "cyvolor-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Clicks the button with the given text, as a user does.
        /// </summary>
        private static void Click(Control parent, string text)
        {
            // Each control's children are searched in turn, so buttons inside nested panels are
            // found too.
            foreach (Control c in parent.Controls)
            {
                if (c is Button && c.Text == text)
                {
                    ((Button)c).PerformClick();
                    return;
                }
                Click(c, text);
            }
        }

        /// <summary>
        /// Runs the action, closing each message box it shows as a user's OK does; returns how many.
        /// </summary>
        private static int AnswerMessages(Action act)
        {
            int shown = 0;
            // Each tick closes every form open at that moment and adds one to the count for each.
            using (Timer t = new Timer { Interval = 100 })
            {
                t.Tick += delegate
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        box.Close();
                        shown++;
                    }
                };
                t.Start();
                act();
            }
            return shown;
        }

        private static string[] Listed(frmMain f)
        {
            return f.lstProgram.Items.Cast<string>().ToArray();
        }

        [Fact]
        public void MissingSettingsFileIsWrittenWithDefaultsAndReadBack()
        {
            // With no file at ConfigPath, the file is expected to be written with these six lines,
            // and the fields are expected to hold the same values.
            Program.LoadApplicationSettings();
            Assert.Equal(new[] { "LL9900", "LC9900", "LR9900", "ED0", "MT0", "CN0" }, File.ReadAllLines(Program.ConfigPath));
            Assert.Equal(9900, Program.LeftLightT);
            Assert.False(Program.EnableAdvancedMotor);
        }

        [Fact]
        public void SettingsFileSetsFieldsAndOnlyZeroTurnsASwitchOff()
        {
            // The blank line is skipped. MTfalse and "CN 0" are not exactly 0, so those switches
            // are expected to turn on, while ED0 turns Edit mode off.
            File.WriteAllLines(Program.ConfigPath, new[] { "LL100", "LC200", "", "LR300", "ED0", "MTfalse", "CN 0" });
            Program.LoadApplicationSettings();
            Assert.Equal(new[] { 100, 200, 300 }, new[] { Program.LeftLightT, Program.CenterLightT, Program.RightLightT });
            Assert.False(Program.EnableEditMode);
            Assert.True(Program.EnableAdvancedMotor);
            Assert.True(Program.EnableAdvancedCond);
            // A value that is not a number is expected to show one message and leave its field at
            // 100, while the valid line still applies.
            File.WriteAllLines(Program.ConfigPath, new[] { "LLabc", "LC500" });
            Assert.Equal(1, AnswerMessages(Program.LoadApplicationSettings));
            Assert.Equal(new[] { 100, 500 }, new[] { Program.LeftLightT, Program.CenterLightT });
        }

        [Fact]
        public void ManualMotorStepIsDescribedInPercentAndSeconds()
        {
            // The arguments are the time pulse, then the left and right wheel pulses. 1400 gives
            // (1400 - 1000) x 2.5 ms = 1 s, 2500 gives 50% and 1500 gives -50%, and the pair is
            // expected to be described by its wheel speeds.
            SCommand cmd = new SCommand { CommandType = SCommand.SCommandTypes.Motor, CommandArgs = new List<int> { 1400, 2500, 1500 } };
            Assert.Equal("Move <Left Wheel Speed 50%, Right Wheel Speed -50%> for 1s", cmd.SpitTextDesc());
        }

        [Fact]
        public void WindowBuildsAndListsTheProgramAndUndoTakesBackTheLastChange()
        {
            using (frmMain f = new frmMain())
            {
                // The form is shown first, because PerformClick acts only on a control that can be
                // selected, which requires it to be visible.
                f.Show();
                f.cboCond.SelectedItem = "Light from Left";
                Click(f, "If");
                Click(f, "Else");
                Click(f, "End If");
                f.nudLoopCount.Value = 3;
                Click(f, "Loop");
                f.cboMotor.SelectedItem = "Turn Right";
                // 1.5 s gives a time pulse of 1000 + 1.5 x 400 = 1600, which is described back as
                // (1600 - 1000) x 2.5 ms = 1.5 s.
                f.nudMotorTime.Value = 1.5m;
                Click(f, "Add Motor");
                string[] before = Listed(f);
                Click(f, "End Loop");
                Assert.Equal(new[] { "If <Light from Left> Then", "{", "}", "Else", "{", "}", "Do for 3 Times", "{", "Turn Right for 1.5s", "}" }, Listed(f));
                // Undo restores the copy that the last AddSteps pushed, taking back End Loop only.
                Click(f, "Undo");
                Assert.Equal(before, Listed(f));
                // Before End Loop there were 9 steps: If and Loop add two each, Else adds three,
                // and End If and Add Motor add one each.
                Assert.Equal(9, f.myProgram.myCommands.Count);
            }
        }

        [Fact]
        public void AdvancedInputsAppearOnlyWhenTheirSettingsAreOn()
        {
            using (frmMain f = new frmMain())
            {
                f.Show();
                Assert.False(f.nudLeftSpeed.Visible);
                Assert.DoesNotContain("Coin Toss Comes up Heads", f.cboCond.Items.Cast<string>());
                Program.EnableAdvancedMotor = Program.EnableAdvancedCond = true;
                f.ApplySettings();
                Assert.True(f.nudLeftSpeed.Visible);
                // -100% gives 2000 - 1000 = 1000 and 30% gives 2300; a time of 0 gives the pulse
                // 1000, which is described as indefinitely.
                f.nudLeftSpeed.Value = -100;
                f.nudRightSpeed.Value = 30;
                f.nudMotorTime.Value = 0;
                Click(f, "Add Wheel Speeds");
                // Entry 2 is "exactly". FillConditions reruns on these changes, so the reset
                // button entry's text already follows them when it is selected.
                f.cboCompare.SelectedIndex = 2;
                f.nudPresses.Value = 3;
                f.cboCond.SelectedItem = "Button Pressed exactly 3 times";
                // With Not checked, Loop While stores the arguments 1 and 1, which means loop
                // while the condition does not hold.
                f.chkNot.Checked = true;
                Click(f, "Loop While");
                Assert.Equal(new[] { "Move <Left Wheel Speed -100%, Right Wheel Speed 30%> indefinitely", "Do While Not <Button Pressed exactly 3 times>", "{" }, Listed(f));
            }
        }

        [Fact]
        public void CompiledProgramDeclaresWhatItUsesBeforeEndAndSubroutinesAfter()
        {
            CommandList prog = new CommandList();
            // The arguments 1 and 0 make a loop that runs while the condition holds, so its
            // compiled form exits when neither object is seen.
            SCommand loop = new SCommand { CommandType = SCommand.SCommandTypes.Loop, CommandArgs = new List<int> { 1, 0 } };
            loop.Conditions = new List<SCommand.Condition> { new SCommand.Condition(SCommand.ConditionTypes.EitherObs) };
            SCommand ifReset = new SCommand { CommandType = SCommand.SCommandTypes.If, CommandArgs = new List<int> { 0 } };
            // The arguments are the presses and the comparison index; 3 presses with "more than or
            // equal to" are expected to compile to ResetCount >= 2, since the first run sees 0.
            ifReset.Conditions = new List<SCommand.Condition> { new SCommand.Condition(SCommand.ConditionTypes.Reset) { Args = new List<int> { 3, 0 } } };
            prog.myCommands.Add(loop);
            prog.myCommands.Add(new SCommand { CommandType = SCommand.SCommandTypes.BeginBlockLoop, CommandArgs = new List<int>() });
            prog.myCommands.Add(ifReset);
            // A second frequency of -1 gives a single-tone FREQOUT of 500 ms at 2000 Hz.
            prog.myCommands.Add(new SCommand { CommandType = SCommand.SCommandTypes.Sound, CommandArgs = new List<int> { 500, 2000, -1 } });
            string code = frmMain.CompilePBASIC(prog);
            string[] lines = code.Split('\n');
            // DO is the first step line, after all of the header's declarations.
            int steps = Array.IndexOf(lines, "DO");
            int end = Array.IndexOf(lines, "END");
            Assert.Equal("' {$STAMP BS2}", lines[0]);
            Assert.True(Array.IndexOf(lines, "object_left VAR Bit") < steps && Array.IndexOf(lines, "ResetCount VAR Byte") < steps);
            Assert.True(Array.IndexOf(lines, "Speaker PIN 4") < steps && Array.IndexOf(lines, "READ ResetData, ResetCount") < steps);
            // The BeginBlockLoop marker produces no code, so no line appears for it between DO and
            // the IF.
            Assert.Equal(new[] { "DO", "GOSUB SenseObs", "IF NOT(object_left OR object_right) THEN EXIT", "IF (ResetCount >= 2) THEN", "FREQOUT Speaker, 500, 2000", "END" }, lines.Skip(steps).Take(end - steps + 1));
            Assert.True(Array.IndexOf(lines, "SenseObs:") > end);
            // SenseObs has four statements, so its RETURN stands five lines after the label.
            Assert.Equal("RETURN", lines[Array.IndexOf(lines, "SenseObs:") + 5]);
        }

        [Fact]
        public void IdentifyCOMPortFindsTheBoardThroughTheStampEditor()
        {
            string stampw = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Stampw.exe");
            Environment.SetEnvironmentVariable("STAMPW_PORT", "COM3");
            Assert.Equal("COM3", SCommand.IdentifyCOMPort(stampw));
            Environment.SetEnvironmentVariable("STAMPW_PORT", "none");
            Assert.Equal("", SCommand.IdentifyCOMPort(stampw));
            Environment.SetEnvironmentVariable("STAMPW_PORT", null);
        }

        [Fact]
        public void OptionsAreKeptAndTheLightLimitsFollowThem()
        {
            using (frmOptions dlg = new frmOptions())
            {
                dlg.Show();
                dlg.nudLeftLight.Value = 3000;
                dlg.chkEditMode.Checked = true;
                Click(dlg, "OK");
            }
            // The fields are changed after OK has saved them, so only reading the file back can
            // restore them.
            Program.LeftLightT = 0;
            Program.EnableEditMode = false;
            Program.LoadApplicationSettings();
            Assert.Equal(3000, Program.LeftLightT);
            Assert.True(Program.EnableEditMode);
            Assert.Equal("light_left_value < 7000", new SCommand.Condition(SCommand.ConditionTypes.LightLeft).SpitBasic());
        }

        [Fact]
        public void SavedProgramOpensTheSameAndANonProgramKeepsTheCurrentOne()
        {
            string path = TempFile();
            Program.EnableAdvancedCond = true;
            using (frmMain f = new frmMain())
            {
                f.Show();
                // The reset button description carries the default of 1 press and comparison 0.
                f.cboCond.SelectedItem = "Button Pressed more than or equal to 1 times";
                Click(f, "If");
                Click(f, "Add Motor");
                string[] listed = Listed(f);
                string code = frmMain.CompilePBASIC(f.myProgram);
                f.SaveProgram(path);
                // End If is added after saving, so the lists match only if opening drops it.
                Click(f, "End If");
                f.OpenProgram(path);
                Assert.Equal(listed, Listed(f));
                Assert.Equal(code, frmMain.CompilePBASIC(f.myProgram));
                // Settings text is not a serialized program, so OpenProgram is expected to throw
                // and leave the listed program unchanged.
                File.WriteAllText(path, "LL9900");
                Assert.ThrowsAny<Exception>(() => f.OpenProgram(path));
                Assert.Equal(listed, Listed(f));
            }
        }
    }
}
