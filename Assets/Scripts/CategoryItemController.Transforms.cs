/*
 * Keeps serialized references to this item's RectTransform and Transform, plus a public
 * selected-categories container.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class CategoryItemController
{
	[SerializeField] private RectTransform rectTransform;
	[SerializeField] private Transform thisTransform;

	public RectTransform selectedCategories;
}
