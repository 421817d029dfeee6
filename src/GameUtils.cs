/*
 * Spawns a particle prefab at a position and parents it to a given transform, or by default to the
 * current grid's Guides holder, optionally destroying it after a delay.
 */
using QuabeRex.Actions;
using QuabeRex.Utils;
using UnityEngine;

public class GameUtils
{
    public static void ShowParticle(Vector3 targetPos, string path, float duration, System.Action Done = null, Transform handler = null, bool isWorld = false)
    {
        var particle = AssetUtility.InstantiatePrefab(path);
        if (handler == null)
        {
            var currGrid = LevelController.Current.currGridView;
            handler = currGrid.GetHolder(AboveGridBorderType.Guides);
        }
        Transform particleTransform = particle.transform;
        // Local placement replaces z with -10; world placement uses targetPos unchanged.
        if (!isWorld) particleTransform.localPosition = new Vector3(targetPos.x, targetPos.y, -10);
        else particleTransform.position = targetPos;
        // A negative duration leaves the particle alive and never calls Done; otherwise it waits,
        // calls Done if one was given, then destroys itself.
        if (duration >= 0)
        {
            if (Done != null)
            {
                var callFunc = new MTCallFunc(Done);
                particle.RunActions(new MTDelayTime(duration),
                    callFunc,
                    new MTDestroy());
            }
            else
            {
                particle.RunActions(new MTDelayTime(duration),
                    new MTDestroy());
            }
        }
        TransformUtil.AddChild(handler, particle.transform);

    }

}
