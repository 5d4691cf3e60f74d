/*
 * Keeps a Selectable interactable only while the Toggle on its parent is on, checked at Start and
 * every frame, in the editor too. The parent must carry a Toggle.
 */
using UnityEngine;
using UnityEngine.UI;

using SolviraDevelopment.Parameters;

[RequireComponent(typeof(Selectable))]
[ExecuteInEditMode]
public class HideInputfield : MonoBehaviour {
	#region Private Variables
	private Selectable graphic;
	private Toggle target;
	#endregion Private Variables

	#region Unity Methodes
	public void Start() {
		graphic = GetComponent<Selectable>();
		target = graphic.transform.parent.GetComponent<Toggle>();
		graphic.interactable = target.isOn;
	}

   
    private void Update() {
		graphic.interactable = target.isOn;
	}
	#endregion Unity Methodes
}
