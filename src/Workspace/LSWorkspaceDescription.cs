namespace HolodeckClient.Workspace
{
    /// <summary>
    /// An obstacle of the workspace, sent to the hosted applications as JSON with WORKSPACE ADD
    /// and SET_PARAM.
    /// </summary>
    public class LSWorkspaceDescription
    {
        public string id;
        public LSWorkspaceType type;
        public string color;
        public LSVector3 position;
        public LSVector3 rotation;
        public LSVector3 size;
        public float targetRadius;

        public LSWorkspaceDescription(string id, LSWorkspaceType type, string color, LSVector3 position, LSVector3 rotation, LSVector3 size, float targetRadius)
        {
            this.id = id;
            this.type = type;
            this.color = color;
            this.position = position;
            this.rotation = rotation;
            this.size = size;
            this.targetRadius = targetRadius;
        }
    }
}
