/*
 * Scroll row component holding the icons UnitsSelectionGrid fills.
 */
using UnityEngine;

public class UnitsSelectionGridScrollItemRow : SolvaraMonoBehaviour
{
	public UnitSelectionGridUnitIcon[] UnitIcons;
}
