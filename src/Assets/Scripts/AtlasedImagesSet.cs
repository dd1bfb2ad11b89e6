/*
 * Holds a serialized list of sprites on a game object.
 */
using UnityEngine;
using System.Collections.Generic;

public class AtlasedImagesSet : MonoBehaviour
{
	public List<Sprite> m_spritesList;
}
