/// <summary>
/// Scene codes of the tutorial sheet; setting TutorManager.CurrentSceneTutor to one makes the
/// next check look the scene's tutorial up again.
/// </summary>
public static class TutorScene
{
    public const int Map = 0;
}
