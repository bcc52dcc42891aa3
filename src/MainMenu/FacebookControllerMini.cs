namespace MainMenu
{
    /// <summary>The Facebook login on the main menu's connect panel.</summary>
    public class FacebookControllerMini : BackgroundJobs.FacebookController
    {
    }
}
