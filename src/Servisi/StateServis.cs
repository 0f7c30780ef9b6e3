namespace FiskalniPrevoditelj.Servisi
{
    public class StateServis
    {
        /// <summary>
        /// True until Home's update check has run once.
        /// </summary>
        public bool FirstRun { get; set; } = true;
    }
}
