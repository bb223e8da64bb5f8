/*
 * Holds an editable list of stamp commands and can build a deep copy of another list, so editing
 * the copy's commands, argument lists or conditions leaves the source unchanged.
 */
using System.Collections.Generic;
using System.IO.Ports;


namespace CYVOLOR
{
    public class CommandList
    {
        public List<SCommand> myCommands; //contains a list of stamp commands

        /// <summary>
        /// make blank command list
        /// </summary>
        public CommandList()
        {
            myCommands = new List<SCommand>();
        }
        
        /// <summary>
        /// copys a current list and returns it
        /// </summary>
        /// <param name="argmyCommands">the commands to copy the current state of</param>
        public CommandList(List<SCommand> argmyCommands)
        {
            // A null source gives a null list rather than an empty one, so callers must check
            // myCommands before using it.
            if (argmyCommands == null)
            {
                myCommands = null;
                return;
            }
            myCommands = new List<SCommand>();
            foreach (SCommand cmd in argmyCommands)
            {
                // Null entries are kept as nulls at the same positions, so indexes in the copy
                // match the source.
                if (cmd == null)
                {
                    myCommands.Add(null);
                    continue;
                }
                SCommand copy = new SCommand();
                copy.CommandType = cmd.CommandType;
                // Argument lists are copied into new lists, because a shared list would let an
                // edit to one command change the other.
                copy.CommandArgs = cmd.CommandArgs == null ? null : new List<int>(cmd.CommandArgs);
                if (cmd.Conditions != null)
                {
                    copy.Conditions = new List<SCommand.Condition>();
                    foreach (SCommand.Condition cond in cmd.Conditions)
                    {
                        if (cond == null)
                        {
                            copy.Conditions.Add(null);
                            continue;
                        }
                        // Each condition is rebuilt from its type, then given its own copy of
                        // Args.
                        SCommand.Condition condCopy = new SCommand.Condition(cond.CType);
                        condCopy.Args = cond.Args == null ? null : new List<int>(cond.Args);
                        copy.Conditions.Add(condCopy);
                    }
                }
                myCommands.Add(copy);
            }
        }

    }
}
