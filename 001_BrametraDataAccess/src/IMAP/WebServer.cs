using System;
using System.Net;
using System.Text;
using System.Threading;


namespace Brametra.DataAccess.IMAP
{
/// <summary>
/// Small HTTP listener that answers each request with the string the supplied handler returns, as
/// UTF-8.
/// </summary>
internal class WebServer
{
    private readonly HttpListener listener_ = new HttpListener();
    private readonly Func<HttpListenerRequest, string> responderMethod_;

    /// <summary>
    /// The listener starts inside the constructor, so prefixes must be free to bind or construction
    /// throws.
    /// </summary>
    public WebServer(string[] prefixes, Func<HttpListenerRequest, string> method)
    {
        if (!HttpListener.IsSupported)
        {
            throw new NotSupportedException("Needs Windows XP SP2, Server 2003 or later.");
        }

        // URI prefixes are required, eg: "http://localhost:8080/test/"
        if (prefixes == null || prefixes.Length == 0)
        {
            throw new ArgumentException("prefixes");
        }
        if (method == null)
        {
            throw new ArgumentException("method");
        }

        // Add all prefixes to the listener, so it can listen on all URIs.
        foreach (var s in prefixes)
        {
            listener_.Prefixes.Add(s);
        }

        responderMethod_ = method;
        listener_.Start();
    }
    public WebServer(Func<HttpListenerRequest, string> method, params string[] prefixes)
        : this(prefixes, method)
    {
    }


    /// <summary>
    /// Returns at once; the accept loop runs on a pool thread and hands each request to another
    /// pool thread.
    /// </summary>
    public void Run()
    {

        ThreadPool.QueueUserWorkItem(o =>
        {
            Console.WriteLine("Webserver running...");
            try
            {
                while (listener_.IsListening)
                {
                    // GetContext blocks until a request arrives; once Stop closes the listener it
                    // throws and the loop ends quietly.
                    ThreadPool.QueueUserWorkItem(context =>
                    {
                        var ctx = context as HttpListenerContext;
                        try
                        {
                            // Handle the context
                            string rstr = responderMethod_(ctx.Request);
                            // Handler exceptions are swallowed, but the output stream is still
                            // closed so the client gets a reply.
                            byte[] buf = Encoding.UTF8.GetBytes(rstr);
                            ctx.Response.ContentLength64 = buf.Length;
                            ctx.Response.OutputStream.Write(buf, 0, buf.Length);
                        }
                        catch
                        {
                            // ignored
                        }
                        finally
                        {
                            // close the stream
                            ctx.Response.OutputStream.Close();
                        }
                    }, listener_.GetContext());
                }
            }
            catch
            {
                // ignored
            }
        });
    }

    /// <summary>
    /// Closing the listener releases it, so this instance cannot be started again.
    /// </summary>
    public void Stop()
    {
        listener_.Stop();
        listener_.Close();
    }

    public bool IsListening()
    {
        return listener_.IsListening;
    }
}
}
