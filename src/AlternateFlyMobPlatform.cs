using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The perch beside the board where the fly mobs waiting to enter the board sit, one slot each.
/// </summary>
public class AlternateFlyMobPlatform : MonoBehaviour
{
    private const float slotWidth = 0.8f;
    private List<ElementModel> _mobs = new List<ElementModel>();

    public void Init(bool show = true)
    {
        _mobs.Clear();
        gameObject.SetActive(show);
    }

    /// <summary>
    /// Creates the waiting mob's view on the next slot; the board view knows it, so it can fly on.
    /// </summary>
    public void AddMob(ElementModel mob)
    {
        _mobs.RemoveAll(m => m.isDead || Engine.Instance.alternateFlyMobs.IndexOf(m) < 0);
        _mobs.Add(mob);
        gameObject.SetActive(true);
        Element view = AssetUtility.CreateElement(mob, false);
        Grid grid = LevelController.Current.currGridView;
        if (grid != null && grid.GetElement(mob) == null) grid.AddItem(view);
        view.transform.SetParent(transform, false);
        view.transform.localPosition = new Vector3((_mobs.Count - 1) * slotWidth, 0, 0);
    }
}
