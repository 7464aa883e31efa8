namespace IntelligentPlanning
{
    /// <summary>
    /// Tells whether the program is stopping. While it stops, a fetch that finds nothing new
    /// counts as a failure, and the refresh loop ends.
    /// </summary>
    public class StopChecker
    {
        private volatile bool stopped;

        public void Stop()
        {
            this.stopped = true;
        }

        public bool IsStopped()
        {
            return this.stopped;
        }
    }
}
