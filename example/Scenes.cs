using UnityEngine;

/// <summary>
/// The engine's part of the scenes: builds the objects that the scripts of scenes 0 and 1 look up.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// The object at a path of names such as "offset/state_info" under parent, made where missing.
	/// </summary>
	public static GameObject Child(GameObject parent, string path)
	{
		foreach (string childName in path.Split('/'))
		{
			Transform found = parent.transform.FindChild(childName);
			if (found == null)
			{
				GameObject made = new GameObject(childName);
				made.transform.parent = parent.transform;
				parent = made;
			}
			else
			{
				parent = found.gameObject;
			}
		}
		return parent;
	}

	public static CheckObbLevel BuildScene0(float fadeSeconds)
	{
		GameObject root = new GameObject("CheckObbLevel");
		Child(root, "Group/Login").AddComponent<TweenAlpha>().duration = fadeSeconds;
		return root.AddComponent<CheckObbLevel>();
	}

	public static AssetUpdateLevel BuildScene1()
	{
		GameObject uiRoot = new GameObject("UI Root");
		Child(uiRoot, "Camera").SetActive(false);
		GameObject root = Child(uiRoot, "AssetUpdateLevel");
		Child(root, "offset/state_info").AddComponent<UILabel>();
		Child(root, "offset/progress_bar").AddComponent<UISlider>();
		Child(root, "offset/AlertPrefab/Label_Content").AddComponent<UILabel>();
		Child(root, "offset/AlertPrefab/button_Yes");
		Child(root, "offset/AlertPrefab").SetActive(false);
		Child(root, "AssetUpdate");
		Child(root, "logo/beldalia");
		Child(root, "logo/coco");
		return root.AddComponent<AssetUpdateLevel>();
	}
}
