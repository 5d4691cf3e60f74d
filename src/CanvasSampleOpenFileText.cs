/*
 * Shows the text of a file picked in a native open-file dialog. Start subscribes OnClick to the
 * required Button, and OnClick turns the first chosen path into a file URI that a coroutine loads
 * into the output Text.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SFB;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileText : MonoBehaviour, IPointerDownHandler
{
	public string Title = "";
	public string FileName = "";
	public string Directory = "";
    public string Extension = "";
    public bool Multiselect = false;
	public Text output;
    
	public void OnPointerDown (PointerEventData eventData)
	{
	}

    // Use this for initialization
    [System.Obsolete]
    void Start () {
		Button button = GetComponent <Button> ();
		button.onClick.AddListener (OnClick);
	}

	[System.Obsolete]
	void OnClick () {
		var paths = StandaloneFileBrowser.OpenFilePanel (Title, Directory, this.Extension, Multiselect);
		if (0 < paths.Length) {
			// Only the first path is read, even when Multiselect returns several, and an empty
			// result does nothing; System.Uri turns a local path into a file URI that WWW can
			// load.
			StartCoroutine (OutputRoutine (new System.Uri (paths [0]).AbsoluteUri));
		}
	}

	[System.Obsolete]
	private IEnumerator OutputRoutine (string url) {
		var loader = new WWW (url);
		yield return loader;
		output.text = loader.text;
	}
}
