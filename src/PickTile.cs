/*
 * Drives one draggable puzzle piece through pick, drop and return. On press it grows the piece to
 * board scale, lifts it above the pointer and refreshes the board's blocks. On release it either
 * places the piece through GridMap or sends it back to its tray slot at scale 0.6, toggling the
 * hand-pointer hint. Start must run before any press, because it fixes the vertical lift from the
 * children's layout.
 */
using UnityEngine;

public class PickTile : MonoBehaviour
{
    public enum TILE_TYPE
    {
        SHAPE_3x3 = 0,
        SHAPE_3xL = 1,
        SHAPE_5x1 = 2,
        SHAPE_2x2 = 3,
        SHAPE_4x1 = 4,
        SHAPE_1x3 = 5,
        SHAPE_2xL = 6,
        SHAPE_1x1 = 7,

        COUNT
    }

    float m_offsetX;
    float m_offsetY = 2f;
    Vector3 beginPos = Vector3.zero;
    Transform beginSlot;
    /// <summary>
    /// Tray position the piece snaps back to after a tap, a failed drop or a cancelled drag.
    /// </summary>
    Vector3 initPos = Vector3.zero;

    bool isPick = false;

    /// <summary>
    /// Set to true each time the object is enabled; when false, a press is ignored apart from
    /// marking the piece as picked.
    /// </summary>
    public bool canPickTiles = true;

    public bool isGrayScale = false;

    [SerializeField] Material grayScale;
    [SerializeField] Material spriteDefault;

    public TILE_TYPE type;

    public float OffsetY
    {
        get
        {
            return m_offsetY;
        }
    }
    public Vector3 InitPos
    {
        get
        {
            return initPos;
        }
        set
        {
            initPos = value;
        }
    }

    private void OnEnable()
    {
        canPickTiles = true;
    }

    // Use this for initialization
    void Start()
    {
        isPick = false;

        float minY = 0;


        if (transform.childCount > 0)
        {
            minY = transform.GetChild(0).localPosition.y;

            for (int i = 1; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).localPosition.y < minY)
                {
                    minY = transform.GetChild(i).localPosition.y;
                }
            }
        }

        // Subtracting the lowest child's y keeps the bottom row a fixed gap above the pointer:
        // children at y -1, 0 and 1 give minY -1 and a lift of 3.
        m_offsetY -= minY;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnMouseDownEvent()
    {
        isPick = true;

        if (!canPickTiles)
            return;

        Vector3 m_mousePos = Input.mousePosition;
        transform.localScale = new Vector3(GridMap.SCALE_FACTOR, GridMap.SCALE_FACTOR, 1f);
        Vector3 t_worldPos = Camera.main.ScreenToWorldPoint(m_mousePos);
        transform.position = new Vector3(t_worldPos.x + m_offsetX, t_worldPos.y + m_offsetY, 0);
        // Recorded so that release can tell a tap, where the position is unchanged, from a drag.
        beginPos = transform.position;

        // Every occupied cell asks its Block to refresh its sprite before the drag begins.
        for (int i = 0; i < GridMap.BoardSize; ++i)
        {
            for (int j = 0; j < GridMap.BoardSize; ++j)
            {
                if (GridMap.Instance.blockOnMap[i, j] != null)
                {
                    GridMap.Instance.blockOnMap[i, j].GetComponent<Block>().UpdateSprite();
                }
            }
        }

        GridMap.Instance.ShowHandPointTutorial(false);
    }

    public void OnMouseMoveEvent()
    {
    }

    // Event on mouse up
    public void OnMouseUpEvent()
    {
        if (transform.position == beginPos)
        {
            //CASE WITH TAPING
            transform.GetComponent<RectTransform>().localScale = new Vector3(0.6f, 0.6f, 0.6f);
            transform.position = InitPos;

            GridMap.Instance.ShowHandPointTutorial(true);
        }
        else
        {
            // Both the tutorial rule and the board fit must pass; the null second argument goes
            // straight to PlaceTileOnGridMap.
            if (GridMap.Instance.CanPlaceInTutorial(transform) && GridMap.Instance.CanPlaceTileOnMap(transform))
            {
                GridMap.Instance.PlaceTileOnGridMap(transform, null);
            }
            else
            {
                //CASE WITH DRAGING AND CAN NOT PLACE TO THE BOARD
                GridMap.Instance.RemoveAllShadow();
                // Shadows are cleared first so that no placement preview stays on the board after
                // the piece returns.
                transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
                transform.position = InitPos;

                GridMap.Instance.ShowHandPointTutorial(true);
            }
        }
    }

    public void CancelDrag()
    {
        if(isPick == true)
        {
            transform.position = InitPos;
            transform.localScale = new Vector3(0.6f, 0.6f);
        }
    }

    public void GrayScaleTile()
    {
        int len = transform.childCount;

        for (int i = 0; i < len; ++i)
        {
            // Each child needs a SpriteRenderer, since the material is set on it directly.
            transform.GetChild(i).GetComponent<SpriteRenderer>().material = grayScale;
        }
    }
    public void ResetColor()
    {
        int len = transform.childCount;

        for (int i = 0; i < len; ++i)
        {
            transform.GetChild(i).GetComponent<SpriteRenderer>().material = spriteDefault;
        }
    }
}
