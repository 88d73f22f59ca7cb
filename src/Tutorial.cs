/*
 * Drives a tutorial overlay, also while editing. Enabling it shows the UI object, restarts the
 * hand-pointer tween from the begin anchor to the end anchor, and resets the blink timer.
 * Disabling it hides the UI and cancels the tween. Update turns the right-position border on and
 * off about once a second. Getters expose the grid, the place target and the row and column
 * allowed for placement.
 */
using UnityEngine;

/// <summary>
/// Update and OnEnable also run in the editor, so the blink and the hand motion appear while the
/// scene is being edited.
/// </summary>
[ExecuteInEditMode]
public class Tutorial : MonoBehaviour
{
    [SerializeField]
    private Transform m_tileGrid;

    [SerializeField]
    private Transform m_tilePlace;

    [SerializeField]
    private GameObject m_uiObject;

    [SerializeField]
    private GameObject m_handPoint;

    [SerializeField]
    private Transform m_beginHandPos;

    [SerializeField]
    private Transform m_endHandPos;

    [SerializeField]
    private GameObject m_borderRightPos;

    [SerializeField]
    private int m_rowCanPlace;

    [SerializeField]
    private int m_colCanPlace;

    public Transform TileGrid
    {
        get
        {
            return m_tileGrid;
        }
    }

    public Transform TilePlace
    {
        get
        {
            return m_tilePlace;
        }
    }

    public int RowCanPlace
    {
        get
        {
            return m_rowCanPlace;
        }
    }

    public int ColCanPlace
    {
        get
        {
            return m_colCanPlace;
        }
    }

    private float m_timeShowBorder;

    private void Update()
    {
        if (m_borderRightPos != null)
        {
            //just think ve effect khi hien thi
            m_timeShowBorder += Time.deltaTime;
            // At 60 fps the border toggles after 61 frames (about 1.02 s), so it shows for about a
            // second and hides for about a second.
            if (m_timeShowBorder > 1)
            {
                m_borderRightPos.SetActive(!m_borderRightPos.activeSelf);
                m_timeShowBorder = 0;
            }
        }
    }

    private void ResetHandpointMovement()
    {
        if(m_handPoint != null)
        {
            // Cancelling first keeps repeated calls from stacking several tweens on the same
            // pointer.
            LeanTween.cancel(m_handPoint);
            m_handPoint.transform.position = m_beginHandPos.position;
            // Each 2.5 s loop snaps back to the begin anchor and moves again instead of moving
            // back and forth.
            LeanTween.move(m_handPoint, m_endHandPos.position, 2.5f).setLoopClamp().setEaseInOutCubic();
        }
    }

    private void OnEnable()
    {
        // m_uiObject is used without a null check, so it must be assigned.
        m_uiObject.SetActive(true);

        if (m_handPoint != null)
        {
            ResetHandpointMovement();
        }

        m_timeShowBorder = 0;
    }

    private void OnDisable()
    {
        m_uiObject.SetActive(false);

        if (m_handPoint != null)
        {
            LeanTween.cancel(m_handPoint);
        }
    }

    public void ShowHandPoint(bool show)
    {
        if(m_handPoint != null)
        {
            m_handPoint.SetActive(show);
            if(show)
            {
                ResetHandpointMovement();
            }
        }
    }
}
