/*
 * Tests the F9 bug report. Report opens the form, types a comment and clicks Send. The Endpoint in
 * the Reporting section decides where the report goes. One test receives the post on a loopback
 * HttpListener; the others use local or an unreachable host and read the file saved in a reports
 * folder beside the plug-in assembly, or check the refusal and cooldown messages.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

public class BugReportTests
{
    static void Report(Side host, string comment)
    {
        host.Call("Press", "F9");
        host.Call("Type", comment);
        host.Call("Click", "Send");
    }

    [Fact]
    public void F9SendsTheReportToTheEndpointSetting()
    {
        // Deriving the port from the process id keeps parallel test processes apart, within 20000
        // to 39999; for example, process id 54321 gives 20000 + 14321 = 34321.
        int port = 20000 + System.Environment.ProcessId % 20000;
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // GetContext blocks until one request arrives, so it runs on a task while the host sends.
        // The result joins the path, the X-CC-Mod header and the body for a single string check.
        var received = Task.Run(() =>
        {
            var context = listener.GetContext();
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            context.Response.StatusCode = 200;
            context.Response.Close();
            return context.Request.Url.AbsolutePath + " " + context.Request.Headers["X-CC-Mod"] + " " + body;
        });
        using var host = Sides.Owning("DeepLungs", $"[Reporting]\nEndpoint = http://127.0.0.1:{port}/report\n");
        Report(host, "the campfire ate my card");
        // Waits at most ten seconds for the request.
        Assert.True(received.Wait(10000));
        Assert.StartsWith("/report CampfireCards/0.9.7 {", received.Result);
        Assert.Contains("the campfire ate my card", received.Result);
    }

    /// <summary>
    /// The .invalid top-level domain is reserved and never resolves, so that send fails and the
    /// report is saved instead.
    /// </summary>
    [Theory]
    [InlineData("local")]
    [InlineData("http://reports.invalid/report")]
    public void ALocalOrRefusedEndpointSavesTheReportNextToTheMod(string endpoint)
    {
        string reports = Path.Combine(Path.GetDirectoryName(typeof(CampfireCards.Plugin).Assembly.Location), "reports");
        // Clearing the folder first lets Single see only this test's file.
        if (Directory.Exists(reports)) Directory.Delete(reports, true);
        using var host = Sides.Owning("DeepLungs", $"[Reporting]\nEndpoint = {endpoint}\n");
        Report(host, "saved, not sent");
        Assert.Contains("saved, not sent", File.ReadAllText(Directory.GetFiles(reports).Single()));
    }

    [Fact]
    public void AnEmptyReportIsRefusedAndTheNextOneWaitsOutTheCooldown()
    {
        using var host = Sides.Owning("DeepLungs", "[Reporting]\nEndpoint = local\n");
        host.Call("Press", "F9");
        host.Call("Click", "Send");
        // Sending with no comment is refused.
        Assert.Contains("Nothing to send yet", (string)host.Get("Screen"));
        host.Call("Type", "first");
        host.Call("Click", "Send");
        // The first report just went out, so this second one hits the cooldown message.
        Report(host, "second");
        Assert.Contains("Easy there - give it", (string)host.Get("Screen"));
    }
}
