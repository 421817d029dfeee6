/*
 * Debug GUI: each Play press spawns a copy of perfabs under a new child of holder and plays its
 * iTweenEvent toward tar, cycling through four combinations of path and mirroring.
 */
using QuabeRex;
using UnityEngine;

public class CurveTaget : MonoBehaviour
{
    public GameObject perfabs;
    public GameObject holder;

    public GameObject tar;

    int aaaaa;

    private void OnGUI()
    {
        if(GUILayout.Button("Play"))
        {
            aaaaa++;
            // The counter cycles 0 to 3. Values 0 and 1 use flying_path1, 2 and 3 use
            // flying_path2, and odd values negate the target position.
            aaaaa = aaaaa % 4;

            GameObject pp = new GameObject();
            pp.transform.SetParent(holder.transform);

            GameObject g = (GameObject)GameObject.Instantiate(perfabs);
            g.SetActive(true);

            iTweenEvent t = g.GetComponent<iTweenEvent>();
            t.Values["path"] = aaaaa / 2 == 0 ? "flying_path1" : "flying_path2";

            var targetPos = tar.transform.position * ((aaaaa % 2 == 0) ? 1.0f : -1.0f);

            t.SetTargetPos(targetPos, targetPos.x < 0);

            var time = (float)t.Values["time"];

            Debug.LogWarning("time is " + time);

            t.Play();
            g.transform.SetParent(pp.transform);
        }

        if (GUILayout.Button("stop"))
        {
  
        }

        // This runs on each OnGUI call, not only when a button is pressed.
        TutorManager.Instance.TutoDone();
    }
}
