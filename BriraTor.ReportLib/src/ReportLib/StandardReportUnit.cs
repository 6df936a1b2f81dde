/*
 * Links one standard report to one time unit and loads that unit's layout bytes only when they are
 * first needed.
 */
namespace BriraTor.ReportLib
{
	public class StandardReportUnit
	{
		public StandardReportUnit(StandardReport s, TimeUnit timeUnit)
		{
			TimeUnit = timeUnit;
			fLayoutObject = null;
			owner = s;
		}

		public TimeUnit TimeUnit { get; private set; }

		private byte[] fLayoutObject;
		/// <summary>
		/// Fetches the layout by owner id and time unit and keeps it; a null result is fetched
		/// again on the next read.
		/// </summary>
		public byte[] LayoutObject
		{
			get
			{
				if (fLayoutObject == null)
				{
					fLayoutObject = DbPort.DbCache.GetStandardReportLayout(owner.Id, TimeUnit);
				}
				return fLayoutObject;
			}
		}
		private StandardReport owner;
	}
}
