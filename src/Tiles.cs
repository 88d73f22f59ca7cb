/*
 * Component on tile objects; all of its methods have empty bodies.
 */
using UnityEngine;

public class Tiles : MonoBehaviour
{
	void Start ()
    {
		
	}
	
	void Update ()
    {
		
	}

    public void ChangeSpriteColor()
    {
    }

    public void GrayScaleColor()
    {
    }
}
