using System;
using System.ServiceModel;
using System.Threading;
using IPCClientLib;
using IPCLibSupport.IPCMessageTypes;
using IPCServerLib;
using Xunit;

public class IpcTests
{
    // The client's generated contract (019) and the server's (020) must meet on the wire.
    static ServiceHost Host()
    {
        var host = new ServiceHost(typeof(IPCServerService), new Uri("http://localhost:18731/IPCServerService"));
        host.AddServiceEndpoint(typeof(IIPCServerService), new BasicHttpBinding(), "");
        host.Open();
        IPCServerService.InitQueues();
        return host;
    }

    // The scheduler's Stop and the console's Cancel interrupt a call that the service still answers later.
    [Fact]
    public void CancelledRequestsLateReplyDoesNotAnswerTheNextRequest()
    {
        using (var host = Host())
        {
            var client = new IPCClientEndPoint();
            var worker = new Thread(() =>
            {
                bool timedOut;
                OnDemandJobItem first = IPCServerService.GetNextJob(IPCMessageType.OnDemandIPC, 20000, out timedOut);
                client.SignalCancel();
                Thread.Sleep(500);      // meanwhile the next request is sent; it reaches the service once the first is answered
                first.SetComplete("OK:" + first.Request);
                OnDemandJobItem second = IPCServerService.GetNextJob(IPCMessageType.OnDemandIPC, 20000, out timedOut);
                second.SetComplete("OK:" + second.Request);
            });
            worker.Start();
            Assert.Equal(new[] { "Error - The operation was cancelled." }, client.IPCSend("INFO_JOB\n1", 20000));
            Assert.Equal(new[] { "OK:INFO_JOB\n2" }, client.IPCSend("INFO_JOB\n2", 20000));
            worker.Join();
            host.Close();
        }
    }

    // Nobody takes the first request: the client stops waiting, and its reply comes after the client has gone.
    [Fact]
    public void TimedOutRequestsLateReplyLeavesTheNextRequestWorking()
    {
        using (var host = Host())
        {
            var client = new IPCClientEndPoint();
            Assert.Equal(new[] { "Error - The operation timed out." }, client.IPCSend("INFO_JOB\n1", 300));
            Thread.Sleep(2000);
            var worker = new Thread(() =>
            {
                // The first request is still queued: it is answered too, though nobody waits for it.
                bool timedOut;
                OnDemandJobItem job;
                do
                {
                    job = IPCServerService.GetNextJob(IPCMessageType.OnDemandIPC, 20000, out timedOut);
                    job.SetComplete("OK:" + job.Request);
                } while (job.Request != "INFO_JOB\n2");
            });
            worker.Start();
            Assert.Equal(new[] { "OK:INFO_JOB\n2" }, client.IPCSend("INFO_JOB\n2", 20000));
            worker.Join();
            host.Close();
        }
    }

    [Fact]
    public void UnansweredJobTimesOutAndUnknownTypeIsRefused()
    {
        var service = new IPCServerService();
        IPCServerService.InitQueues();
        var result = service.EndIPCSend(service.BeginIPCSend(IPCMessageType.OnDemandIPC, "x", 50, null, null));
        Assert.Equal("Error: Request timed out.", result[0]);
        result = service.EndIPCSend(service.BeginIPCSend(IPCMessageType.MaxIPCMessageType, "x", 50, null, null));
        Assert.Equal("Error - IPC queue type not known.", result[0]);
    }
}
