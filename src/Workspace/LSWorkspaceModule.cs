/*
 * Defines workspace event codes and the shapes a workspace can take, each numbered from zero.
 */
namespace HolodeckClient.Workspace
{
    public enum LSWorkspaceEvent
    {
        ADD,
        REMOVE,
        SET_PARAM,
        GET_PARAM,
        PARAM_CHANGED,
        GET_OBSTACLE_PARAMS
    }

    public enum LSWorkspaceType
    {
        CUBE = 0,
        CYLINDER,
        GUARDIAN
    }
}
