/*
 * Sends JSON messages shaped like the browser extension's over a WebSocket to the socket plug-in
 * on a fixed local port, then asks the shared host for the document and status of the sending
 * process. Messages are handled asynchronously, so the first query polls with Loaded.Eventually.
 * The queries after it expect the messages sent with it to have been handled by then.
 */
using System.Net.WebSockets;
using System.Text;

public class SocketTests
{
    /// <summary>Sends as the browser extension does, over a connection that stays open.</summary>
    private static async Task<ClientWebSocket> Send(params string[] messages)
    {
        var socket = new ClientWebSocket();
        // The socket plug-in listens only once the shared host is loaded, which is why each test
        // reads Loaded.Shared before sending.
        await socket.ConnectAsync(new Uri("ws://127.0.0.1:8080/"), CancellationToken.None);
        foreach (var message in messages)
            await socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
        // The connection is left open, and callers dispose of it with using after their asserts.
        return socket;
    }

    [Fact]
    public async Task ABrowserMessageGivesTheDocumentAndPrivateStatusOfItsProcess()
    {
        var host = Loaded.Shared;
        using var socket = await Send("""{"ProcessName":"chrome.exe","ProcessId":4242,"Url":"https://example.org/a","Title":"A","IsPrivate":true}""");

        // For a URL, the group is its host name, the name is the URL and the type is "webpage".
        Assert.Equal("group: example.org, name: https://example.org/a, type: webpage, title: A",
            Loaded.Eventually(() => host.Run("document chrome.exe 4242 A"), a => a != "none"));
        // IsPrivate true gives the Private status; a process that sent nothing gives "none" for
        // both queries.
        Assert.Equal("Private", host.Run("status chrome.exe 4242"));
        Assert.Equal("none", host.Run("document opera.exe 999 Z"));
        Assert.Equal("none", host.Run("status opera.exe 999"));
    }

    [Fact]
    public async Task MessagesWithoutAProcessIdAreFoundByNameAndOwnDocumentsAreKept()
    {
        var host = Loaded.Shared;
        using var socket = await Send(
            """{"ProcessName":"Firefox.exe","Url":"https://example.net/b","Title":"B","IsPrivate":false}""",
            """{"ProcessName":"WindowsApps","Url":"https://example.com/c","Title":"C"}""",
            """{"ProcessName":"code.exe","ProcessId":4343,"DocumentType":"file","Document":"/home/ann/notes.txt","Title":"notes"}""");

        // For a message with its own DocumentType, the document and type are used as sent, and the
        // group is the file name.
        Assert.Equal("group: notes.txt, name: /home/ann/notes.txt, type: file, title: notes",
            Loaded.Eventually(() => host.Run("document code.exe 4343 notes"), a => a != "none"));
        // The Firefox message has no ProcessId, yet it answers for "firefox.exe" under any id; its
        // IsPrivate false gives the Active status.
        Assert.Equal("group: example.net, name: https://example.net/b, type: webpage, title: B", host.Run("document firefox.exe 77 B"));
        Assert.Equal("Active", host.Run("status firefox.exe 77"));
        // The message named "WindowsApps" answers for ApplicationFrameHost.exe.
        Assert.Equal("group: example.com, name: https://example.com/c, type: webpage, title: C", host.Run("document ApplicationFrameHost.exe 78 C"));
    }
}
