namespace CALREFEN.Platform.Windows.Network
{
    using CoreWCF.Configuration;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.Extensions.DependencyInjection;
    using CALREFEN.Platform.Windows.Toolkit.Network;
    using System.Linq;

    /// <summary>
    /// Extensions for <see cref="IWebHostBuilder"/> to add WCF services via NetTcp.
    /// </summary>
    public static class WebHostBuilderExtensions
    {
        /// <summary>
        /// Adds a WCF-Service.
        /// </summary>
        /// <typeparam name="TService">The service type, implementing <typeparamref name="TContract"/>.</typeparam>
        /// <typeparam name="TContract">Service contract interface.</typeparam>
        /// <param name="webHostBuilder">Base builder.</param>
        /// <param name="singletonService">Singleton instance for service.</param>
        /// <param name="port">The port, to host on.</param>
        /// <param name="withDiscovery">Define if be discoverable (request+response port 3702).</param>
        /// <returns><see cref="IWebHostBuilder"/> with the added service.</returns>
        public static IWebHostBuilder AddWcfNetTcp<TService, TContract>(
            this IWebHostBuilder webHostBuilder,
            TService singletonService,
            int port,
            bool withDiscovery = true)
            where TContract : class
            where TService : class, TContract
        {
            var address = $"net.tcp://0.0.0.0:{port}";

            webHostBuilder
                .UseNetTcp(port)
                .ConfigureServices(services =>
                {
                    // Registering the instance makes AddService use this singleton rather than
                    // building a new service.
                    services
                        .AddOptions()
                        .AddServiceModelServices()
                        .AddSingleton(singletonService);
                })
                .Configure(appBuilder => appBuilder.UseServiceModel(serviceBuilder => serviceBuilder
                    .AddService<TService>()
                    .AddServiceEndpoint<TService, TContract>(
                        binding: ServiceBindingHelper.CreateNetTpcBinding(),
                        address: address)));

            if (withDiscovery)
            {
                webHostBuilder.ConfigureServices(services =>
                {
                    if (!services.Any(x => x.ServiceType == typeof(DiscoveryBus)))
                    {
                        services.AddHostedService<DiscoveryBus>();
                    }

                    // Each call appends its own contract and address. Configure delegates run in
                    // order against one options instance, so every discoverable service is
                    // published together.
                    services.Configure<DiscoveryBusOptions>(options =>
                    {
                        options.PublishedEndpoints.Add((typeof(TContract), address));
                    });
                });
            }

            return webHostBuilder;
        }
    }
}
