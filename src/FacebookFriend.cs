/// <summary>
/// Pairs an id with a name; the constructor stores both strings unchanged.
/// </summary>
public class FacebookFriend
{
    public string id;
    public string name;
    public FacebookFriend(string id, string name)
    {
        this.id = id;
        this.name = name;
    }
};
