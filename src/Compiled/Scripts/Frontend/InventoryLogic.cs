/*
 * Holds references to the inventory UI's slot containers and single slots. On Awake it gathers
 * each container's InventorySlotLogic children into one array per category.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryLogic : MonoBehaviour
{
    /// <summary>
    /// Slot categories. The first six match the container parents below, and the last three match
    /// the single Hat, MaskUpper and MaskLower slots.
    /// </summary>
    public enum slotTypes
    {
        Storage,
        Hotbar,
        SkillsPassive,
        SkillsActive,
        Equipment,
        Modifier,
        Hat,
        MaskUpper,
        MaskLower
    }


    #region Attributes
    #region External
    /// <summary>
    /// Parents whose child slots are collected in Awake. All six must be assigned, since
    /// GetSlotArrays dereferences each of them.
    /// </summary>
    [SerializeField]
    private Transform StorageSlotsParent;
    [SerializeField]
    private Transform HotbarSlotsParent;
    [SerializeField]
    private Transform SkillsPassiveSlotsParent;
    [SerializeField]
    private Transform SkillsActiveSlotsParent;
    [SerializeField]
    private Transform EquipmentSlotsParent;
    [SerializeField]
    private Transform ModifiersSlotsParent;

    /// <summary>
    /// Single slots referenced directly rather than collected from a parent.
    /// </summary>
    [SerializeField]
    private InventorySlotLogic HatSlot;
    [SerializeField]
    private InventorySlotLogic MaskUpperSlot;
    [SerializeField]
    private InventorySlotLogic MaskLowerSlot;
    [SerializeField]
    private InventorySlotLogic SkinSlot;
    [SerializeField]
    private InventorySlotLogic MutatorSlot;
    [SerializeField]
    private InventorySlotLogic OffhandSlot;
    #endregion

    #region Internal
    private InventorySlotLogic[] StorageSlots;
    private InventorySlotLogic[] HotbarSlots;
    private InventorySlotLogic[] SkillsPassiveSlots;
    private InventorySlotLogic[] SkillsActiveSlots;
    private InventorySlotLogic[] EquipmentSlots;
    private InventorySlotLogic[] ModifierSlots;
    #endregion
    #endregion


    #region Methods
    #region MonoBehaviour
    private void Awake()
    {
        GetSlotArrays();
    }
    #endregion

    /// <summary>
    /// GetComponentsInChildren searches each parent and its descendants in hierarchy order and by
    /// default skips inactive objects, so slots disabled at Awake are left out of the arrays.
    /// </summary>
    private void GetSlotArrays()
    {
        StorageSlots = StorageSlotsParent.GetComponentsInChildren<InventorySlotLogic>();
        HotbarSlots = HotbarSlotsParent.GetComponentsInChildren<InventorySlotLogic>();
        SkillsPassiveSlots = SkillsPassiveSlotsParent.GetComponentsInChildren<InventorySlotLogic>();
        SkillsActiveSlots = SkillsActiveSlotsParent.GetComponentsInChildren<InventorySlotLogic>();
        EquipmentSlots = EquipmentSlotsParent.GetComponentsInChildren<InventorySlotLogic>();
        ModifierSlots = ModifiersSlotsParent.GetComponentsInChildren<InventorySlotLogic>();
    }

    public void addToSlot()
    {
    }

    public void switchWithSlot()
    {
    }
    #endregion
}
