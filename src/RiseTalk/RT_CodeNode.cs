/*
 * Runs a single command written as text in the form Name(arg1,arg2) when the dialogue executes
 * this node, changing the player's inventory or technologies. Execute splits the command into a
 * name and comma-separated arguments through GetParameterString, dispatches on the name, checks
 * the argument count and parses each argument. When any check fails it logs an error instead of
 * acting. The command text is read from the binary stream after the fields that the base
 * Deserialize reads.
 */
using System.IO;
using UnityEngine;
using RiseUtils;

namespace RiseTalk
{
    public class RT_CodeNode : RT_Node
    {
        public string code;

        public override void Execute()
        {
            // get method name
            string methodName = code.Substring(0, code.IndexOf("("));
            // The name is everything before the first '('. A command with no '(' makes IndexOf
            // return -1, and Substring then throws.
            string[] parameterString = GetParameterString();
            switch (methodName)
            {
                // For AddItem(x,n), x is first parsed as a numeric item ID and, if that fails,
                // used as an item name, while n must parse as an int. For example, AddItem(12,3)
                // adds three of item 12, and AddItem(Rope,1) looks up an item named Rope.
                case "AddItem":
                    // check if we have the exact number of parameters
                    if (parameterString.Length == 2)
                    {
                        // check if first parameter is an integer
                        if (int.TryParse(parameterString[0], out int itemCode))
                        {
                            // get the item
                            Item item = ItemFactory.CreateFromID(itemCode);
                            // check item validity
                            if (item != null)
                            {
                                // check if the second parameter is an integer
                                if (int.TryParse(parameterString[1], out int quantity))
                                {
                                    // add the item
                                    MenuManager.Instance.inventory.AddItem(item, quantity, true);
                                }
                                else
                                {
                                    Debug.LogError("CodeNode: Invalid quantity in method AddItem, quantity: " + parameterString[1]);
                                }
                            }
                            else
                            {
                                // Reached when the ID parses as an integer but CreateFromID
                                // returns null for it.
                                Debug.LogError("CodeNode: Invalid item code in method AddItem, item code: " + itemCode);
                            }
                        }
                        else
                        {
                            // we assume the parameter is an item name
                            Item item = ItemFactory.CreateFromName(parameterString[0]);
                            // check item validity
                            if (item != null)
                            {
                                // check if the second parameter is an integer
                                if (int.TryParse(parameterString[1], out int quantity))
                                {
                                    // add the item
                                    MenuManager.Instance.inventory.AddItem(item, quantity, true);
                                }
                                else
                                {
                                    Debug.LogError("CodeNode: Invalid quantity in method AddItem.");
                                }
                            }
                            else
                            {
                                // Reached when the first argument is not an integer and
                                // CreateFromName returns null for it.
                                Debug.LogError("CodeNode: Invalid item code in method AddItem, item code: " + parameterString[0]);
                            }
                        }
                    }
                    else
                    {
                        // Any argument count other than exactly two ends here, including empty
                        // parentheses, which split into one empty element.
                        Debug.LogError("CodeNode: AddItem requires two parameters (itemCode, quantity)");
                    }
                    break;
                // RemoveItem uses the same parsing and checks as AddItem, trying the ID first and
                // then the name. It passes the parsed quantity to the inventory's RemoveItem.
                case "RemoveItem":
                    // check if we have the exact number of parameters
                    if (parameterString.Length == 2)
                    {
                        // check if first parameter is an integer
                        if (int.TryParse(parameterString[0], out int itemCode))
                        {
                            // get the item
                            Item item = ItemFactory.CreateFromID(itemCode);
                            // check item validity
                            if (item != null)
                            {
                                // check if the second parameter is an integer
                                if (int.TryParse(parameterString[1], out int quantity))
                                {
                                    // remove the item
                                    MenuManager.Instance.inventory.RemoveItem(item, quantity);
                                }
                                else
                                {
                                    Debug.LogError("CodeNode: Invalid quantity in method RemoveItem, quantity: " + parameterString[1]);
                                }
                            }
                            else
                            {
                                Debug.LogError("CodeNode: Invalid item code in method RemoveItem, item code: " + itemCode);
                            }
                        }
                        else
                        {
                            // we assume the parameter is an item name
                            Item item = ItemFactory.CreateFromName(parameterString[0]);
                            // check item validity
                            if (item != null)
                            {
                                // check if the second parameter is an integer
                                if (int.TryParse(parameterString[1], out int quantity))
                                {
                                    // remove the item
                                    MenuManager.Instance.inventory.RemoveItem(item, quantity);
                                }
                                else
                                {
                                    Debug.LogError("CodeNode: Invalid quantity in method RemoveItem.");
                                }
                            }
                            else
                            {
                                Debug.LogError("CodeNode: Invalid item code in method RemoveItem, item code: " + parameterString[0]);
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("CodeNode: RemoveItem requires two parameters (itemCode, quantity)");
                    }
                    break;
                // AddTechnology takes one technology name. Empty parentheses still pass the count
                // check because splitting an empty string gives one empty element.
                case "AddTechnology":
                    // check if we have the exact number of parameters
                    if (parameterString.Length == 1)
                    {
                        // try to get the technology
                        Technology technology = TechnologyDatabase.Instance.Get(parameterString[0]);
                        // check technology is valid
                        if (technology != null)
                        {
                            GameManager.Instance.player.AddTechnology(technology);
                        }
                        else
                        {
                            Debug.LogError("CodeNode: Invalid technology name in method AddTechnology, name: " + parameterString[0]);
                        }
                    }
                    else
                    {
                        Debug.LogError("CodeNode: AddTechnology requires only one parameter (technologyName)");
                    }
                    break;
                default:
                    // Names are matched exactly and case-sensitively against the three cases
                    // above. Anything else ends here, including a name with a space before '(',
                    // such as "AddItem (1,2)".
                    Debug.LogError("CodeNode: Invalid method name: " + methodName);
                    break;
            }
        }
        public override void Deserialize(BinaryReader reader, int version)
        {
            // The base fields must be read first so that the code string is taken from the right
            // position in the stream.
            base.Deserialize(reader, version);
            code = reader.ReadString();
        }
        private string[] GetParameterString()
        {
            int index = code.IndexOf("(");
            int length = "(".Length;
            // Takes the text between the first '(' and the first ')' and splits it on commas
            // without trimming. For "AddItem(12,3)", index is 7 and ')' is at 12, so Substring(8,
            // 4) gives "12,3" and the result is ["12","3"]. Spaces after commas stay in the
            // pieces. int.TryParse's default style accepts surrounding spaces, but names are
            // passed on with the spaces still in them.
            return code.Substring(index + length, code.IndexOf(")") - index - length).Split(',');
        }
    }
}
