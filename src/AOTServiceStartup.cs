using Owin;
using Microsoft.Owin.Cors;

namespace BelneLia.AspenOperatorTraining.Service
{
    public class AOTServiceStartup
    {
        public void Configuration(IAppBuilder app)
        {
            // CORS must be registered before MapSignalR so that hub responses carry the allow-all
            // headers.
            app.UseCors(CorsOptions.AllowAll);
            app.MapSignalR();
        }

    }
}
