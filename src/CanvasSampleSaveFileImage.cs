/*
 * Saves a generated PNG through a native save-file dialog. Awake paints a 100×100 red RGB24
 * texture, encodes it once to PNG bytes and destroys the texture, so every click of the required
 * Button writes the same cached bytes to the chosen path.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SFB;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileImage : MonoBehaviour, IPointerDownHandler
{
	public string Title = "";
	public string Directory = "";
    public string FileName = "";
    public string Extension = "";
    private byte[] _textureBytes;

	private void Awake () {
		// create dummy texture
		var size = 100;
		var texture = new Texture2D (size, size, TextureFormat.RGB24, false);
		for (var x = 0; x < size; ++x) {
			for (var y = 0; y < size; ++y) {
				texture.SetPixel (x, y, Color.red);
			}
		}
		// Apply commits the SetPixel writes to the texture before it is encoded.
		texture.Apply ();

		// encode texture
		_textureBytes = texture.EncodeToPNG ();

		// cleanup
		Destroy (texture);
	}


    public void OnPointerDown(PointerEventData eventData)
    {
    }

    // Use this for initialization
    void Start () {
		var button = GetComponent <Button>();
		button.onClick.AddListener (OnClick);
	}

	public void OnClick () {
		var path = StandaloneFileBrowser.SaveFilePanel (Title, Directory, FileName, this.Extension);
		// A null or empty path writes nothing, and an existing file is overwritten.
		if (!string.IsNullOrEmpty (path)) {
			File.WriteAllBytes (path, _textureBytes);
		}
	}

}
