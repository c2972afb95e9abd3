// Stands in for NGUI's UITexture, outside code that is not here: a widget that shows one texture.
using UnityEngine;

public class UITexture : MonoBehaviour
{
    public Texture mainTexture;
}
