using UnityEngine;


public class GUITextureResolution : MonoBehaviour {
	
	public Texture2D ipad;
	public Texture2D iphone;

	private UITexture texture;
	private GUIResolution.Device device;
	private bool init = false;

	#region "From Start(), Refresh()"

	/// <summary>
	/// Swaps the texture for the right device on start.
	/// </summary>
	private void Start () {
	
		Refresh();
	}
		
	/// <summary>
	/// Swaps out the texture according to what device it is running on. 
	/// </summary>
	public void Refresh () {

		// Refresh may be called before Start, so the texture is looked up here.
		InitTexture();

		device = GUIResolution.instance.GetDevice();		
		if(device != null){
			switch(device.name){
			case "iPad2x":		
				texture.mainTexture = ipad;
				break;
			case "iPad":		
				texture.mainTexture = ipad;
				break;
			case "iPhone4":		
				texture.mainTexture = iphone;
				break;
			case "iPhone5":		
				texture.mainTexture = iphone;	
				break;
			case "Nexus7":		
				texture.mainTexture = ipad;
				break;	
			// Any unlisted device name gets the tablet art.
			default:
				texture.mainTexture = ipad;
				break;
			}
		} else {
			texture.mainTexture = ipad;
		}
		
	}
	
	#endregion	
	
	/// <summary>
	/// Initialize the texture variable on-demand.
	/// This is done so that we do not need to rely on Awake by design.
	/// </summary>
	private void InitTexture ()
	{
		if (init) return;
		// init is set before the lookup, so GetComponent runs only once; a missing UITexture is
		// never searched for again.
		init = true;
		
		texture = transform.GetComponent<UITexture>();
	}
}
