namespace HolodeckClient.Workspace
{
    /// <summary>
    /// A position, rotation or size sent to the hosted application as JSON.
    /// </summary>
    public class LSVector3
    {
        public float x;
        public float y;
        public float z;

        public LSVector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}
