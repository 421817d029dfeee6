/// <summary>
/// Counts the matches of one round; a round of four or more shows a combo praise, one step up
/// for every two more matches (four steps).
/// </summary>
public static class Combo
{
    public static int elimCount;

    public static void ClearEliminate()
    {
        elimCount = 0;
    }

    public static void ShowCombo()
    {
        if (elimCount < 4 || LevelController.Current == null) return;
        int step = (elimCount - 4) / 2 + 1;
        if (step > 4) step = 4;
        LevelController.Current.ShowCombAnim("combo" + step);
    }
}
