/*
 * Joins the show and hide tab commands into one shared key.
 */
namespace ResidentSideBar.Business
{
    public class MutualKey
    {
        public static string ShowHideQuickAppTab => Command.ShowQuickAppTab + "_" + Command.HideQuickAppTab;
    }
}
