/*
 * Evaluates a list of expressions against the dialogue and routes to one of two nodes depending on
 * the combined result. Execute combines the expressions with AND or OR and stores the outcome,
 * which GetNextNode then reads. Execute must therefore run first; until it does, the stored result
 * is false and the second transition is used. Deserialize reads the id, the combine mode, both
 * transitions, the expressions and the parameter pairs in that fixed order.
 */
using System.IO;
using RiseUtils;

namespace RiseTalk
{
    public class RT_ConditionNode : RT_Node
    {
        public int expressionType;
        public RT_Expression[] expressions;

        private bool condition;
        public bool Condition { get { return condition; } }

        public override void Execute()
        {
            // 0 means AND, and every other value is treated as OR. Both loops stop at the first
            // expression that decides the result, so later expressions are not evaluated. With no
            // expressions, AND yields true and OR yields false.
            if (expressionType == 0)
            {
                // AND
                condition = true;
                for (int i = 0; i < expressions.Length; i++)
                {
                    if (!expressions[i].Evaluate(dialogue))
                    {
                        condition = false;
                        break;
                    }
                }
            }
            else
            {
                // OR
                condition = false;
                for (int i = 0; i < expressions.Length; i++)
                {
                    if (expressions[i].Evaluate(dialogue))
                    {
                        condition = true;
                        break;
                    }
                }
            }
        }

        public override int GetNextNode()
        {
            if (condition)
            {
                // transitions[0] is the target when the condition is true and transitions[1] when
                // it is false, matching the order in which Deserialize reads them.
                return transitions[0];
            }
            else
            {
                return transitions[1];
            }
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            // deserialize id
            id = reader.ReadInt32();
            // deserialize expression type
            expressionType = reader.ReadInt32();
            // deserialize two transitions
            transitions = new int[2];
            transitions[0] = reader.ReadInt32();
            transitions[1] = reader.ReadInt32();
            // deserialize the expressions

            int n = reader.ReadInt32();
            expressions = new RT_Expression[n];
            for (int i = 0; i < n; i++) {
                RT_Expression expression = default(RT_Expression);
                // The expression kind byte decides which fields follow in the stream. Kinds
                // outside 0 to 6 read nothing more and leave the entry at its default value.
                expression.expressionType = reader.ReadByte();

                switch (expression.expressionType) {
                    case 0:
                        expression.varName = reader.ReadString();
                        expression.varType = reader.ReadByte();
                        // The value's type follows the variable type byte: 0 is a string, 1 a
                        // bool, 2 an int and 3 a float. Any other byte reads no value, and reading
                        // goes straight on to the comparator.
                        switch (expression.varType) {
                            case 0:
                                expression.varValue = reader.ReadString();
                                break;
                            case 1:
                                expression.varValue = reader.ReadBoolean();
                                break;
                            case 2:
                                expression.varValue = reader.ReadInt32();
                                break;
                            case 3:
                                expression.varValue = reader.ReadSingle();
                                break;
                        }
                        expression.comparator = reader.ReadString();
                        break;
                    case 1:
                    // Kinds 1, 4 and 6 share a layout of a name followed by a comparator, with no
                    // value.
                    case 4:
                    case 6:
                        expression.varName = reader.ReadString();
                        expression.comparator = reader.ReadString();
                        break;
                    case 2:
                    case 3:
                        expression.varName = reader.ReadString();
                        // Kinds 2 and 3 carry a second name between the variable name and the
                        // comparator.
                        expression.auxName = reader.ReadString();
                        expression.comparator = reader.ReadString();
                        break;
                    case 5:
                        expression.varName = reader.ReadString();
                        // Kind 5 always stores an int value, with no type byte in front of it.
                        expression.varValue = reader.ReadInt32();
                        expression.comparator = reader.ReadString();
                        break;
                }

                expressions[i] = expression;
            }
            // number of parameters
            n = reader.ReadInt32();
            // deserialize parameters
            parameters = new StringTuple[n];
            for (int i = 0; i < n; i++)
            {
                parameters[i] = new StringTuple(reader.ReadString(), reader.ReadString());
            }
        }
    }
}
