/*
 * Owns the list of Variable rows and tells listeners when it changes. VarsChanged fires after an
 * add, after a name edit ends, after a type change and after a deletion. A deletion first raises
 * VarDeleted with the variable being removed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RiseUtils {
	public class VariablesPanel : SidePanel {
		#region Delegates
		public delegate void EmptyDelegate();
		public delegate void VarDeleteDelegate(Variable variable);
		#endregion

		#region Public Fields
		public RectTransform content;
		public Variable variablePrefab;
		public List<Variable> variables = new List<Variable>();
		#endregion

		#region Events
		public event EmptyDelegate VarsChanged;
		public event VarDeleteDelegate VarDeleted;
		#endregion

		#region Public Methods
		public void AddVariableFromButton() {
			AddVariable();
		}

		public Variable AddVariable() {
			Variable variable = Instantiate(variablePrefab, content, false);
			variable.VariablesPanel = this;
			variables.Add(variable);
			// Both listeners are attached per variable, so edits to any row reach the panel's
			// events.
			variable.nameField.onEndEdit.AddListener(VarNameChanged);
			variable.onTypeChanged.AddListener(OnVarsChanged);
			OnVarsChanged();
			return variable;
		}

		public void VarNameChanged(string name) {
			OnVarsChanged();
		}

		public void OnVarsChanged() {
			if (VarsChanged != null)
				VarsChanged();
		}

		public void OnVarDeleted(Variable variable) {
			if (VarDeleted != null)
				VarDeleted(variable);
			OnVarsChanged();
		}

		public void Delete(Variable variable) {
			variables.Remove(variable);
			// Listeners run after the variable is out of the list but before it is destroyed.
			OnVarDeleted(variable);
			Destroy(variable.gameObject);
		}

		public void Clear() {
			// Clear raises neither event.
			for (int i = 0; i < variables.Count; i++) {
				Destroy(variables[i].gameObject);
			}
			variables.Clear();
		}
		#endregion
	}
}
