/*
 * Computes a canvas size that keeps the 750x1334 design aspect on the current screen.
 */
using UnityEngine;

public class GameDefines {
	public const float DESIGN_HEIGHT = 1334;
    public const float DESIGN_WIDTH = 750;
    public const float DESIGN_OTHOR = 6.67f;

    private static float canvasWidth = -1;
    private static float canvasHeight = -1;

    public static float CANVAS_WIDTH {
        get {
            // Negative means not yet computed; the first read caches both values for good.
            if(canvasWidth < 0) {
                CalculateCanvas();
            }
            return canvasWidth;
        }
    }

    public static float CANVAS_HEIGHT {
        get {
            if(canvasHeight < 0) {
                CalculateCanvas();
            }
            return canvasHeight;
        }
    }

    private static void CalculateCanvas() {
        // 0.5622189 is 750/1334: narrower screens keep width 750, e.g. 1080x2340 gives height
        // 1625; others keep height 1334.
        if((float)Screen.width/Screen.height < 0.5622189f)
        {
            canvasWidth = DESIGN_WIDTH;
            canvasHeight = DESIGN_WIDTH * Screen.height / Screen.width;
        }
        else
        {
            canvasHeight = DESIGN_HEIGHT;
            canvasWidth = DESIGN_HEIGHT * Screen.width / Screen.height;
        }
    }
}
