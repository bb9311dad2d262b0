/*
 * Registers the application's dependency bindings with a Ninject kernel: loggers, helpers, API,
 * hub and media services, a set of named singleton bridge providers, and the UI types. Connection
 * and output settings come from the app settings, and the device list from the "devices" config
 * section. Both are read once when Load runs and handed to constructors by parameter name. The two
 * factory bindings at the top let callers pick a bridge provider by passing its registered name as
 * a string, so those names and the strings callers pass must stay in step.
 */
using System;
using System.Linq;
using Galrerio.Clients.ApiProvider;
using Galrerio.Clients.ApiProvider.Common;
using Galrerio.Clients.BlobStorageProvider;
using Galrerio.Clients.Contract;
using Galrerio.Clients.HubProvider;
using Galrerio.Clients.Service;
using Galrerio.Clients.Util.Helper;
using Galrerio.Clients.Util.Logger;
using Galrerio.Device.Carestream;
using Galrerio.Device.Contract;
using Galrerio.Device.Digora;
using Galrerio.Device.Durr;
using Galrerio.Device.Generic;
using Galrerio.Device.Kavo;
using Galrerio.Device.Meyer;
using Galrerio.Device.MyRay;
using Galrerio.Device.NewTom;
using Galrerio.Device.Romexis;
using Galrerio.Device.Scanora;
using Galrerio.Device.Sirona;
using Galrerio.Device.Sopro;
using Galrerio.Device.TwainDriver;
using Galrerio.Device.Vatech;
using Galrerio.Device.VistaSoft;
using Galrerio.Entity.Clients.Configuration;
using CoreMediaBridge.Menu;
using Ninject.Modules;
using System.Configuration;
using Ninject.Extensions.Factory;
using Galrerio.MediaModule.ImageProcessing;
using CoreMediaBridge.View;
using CoreMediaBridge.Hub;

namespace CoreMediaBridge.ioc
{
    /// <summary>
    /// RootContainer.Init loads this module through Kernel.Load on the calling assembly, which
    /// finds NinjectModule types and runs their Load.
    /// </summary>
    public class Module : NinjectModule
    {
        /// <summary>
        /// Every AppSettings lookup here runs once, during loading, so later config changes don't
        /// reach the bindings already made; a missing key yields null as the constructor argument.
        /// </summary>
        public override void Load()
        {
            // Factory calls are routed through UseFirstArgumentAsNameInstanceProvider: a call
            // whose first argument is "GenericBridgeProvider" resolves the IPmsBridgeProvider
            // binding of that name below, and the rest of its arguments go to the constructor.
            Bind<IPmsBridgeFactory>().ToFactory(() => new UseFirstArgumentAsNameInstanceProvider());
            // Same routing for TWAIN providers; the only IPmsTwainProvider binding below is named
            // "TwainBridgeProvider".
            Bind<IPmsTwainFactory>().ToFactory(() => new UseFirstArgumentAsNameInstanceProvider());
            // Each IClientLogger resolution gets a new Log4NetLogger built with the logger name
            // "HubLogger".
            Bind<IClientLogger>().To<Log4NetLogger>().WithConstructorArgument("loggerName", "HubLogger");
            // Convert.ToBoolean returns false when the AzureLogSandbox key is absent, accepts
            // "true"/"false" in any case, and throws FormatException for other text, which aborts
            // module loading.
            Bind<IAzureLogger>().To<AzureLogger>()
                .WithConstructorArgument("environment", ConfigurationManager.AppSettings["Environment"])
                .WithConstructorArgument("stagingInstrumentationKey", LogConstant.StagingInstrumentationKey)
                .WithConstructorArgument("liveInstrumentationKey", LogConstant.LiveInstrumentationKey)
                .WithConstructorArgument("disableAzureLog", Convert.ToBoolean(ConfigurationManager.AppSettings["AzureLogSandbox"]));
            Bind<IImageHelper>().To<ImageHelper>();
            Bind<IBlobStorageProvider>().To<BlobStorageProvider>();
            Bind<IMediaService>().To<MediaService>();
            Bind<IJsonSerializeProvider>().To<JsonSerializeProvider>();
            Bind<IScheduler>().To<Scheduler>();
            // If the "devices" section is missing, GetSection returns null and the next line
            // throws NullReferenceException; a section of another type makes this cast throw
            // InvalidCastException.
            var deviceSettingSection = (DeviceSettingSection)ConfigurationManager.GetSection("devices");
            // Materialised once, so the same list instance is handed to every binding below that
            // takes deviceSettings; Cast throws if an element doesn't implement IDeviceSetting.
            var deviceSettings = deviceSettingSection.Devices.Cast<IDeviceSetting>().ToList();
            // Singleton: one token provider per kernel, so every consumer shares whatever token
            // state it keeps. Arguments are matched to constructor parameters by name, so each
            // string here must equal a parameter name of ApiOAuthTokenProvider's constructor.
            Bind<IApiClientTokenProvider>().To<ApiOAuthTokenProvider>().InSingletonScope().WithConstructorArgument("connectionUrl", ConfigurationManager.AppSettings["HubConnectionUrl"])
             .WithConstructorArgument("tokenEndPoint", ConfigurationManager.AppSettings["TokenServiceUrl"])
             .WithConstructorArgument("clientId", ConfigurationManager.AppSettings["ApiClientId"])
                     .WithConstructorArgument("clientSecret", ConfigurationManager.AppSettings["ApiClientSecret"])
                     .WithConstructorArgument("proxyName", ConfigurationManager.AppSettings["HubProxyName"])
                     .WithConstructorArgument("clientTransport", ConfigurationManager.AppSettings["ClientTransport"])
                     .WithConstructorArgument("apiServiceUrl", ConfigurationManager.AppSettings["ApiServiceUrl"])
                     .WithConstructorArgument("outputImageFormat", ConfigurationManager.AppSettings["OutputImageFormat"])
                     .WithConstructorArgument("outputPath", ConfigurationManager.AppSettings["OutputPath"])
            .WithConstructorArgument("deviceSettings", deviceSettings);

            // No scope is given, so Ninject builds a new MediaApiProvider on each resolution, each
            // with the same settings captured at load time.
            Bind<IMediaApiProvider>().To<MediaApiProvider>()
                .WithConstructorArgument("apiServiceUrl", ConfigurationManager.AppSettings["ApiServiceUrl"])
                .WithConstructorArgument("connectionUrl", ConfigurationManager.AppSettings["HubConnectionUrl"])
                .WithConstructorArgument("proxyName", ConfigurationManager.AppSettings["HubProxyName"])
                .WithConstructorArgument("deviceSettings", deviceSettings)
                .WithConstructorArgument("clientTransport", ConfigurationManager.AppSettings["ClientTransport"])
                .WithConstructorArgument("clientId", ConfigurationManager.AppSettings["ApiClientId"])
                .WithConstructorArgument("outputImageFormat", ConfigurationManager.AppSettings["OutputImageFormat"])
                .WithConstructorArgument("outputPath", ConfigurationManager.AppSettings["OutputPath"]);

            // Trace output goes to Console.Out, the process's standard output.
            Bind<IHubServerProvider>().To<HubServerProvider>()
                .WithConstructorArgument("connectionUrl", ConfigurationManager.AppSettings["HubConnectionUrl"])
                .WithConstructorArgument("proxyName", ConfigurationManager.AppSettings["HubProxyName"])
                .WithConstructorArgument("traceWriter", Console.Out)
                .WithConstructorArgument("deviceSettings", deviceSettings)
                .WithConstructorArgument("clientTransport", ConfigurationManager.AppSettings["ClientTransport"])
                .WithConstructorArgument("clientId", ConfigurationManager.AppSettings["ApiClientId"])
                .WithConstructorArgument("apiServiceUrl", ConfigurationManager.AppSettings["ApiServiceUrl"])
                .WithConstructorArgument("outputImageFormat", ConfigurationManager.AppSettings["OutputImageFormat"])
                .WithConstructorArgument("outputPath", ConfigurationManager.AppSettings["OutputPath"]);

            // Named singleton: its name is what callers pass first to IPmsBridgeFactory. Unlike
            // most providers below, it also receives the hub and output settings explicitly.
            Bind<IPmsBridgeProvider>().To<DigoraBridgeProvider>().InSingletonScope()
                .Named("DigoraBridgeProvider")
                .WithConstructorArgument("connectionUrl", ConfigurationManager.AppSettings["HubConnectionUrl"])
                .WithConstructorArgument("proxyName", ConfigurationManager.AppSettings["HubProxyName"])
                .WithConstructorArgument("deviceSettings", deviceSettings)
                .WithConstructorArgument("clientTransport", ConfigurationManager.AppSettings["ClientTransport"])
                .WithConstructorArgument("clientId", ConfigurationManager.AppSettings["ApiClientId"])
                .WithConstructorArgument("apiServiceUrl", ConfigurationManager.AppSettings["ApiServiceUrl"])
                .WithConstructorArgument("outputImageFormat", ConfigurationManager.AppSettings["OutputImageFormat"])
                .WithConstructorArgument("outputPath", ConfigurationManager.AppSettings["OutputPath"]);

            // These bindings pass no arguments, so Ninject fills their constructor parameters from
            // the other bindings in this module, plus any factory arguments after the name.
            Bind<IPmsBridgeProvider>().To<SidexisBridgeProvider>().InSingletonScope().Named("SidexisBridgeProvider");
            Bind<IPmsBridgeProvider>().To<RomexisBridgeProvider>().InSingletonScope().Named("RomexisBridgeProvider");
            Bind<IPmsBridgeProvider>().To<ScanoraBridgeProvider>().InSingletonScope().Named("ScanoraBridgeProvider");
            Bind<IPmsBridgeProvider>().To<SoproBridgeProvider>().InSingletonScope().Named("SoproBridgeProvider");
            Bind<IPmsBridgeProvider>().To<CarestreamBridgeProvider>().InSingletonScope().Named("CarestreamBridgeProvider");
            Bind<IPmsBridgeProvider>().To<NewTomNNTBridgeProvider>().InSingletonScope().Named("NewTomNNTBridgeProvider");
            Bind<IPmsBridgeProvider>().To<RayMageBridgeProvider>().InSingletonScope().Named("RayMageBridgeProvider");
            Bind<IPmsBridgeProvider>().To<DBSWinBridgeProvider>().InSingletonScope().Named("DBSWinBridgeProvider");
            Bind<IPmsBridgeProvider>().To<EzdentBridgeProvider>().InSingletonScope().Named("EzdentBridgeProvider");
            Bind<IPmsBridgeProvider>().To<CerecBridgeProvider>().InSingletonScope().Named("CerecBridgeProvider");
            Bind<IPmsBridgeProvider>().To<VixWinBridgeProvider>().InSingletonScope().Named("VixWinBridgeProvider");
            Bind<IPmsBridgeProvider>().To<DexisBridgeProvider>().InSingletonScope().Named("DexisBridgeProvider");
            Bind<IPmsBridgeProvider>().To<CliniviewBridgeProvider>().InSingletonScope().Named("CliniviewBridgeProvider");
            Bind<IPmsBridgeProvider>().To<GenericBridgeProvider>().InSingletonScope().Named("GenericBridgeProvider");
            // The output format goes under the parameter name "outputFormat" here, not
            // "outputImageFormat" as elsewhere, so it must match TwainBridgeProvider's
            // constructor.
            Bind<IPmsTwainProvider>().To<TwainBridgeProvider>().InSingletonScope().Named("TwainBridgeProvider")
                .WithConstructorArgument("connectionUrl", ConfigurationManager.AppSettings["HubConnectionUrl"])
                .WithConstructorArgument("proxyName", ConfigurationManager.AppSettings["HubProxyName"])
                .WithConstructorArgument("deviceSettings", deviceSettings)
                .WithConstructorArgument("clientTransport", ConfigurationManager.AppSettings["ClientTransport"])
                .WithConstructorArgument("clientId", ConfigurationManager.AppSettings["ApiClientId"])
                .WithConstructorArgument("apiServiceUrl", ConfigurationManager.AppSettings["ApiServiceUrl"])
                .WithConstructorArgument("outputFormat", ConfigurationManager.AppSettings["OutputImageFormat"])
                .WithConstructorArgument("outputPath", ConfigurationManager.AppSettings["OutputPath"]);
            // More named IPmsBridgeProvider singletons; their place after the TWAIN binding has no
            // effect, since the factory looks them up by name.
            Bind<IPmsBridgeProvider>().To<MeyerBridgeProvider>().InSingletonScope().Named("MeyerBridgeProvider");
            Bind<IPmsBridgeProvider>().To<VistaSoftBridgeProvider>().InSingletonScope().Named("VistaSoftBridgeProvider");
            Bind<IPmsBridgeProvider>().To<CSImagingBridgeProvider>().InSingletonScope().Named("CSImagingBridgeProvider");



             // Transient: each resolution yields a new LogView.
             Bind<ILogView>().To<LogView>();
            // One HubClient is shared per kernel; pingReconnectInterval is passed as the raw
            // settings string, or null if the key is absent.
            Bind<IHubClient>().To<HubClient>().InSingletonScope()
               .WithConstructorArgument("connectionUrl", ConfigurationManager.AppSettings["HubConnectionUrl"])
               .WithConstructorArgument("proxyName", ConfigurationManager.AppSettings["HubProxyName"])
               .WithConstructorArgument("clientTransport", ConfigurationManager.AppSettings["ClientTransport"])
               .WithConstructorArgument("clientId", ConfigurationManager.AppSettings["ApiClientId"])
               .WithConstructorArgument("apiServiceUrl", ConfigurationManager.AppSettings["ApiServiceUrl"])
               .WithConstructorArgument("outputImageFormat", ConfigurationManager.AppSettings["OutputImageFormat"])
               .WithConstructorArgument("outputPath", ConfigurationManager.AppSettings["OutputPath"])
               .WithConstructorArgument("deviceSettings", deviceSettings)
               .WithConstructorArgument("pingReconnectInterval", ConfigurationManager.AppSettings["PingReconnectInterval"]);
            // Self-bindings for concrete types; with no scope, each Resolve builds a new instance
            // whose dependencies are injected from the bindings above.
            Bind<AppContext>().ToSelf();
            Bind<DeviceSettingSection>().ToSelf();
            Bind<MainForm>().ToSelf();
            Bind<ServiceMenuItems>().ToSelf();

        }
    }
}
