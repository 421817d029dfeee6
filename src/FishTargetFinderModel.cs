public class FishTargetFinderModel
{
    public bool priorityBasedOnRemainNum; // 나머지 개수를 기반으로 타겟 priority를 만들어서 수집/파괴할 목표물을 선정한다.
	
    public ObstacleType forcedObstacle;
    public ElementType forcedElement;

    /// <summary>
    /// Copies the config values; whichever code builds the finders reads priorityBasedOnRemainNum
    /// to turn on dynamic collect priority.
    /// </summary>
    public FishTargetFinderModel(FishTargetFinderConfig conf)
    {
        priorityBasedOnRemainNum = conf.priorityBasedOnRemainNum;
        forcedObstacle = conf.forcedObstacleType;
        forcedElement = conf.forcedElementType;
    }

}
