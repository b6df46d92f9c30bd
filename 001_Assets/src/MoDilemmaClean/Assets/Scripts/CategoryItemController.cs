using UnityEngine;
using UnityEngine.UI;

public class CategoryItemController : MonoBehaviour
{
	[SerializeField] private RectTransform rectTransform;
	[SerializeField] private Transform thisTransform;
    public Text categoryName;
	public RawImage categoryImage;
	public Button selfBtn;

	public RectTransform selectedCategories;
    public CategoryProperty categoryProperties;

	public void Initialized(CategoryProperty category)
	{
        this.name = category.category;

        categoryName.text = category.category;
        if (Categories.categoryPictures.ContainsKey(category.category))
            categoryImage.texture = Categories.categoryPictures[category.category];
        else
            StartCoroutine(category.LoadCategoryImage(categoryImage));

        // Initial properties
        this.categoryProperties = category;
   }

	public void ChangeSiblingIndex()
	{
		thisTransform.SetAsLastSibling();

		Vector2 itemPos = categoryImage.transform.position;

		rectTransform.localScale = Vector3.one * 0.9f;
		categoryImage.transform.position = itemPos;
	}

	public void ChangeSiblingIndex(int siblingIndex)
	{
		thisTransform.SetSiblingIndex(siblingIndex);

		Vector2 itemPos = categoryImage.transform.position;

		rectTransform.localScale = (categoryProperties == null || categoryProperties.isLocked == 0)
									? Vector3.one * 0.9f : Vector3.one;
		categoryImage.transform.position = itemPos;
	}
}
