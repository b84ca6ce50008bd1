/*
 * A sidebar button that adds nothing to the base button.
 */
namespace ResidentSideBar.Business
{
    public class DisplayTriggerBtnItem : SideBarButtonBase
    {
    }
}
