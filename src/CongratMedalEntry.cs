/*
 * Holds the label CongratPopup fills with one medal's target points.
 */
using UnityEngine;
using TMPro;

public class CongratMedalEntry : MonoBehaviour
{
    public TextMeshProUGUI m_textNumber;
}
