/*
 * Writes a fixed example string to a file chosen in a native save-file dialog each time the
 * required Button, subscribed in Start, is clicked.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SFB;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileText : MonoBehaviour,IPointerDownHandler
{
	public string Title = "";
	public string Directory = "";
    public string FileName = "";
    public string Extension = "";
	private string _data = "Example text created by StandaloneFileBrowser";

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    // Use this for initialization
    void Start () {
		var button = GetComponent <Button> ();
		button.onClick.AddListener (OnClick);
	}
	
	public void OnClick () {
		var path = StandaloneFileBrowser.SaveFilePanel (Title, Directory, FileName, this.Extension);
		// A null or empty path skips the write, and an existing file at the path is overwritten.
		if (!string.IsNullOrEmpty (path)) {
			File.WriteAllText (path, _data);
		}
	}
}
