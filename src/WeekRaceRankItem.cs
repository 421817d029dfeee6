/*
 * Renders one row of the week race ranking grid from a WeekRaceRankInfo: rank number or crown,
 * gift icon, avatar, truncated name and score. It listens for picture and Facebook name change
 * notifications. It redraws the avatar or name when the changed id matches this row's id.
 */
using MogoEngine.UISystem;
using QuabeRex;
using UnityEngine;
using UnityEngine.UI;

public class WeekRaceRankItem : ItemRender
{
    WeekRaceRankInfo info;

    public Text rankNumberText;
    public Image rankCrownImage;
    public Image rankAvatarImage;
    public Text userNameText;
    public Image giftBoxImage;
    public Text highestScoreText;

    string id;
    /// <summary>
    /// Names longer than 29 characters are cut to 29 characters plus an ellipsis, 32 in all. For
    /// example, a 40-character name keeps its first 29.
    /// </summary>
    int userNameMaxLength = 32;

    public override void Awake()
    {
        ModelBinder.BindProp(ModelPropKey.Picture.ToString(), OnPictureChanged);
        ModelBinder.BindProp(ModelPropKey.FacebookName.ToString(), OnNameChanged);
    }

    void OnDestroy()
    {
        ModelBinder.UnbindProp(ModelPropKey.Picture.ToString(), OnPictureChanged);
        ModelBinder.UnbindProp(ModelPropKey.FacebookName.ToString(), OnNameChanged);
    }

    public void OnPictureChanged(object changeValue)
    {
        // Always passes true, so the Facebook cache is consulted whatever the row's isFbid is.
        if ((string)changeValue == id)
        {
            rankAvatarImage.sprite = WeekRaceRank.GetPicture(id, true);
        }
    }

    public void OnNameChanged(object changeValue)
    {
        if ((string)changeValue == id)
        {
            // Relies on info having been set by an earlier OnSetData.
            userNameText.text = WeekRaceRank.GetName(id, info.isFbid);
            if (userNameText.text.Length > userNameMaxLength - 3)
            {
                userNameText.text = userNameText.text.Substring(0, userNameMaxLength - 3) + "...";
            }
        }
    }

    protected override void OnSetData(object data)
    {
        UpdateWeekRaceRankItem(data as WeekRaceRankInfo);
    }

    void UpdateWeekRaceRankItem(WeekRaceRankInfo info)
    {
        this.info = info;
        id = info.id;

        rankNumberText.text = info.rankNumber.ToString();

        #region judge rank number or crown

        // Rank 0 means no rank was assigned. Ranks 1 to 3 index rankCrownImages from 0.
        if (info.rank == 0 || info.rank > 3)
        {
            rankNumberText.gameObject.SetActive(true);
            rankCrownImage.gameObject.SetActive(false);
        }
        else
        {
            rankNumberText.gameObject.SetActive(false);
            rankCrownImage.sprite = WeekRaceRank.instance.rankCrownImages[info.rank - 1];
            rankCrownImage.gameObject.SetActive(true);
        }

        #endregion

        #region judge the reward gift

        // Uses the same stage-to-icon rule as the user panel in WeekRaceRank.
        if (info.rank != 0)
        {
            int giftIndex = WeekRaceConfig.Instance.GetSettlementRewardStageFromItems(info.rank);
            if (giftIndex != -1 && giftIndex < 4)
            {
                giftBoxImage.sprite = WeekRaceRank.instance.rankGiftBoxImages[giftIndex];
                giftBoxImage.gameObject.SetActive(true);
            }
            else
            {
                giftBoxImage.gameObject.SetActive(false);
            }
        }
        #endregion

        rankAvatarImage.sprite = WeekRaceRank.GetPicture(id, info.isFbid);
        userNameText.text = WeekRaceRank.GetName(id, info.isFbid);
        if (userNameText.text.Length > userNameMaxLength - 3)
        {
            userNameText.text = userNameText.text.Substring(0, userNameMaxLength - 3) + "...";
        }

        // Applied after truncation, so it replaces whatever name the local user got above.
        if (id == GameManager.Instance.User.uid)
        {
            userNameText.text = LangConfig.Current.GetLangByKey("lemonStand.rankingAvatar.desc");
        }

        highestScoreText.text = info.highestScore.ToString();
    }


}
