/*
 * Registers both app module classes as singletons and maps IAppModule to one of them, chosen by
 * the UseCloud setting.
 */
using Autofac;
using OfficeAddin.AppModules;
using OfficeAddin.Configuration;
using Serilog;

namespace OfficeAddin.AutofacModules
{
    public class AppModuleModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<OnlineAppModule>().AsSelf().SingleInstance();
            builder.RegisterType<OnPremiseAppModule>().AsSelf().SingleInstance();

            // SingleInstance makes this factory run once, so UseCloud is read and the mode is
            // logged only on the first resolve. True gives OnlineAppModule and false gives
            // OnPremiseAppModule.
            builder.Register(c =>
                        {
                            var useCloud = c.Resolve<UseCloud>();

                            Log.Information(useCloud ? "Running as HNO version" : "Running as HNOP version");

                            return useCloud ? 
                                (IAppModule)c.Resolve<OnlineAppModule>() : 
                                (IAppModule)c.Resolve<OnPremiseAppModule>();
                        })
                        .As<IAppModule>()
                        .SingleInstance();
        }
    }
}
