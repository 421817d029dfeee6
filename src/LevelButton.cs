/*
 * Lays out and styles one level node on the map. Setting Level looks up hard-level data, the
 * hat-level flag and the level's first target, then moves the node to the current zone's position
 * for that level. It also refreshes the backgrounds, stars and clickable state. OnClick starts the
 * level only when ClickAble allows it. The hat icon's animation depends on whether the level is
 * reachable, both when the type is set and after a random delay on enable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Utils;

//MapController下的一个关卡按钮
public class LevelButton : MonoBehaviour
{
    public Transform content;
    public GameObject[] stars;
    public GameObject passedBg;
    public GameObject unPassedBg;
    public Text lvText;
    public GameObject halloweenHatIcon;

    private int _level = -1;

    private bool isHardLevel;
    private bool isHalloweenHatLevel;

    /// <summary>
    /// Clickable in cheat mode or when the level is at most one past the highest reached level;
    /// with CurrMaxLevel 10, level 11 is clickable and level 12 is not.
    /// </summary>
    public bool ClickAble
    {
        get
        {
            var gm = GameManager.Current;
            return gm.IsCheat || !(gm.User.CurrMaxLevel + 1 < _level);
        }
    }

    void OnEnable()
    {
        if(halloweenHatIcon != null)
        {
            StartCoroutine(RandomPlayHatAnim());
        }
    }
    //设置关卡编号
    public int Level
    {
        get { return _level; }
        set
        {
            // Lookups and layout run only when the number changes, but the backgrounds and stars
            // below refresh on every assignment, so reassigning the same value still updates the
            // progress display.
            if (_level != value)
            {
                _level = value;

                HardLevelItem hardLevelItem = null;
                HardLevelConfig.Current.items.TryGetValue(_level.ToString(), out hardLevelItem);
                // When the level has no hard-level entry, isHardLevel keeps whatever value it
                // already had.
                if (hardLevelItem != null)
                {
                    // A level counts as hard when its pass rate is below its hard threshold, e.g.
                    // passRate 0.2 with hardRate 0.3.
                    if (hardLevelItem.passRate < hardLevelItem.hardRate)
                    {
                        isHardLevel = true;
                    }
                    else
                    {
                        isHardLevel = false;
                    }
                }
                isHalloweenHatLevel = HalloweenHatLevelMgr.IsHatLevel(_level, HalloweenHatLevelMgr.HatLevelJudgmentType.Map);

                var info = GameConfig.Current.GetLevel(_level);
                // SetType runs only when the level has at least one target; otherwise the
                // background sprites and hat icon are left unchanged.
                if(info != null && info.targets != null && info.targets.Count > 0)
                {
                    SetType(info.targets[0].type, info.targets[0].subType);
                }

                var pos = MapController.current.currZone.GetPosition(_level);
                if (lvText)
                {
                    lvText.text = _level.ToString();
                    // Moves the label by the same offset the node is about to move, keeping it in
                    // place relative to the button; this must run before transform.position is
                    // assigned, because it reads the old position.
                    lvText.transform.position = lvText.transform.position - transform.position + pos;

                    var outline = lvText.GetComponent<Outline>();
                    if (null != outline)
                    {
                        outline.effectColor = isHardLevel ?
                            new Color(0.627f, 0.188f, 0.643f, 0.8f) : new Color(0.141f, 0.42f, 0.741f, 0.8f);
                    }
                }

                transform.position = pos;
            }

            var b = ClickAble;
            passedBg.SetActive(b);
            unPassedBg.SetActive(!b);
            SetStars(GameManager.Current.User.GetLevelStatus(_level, true).Stars);
        }
    }

    public void OnClick()
    {
        if (ClickAble)
        {
            GameManager.Current.EvtelorHelper.ClickLevelButton(_level);
            TutorManager.Instance.TutoDone();
            SoundManager.Instance.MapLevelButtonOn();
            MapController.current.StartLevel(_level, true);
        }
    }

    void SetStars(int star)
    {
        // Star objects form exclusive groups: 0–2 show for three stars, 3–4 for two, 5 for one,
        // and any other count, including zero, hides all six. The array needs at least six
        // entries.
        stars[0].SetActive(star == 3);
        stars[1].SetActive(star == 3);
        stars[2].SetActive(star == 3);
        stars[3].SetActive(star == 2);
        stars[4].SetActive(star == 2);
        stars[5].SetActive(star == 1);
    }

    void SetType(ItemType type, int subType)
    {
        if(isHardLevel)
        {
            passedBg.GetComponent<Image>().sprite = AssetUtility.CreateMapNodeImage("LevelNode_Hard");
            unPassedBg.GetComponent<Image>().sprite = AssetUtility.CreateMapNodeImage("LevelNodeGray_Hard");
        }
        else
        {
            passedBg.GetComponent<Image>().sprite = AssetUtility.CreateMapNodeImage("LevelNode");
            unPassedBg.GetComponent<Image>().sprite = AssetUtility.CreateMapNodeImage("LevelNodeGray");
        }

        // Background sprites are set before this check, so they are updated even when the hat
        // branch returns early.
        if(halloweenHatIcon != null)
        {
            halloweenHatIcon.SetActive(isHalloweenHatLevel);
            if(!isHalloweenHatLevel)
            {
                return;
            }

            var anim = halloweenHatIcon.GetComponent<Spine.Unity.SkeletonGraphic>();
            if(null != anim)
            {
                if (anim.AnimationState == null)
                {
                    DebugEx.Log("DEV", "anim.AnimationState == null", Color.green, false);
                    return;
                }
                // Uses the same reachability bound as ClickAble, but without the cheat override.
                if (Level <= GameManager.Current.User.CurrMaxLevel + 1)
                {
                    anim.AnimationState.SetAnimation(0, "maozi1", true);
                }
                else
                {
                    anim.AnimationState.SetAnimation(0, "maozi2", true);
                }
            }
        }
    }

    IEnumerator RandomPlayHatAnim()
    {
        // The flag is read when the object is enabled, so it reflects whatever Level was last
        // assigned before that point.
        if (!isHalloweenHatLevel)
        {
            yield break;
        }

        var anim = halloweenHatIcon.GetComponent<Spine.Unity.SkeletonGraphic>();
        if (anim == null)
        {
            yield break;
        }
        // The random delay of 0 to 6 seconds means icons enabled at the same moment need not start
        // their animation together.
        var randomTime = MTRandom.GetRandomFloat(0, 6);
        yield return new WaitForSeconds(randomTime);

        if (Level <= GameManager.Current.User.CurrMaxLevel + 1)
        {
            anim.AnimationState.SetAnimation(0, "maozi1", true);
        }
        else
        {
            anim.AnimationState.SetAnimation(0, "maozi2", true);
        }
        // Applies the new animation's pose immediately without advancing time.
        anim.Update(0);
    }
}
