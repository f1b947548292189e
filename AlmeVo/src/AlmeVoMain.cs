/*
 * Wraps a schedule worker behind Start and Stop calls that share one lock, so starting and
 * stopping never run at the same time. Start runs an initialisation step first. If that fails, it
 * puts a message in the ref string and does not start the worker.
 */
using System.ServiceProcess;

namespace AlmeVo
{
	public class AlmeVoMain
	{
		private WELDAVIKScheduleWorker	m_ddsScheduleWorker = new WELDAVIKScheduleWorker();

		private object _lock = new object();

		public AlmeVoMain()
		{
		}

	    public bool Start( string computerName, ref string szErrorString )
		{
            lock (_lock)      // only a single thread may init the DLL
            {
			if (!Init())
                {
                    szErrorString = "ObnoTra Scheduler failed to start.";
                    return false;
                }

			// start the backup worker
			    m_ddsScheduleWorker.Start( computerName );
            }

            return true;
        }

        public void Stop()
        {
            lock (_lock)
            {
                m_ddsScheduleWorker.Stop();
            }
        }
#region Private methods
		private bool Init()
		{
			// All done starting up
			return true;
		}
#endregion
	}
}
