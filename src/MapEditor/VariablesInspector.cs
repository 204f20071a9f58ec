/*
 * Foldable Inspector section that lists VariableData entries, with one VariableDataViewer row per
 * entry. The list passed to SetVariables is kept by reference, so row edits, additions and
 * deletions change the caller's list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using System;

namespace MapEditor
{
    public class VariablesInspector : MonoBehaviour, IDrawer
    {
        public TextMeshProUGUI title;
        public RectTransform content;
        public RectTransform variablesContent;
        public RectTransform foldArrow;

        List<VariableDataViewer> variableViewers = new List<VariableDataViewer>();
        public List<VariableData> variables;

        protected Action saveAction;

        public virtual void SetVariables(string name, List<VariableData> variables, Action saveAction)
        {
            this.variables = variables;
            variableViewers.Clear();
            this.saveAction = saveAction;
            title.text = name;
           
            // Rows are created in list order. Each row later finds its entry by sibling position,
            // so row order and list order must stay aligned.
            for (int i = 0; i < variables.Count; i++)
            {
                VariableDataViewer varDataView = Inspector.Instance.GetDrawer<VariableDataViewer>(variablesContent);
                varDataView.Init(this, i);
                variableViewers.Add(varDataView);
            }
        }

        public virtual void AddVariable()
        {
            VariableDataViewer varDataView = Inspector.Instance.GetDrawer<VariableDataViewer>(variablesContent);
           
            // Appends a default entry, then initializes the new row with the last index.
            variables.Add(new VariableData());
            varDataView.Init(this,variables.Count - 1);
            variableViewers.Add(varDataView);
        }

        public void Delete(VariableDataViewer viewer, int index)
        {
            // Removes the entry at the row's index, drops the row from the list of viewers and
            // returns it to the pool.
            variables.RemoveAt(index);
            variableViewers.Remove(viewer);

            viewer.Clear();
        }

        public void Clear()
        {
            Inspector.Instance.ToPool(this);
        }

        public string FieldName => "Actions";

        public void ToogleContent()
        {
            // Flips the content's visibility. The arrow is turned 180 degrees while the content is
            // open and reset when it is closed.
            content.gameObject.SetActive(!content.gameObject.activeInHierarchy);
            if (content.gameObject.activeInHierarchy)
            {
                foldArrow.eulerAngles = new Vector3(0,0,180);
            }
            else
            {
                foldArrow.eulerAngles = Vector3.zero;
            }
        }
    }
}
