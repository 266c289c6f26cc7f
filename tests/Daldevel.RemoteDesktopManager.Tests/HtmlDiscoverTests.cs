using System.Net;
using Xunit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using IntegrationStandIns;
using WebKit;

namespace Daldevel.RemoteDesktopManager.Tests;

public class HtmlDiscoverTests
{
    private sealed class PageServer : StandInServer
    {
        private readonly Dictionary<string, string> pages;

        public PageServer(Dictionary<string, string> pages)
        {
            this.pages = pages;
            Start();
        }

        protected override void Handle(HttpListenerRequest request, string body, HttpListenerResponse response)
        {
            bool found = pages.TryGetValue(request.Url!.AbsolutePath, out string? page);
            Send(response, found ? 200 : 404, "text/html", page ?? "<html><body>Not found</body></html>");
        }
    }

    private static readonly Dictionary<string, string> Pages = new()
    {
        ["/login"] = """
            <html><body><form id="login-form" action="/session" method="post">
            <input type="hidden" name="csrf" value="x1"><input type="text" id="user" name="user"><input type="password" id="pwd">
            <input type="submit" id="go" value="Log in"><a id="lnk" href="javascript:WebForm_DoPostBackWithOptions(new WebForm_PostBackOptions('lnk'))">Log in</a>
            </form></body></html>
            """,
        ["/framed"] = """<html><body><h1>Portal</h1><iframe src="/inner"></iframe></body></html>""",
        ["/inner"] = """
            <html><body><form name="f"><input type="email" name="login"><input type="password" name="secret">
            <button type="submit" name="signin">Sign in</button></form></body></html>
            """,
        ["/empty"] = """<html><body><p>Nothing to sign in to.</p><input type="search" id="q"></body></html>""",
    };

    private static (HtmlDiscoverResult, BatchActionResult) Discover(PageServer server, string path, Connection? entry = null)
    {
        entry ??= new Connection { ConnectionType = ConnectionType.WebBrowser, WebBrowserUrl = server.Uri + path };
        var webView = new WebView();
        webView.Navigate((server.Uri + path).Replace("http://", ""));
        var batch = new BatchActionResult();
        return (HtmlDiscoverHelper.Discover(webView.MainFrame, entry, batch), batch);
    }

    [Fact]
    public void FindsTheLoginFormOfAPageAndOfItsFrame()
    {
        using var server = new PageServer(Pages);

        var (login, batch) = Discover(server, "/login");
        Assert.True(login.Discovered);
        Assert.Equal(BatchActionResultStatus.Success, batch.Status);
        Assert.Equal(("user", "pwd", "login-form", "go"), (login.UserNameControlId, login.PasswordControlId, login.FormId, login.SubmitControlId));
        Assert.Equal(new[] { "go", "lnk" }, login.SubmitControlIds);

        var (framed, _) = Discover(server, "/framed");
        Assert.True(framed.Discovered);
        Assert.Equal(("login", "secret", "f", "signin"), (framed.UserNameControlId, framed.PasswordControlId, framed.FormId, framed.SubmitControlId));
    }

    [Fact]
    public void APageWithoutLoginFieldsOrAnEntryWithoutAddressIsAnError()
    {
        using var server = new PageServer(Pages);
        var entry = new Connection { ConnectionType = ConnectionType.WebBrowser, WebBrowserUrl = server.Uri + "/empty" };
        entry.Web.SubmitControlId = "stored";

        var (empty, batch) = Discover(server, "/empty", entry);
        Assert.False(empty.Discovered);
        Assert.Equal((BatchActionResultStatus.Error, MsgResources.CouldNotFindTheControls), (batch.Status, batch.Message));
        Assert.Equal("stored", empty.SubmitControlId);

        entry.WebBrowserUrl = null;
        (_, batch) = Discover(server, "/login", entry);
        Assert.Equal(MsgResources.EmptyWebBrowserURL, batch.Message);

        var blank = new WebView();
        Assert.False(HtmlDiscoverHelper.Discover(blank.MainFrame, new Connection { WebBrowserUrl = "http://localhost/" }, batch).Discovered);
        Assert.Equal(MsgResources.CouldNotLoadTheHTMLDocument, batch.Message);
    }
}
