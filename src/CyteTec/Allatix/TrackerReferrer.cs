namespace CyteTec.Allatix
{
    /// <summary>
    /// Gives the id the install tracker knows this player by: game, backend user and device.
    /// </summary>
    public class TrackerReferrer
    {
        private static TrackerReferrer INSTANCE;

        private TrackerReferrer()
        {
        }

        public static TrackerReferrer Instance
        {
            get
            {
                if (INSTANCE == null)
                    INSTANCE = new TrackerReferrer();
                return INSTANCE;
            }
        }

        public string GetPixelId()
        {
            return PerpetuousObjectBehaviour.Instance.TrackerReferrerUID;
        }
    }
}
