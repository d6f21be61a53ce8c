/*
 * Guards an integer count with this object's monitor. P waits until the count is zero or less and
 * then increments it, V decrements it and wakes all waiters, and B only waits.
 */
using System.Threading;

namespace OBVOVIK
{
	internal class CountingSemaphore
	{
		int m_count = 0;

		public int Count
		{
			get { return m_count; }
		}

		public CountingSemaphore(int count)
		{
			m_count = count;
		}

		public void B()
		{
			lock(this)
			{
				while(m_count > 0)
					Monitor.Wait(this);
			}
		}

		public void P()
		{
			lock(this)
			{
				while(m_count > 0)
					Monitor.Wait(this);
				m_count++;
			}
		}

		public void V()
		{
			lock (this)
			{
				m_count--;
				Monitor.PulseAll(this);
			}
		}
	}
}
