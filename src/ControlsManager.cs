/*
 * Shows and rebinds the keyboard and joystick controls through the cInput library. Init, which
 * must run before the other methods, maps each action name to its keyboard and joystick label.
 * ChangeKey marks a label as waiting and starts a cInput key scan. The WaitScanning coroutine
 * polls until the scan ends, then refreshes every label and allows the next rebind.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ControlsManager : MonoBehaviour
{
	[Header("Keyboard Controls")]
	public Text kJump;
	public Text kAttack;
	public Text kMagic1;
	public Text kMagic2;
	public Text kSupportMagic;
	public Text kQuickItem;
	public Text kUnused;
	public Text kDash;
	public Text kMenu;
	public Text kMap;

	[Header("Joystick Controls")]
	public Text jJump;
	public Text jAttack;
	public Text jMagic1;
	public Text jMagic2;
	public Text jSupportMagic;
	public Text jQuickItem;
	public Text jUnused;
	public Text jDash;
	public Text jMenu;
	public Text jMap;

	public Dictionary<string, Text> kDicio;
	public Dictionary<string, Text> jDicio;

	bool initialized = false;
	/// <summary>
	/// Blocks a second ChangeKey from starting while a scan started here is still being waited on.
	/// </summary>
	bool canScan;

	public void Init()
	{
		if (!initialized)
		{
			initialized = true;
			canScan = true;

			kDicio = new Dictionary<string, Text>();
			jDicio = new Dictionary<string, Text>();

			kDicio.Add("Jump",kJump);
			kDicio.Add("Attack",kAttack);
			kDicio.Add("Magic1",kMagic1);
			kDicio.Add("Magic2",kMagic2);
			kDicio.Add("SupportMagic",kSupportMagic);
			kDicio.Add("QuickItem",kQuickItem);
			kDicio.Add("Unused",kUnused);
			kDicio.Add("Dash",kDash);
			kDicio.Add("Menu",kMenu);
			kDicio.Add("Map",kMap);

			jDicio.Add("Jump",jJump);
			jDicio.Add("Attack",jAttack);
			jDicio.Add("Magic1",jMagic1);
			jDicio.Add("Magic2",jMagic2);
			jDicio.Add("SupportMagic",jSupportMagic);
			jDicio.Add ("QuickItem", jQuickItem);
			jDicio.Add ("Unused", jUnused);
			jDicio.Add("Dash",jDash);
			jDicio.Add("Menu",jMenu);
			jDicio.Add("Map",jMap);

			RefreshInputNames();
		}
	}

	/// <summary>
	/// Labels are refreshed after the reset so the screen shows the restored bindings.
	/// </summary>
	public void ResetDefault()
	{
		cInput.ResetInputs();
		RefreshInputNames();
	}

	//receives the name of the input you whant to change
	public void ChangeKey(string inputKey)
	{
		// inputKey is a prefix plus an action name. For example, "kJump" selects keyboard type 1
		// and action "Jump", while any other first letter selects joystick type 2. An action name
		// missing from the dictionaries throws.
		if (!cInput.scanning && canScan)
		{
			//if kType = 1 -> keyboard , 2 -> joystick
			int kType;
			canScan = false;

			if (inputKey[0].ToString() == "k")
				kType = 1;
			else
				kType = 2;

			string name = inputKey.Substring(1);

			if (kType == 1)
				kDicio[name].text = ". . .";
			else
				jDicio[name].text = ". . .";

			cInput.ChangeKey (name, kType, 
			                  false,false,
			                  kType == 1 ? false : true, kType == 1 ? false : true,
			                  kType == 1);

			// Labels only change after the scan finishes, since the new binding is unknown until
			// then.
			StartCoroutine(WaitScanning());
		}
	}

	IEnumerator WaitScanning()
	{
		while(cInput.scanning)
			yield return null;
		RefreshInputNames();
		canScan = true;
	}

	/// <summary>
	/// Loops over the keyboard keys only, relying on Init giving both dictionaries the same ten
	/// action names. Type 1 fetches the keyboard text and type 2 the joystick text.
	/// </summary>
	private void RefreshInputNames()
	{
		foreach (string k in kDicio.Keys) 
		{
			kDicio[k].text = cInput.GetText (k, 1);
			jDicio[k].text = cInput.GetText (k, 2);
		}
	}
}
