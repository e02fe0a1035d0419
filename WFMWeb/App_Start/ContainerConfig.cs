using Autofac;
using WFM.DataService;

namespace WFMWeb
{
    /// <summary>Builds the service container the web application hands its services out of (tests build it here too).</summary>
    public static class ContainerConfig
    {
        public static IContainer BuildContainer()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new ServiceResolver());
            return builder.Build();
        }
    }
}
