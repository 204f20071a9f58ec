/*
 * Applies one dialogue variable change when the node runs. Deserialize reads a name, a type byte,
 * a value boxed as that type's own CLR type, and an operation. Execute later unboxes the value
 * with a matching cast and passes it to the dialogue's setters, combining it with the current
 * value for arithmetic operations. Deserialize must run before Execute, because the casts need
 * varValue boxed as the exact type.
 */
using System.IO;

namespace RiseTalk
{
    /// <summary>
    /// Sets one of the player's variables, or raises a dialogue event when the variable is of the
    /// Event type.
    /// </summary>
    public class RT_VariableNode : RT_Node
    {
        /// <summary>
        /// Key passed to every dialogue getter and setter; for type 4 it is the event name handed
        /// to OnEventNode.
        /// </summary>
        public string varName;
        /// <summary>
        /// 0 = string, 1 = bool, 2 = int, 3 = float, 4 = event, 5 = time, as the editor's variable
        /// types.
        /// </summary>
        public byte varType;
        /// <summary>
        /// Boxed by Deserialize as string, bool, int, float, double or string according to varType;
        /// Execute unboxes it with an exact cast, so for example a boxed int cannot be read here as
        /// a float.
        /// </summary>
        public object varValue;
        /// <summary>
        /// "=", "+", "-", "*" or "/".
        /// </summary>
        public string operation;

        public override void Execute()
        {
            // A type byte outside 0 to 5 matches no case, and the node changes nothing.
            switch (varType)
            {
                case 0:
                    dialogue.SetString(varName, (string)varValue);
                    break;
                case 1:
                    dialogue.SetBool(varName, (bool)varValue);
                    break;
                case 2:
                    // Arithmetic reads the current value first; with a stored 10 and i of 3, "-"
                    // stores 7 and "/" stores 3 because int division truncates. An operation not
                    // listed leaves the variable unchanged.
                    int i = (int)varValue;
                    switch (operation)
                    {
                        case "=":
                            dialogue.SetInt(varName, i);
                            break;
                        case "+":
                            dialogue.SetInt(varName, dialogue.GetInt(varName) + i);
                            break;
                        case "-":
                            dialogue.SetInt(varName, dialogue.GetInt(varName) - i);
                            break;
                        case "*":
                            dialogue.SetInt(varName, dialogue.GetInt(varName) * i);
                            break;
                        case "/":
                            dialogue.SetInt(varName, dialogue.GetInt(varName) / i);
                            break;
                    }
                    break;
                case 3:
                    // Same pattern in floats; a stored 10 and f of 4 with "/" stores 2.5.
                    float f = (float)varValue;
                    switch (operation)
                    {
                        case "=":
                            dialogue.SetFloat(varName, f);
                            break;
                        case "+":
                            dialogue.SetFloat(varName, dialogue.GetFloat(varName) + f);
                            break;
                        case "-":
                            dialogue.SetFloat(varName, dialogue.GetFloat(varName) - f);
                            break;
                        case "*":
                            dialogue.SetFloat(varName, dialogue.GetFloat(varName) * f);
                            break;
                        case "/":
                            dialogue.SetFloat(varName, dialogue.GetFloat(varName) / f);
                            break;
                    }
                    break;
                case 4:
                    // Only the name is used; the value read for an event plays no part here.
                    dialogue.OnEventNode(varName);
                    break;
                case 5:
                    // As the SetTime action: assignment goes through SetTime, adding and
                    // subtracting change the stored time as it is.
                    double t = (double)varValue;
                    // Only "=", "+" and "-" are handled for time; "*" and "/" match no case and
                    // leave the stored time unchanged.
                    switch (operation)
                    {
                        case "=":
                            dialogue.SetTime(varName, t);
                            break;
                        case "+":
                            dialogue.SetTimePure(varName, dialogue.GetTime(varName) + t);
                            break;
                        case "-":
                            dialogue.SetTimePure(varName, dialogue.GetTime(varName) - t);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads VariableNode.SerializeRTBD: the base fields, the name, the type byte, the value
        /// in that type (an empty string for events), then the operation.
        /// </summary>
        public override void Deserialize(BinaryReader reader, int version)
        {
            // The base fields come first so that the stream position matches the order in which
            // the fields were written.
            base.Deserialize(reader, version);
            varName = reader.ReadString();
            varType = reader.ReadByte();
            // Types 0 and 4 share the string read; for any other byte no value bytes are read, and
            // varValue keeps its previous content.
            switch (varType)
            {
                case 0:
                case 4:
                    varValue = reader.ReadString();
                    break;
                case 1:
                    varValue = reader.ReadBoolean();
                    break;
                case 2:
                    varValue = reader.ReadInt32();
                    break;
                case 3:
                    varValue = reader.ReadSingle();
                    break;
                case 5:
                    varValue = reader.ReadDouble();
                    break;
            }
            // Read last for every type, including bool, string and event, even though Execute
            // ignores it for those.
            operation = reader.ReadString();
        }
    }
}
