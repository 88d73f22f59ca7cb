/*
 * Moves a tile with the pointer during a UI drag and asks GridMap to preview where it would land.
 * Both handlers turn the pointer's screen position into world space and place the object OffsetY
 * above it at z 0. When canDragable is false, both do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Draggable : MonoBehaviour, IBeginDragHandler, IDragHandler
{
    private float OffsetX;
    private float OffsetY = 2.5f;


    public GameObject cellMaps;

    public GameObject grid;

    private GameObject Canvas;

    private Transform beginSlot;

    private GameObject[] shadowCell;

    public bool canDragable = true;

    private Vector3 firstPos = Vector3.zero;
    private Vector3 initPos = Vector3.zero;

    public Vector3 InitPos { get => initPos; set => initPos = value; }

    private GameObject imgTouchAreaTrick;

    public bool isTutorialCell;
    public int firstCellTargetRow;
    public int firstCellTargetCol;
    public int step;

    // Start is called before the first frame update
    void Start()
    {

    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!canDragable)
            return;

        var t_pos = eventData.position;
        // The vertical offset is taken from the PickTile component when the drag starts, and
        // OnDrag reuses it in place of the 2.5 default.
        OffsetY = gameObject.GetComponent<PickTile>().OffsetY;
        var t_worldPoint = Camera.main.ScreenToWorldPoint(t_pos);
        transform.position = new Vector3(t_worldPoint.x + OffsetX , t_worldPoint.y + OffsetY, 0);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!canDragable)
            return;

        var t_pos = eventData.position;
        var t_worldPoint = Camera.main.ScreenToWorldPoint(t_pos);
        transform.position = new Vector3(t_worldPoint.x + OffsetX, t_worldPoint.y + OffsetY, 0);

        GridMap.Instance.ShowShadownOnMap(transform);
    }
}
