/*
 * Turns one step of a visual robot program into two forms: SpitPBASIC emits controller code and
 * SpitTextDesc builds a readable label. Both branch on CommandType and read positional values from
 * CommandArgs. If and conditional Loop steps take their test from the first Condition. Its
 * SpitBasic supplies the boolean expression, and its type also picks the GOSUB line that is
 * emitted ahead of the test. Fixed-count loops take counter names from the static curLC, which
 * every instance shares. IdentifyCOMPort separately runs an external tool and parses a port name
 * from its output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

namespace CYVOLOR
{
    /// <summary>
    /// The nested Condition carries the same attribute because a command holds a list of them.
    /// </summary>
    [Serializable]
    public class SCommand
    {
        //Actually store the data and strcuture of the command
        public SCommandTypes CommandType;
        /// <summary>
        /// The meaning of each position depends on CommandType. Motor: index 0 is a time value
        /// where 1000 means untimed, and 1 and 2 are the left and right speeds. LED: indexes 0 to 2
        /// are left, center and right (0 on, 1 off, 2 no change). Sound: 0 is shown divided by 1000
        /// as seconds, 1 and 2 are frequencies, and -1 means no second tone. If: index 0 set to 1
        /// negates. Loop: index 0 is 0 for a counted loop, and index 1 is the count or a negation
        /// flag.
        /// </summary>
        public List<int> CommandArgs; //store all of the arguemnts to each command, even the conditional. No set number for this (reccomended 4)
        /// <summary>
        /// Must hold at least one entry for If and conditional Loop commands, because they read
        /// Conditions[0]; any later entries are never read here.
        /// </summary>
        public List<Condition> Conditions;//for if statments, theyre stored in a seperate list

        /// <summary>
        /// Goes up by one for each fixed-count loop emitted by any instance, so emitting the same
        /// command twice yields two different counter names.
        /// </summary>
        public static int curLC = 0;

        /// <summary>
        /// Types without a case here, namely BeginBlockIf, BeginBlockLoop, BeforeElse and
        /// AfterElse, return an empty string and emit no code.
        /// </summary>
        public string SpitPBASIC()
        {
            string curcode = "";
                switch (CommandType)
                {
                    case SCommandTypes.Motor:
                        //send the left motor command
                        curcode += "PULSOUT MotorLeft, " + CommandArgs[1];
                        // A time value of exactly 1000 means untimed, and each wheel gets only its
                        // speed pulse. Any other value gives each wheel a second pulse carrying
                        // the time value, after PAUSE 1.
                        if (CommandArgs[0] != 1000)
                        {
                            curcode += "\nPAUSE 1\n";
                            //then if theres a time, send the pause
                            curcode += "PULSOUT MotorLeft, " + CommandArgs[0];
                        }
                        //send the right motor command
                        curcode += "\nPULSOUT MotorRight, " + CommandArgs[2];
                        if (CommandArgs[0] != 1000)
                        {
                            curcode += "\nPAUSE 1\n";
                            //again, if theres a time, send the pause
                            curcode += "PULSOUT MotorRight, " + CommandArgs[0];
                        }
                        //if theres a time, we will send a command to allow the motion to happen, otherwise it's indefinite
                        if (CommandArgs[0] != 1000)
                        {
                            // Example: a time value of 1400 gives (1400 - 1000) * 2.5 = 1000, so
                            // PAUSE 1000 is emitted. Convert.ToInt32 rounds halves to even, so
                            // 1001 gives 2.5 and emits PAUSE 2.
                            curcode += "\nPAUSE " + Convert.ToInt32((CommandArgs[0] - 1000) * 2.5);
                        }
                        break;

                    case SCommandTypes.LED:
                        // States 0 and 1 map to HIGH and LOW. Any other value, such as 2, which
                        // SpitTextDesc calls no change, emits no line for that LED.
                        switch (CommandArgs[0])
                          {
                              case 0:
                                  curcode += "HIGH LedLeft\n";
                                  break;

                              case 1:
                                  curcode += "LOW LedLeft\n";
                                  break;
                          }

                        switch (CommandArgs[1])
                        {
                            case 0:
                                curcode += "HIGH LedCenter\n";
                                break;

                            case 1:
                                curcode += "LOW LedCenter\n";
                                break;
                        }

                        switch (CommandArgs[2])
                        {
                            case 0:
                                curcode += "HIGH LedRight\n";
                                break;

                            case 1:
                                curcode += "LOW LedRight\n";
                                break;
                        }

                        break;

                    case SCommandTypes.Pause:
                        curcode = "PAUSE " + CommandArgs[0];
                        break;

                    case SCommandTypes.Sound:
                        curcode = "FREQOUT Speaker, " + CommandArgs[0] + ", " + CommandArgs[1];
                        // -1 marks a single tone, so the second frequency is appended only when
                        // present; for example, 500, 2000, -1 gives FREQOUT Speaker, 500, 2000.
                        if (CommandArgs[2] != -1)
                        {
                            curcode += ", " + CommandArgs[2];
                        }
                        break;

                    case SCommandTypes.If:
                        
                        // The GOSUB line is placed before the IF, so the sensor routine runs
                        // before the test reads its variables. For stall and Reset conditions this
                        // line is empty.
                        curcode = GoSubCondition();

                        string neg = "";
                        // Example: a flag of 1 with a LeftLine condition emits GOSUB SenseLine and
                        // then IF NOT(line_left) THEN.
                        if (CommandArgs[0] == 1)
                            neg = "NOT"; //neg is the invert
                        curcode = curcode + "IF " + neg + "(" + Conditions[0].SpitBasic() + ") THEN";
                        break;

                    case SCommandTypes.Else:
                        curcode = "ELSE";
                        break;

                    case SCommandTypes.EndIf:
                        curcode = "ENDIF";
                        break;

                    case SCommandTypes.End:
                        curcode = "END";
                        break;

                    // LOOP closes whichever DO a Loop command opened, whether counted, endless or
                    // conditional.
                    case SCommandTypes.EndLoop: //easy
                        curcode = "LOOP";
                        break;

                    case SCommandTypes.Loop:
                        // A value of 0 means a counted or endless loop. Any other value builds a
                        // conditional loop from DO plus an exit test at the top of the body.
                        if(CommandArgs[0] == 0)
                        {
                            //regular loop
                            if (CommandArgs[1] > 0)
                            {
                                //fixedloop
                                string CurrentBS2Counter = "LC" + curLC.ToString();
                                // The counter is declared and zeroed inline just before the DO.
                                // Example: with curLC at 0 and a count of 5, this emits LC0 VAR
                                // WORD, LC0 = 0, DO WHILE (LC0 < 5) and LC0 = LC0 + 1, and curLC
                                // becomes 1.
                                curLC++;
                                curcode = CurrentBS2Counter + " VAR WORD\n";
                                curcode += CurrentBS2Counter + " = 0\n";
                                curcode += "DO WHILE (" + CurrentBS2Counter + " < " + CommandArgs[1] + ")\n";
                                curcode += CurrentBS2Counter + " = " + CurrentBS2Counter + " + 1";
                                
                                //foreverloop
                            }
                            else
                            {
                                // A count of zero or less emits a bare DO with no exit test.
                                curcode = "DO";
                            }
                        }
                        else
                        {
                            //while loop

                            curcode = "DO\n";
                            curcode = curcode + GoSubCondition();

                                string negate = "";
                                // The flag is inverted because the test exits the loop. Flag 0,
                                // shown as Do While <c>, emits IF NOT(c) THEN EXIT, so the body
                                // runs while c holds. Flag 1 emits IF (c) THEN EXIT.
                                if (CommandArgs[1] == 0)
                                    negate = "NOT";
                                curcode += "IF " + negate + "(" + Conditions[0].SpitBasic() + ") THEN EXIT";
                        }
                        break;
                }

            return curcode;
        }

        /// <summary>
        /// Maps the first condition's type to a sensor routine call. Light, obstacle and line
        /// groups each get their own GOSUB, Toss gets GenerateRand, and stall, Reset and any
        /// unlisted type get an empty string.
        /// </summary>
        private string GoSubCondition()
        {
            Condition c = Conditions[0];
            if (c.CType == ConditionTypes.LightNo || c.CType == ConditionTypes.LightAny1 ||
                c.CType == ConditionTypes.LightAll3 || c.CType == ConditionTypes.LightLeft ||
                c.CType == ConditionTypes.LightRight || c.CType == ConditionTypes.LightAhead)
            {
                return "GOSUB SenseLight\n";
            }
            else if (c.CType == ConditionTypes.BothObs || c.CType == ConditionTypes.RightObs ||
                     c.CType == ConditionTypes.LeftObs || c.CType == ConditionTypes.NoObs ||
                     c.CType == ConditionTypes.EitherObs)
            {
                return "GOSUB SenseObs\n";
            }
            else if (c.CType == ConditionTypes.BothLine || c.CType == ConditionTypes.RightLine ||
                     c.CType == ConditionTypes.LeftLine || c.CType == ConditionTypes.NoLine ||
                     c.CType == ConditionTypes.EitherLine)
            {
                return "GOSUB SenseLine\n";
            }
            else if (c.CType == ConditionTypes.Toss)
            {
                return "GOSUB GenerateRand\n";
            }
            return "";
        }

        //Create a textual description
        public string SpitTextDesc()
        {
            // Block marker types render as braces: EndIf, EndLoop and BeforeElse give a closing
            // brace, and BeginBlockIf, BeginBlockLoop and AfterElse give an opening one, so the
            // listing reads as nested blocks.
            string curcode = "";
            switch (CommandType)
            {
                case SCommandTypes.LED:
                    curcode = "LED:";
                    for (int LEDCntr = 0; LEDCntr < 3; LEDCntr++)
                    {
                        switch (CommandArgs[LEDCntr])
                        {
                            case 0:
                                curcode += " ON, ";
                                break;

                            case 1:
                                curcode += " OFF, ";
                                break;

                            case 2:
                                curcode += " NO CHANGE, ";
                                break;
                        }
                    }
                    // Each state adds a phrase ending in a comma and space, and the last two
                    // characters are cut; for example, states 0, 1, 2 give "LED: ON,  OFF,  NO
                    // CHANGE".
                    curcode = curcode.Substring(0, curcode.Length - 2);
                    break;

                // Known speed pairs get names, and any other pair falls through to percentages
                // from frmMain.ConvertPWtoPer. For example, left 2500 and right 3000 reads Turn
                // Left, while left 2000 and right 2500 uses the percentage form.
                case SCommandTypes.Motor:
                    //indicate type of motion using the motor commands in terms of 1000-2000-3000
                    if (CommandArgs[1] == 2000 && CommandArgs[2] == 2000)
                        curcode = "Stop";
                    else if (CommandArgs[1] == 2500 && CommandArgs[2] == 2500)
                        curcode = "Move Forward";
                    else if (CommandArgs[1] == 1500 && CommandArgs[2] == 1500)
                        curcode = "Move Back";
                    else if (CommandArgs[1] == 2500 && CommandArgs[2] == 3000)
                        curcode = "Turn Left";
                    else if (CommandArgs[1] == 3000 && CommandArgs[2] == 2500)
                        curcode = "Turn Right";
                    else if (CommandArgs[1] == 1000 && CommandArgs[2] == 3000)
                        curcode = "Spin Left";
                    else if (CommandArgs[1] == 3000 && CommandArgs[2] == 1000)
                        curcode = "Spin Right";
                    else
                    {
                        //manual
                        curcode = "Move " + "<Left Wheel Speed " + frmMain.ConvertPWtoPer(CommandArgs[1]) + "%, ";
                        curcode += "Right Wheel Speed " + frmMain.ConvertPWtoPer(CommandArgs[2]) + "%>";
                    }
                    // Only time values above 1000 get a duration, converted by
                    // frmMain.ConvertPWtoSec; 1000 or below reads as indefinite.
                    if (CommandArgs[0] > 1000)
                    {
                        //add time and stop if applicable
                        curcode += " for " + frmMain.ConvertPWtoSec(CommandArgs[0]) + "s";
                    }
                    else
                        curcode += " indefinitely";

                    break;

                case SCommandTypes.Pause:
                    // Dividing by a float keeps fractional seconds, so 250 shows as 0.25s; the
                    // Sound duration below works the same way.
                    curcode = "Pause " + (CommandArgs[0] / 1000f) + "s";
                    break;

                case SCommandTypes.Sound:
                    curcode = "Play Sound for " + (CommandArgs[0] / 1000f) + "s at Frequency ";
                    curcode += CommandArgs[1] + "Hz";
                    if (CommandArgs[2] != -1)
                    {
                        curcode += " and " + CommandArgs[2] + "Hz";
                    }
                    break;

                case SCommandTypes.If:
                    curcode = "If";
                    if (CommandArgs[0] == 1)
                        curcode += " Not";
                    // The condition's own label goes inside angle brackets, for example If Not
                    // <Obstacle on Left> Then.
                    curcode = curcode + " <" + Conditions[0].SpitTextDesc() + "> Then";
                    break;

                case SCommandTypes.Else:
                    curcode = "Else";
                    break;

                case SCommandTypes.EndIf:
                    curcode = "}";
                    break;

                case SCommandTypes.End:
                    curcode = "End Program";
                    break;

                case SCommandTypes.Loop:
                    if (CommandArgs[0] == 0)
                    {
                        //regular loop
                        curcode = "Do";
                        // A count of exactly 0 reads as forever, and any other count is shown as a
                        // number of times.
                        if (CommandArgs[1] == 0)
                        {
                           // foreverloop
                            curcode += " forever";
                        }
                        else
                        {
                            //CommandArgs[1] determines times
                            curcode = curcode + " for " + CommandArgs[1] + " Times";
                        }
                    }
                    else
                    {
                        //while loop
                        curcode = "Do While";
                        // Flag 1 adds Not, which matches the exit test SpitPBASIC emits for the
                        // same flag.
                        if (CommandArgs[1] == 1)
                            curcode += " Not";
                        curcode = curcode + " <" + Conditions[0].SpitTextDesc() + ">";
                    }
                    break;

                case SCommandTypes.EndLoop:
                    curcode = "}";
                    break;

                // These markers exist only as text; they keep braces balanced around If, Else and
                // Loop bodies in the listing.
                case SCommandTypes.BeginBlockIf:
                case SCommandTypes.BeginBlockLoop:
                    curcode = "{";
                    break;

                case SCommandTypes.BeforeElse:
                    curcode = "}";
                    break;

                case SCommandTypes.AfterElse:
                    curcode = "{";
                    break;
            }

            return curcode;
        }

        //What type of command should we do? (stuff for if is distinguished by the conditional)
        public enum SCommandTypes { Motor, LED, Pause, Sound, If, Else, BeginBlockIf, BeginBlockLoop, EndIf, EndLoop, Loop, End, BeforeElse, AfterElse }

        [Serializable]
        public class Condition
        {
            /// <summary>
            /// The parameterless constructor leaves this at NoLine, the first ConditionTypes
            /// member, and leaves Args null.
            /// </summary>
            public ConditionTypes CType;

            /// <summary>
            /// Only Reset reads this list: Args[0] is the press count and Args[1] picks the
            /// comparison (0 at least, 1 at most, 2 exactly).
            /// </summary>
            public List<int> Args; //used for arguments for whatever conditional check we need: eg Reset

            public Condition()
            {
            }
            public Condition(ConditionTypes typ)
            {
                CType = typ;
            }
            /// <summary>
            /// Returns the expression that SpitPBASIC wraps in IF (...), which is read after the
            /// GOSUB line that GoSubCondition picks.
            /// </summary>
            public string SpitBasic()
            {
                string condcode;
                switch (CType)
                {
                    case ConditionTypes.EitherLine:
                        condcode = "line_left OR line_right";
                        break;

                    case ConditionTypes.BothLine:
                        condcode = "line_left AND line_right";
                        break;

                    case ConditionTypes.LeftLine:
                        condcode = "line_left";
                        break;

                    case ConditionTypes.RightLine:
                        condcode = "line_right";
                        break;

                    case ConditionTypes.NoLine:
                        // True only when both line readings are zero.
                        condcode = "(line_left = 0) AND (line_right = 0)";
                        break;

                    case ConditionTypes.EitherObs:
                        condcode = "object_left OR object_right";
                        break;

                    case ConditionTypes.BothObs:
                        condcode = "object_left AND object_right";
                        break;

                    case ConditionTypes.LeftObs:
                        condcode = "object_left";
                        break;

                    case ConditionTypes.RightObs:
                        condcode = "object_right";
                        break;

                    case ConditionTypes.NoObs:
                        // True only when both obstacle readings are zero.
                        condcode = "(object_left = 0) AND (object_right = 0)";
                        break;

                    case ConditionTypes.NoStall:
                        condcode = "Stall = 0";
                        break;

                    case ConditionTypes.YesStall:
                        condcode = "Stall = 1";
                        break;

                    case ConditionTypes.Toss:
                        condcode = "CoinFlip > 32768";
                        break;

                    case ConditionTypes.Reset:
                        string compar = " ";
                        switch (Args[1])
                        {
                            case 0:
                                compar = ">= ";
                                break;

                            case 1:
                                compar = "<= ";
                                break;

                            case 2:
                                compar = "= ";
                                break;
                        }
                        // The emitted bound is one below the count the user sees. Example: Args of
                        // 3 and 0 emit ResetCount >= 2, while SpitTextDesc says more than or equal
                        // to 3 times.
                        condcode = "ResetCount " + compar + (Args[0] - 1);
                        break;

                    case ConditionTypes.LightLeft:
                        // Each threshold is subtracted from 10000, and the reading must fall below
                        // the result; for example, LeftLightT of 3000 gives light_left_value <
                        // 7000.
                        condcode = "light_left_value < " + (10000 - Program.LeftLightT);
                        break;

                    case ConditionTypes.LightAhead:
                        condcode = "light_center_value < " + (10000 - Program.CenterLightT);
                        break;

                    case ConditionTypes.LightRight:
                        condcode = "light_right_value < " + (10000 - Program.RightLightT);
                        break;

                    case ConditionTypes.LightAll3:
                        condcode = "light_left_value < " + (10000 - Program.LeftLightT) + " AND light_center_value < " + (10000 - Program.CenterLightT) + " AND light_right_value < " + (10000 - Program.RightLightT);
                        break;

                    case ConditionTypes.LightAny1:
                        condcode = "light_left_value < " + (10000 - Program.LeftLightT) + " OR light_center_value < " + (10000 - Program.CenterLightT) + " OR light_right_value < " + (10000 - Program.RightLightT);
                        break;

                    case ConditionTypes.LightNo:
                        // Uses >= on the same three bounds joined by AND, so this expression is
                        // the negation of LightAny1.
                        condcode = "light_left_value >= " + (10000 - Program.LeftLightT) + " AND light_center_value >= " + (10000 - Program.CenterLightT) + " AND light_right_value >= " + (10000 - Program.RightLightT);
                        break;

                    // Every ConditionTypes member has a case above, so this branch is reached only
                    // for values outside the enum, and it yields an empty expression.
                    default:
                        condcode = "";
                        break;
                }
                return condcode;
            }

            //spit an english description
            public string SpitTextDesc()
            {
                switch (CType)
                {
                    case ConditionTypes.EitherLine:
                        return "Line on Either Side";

                    case ConditionTypes.BothLine:
                        return "Line on Both Sides";

                    case ConditionTypes.LeftLine:
                        return "Line on Left";

                    case ConditionTypes.RightLine:
                        return "Line on Right";

                    case ConditionTypes.NoLine:
                        return "No Line";

                    case ConditionTypes.EitherObs:
                        return "Obstacle on Either Side";

                    case ConditionTypes.BothObs:
                        return "Obstacle on Both Sides";

                    case ConditionTypes.LeftObs:
                        return "Obstacle on Left";

                    case ConditionTypes.RightObs:
                        return "Obstacle on Right";

                    case ConditionTypes.NoObs:
                        return "No Obstacle";

                    case ConditionTypes.NoStall:
                        return "Motor Not Stalled";

                    case ConditionTypes.YesStall:
                        return "Motor Stalled";

                    case ConditionTypes.Toss:
                        return "Coin Toss Comes up Heads";

                    case ConditionTypes.Reset:
                        string compar = " ";
                        switch (Args[1])
                        {
                            case 0:
                                compar = "more than or equal to ";
                                break;

                            case 1:
                                compar = "less than or equal to ";
                                break;

                            case 2:
                                compar = "exactly ";
                                break;
                        }
                        // Args[0] is shown unchanged here, unlike the expression from SpitBasic,
                        // which subtracts one.
                        return "Button Pressed " + compar + Args[0] + " times";

                    case ConditionTypes.LightLeft:
                        return "Light from Left";

                    case ConditionTypes.LightAhead:
                        return "Light from Ahead";

                    case ConditionTypes.LightRight:
                        return "Light from Right";

                    case ConditionTypes.LightAll3:
                        return "Light from all 3 sides";

                    case ConditionTypes.LightAny1:
                        return "Light from any 1 side";

                    case ConditionTypes.LightNo:
                        return "Light from no side";

                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Values follow declaration order from NoLine = 0; GoSubCondition groups them by sensor.
        /// </summary>
        public enum ConditionTypes { NoLine, LeftLine, RightLine, BothLine, EitherLine, NoObs, LeftObs, RightObs, BothObs, EitherObs, NoStall, YesStall, Toss, Reset, LightLeft, LightAhead, LightRight, LightAll3, LightAny1, LightNo }

        /// <summary>
        /// Runs the program at StmpPath with identify arguments and returns a port name parsed from
        /// its output. It returns an empty string when the run fails before output is read or the
        /// match text is absent.
        /// </summary>
        public static string IdentifyCOMPort(string StmpPath)
        {
            //create command args for to execute bstc
             string COMPort = "";
             Process SI_Proc;
             SI_Proc = new Process();
             SI_Proc.StartInfo.UseShellExecute = false;
             SI_Proc.StartInfo.RedirectStandardOutput = true;
             SI_Proc.StartInfo.FileName = StmpPath;
             SI_Proc.StartInfo.Arguments = "/Identify /NoPrompts";

             string ToParse = "";
             try {
                 SI_Proc.Start();
                 // Output is read to the end before WaitForExit, which is the order the Process
                 // class needs to keep the child from blocking on a full output pipe.
                 ToParse = SI_Proc.StandardOutput.ReadToEnd();
                 SI_Proc.WaitForExit();
             }
             catch (Exception ex) {
                 // Errors are shown through Program.ErrorShow rather than thrown; a failure before
                 // the read leaves ToParse empty, so no port is found.
                 Program.ErrorShow(ex);
             }
             SI_Proc.Dispose();

             //parse the output
             int foundidx = ToParse.IndexOf("BASIC Stamp 2");
             // IndexOf returns -1 when the text is absent, and COMPort then stays an empty string.
             if (foundidx > -1)
             {
                 // The port name is the four characters starting twelve before the match.
                 COMPort = ToParse.Substring(foundidx - 12, 4);
             }

             return COMPort;
        }
    }
}
