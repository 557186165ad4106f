/*
 * A single inventory slot holding a queue of stacked objects, whose count UpdateCount writes into
 * the slot's count label.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventorySlotLogic : MonoBehaviour
{
    #region Attributes
    #region Internal
    /// <summary>
    /// Created in Awake, so UpdateCount works only after Awake has run.
    /// </summary>
    private Queue<GameObject> content;

    public string currentObjectName { private get; set; } = "";

    private Image SlotBackground;
    private Image SlotIcon;
    private TextMeshProUGUI SlotCount;
    #endregion
    #endregion


    #region Methods
    #region MonoBehaviour
    private void Awake()
    {
        content = new Queue<GameObject>();
    }
    #endregion

    private void UpdateCount()
    {
        SlotCount.text = content.Count.ToString();
    }
    #endregion
}
