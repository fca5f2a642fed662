// Stand-in for the OWIN and SignalR packages, which no registry here serves: the members that the service calls.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.Owin.Cors;
using Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        List<Func<HttpListenerContext, bool>> Handlers { get; }
    }

    public static class AppBuilderExtensions
    {
        public static void UseCors(this IAppBuilder app, CorsOptions options)
        {
            app.Handlers.Add(context =>
            {
                context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                if (context.Request.HttpMethod != "OPTIONS")
                {
                    return false;
                }
                context.Response.AddHeader("Access-Control-Allow-Headers", "*");
                return true;
            });
        }

        public static void MapSignalR(this IAppBuilder app)
        {
            app.Handlers.Add(context =>
            {
                if (context.Request.Url.AbsolutePath != "/signalr/negotiate")
                {
                    return false;
                }
                var body = Encoding.UTF8.GetBytes("{\"Url\":\"/signalr\",\"ConnectionId\":\"" + Guid.NewGuid() + "\"}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                return true;
            });
        }
    }
}

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        public static readonly CorsOptions AllowAll = new CorsOptions();
    }
}

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        private class AppBuilder : IAppBuilder
        {
            public List<Func<HttpListenerContext, bool>> Handlers { get; } = new List<Func<HttpListenerContext, bool>>();
        }

        public static IDisposable Start(string url)
        {
            var startup = Type.GetType(ConfigurationManager.AppSettings["owin:AppStartup"], true);
            var app = new AppBuilder();
            startup.GetMethod("Configuration").Invoke(Activator.CreateInstance(startup), new object[] { app });
            var listener = new HttpListener();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = listener.GetContext();
                        if (!app.Handlers.Exists(handler => handler(context)))
                        {
                            context.Response.StatusCode = 404;
                        }
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
