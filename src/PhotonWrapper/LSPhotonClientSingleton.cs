namespace PhotonWrapper
{
    /// <summary>
    /// The one conferencing client of the application, created on first use.
    /// </summary>
    public class LSPhotonClientSingleton
    {
        private static readonly object instanceLock = new object();
        private static LSPhotonClientSingleton instance;

        public static LSPhotonClientSingleton I
        {
            get
            {
                // The lock lets concurrent first reads create only one instance, hence only one
                // tick thread.
                lock (instanceLock)
                {
                    if (instance == null)
                        instance = new LSPhotonClientSingleton();
                    return instance;
                }
            }
        }

        public LSPhotonClient Client { get; private set; }

        private LSPhotonClientSingleton()
        {
            Client = new LSPhotonClient();
        }
    }
}
