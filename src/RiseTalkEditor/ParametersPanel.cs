/*
 * Side panel that lists a Node's parameters as NodeParameter rows. Open records the node and
 * rebuilds every row from its list. AddParameter and RemoveParameter change the node first and
 * then the rows, keeping row i paired with parameter i. Instance is set in Awake, so the most
 * recently awakened panel is the one returned.
 */
using UnityEngine;
using UnityEngine.UI;
using RiseUtils;
using System.Collections.Generic;

namespace RiseTalkEditor
{
    public class ParametersPanel : SidePanel
    {
        public RectTransform content;
        public NodeParameter parameterPrefab;

        private Node node;
        [HideInInspector]
        public List<NodeParameter> nodeParameters = new List<NodeParameter>();

        private static ParametersPanel instance;
        /// <summary>
        /// Returns null until some panel has run Awake.
        /// </summary>
        public static ParametersPanel Instance
        {
            get
            {
                if (instance != null)
                {
                    return instance;
                }
                return null;
            }
        }

        public Node Node
        {
            get
            {
                return node;
            }
        }

        private void Awake()
        {
            instance = this;
        }

        public void Open(Node node)
        {
            this.node = node;
            UpdateParameters();

            Open();
        }

        /// <summary>
        /// Destroys all existing rows and creates one per parameter, in list order. A node must
        /// have been set through Open.
        /// </summary>
        public void UpdateParameters()
        {
            for (int i = 0; i < nodeParameters.Count; i++)
            {
                Destroy(nodeParameters[i].gameObject);
            }
            nodeParameters.Clear();

            for (int i = 0; i < node.parameters.Count; i++)
            {
                StringTuple st = node.parameters[i];
                NodeParameter np = Instantiate(parameterPrefab, content);
                np.Initialize(this, st);
                nodeParameters.Add(np);
            }
        }

        public void AddParameter()
        {
            node.AddParameter();

            NodeParameter np = Instantiate(parameterPrefab, content);
            // The new row starts from a default StringTuple rather than reading the node's new
            // entry.
            np.Initialize(this, new StringTuple());
            nodeParameters.Add(np);
        }

        public void RemoveParameter(int index)
        {
            node.RemoveParameter(index);
            // Object.Destroy takes effect at the end of the frame, while the row leaves
            // nodeParameters immediately. The list indices therefore shift right away.
            Destroy(nodeParameters[index].gameObject);
            nodeParameters.RemoveAt(index);
        }
    }
}
