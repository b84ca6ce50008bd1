/*
 * Fallback for unregistered action types; it does no work and returns an empty result with an
 * error message.
 */
using ResidentSideBar.Api;

namespace ResidentSideBar.Business
{
    internal class EmptyOperation : OperationBase
    {
        public override (string, string) InterExecute(string sessionId, string content)
        {
            return (string.Empty, "SideBarActionType is error");
        }
    }
}
