/// <summary>
/// Holds the texts and callbacks for a connection-failure box; title and content fall back to a
/// login-failed localization key when null or empty, while callback, args and closeCallback are
/// stored as given.
/// </summary>
public class ConnectFailBoxInfo
{
    public string title;
    public string content;
    public ShowPanelDelegate callback;
    public object[] args;
    public ShowPanelDelegate closeCallback;

    public ConnectFailBoxInfo(ShowPanelDelegate callback, string title = null, string content = null, object[] args = null, ShowPanelDelegate closeCallback = null)
    {
        this.title = "facebookLoginLogout.text.loginFailed";
        if(!string.IsNullOrEmpty(title))
        {
            this.title = title;
        }

        this.content = "facebookLoginLogout.text.loginFailed";
        if (!string.IsNullOrEmpty(content))
        {
            this.content = content;
        }

        this.callback = callback;
        this.args = args;
        this.closeCallback = closeCallback;
    }
}
