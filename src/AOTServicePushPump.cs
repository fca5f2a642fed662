using Microsoft.Owin.Hosting;


namespace BelneLia.AspenOperatorTraining.Service
{
    public class AOTServicePushPump
    {
        /// <summary>
        /// No startup type is passed, so OWIN picks the startup class by its own discovery rules.
        /// </summary>
        public static void Initializer(string url)
        {
            WebApp.Start(url);
        }
    }


}
