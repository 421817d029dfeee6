/*
 * Flies a reward icon from its spot to a random nearby point and then to a target, destroying it
 * when done.
 */
using QuabeRex.Actions;
using UnityEngine;

public class UIDailyBonusFlyItem : MonoBehaviour
{
    public void Go(Vector3 targetPos,float waitingTimeBeforeJump,int index)
    {
        // The integer Random.Range gives offsets from -20 to 19 on each axis, and index spreads
        // items apart on z.
        var medPos = transform.position + new Vector3(Random.Range(-20, 20), Random.Range(-20, 20), index * 0.1f);

        // Once the wait ends, the motion lasts 1.8 s: 0.8 s out, a 0.2 s pause, then 0.8 s in.
        gameObject.RunActions(
            new MTDelayTime(waitingTimeBeforeJump),
            new MTEaseElasticOut(new MTMoveTo(0.8f,medPos)),
            new MTDelayTime(0.2f),
            new MTEaseOut(new MTMoveTo(0.8f, targetPos),1),
            new MTCallFunc(()=> Destroy(gameObject))
            );
    }
}
