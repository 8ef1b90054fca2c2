/*
 * Represents one floor entry in a FloorMenu list. It shows a texture and shows or hides its
 * BodyJar list together. Clicks go to the owning menu along with this entry's list position.
 * Placed items are kept by integer id as children of this transform, so they can later be
 * destroyed by id.
 */
using UnityEngine;
using System.Collections.Generic;

public class FloorRenderer : MonoBehaviour
{
    public Room FloorRoom;
    public UITexture MyRenderer;
    public List <BodyJar> BodyJarList = new List <BodyJar>();
    FloorMenu parentMenu;
    int index;
    /// <summary>
    /// Created on the first AddPlaceable call and null until then; RemovePlaceable treats null as
    /// empty.
    /// </summary>
    Dictionary<int, Transform> placeables;
    
    public void SetMaterial(Texture2D tex)
    {
        MyRenderer.mainTexture = tex;
        MyRenderer.enabled = true;
    }

    /// <summary>
    /// Needs SetParentScrollList first; until then parentMenu is null and the click is dropped.
    /// </summary>
    void OnClickStore(GameObject go)
    {
        if (parentMenu)
            parentMenu.ToggleFocus(index);
    }

    public void ShowBodyGlobes()
    {
        foreach (BodyJar jar in BodyJarList)
            jar.Show();
    }
    
    public void HideBodyGlobes()
    {
        foreach (BodyJar jar in BodyJarList)
            jar.Hide();
    }
    
    public void SetParentScrollList(FloorMenu menu, int listPosition)
    {
        parentMenu = menu;
        index = listPosition;
    }

    public void AddPlaceable(Transform item, int id) {
        if (placeables == null) placeables = new Dictionary<int, Transform>();

        // Dictionary.Add throws on a duplicate id, and it does so before the item is reparented.
        placeables.Add(id, item);

        item.parent = transform;
    }

    public void RemovePlaceable(int id) {

        if (placeables == null || !placeables.ContainsKey(id)) {
            AyLog.LogWarning("trying to erase id " + id + ", but it does not exist on floor " + index);
            return;
        }

        Transform t = placeables[id];
        placeables.Remove(id);
        // Destroys the whole GameObject, not only the Transform. An unknown id only logs a warning
        // and changes nothing.
        Destroy(t.gameObject);
    }
}
