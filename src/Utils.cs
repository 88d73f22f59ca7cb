/*
 * Static helpers: a random enum value, the world bounds of an object's renderers, coroutines that
 * move or fade an object over time, and a rating prompt. A MonoBehaviour must start each coroutine
 * with StartCoroutine, and each one advances once per frame using Time.deltaTime.
 */
using UnityEngine;
using System.Collections;

public class Utils : MonoBehaviour
{
	public static T GetRandomEnum<T>()
	{
		System.Array values = System.Enum.GetValues(typeof(T));
		// The integer Random.Range excludes its upper bound, so any index from 0 to Length-1 can
		// come out.
		return (T)values.GetValue(UnityEngine.Random.Range(0,values.Length));
	}

    //use for sprite sheet
    public static Bounds CalculateBoundOfObject(Transform trans)
    {
        // The bounds start as a 1-unit box at the root position, so they always contain that
        // point. With no renderers the result is just that box.
        Bounds bounds = new Bounds(trans.position, Vector3.one);
        Renderer[] renderers = trans.GetComponentsInChildren<Renderer>();

        foreach (Renderer render in renderers)
        {
            bounds.Encapsulate(render.bounds);
        }
        return bounds;
    }

    // call it move objtaget from A to B over speed
    public static IEnumerator MoveOverSpeed(GameObject objectToMove, Vector3 end, float speed)
    {
        // speed should be 1 unit per second
        while (objectToMove.transform.position != end)
        {
            // Moves at most speed times deltaTime each frame. With speed 2 at 60 fps that is about
            // 0.033 units per frame, and MoveTowards lands exactly on end once it is within one
            // step, which ends the loop.
            objectToMove.transform.position = Vector3.MoveTowards(objectToMove.transform.position, end, speed * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }
    }

    // paste it move objtaget from A to B over second
    public static IEnumerator MoveOverSeconds(GameObject objectToMove, Vector3 end, float seconds)
    {
        float elapsedTime = 0;
        Vector3 startingPos = objectToMove.transform.position;
        // With seconds 2 and elapsed 1 the fraction is 0.5, so the object is halfway. If seconds
        // is 0 or less, the loop is skipped and the object snaps to end at once.
        while (elapsedTime < seconds)
        {
            objectToMove.transform.position = Vector3.Lerp(startingPos, end, (elapsedTime / seconds));
            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        // The last fraction in the loop is below 1, so this assignment is what puts the object
        // exactly on end.
        objectToMove.transform.position = end;
    }


    //FadeIn over seconds
    public static IEnumerator FadeInOverSeconds(GameObject objectToFade, float seconds)
    {
        Color fromColor = new Color();
        Color toColor = new Color();
        bool isUIorSprite = false;
        // Objects with a Renderer fade through the material colour; any other object must have an
        // Image. Either way the colour keeps its RGB and its alpha rises from the current value to
        // 1.
        if (objectToFade.GetComponent<Renderer>())
        {
            fromColor = objectToFade.GetComponent<Renderer>().material.color;
            toColor = new Color(fromColor.r, fromColor.g, fromColor.b, 1f);
        }
        else
        {
            fromColor = objectToFade.GetComponent<UnityEngine.UI.Image>().color;
            toColor = new Color(fromColor.r, fromColor.g, fromColor.b, 1f);
            isUIorSprite = true;
        }

        float elapsedTime = 0;
        while (elapsedTime < seconds)
        {
            if (isUIorSprite)
            {
                objectToFade.GetComponent<UnityEngine.UI.Image>().color = Color.Lerp(fromColor, toColor, (elapsedTime / seconds));
            }
            else
            {
                objectToFade.GetComponent<Renderer>().material.color = Color.Lerp(fromColor, toColor, (elapsedTime / seconds));
            }
            // The time is added after the yield, so the first frame applies a fraction of 0.
            yield return null;
            elapsedTime += Time.deltaTime;
        }
        if (isUIorSprite)
        {
            objectToFade.GetComponent<UnityEngine.UI.Image>().color = toColor;
        }
        else
        {
            objectToFade.GetComponent<Renderer>().material.color = toColor;
        }
    }

    //FadeOut
    public static IEnumerator FadeOutOverSeconds(GameObject objectToFade, float seconds)
    {
        // Works only on objects with a Renderer; an Image alone is not handled here.
        Color fromColor = objectToFade.GetComponent<Renderer>().material.color;
        Color toColor = new Color(fromColor.r, fromColor.g, fromColor.b, 0f);
        float elapsedTime = 0;
        while (elapsedTime < seconds)
        {
            objectToFade.GetComponent<Renderer>().material.color =
            Color.Lerp(fromColor, toColor, (elapsedTime / seconds));
            yield return null;
            elapsedTime += Time.deltaTime;
        }
        objectToFade.GetComponent<Renderer>().material.color = toColor;
    }

    public static IEnumerator FadeAlpha(object obj, float beginAlpha, float endAlpha, float seconds, float startAferSeconds = 0)
    {
        if (startAferSeconds > 0)
        {
            yield return new WaitForSeconds(startAferSeconds);
        }
        // The alpha changes at a rate per second: fading from 0 to 1 over 0.5 s adds 2 times
        // deltaTime each frame, about 0.033 at 60 fps.
        float speedFade = (endAlpha - beginAlpha) / seconds;
        // The exact type must be Image; any other object, a subclass of Image included, only waits
        // and then ends.
        if (obj.GetType() == typeof(UnityEngine.UI.Image))
        {
            UnityEngine.UI.Image image = obj as UnityEngine.UI.Image;
            Color color = image.color;
            // The image keeps its RGB. Its alpha is reset to beginAlpha, and that value shows in
            // the first step of the loop.
            color.a = beginAlpha;
            float elapsedTime = 0;
            while (elapsedTime < seconds)
            {
                color.a += speedFade * Time.deltaTime;
                image.color = color;
                yield return null;
                elapsedTime += Time.deltaTime;
            }
        }
    }

    public static void RateGame()
    {
        CoreManager.Instance.showRating();
        LocalPlayerProfile.Instance.NextRate = -1;
    }
}
