using System;
using System.Text;
using DDSErrorLib;
using DDSServerDataInterface;
using Xunit;

namespace Server.Tests
{
	public class DataInterfaceTests
	{
		/// <summary>
		/// Events go into the database through the Jet SQL of 014 (run by the SQLite stand-in),
		/// come back by date, level and object, and the maintenance purge removes them.
		/// </summary>
		[Fact]
		public void EventsAreWrittenReadBackAndPurged()
		{
			ServerFixture.Setup();
			DDSObjectData data = new DDSObjectData("TESTSERVER");
			// The server's own record, as the server makes it at start: the first, oID 1.
			Assert.Equal(1, data.AddObjectRecord("<objectrequest><clientname>TESTSERVER</clientname><objecttype>1</objecttype>"
				+ "<parentpath></parentpath><policy></policy></objectrequest>"));
			Assert.True(new ServerEvents().AddEvent(ServerEvents.Level.Warning, 7, "Title", "A body"));

			string request = "<eventrequest><levels>3</levels><oids>1</oids>"
				+ "<startdate>" + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss") + "</startdate>"
				+ "<enddate>" + DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss") + "</enddate></eventrequest>";
			StringBuilder sb = new StringBuilder();
			Assert.Equal(DDSErrors.DDSERROR.SUCCESS, data.GetEventRecords(request, ref sb));
			Assert.Contains("<lBody>A body</lBody>", sb.ToString());
			Assert.Contains("<lErrorNumber>7</lErrorNumber>", sb.ToString());

			data.DoMaintenance(0);
			sb.Length = 0;
			Assert.Equal(DDSErrors.DDSERROR.SUCCESS, data.GetEventRecords(request, ref sb));
			Assert.DoesNotContain("<event>", sb.ToString());
		}
	}
}
