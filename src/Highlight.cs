using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Swaps the image between the hover and normal colours on pointer enter and exit, but only while
/// interactable.
/// </summary>
[RequireComponent(typeof(Image))]
public class Highlight : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	

	[SerializeField]
	private UnityEngine.UI.Selectable _linkedSelectable;
	
	[SerializeField]
	private Color _hover = Color.white;
	
	[SerializeField]
	private Color _normal = Color.white;
	
	[SerializeField]
	private bool _interactable = true;
	
	private Image _image;
	private bool _in = false;
	
	/// <summary>
	/// Whether or not this will respond to pointer actions
	/// </summary>
	public bool Interactable
	{
		get { return _interactable; }
		set { SetInteractable(value); }
	}
	
	/// <summary>
	/// Set whether or not this will respond to pointer actions
	/// </summary>
	public void SetInteractable(bool value)
	{
		// Skips the refresh when nothing changed. This matters because Update assigns every frame.
		if (_interactable == value) return;
		
		_interactable = value;
		
		RefreshColor();
	}

	void Awake()
	{
		_image = GetComponent<Image>();
	}

	public void OnPointerEnter(PointerEventData eventData)
	{			
		_in = true;
		RefreshColor();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		_in = false;
		RefreshColor();
	}
	
	/// <summary>
	/// Refreshes the color to match the state of Interactable and _in
	/// </summary>
	private void RefreshColor()
	{
		// Turning interactable off while the pointer is inside reverts to the normal colour
		// immediately.
		var isHover = Interactable && _in;
		_image.color = isHover ? _hover : _normal;
	}

	private void Update()
	{
		// Mirrors the linked selectable's interactable state. The setter repaints only on a
		// change.
		if (_linkedSelectable)
		{
			Interactable = _linkedSelectable.interactable;
		}
	}

	/// <summary>
	/// May run before Awake has cached the image, hence the fallback. Shows the normal colour while
	/// editing.
	/// </summary>
	private void OnValidate()
	{
		(_image ?? GetComponent<Image>()).color = _normal;
	}
}
